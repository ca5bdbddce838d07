/*
 * Scans the loaded assemblies once, when constructed, for classes that implement
 * ICommandContainer. For each class it records, under the class's simple name, the public nested
 * types that fill the request, request validator, response builder, response and response executor
 * roles. After that the table is only read: Get(string) finds a command by name, Get(Type) finds
 * the command that owns any of its recorded types, and GetAll returns a copy of the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Fennelia.Networking.Commands
{
	internal class AssemblyCommandLookup : ICommandLookup
	{
		private Type _typeOfCommand;
		private Type _typeOfController;
		private Dictionary<string, CommandTypes> _lookup = new Dictionary<string, CommandTypes>();

		public AssemblyCommandLookup(bool includeEditorAssemblies = false)
		{
			_typeOfCommand = typeof(ICommandContainer);
			BuildLookup(includeEditorAssemblies);
		}

		private void BuildLookup(bool includeEditorAssemblies)
		{
			var requestType = typeof(ICommandRequest);
			var requestValidatorType = typeof(ICommandRequestValidator);
			var responseBuilderType = typeof(ICommandResponseBuilder);
			var responseType = typeof(ICommandResponse);
			var responseExecutorType = typeof(ICommandResponseExecutor);

			foreach (var type in FindAllCommandTypes(includeEditorAssemblies))
			{
				var types = new CommandTypes()
				{
					Identifier = type.Name,
					Container = type,
					Request = GetNestedType(type, requestType),
					RequestValidator = GetNestedType(type, requestValidatorType),
					ResponseBuilder = GetNestedType(type, responseBuilderType),
					Response = GetNestedType(type, responseType),
					ResponseExecutor = GetNestedType(type, responseExecutorType)
				};

				// Keys are Type.Name without the namespace, so a second container class with the
				// same simple name makes Add throw ArgumentException and construction stops.
				_lookup.Add(types.Identifier, types);
			}
		}

		private IEnumerable<Type> FindAllCommandTypes(bool includeEditorAssemblies)
		{
			if (includeEditorAssemblies)
			{
				return GetAllCommandTypesAssemblies();
			}

			return GetAllCommandTypesExcludingEditorAssembly();
		}

		private IEnumerable<Type> GetAllCommandTypesAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(s => s.GetTypes())
				.Where(p => _typeOfCommand.IsAssignableFrom(p) && p.IsClass);
		}

		private IEnumerable<Type> GetAllCommandTypesExcludingEditorAssembly()
		{
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where(s => s.GetName().Name != "Assembly-CSharp-Editor")
				.SelectMany(s => s.GetTypes())
				.Where(p => _typeOfCommand.IsAssignableFrom(p) && p.IsClass);
		}

		private Type GetNestedType(Type parentType, Type nestedType)
		{
			// Only public nested types are searched, and the first assignable one wins. A role
			// with no match stays null, and CommandInstaller checks for that null to skip the
			// role's binding.
			return parentType.GetNestedTypes().FirstOrDefault(p => nestedType.IsAssignableFrom(p));
		}

		// Interface
		public CommandTypes Get(string identifier) => _lookup[identifier];

		public CommandTypes Get(Type type)
		{
			// This is a linear scan over every command, and it throws InvalidOperationException
			// when the type belongs to no command.
			return _lookup.First(x => x.Value.Container == type ||
				x.Value.Request == type ||
				x.Value.RequestValidator == type ||
				x.Value.ResponseBuilder == type ||
				x.Value.Response == type ||
				x.Value.ResponseExecutor == type).Value;
		}

		public List<CommandTypes> GetAll() => _lookup.Values.ToList();
	}
}
