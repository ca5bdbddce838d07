/*
 * Builds the parts of a command from its identifier. The data types (container, request, response)
 * are allocated with GetUninitializedObject so that a JSON overwrite can fill them. Validators,
 * builders and executors are created through a Zenject container, which must hold a binding for
 * their type. SetCustomContainer swaps in another container for all later creations.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Commands
{
	internal class CommandFactory
	{
		private DiContainer _projectContainer;
		private DiContainer _customContainer;
		private ICommandLookup _lookup;

		[Inject]
		public CommandFactory(DiContainer container, ICommandLookup lookup)
		{
			if (container == null) throw new ArgumentNullException("container");
			if (lookup == null) throw new ArgumentNullException("lookup");

			_projectContainer = container;
			_lookup = lookup;
		}

		private DiContainer GetContainer()
		{
			// A custom container, once set, takes precedence, and passing null to
			// SetCustomContainer falls back to the project container.
			return _customContainer ?? _projectContainer;
		}

		public void SetCustomContainer(DiContainer container)
		{
			_customContainer = container;
		}

		// Interface Methods
		public ICommandContainer CreateContainer(string identifier)
		{
			// No constructor or field initializer runs, so every field holds its default until the
			// caller deserializes into the object.
			return FormatterServices.GetUninitializedObject(_lookup.Get(identifier).Container) as ICommandContainer;
		}

		public ICommandRequest CreateRequest(string identifier)
		{
			return FormatterServices.GetUninitializedObject(_lookup.Get(identifier).Request) as ICommandRequest;
		}

		public ICommandRequestValidator CreateRequestValidator(string identifier)
		{
			var validator = _lookup.Get(identifier).RequestValidator;

			// The binding check only decides whether creation is allowed. Instantiate still builds
			// a new injected instance on every call rather than resolving the bound singleton.
			if (!GetContainer().HasBinding(validator))
			{
				throw new NullReferenceException($"No request controller found for {identifier}. Are you sure its properly setup?");
			}

			return GetContainer().Instantiate(validator) as ICommandRequestValidator;
		}

		public ICommandResponse CreateCommand(string identifier)
		{
			return FormatterServices.GetUninitializedObject(_lookup.Get(identifier).Response) as ICommandResponse;
		}

		public ICommandResponseBuilder CreateCommandBuilder(string identifier)
		{
			var builder = _lookup.Get(identifier).ResponseBuilder;

			if (!GetContainer().HasBinding(builder))
			{
				throw new NullReferenceException($"No command builder found for {identifier}. Are you sure its properly setup?");
			}

			return GetContainer().Instantiate(builder) as ICommandResponseBuilder;
		}

		public ICommandResponseExecutor CreateResponseExecutor(string identifier)
		{
			var executor = _lookup.Get(identifier).ResponseExecutor;

			if (!GetContainer().HasBinding(executor))
			{
				throw new NullReferenceException($"No command executor found for {identifier}. Are you sure its properly setup?");
			}

			return GetContainer().Instantiate(executor) as ICommandResponseExecutor;
		}
	}
}
