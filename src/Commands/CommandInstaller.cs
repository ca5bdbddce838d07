using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Commands
{
	public static class CommandInstaller
	{
		public static void InstallServer(DiContainer container, bool includeEditorAssemblies)
		{
			InstallCommon(container, isServer: true, includeEditorAssemblies);

			// Install Dispatch Queue
			container.BindInterfacesAndSelfTo<ServerCommandDispatchQueue>().AsSingle();

			// Install Server Command Processor
			container.BindInterfacesAndSelfTo<ServerCommandProcessor>().AsSingle();
		}

		public static void InstallClient(DiContainer container, bool includeEditorAssemblies)
		{
			InstallCommon(container, isServer: false, includeEditorAssemblies);

			// Install Client Command Processor
			container.BindInterfacesAndSelfTo<ClientCommandProcessor>().AsSingle();
		}

		private static void InstallCommon(DiContainer container, bool isServer, bool includeEditorAssemblies)
		{
			// Command Lookup
			var lookup = new AssemblyCommandLookup(includeEditorAssemblies);
			container.Bind<ICommandLookup>().FromInstance(lookup).AsSingle();

			// Only the nested validator, builder and executor types are bound; CommandFactory
			// checks these bindings before it instantiates them.
			foreach (var command in lookup.GetAll())
			{
				// Inject request validator implementations if they exist
				if (command.RequestValidator != null)
				{
					// Bound AsSingle, yet the factory uses Instantiate, so each pooled object is a
					// new instance; the binding mostly serves as a registration check.
					container.Bind(command.RequestValidator).AsSingle();
				}

				// Inject response builder implementations if they exist
				if (command.ResponseBuilder != null)
				{
					container.Bind(command.ResponseBuilder).AsSingle();
				}

				// Inject response executors if they exist
				if (command.ResponseExecutor != null)
				{
					container.Bind(command.ResponseExecutor).AsSingle();
				}
			}

			// Command Factory
			container.Bind<CommandFactory>().AsSingle();

			// Command Serializer
			container.Bind<ICommandSerializer>().To<CommandSerializer>().AsSingle();
		}
	}
}
