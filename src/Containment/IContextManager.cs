using System;
using Zenject;

namespace Fennelia.Networking.Containment
{
    /// <summary>
    /// An interface for installing the packages into Zenjects DiContainer
    /// </summary>
    public interface IContextInstaller
    {
        /// <summary>
        /// Installs the package on the container
        /// </summary>
        void Install(DiContainer container, bool isEditor);
    }

    /// <summary>
    /// Responsible for containing the contexts inside its own context, to establish relations between the contexts.
    /// </summary>
    public interface IContextManager
    {
        /// <summary>
        /// With no parent container given, the new context has no parent.
        /// </summary>
        IContext InstallContext(string name, IContextInstaller installer, DiContainer parentContainer = null, bool isEditor = false);

        IContext InstallContext(string name, DiContainer parentContainer = null, Action<DiContainer> installer = null);

        event Action<string, IContext> OnInstalledNewContext;
    }
}
