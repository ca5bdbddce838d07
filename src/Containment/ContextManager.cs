/*
 * Creates each context as a subcontainer of the given parent, or of the injected container when no
 * parent is given. Both overloads bind the new Context as IContext before installing, so installed
 * types can inject it, and initialize only after installing, so the bindings Initialize looks for
 * exist. Subscribers to OnInstalledNewContext are notified last.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Containment
{
	internal class ContextManager : IContextManager
	{
		#region Events
		public event Action<string, IContext> OnInstalledNewContext;
		#endregion

		private DiContainer _container;

		[Inject]
		public ContextManager(DiContainer container)
		{
			_container = container;
		}

		public IContext InstallContext(string name, IContextInstaller installer, DiContainer parentContainer = null, bool isEditor = false)
		{
			// Create Context
			var container = (parentContainer ?? _container).CreateSubContainer();
			// The injected container is passed as the project container whichever parent is used,
			// so the context takes its managers from it.
			var context = new Context(container, _container);

			// Bind Context into Container
			container.Bind(new Type[] { typeof(IContext) }).FromInstance(context).AsSingle();

			// Install
			installer.Install(container, isEditor);

			// Initialize
			context.Initialize();

			// Fire Callback
			OnInstalledNewContext?.Invoke(name, context);

			return context;
		}

		public IContext InstallContext(string name, DiContainer parentContainer = null, Action<DiContainer> installer = null)
		{
			// Create Context
			var container = (parentContainer ?? _container).CreateSubContainer();
			var context = new Context(container, _container);

			// Bind Context into Container
			container.Bind(new Type[] { typeof(IContext) }).FromInstance(context).AsSingle();

			// Install
			installer.SafeInvoke(container);

			// Initialize
			context.Initialize();

			// Fire Callback
			OnInstalledNewContext?.Invoke(name, context);

			return context;
		}

		public void Dispose()
		{
			OnInstalledNewContext = null;
		}
	}
}
