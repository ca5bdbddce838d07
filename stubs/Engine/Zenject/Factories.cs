// Stand-in for Zenject's factories: a placeholder factory creates its product through whatever
// its BindFactory binding hands it, the product itself or a custom IFactory.
using System;

namespace Zenject
{
    public interface IFactory<in TParam1, in TParam2, out TValue>
    {
        TValue Create(TParam1 param1, TParam2 param2);
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : IFactory<TParam1, TParam2, TValue>
    {
        internal Func<TParam1, TParam2, TValue> Creator;

        public virtual TValue Create(TParam1 param1, TParam2 param2)
        {
            return Creator(param1, param2);
        }
    }

    public class FactoryToChoiceBinder<TParam1, TParam2, TContract>
    {
        private readonly DiContainer _container;

        internal FactoryToChoiceBinder(DiContainer container)
        {
            _container = container;
            Creator = (param1, param2) => (TContract)container.Instantiate(typeof(TContract), new object[] { param1, param2 });
        }

        internal Func<TParam1, TParam2, TContract> Creator { get; private set; }

        /// <summary>
        /// The custom factory is created once, on the first Create, in the binding's container.
        /// </summary>
        public FactoryToChoiceBinder<TParam1, TParam2, TContract> FromFactory<TFactory>() where TFactory : IFactory<TParam1, TParam2, TContract>
        {
            TFactory factory = default;
            bool created = false;
            Creator = (param1, param2) =>
            {
                if (!created)
                {
                    factory = _container.Instantiate<TFactory>();
                    created = true;
                }
                return factory.Create(param1, param2);
            };
            return this;
        }
    }
}
