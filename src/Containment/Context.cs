/*
 * Wraps a Zenject subcontainer as a context that runs the lifecycle objects bound locally in it.
 * Initialize calls the local IInitializable objects, caches the local ITickable and ILateTickable
 * lists, links to a context bound in the parent container, and registers with the project's
 * tickable and disposable managers. Tick and LateTick run the local objects first and then each
 * registered subcontext, and Dispose walks the tree in the same order. Initialize must run before
 * Tick, LateTick, Dispose or LateDispose, because they read the lists it fills.
 */
using System.Collections.Generic;
using System.Linq;
using Zenject;
using System;

namespace Fennelia.Networking.Containment
{
	public class Context : IContext
	{
		public class Managers
		{
			[Inject] public TickableManager TickableManager;
			[Inject] public DisposableManager DisposableManager;

			[Inject]
			public Managers()
			{
			}
		}

		private DiContainer _container;
		private IList<ITickable> _tickables;
		private IList<ILateTickable> _lateTickables;
		private bool _isDisposed;
		private Managers _managers;
		private List<IContext> _subContexts = new List<IContext>();
		private bool _hasParent;

		public DiContainer Container => GetInstance<DiContainer>();

		[Inject]
		public Context(DiContainer container, DiContainer projectContainer)
		{
			_container = container;
			// The managers come from the project container so that every context, however deeply
			// nested, is disposed from one place; a subcontext is ticked by its parent.
			_managers = projectContainer.Instantiate<Managers>();
		}

		public void Initialize()
		{
			foreach (var initializable in GetAllLocalTypes<IInitializable>())
			{
				initializable.Initialize();
			}

			_tickables = GetAllLocalTypes<ITickable>();
			_lateTickables = GetAllLocalTypes<ILateTickable>();

			// Register ourselves with any parent context
			RegisterSelfWithParent();

			// A context with a parent is already ticked through that parent, so adding it to the
			// TickableManager as well would tick it twice per frame.
			if (!_hasParent)
			{
				_managers.TickableManager.Add(this);
				_managers.TickableManager.AddLate(this);
			}
			_managers.DisposableManager.Add(this);
			_managers.DisposableManager.AddLate(this);
		}

		public void RegisterSubContext(IContext context)
		{
			_subContexts.Add(context);
		}

		public void Tick()
		{
			for (int i = 0; i < _tickables.Count; i++)
			{
				_tickables[i].Tick();
			}

			// Call tick for any subcontexts
			for (int i = 0; i < _subContexts.Count; i++)
			{
				_subContexts[i].Tick();
			}
		}

		public void LateTick()
		{
			for (int i = 0; i < _lateTickables.Count; i++)
			{
				_lateTickables[i].LateTick();
			}

			// Call tick for any subcontexts
			for (int i = 0; i < _subContexts.Count; i++)
			{
				_subContexts[i].LateTick();
			}
		}

		public void Dispose()
		{
			// A subcontext is disposed by its parent and is also registered with the
			// DisposableManager; this flag makes whichever call comes second do nothing.
			if (!_isDisposed)
			{
				foreach (var disposable in GetAllLocalTypes<IDisposable>())
				{
					disposable.Dispose();
				}

				// Dispose any subcontexts
				for (int i = 0; i < _subContexts.Count; i++)
				{
					_subContexts[i].Dispose();
				}

				_tickables.Clear();
				_lateTickables.Clear();
				_subContexts.Clear();

				if (!_hasParent)
				{
					_managers.TickableManager.Remove(this);
					_managers.TickableManager.RemoveLate(this);
				}
				_managers.DisposableManager.Remove(this);

				_isDisposed = true;
			}
		}

		public void LateDispose()
		{
			foreach (var lateDisposable in GetAllLocalTypes<ILateDisposable>())
			{
				lateDisposable.LateDispose();
			}

			_tickables.Clear();
			_lateTickables.Clear();
		}

		private IList<T> GetAllLocalTypes<T>() where T : class
		{
			var context = GetLocalContext<T>();

			// The Local source counts only bindings made in this container, not those inherited
			// from parents. With no binding, an empty list is returned instead of resolving.
			if (_container.HasBinding(context))
			{
				return _container.ResolveAll(context).Cast<T>().ToList();
			}

			return new List<T>();
		}

		private InjectContext GetLocalContext<T>() where T : class
		{
			return new InjectContext(_container, typeof(T)) { SourceType = InjectSources.Local };
		}

		private void RegisterSelfWithParent()
		{
			// The Parent source skips the IContext bound in this container and looks in the parent
			// container; when no IContext is bound there, this context stays a root.
			var context = new InjectContext(_container, typeof(IContext))
			{
				SourceType = InjectSources.Parent
			};

			if (_container.HasBinding(context))
			{
				if (_container.Resolve(context) is IContext parent)
				{
					parent.RegisterSubContext(this);
					_hasParent = true;
				}
			}
		}

		// This will only return the instance within the current container
		public T GetInstance<T>() where T : class
		{
			var context = GetLocalContext<T>();

			// Looks only at this container's bindings, and unlike GetAllLocalTypes it makes no
			// HasBinding check before resolving.
			return _container.Resolve(context) as T;
		}

		public T GetInstance<T>(object id) where T : class
		{
			var context = GetLocalContext<T>();
			context.Identifier = id;

			return _container.Resolve(context) as T;
		}

		public T[] GetAllInstances<T>() where T : class
		{
			var context = GetLocalContext<T>();

			return _container.ResolveAll(context).Cast<T>().ToArray();
		}

		public bool HasInstance<T>() where T : class
		{
			var context = GetLocalContext<T>();

			return _container.HasBinding(context);
		}

		public bool HasInstance<T>(object id) where T : class
		{
			var context = GetLocalContext<T>();
			context.Identifier = id;

			return _container.HasBinding(context);
		}

		public void Inject(object obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			_container.Inject(obj);
		}
	}
}
