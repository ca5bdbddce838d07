// Stand-in for Zenject's injection attributes and the interfaces the game's kernel calls.
using System;

namespace Zenject
{
    /// <summary>
    /// Unlike Zenject's, this attribute has no Source, so injected members search with Any.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : Attribute
    {
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public interface ILateTickable
    {
        void LateTick();
    }

    public interface ILateDisposable
    {
        void LateDispose();
    }
}
