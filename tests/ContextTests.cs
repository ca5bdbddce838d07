/*
 * Checks the context manager. A context installed under a parent binds its own services and
 * resolves anything else through its parents, up to the root container. It also receives ticks
 * from the root and is disposed along with its parent. The nested Service records its ticks and
 * disposal so these effects can be observed.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Containment;
using Fennelia.Utilities;
using Xunit;
using Zenject;

namespace LavaNet.Tests
{
    public class ContextTests
    {
        /// <summary>
        /// The IServer parameter is marked optional, so Service can be built in contexts where no
        /// server is bound.
        /// </summary>
        public class Service : IDisposable, ITickable
        {
            public readonly IJsonSerializer Serializer;
            public bool Disposed;
            public int Ticks;

            public Service(IJsonSerializer serializer, [InjectOptional] IServer server)
            {
                Serializer = serializer;
            }

            public void Dispose() => Disposed = true;

            public void Tick() => Ticks++;
        }

        [Fact]
        public void InstallContext_BindsLocally_ResolvesThroughParents_AndRegistersWithItsParent()
        {
            var root = new Root();
            var contexts = root.Container.Resolve<IContextManager>();
            string installed = null;
            contexts.OnInstalledNewContext += (name, context) => installed = name;

            // The parent is installed without a parent container, while the child names
            // parent.Container; OnInstalledNewContext reports the child's name last.
            var parent = contexts.InstallContext("Parent", installer: c => c.BindInterfacesAndSelfTo<Service>().AsSingle());
            var child = contexts.InstallContext("Child", parent.Container, c => c.BindInterfacesAndSelfTo<Service>().AsSingle());

            Assert.Equal("Child", installed);
            Assert.Same(child.Container, child.GetInstance<Zenject.DiContainer>());
            Assert.NotSame(parent.GetInstance<Service>(), child.GetInstance<Service>());
            // The serializer is bound only in the root. HasInstance is false in the child, yet the
            // child's Service got the root's instance, so resolving climbs through parents while
            // HasInstance looks only at the context itself.
            Assert.Same(root.Container.Resolve<IJsonSerializer>(), child.GetInstance<Service>().Serializer);
            Assert.False(child.HasInstance<IJsonSerializer>());
            root.Tick();
            Assert.Equal(1, child.GetInstance<Service>().Ticks);

            // Disposing the parent also disposes the child's Service; both instances can still be
            // fetched afterwards.
            parent.Dispose();

            Assert.True(parent.GetInstance<Service>().Disposed);
            Assert.True(child.GetInstance<Service>().Disposed);
        }
    }
}
