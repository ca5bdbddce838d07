using System;
using Zenject;

namespace Fennelia.Networking
{
    public interface IContext : IInitializable, ITickable, ILateTickable, IDisposable, ILateDisposable
    {
        DiContainer Container { get; }

        /// <summary>
        /// Gets the instance added to the context that is associated with the specified interface.
        /// </summary>
        T GetInstance<T>() where T : class;

        /// <summary>
        /// Gets the instance added to the context that is associated with the specified interface and id.
        /// </summary>
        T GetInstance<T>(object id) where T : class;

        /// <summary>
        /// Gets all instances added to the context that are associated with the specified interface.
        /// </summary>
        T[] GetAllInstances<T>() where T : class;

        /// <summary>
        /// Returns true if the instance is added to this specific context. 
        /// </summary>
        bool HasInstance<T>() where T : class;

        /// <summary>
        /// Returns true if the instance is added to this specific context. 
        /// </summary>
        bool HasInstance<T>(object id) where T : class;

        /// <summary>
        /// Injects any Zenject related dependencies on the object.
        /// </summary>
        public void Inject(object obj);

        /// <summary>
        /// Registers a new context as a sub context of this context.
        /// </summary>
        void RegisterSubContext(IContext context);
    }
}
