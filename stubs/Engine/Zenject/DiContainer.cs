// Stand-in for Zenject's DiContainer: bindings by contract type and id, singletons created on
// first resolve (one per binding, whatever its contracts), sub-containers whose lookups fall back
// to their parent, constructor and [Inject] field injection, and factories.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    /// <summary>
    /// Zenject's enum also has AnyParent, which this stub lacks.
    /// </summary>
    public enum InjectSources
    {
        Any,
        Local,
        Parent
    }

    public class InjectContext
    {
        /// <summary>
        /// The lookup runs on the container it is handed to, so the one given here is not kept.
        /// </summary>
        public InjectContext(DiContainer container, Type memberType)
        {
            MemberType = memberType;
        }

        public Type MemberType { get; }
        public object Identifier { get; set; }
        public InjectSources SourceType { get; set; }
        internal bool Optional { get; set; }
    }

    public class DiContainer
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly DiContainer _parent;
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly Dictionary<Type, int> _initializableOrder = new Dictionary<Type, int>();

        public DiContainer() : this(null)
        {
        }

        private DiContainer(DiContainer parent)
        {
            _parent = parent;
            BindInstance(this);
        }

        public DiContainer CreateSubContainer() => new DiContainer(this);

        // Binding
        public ConcreteIdBinder Bind<TContract>() => Bind(typeof(TContract));

        public ConcreteIdBinder Bind(params Type[] contractTypes)
        {
            var binding = new Binding(this, contractTypes);
            _bindings.Add(binding);
            return new ConcreteIdBinder(binding);
        }

        /// <summary>
        /// Binds every interface of T and T itself to one T.
        /// </summary>
        public ConcreteIdBinder BindInterfacesAndSelfTo<T>() => Bind(typeof(T).GetInterfaces().Append(typeof(T)).ToArray()).To<T>();

        public ConcreteIdBinder BindInstance<TContract>(TContract instance) => Bind(typeof(TContract)).FromInstance(instance);

        public FactoryToChoiceBinder<TParam1, TParam2, TContract> BindFactory<TParam1, TParam2, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TContract>
        {
            var choice = new FactoryToChoiceBinder<TParam1, TParam2, TContract>(this);
            var binding = new Binding(this, new[] { typeof(TFactory) }) { IsCached = true };
            binding.Create = () =>
            {
                var factory = (TFactory)Instantiate(typeof(TFactory));
                factory.Creator = choice.Creator;
                return factory;
            };
            _bindings.Add(binding);
            return choice;
        }

        /// <summary>
        /// Initializables of T come before (lower order) or after those left at order 0 when the
        /// container resolves all IInitializables.
        /// </summary>
        public void BindInitializableExecutionOrder<T>(int order) => _initializableOrder[typeof(T)] = order;

        // Lookup
        public bool HasBinding<TContract>() => HasBinding(typeof(TContract));

        public bool HasBinding(Type contractType) => HasBinding(new InjectContext(this, contractType));

        public bool HasBinding(InjectContext context) => FindBindings(context).Any();

        public TContract Resolve<TContract>() => (TContract)Resolve(new InjectContext(this, typeof(TContract)));

        public object Resolve(InjectContext context)
        {
            // With several matching bindings this stub takes the first, whereas Zenject throws
            // because only one match was expected.
            var binding = FindBindings(context).FirstOrDefault();
            if (binding != null)
            {
                return binding.GetInstance();
            }
            if (context.Optional)
            {
                return context.MemberType.IsValueType ? Activator.CreateInstance(context.MemberType) : null;
            }
            // Zenject throws its own ZenjectException here; this stub throws
            // InvalidOperationException.
            throw new InvalidOperationException($"Unable to resolve '{context.MemberType.Name}'{(context.Identifier != null ? $" with id '{context.Identifier}'" : "")}.");
        }

        public IList ResolveAll(InjectContext context)
        {
            var bindings = FindBindings(context);
            // Zenject orders initializables in its InitializableManager rather than in ResolveAll;
            // this stub sorts them here, and types without an entry count as 0.
            if (context.MemberType == typeof(IInitializable))
            {
                bindings = bindings.OrderBy(binding => binding.Owner._initializableOrder.TryGetValue(binding.ConcreteType, out var order) ? order : 0);
            }
            return bindings.Select(binding => binding.GetInstance()).ToList();
        }

        /// <summary>
        /// Local looks in this container only, Parent in the direct parent only, Any in the nearest
        /// container (this one first) that has a matching binding.
        /// </summary>
        private IEnumerable<Binding> FindBindings(InjectContext context)
        {
            switch (context.SourceType)
            {
                case InjectSources.Local:
                    return LocalBindings(context);
                case InjectSources.Parent:
                    return _parent?.LocalBindings(context) ?? Enumerable.Empty<Binding>();
                default:
                    for (var container = this; container != null; container = container._parent)
                    {
                        var bindings = container.LocalBindings(context).ToList();
                        if (bindings.Count > 0) return bindings;
                    }
                    return Enumerable.Empty<Binding>();
            }
        }

        private IEnumerable<Binding> LocalBindings(InjectContext context)
        {
            return _bindings.Where(binding => binding.ContractTypes.Contains(context.MemberType) && Equals(binding.Id, context.Identifier));
        }

        // Creation
        public T Instantiate<T>() => (T)Instantiate(typeof(T));

        /// <summary>
        /// Uses the [Inject] constructor, else the public one. Extra arguments fill the parameters
        /// of their type first; the rest are resolved, by id where one is given.
        /// </summary>
        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs = null)
        {
            var args = extraArgs?.ToList() ?? new List<object>();
            var constructors = concreteType.GetConstructors(Members);
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                              ?? constructors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();

            object instance;
            if (constructor == null)
            {
                instance = Activator.CreateInstance(concreteType);
            }
            else
            {
                var parameters = constructor.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    var parameter = parameters[i];
                    var argIndex = args.FindIndex(arg => parameter.ParameterType.IsInstanceOfType(arg));
                    if (argIndex >= 0)
                    {
                        values[i] = args[argIndex];
                        args.RemoveAt(argIndex);
                        continue;
                    }
                    var inject = parameter.GetCustomAttribute<InjectAttribute>();
                    values[i] = Resolve(new InjectContext(this, parameter.ParameterType)
                    {
                        Identifier = inject?.Id,
                        Optional = parameter.IsDefined(typeof(InjectOptionalAttribute)) || (inject?.Optional ?? false) || parameter.HasDefaultValue
                    });
                    if (values[i] == null && parameter.HasDefaultValue)
                    {
                        values[i] = parameter.DefaultValue;
                    }
                }
                // Zenject detects circular dependencies and throws; this stub has no such check,
                // so a cycle recurses until the stack overflows.
                instance = constructor.Invoke(values);
            }

            Inject(instance);
            return instance;
        }

        /// <summary>
        /// Fills the [Inject] fields, public and private, base classes' included.
        /// </summary>
        public void Inject(object injectable)
        {
            // Only fields are filled; Zenject also injects [Inject] properties and calls [Inject]
            // methods.
            for (var type = injectable.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    var inject = field.GetCustomAttribute<InjectAttribute>();
                    var optional = field.IsDefined(typeof(InjectOptionalAttribute));
                    if (inject == null && !optional) continue;

                    field.SetValue(injectable, Resolve(new InjectContext(this, field.FieldType)
                    {
                        Identifier = inject?.Id,
                        Optional = optional || (inject?.Optional ?? false)
                    }));
                }
            }
        }

        internal class Binding
        {
            private object _instance;
            private bool _hasInstance;

            public Binding(DiContainer owner, Type[] contractTypes)
            {
                Owner = owner;
                ContractTypes = contractTypes;
                ConcreteType = contractTypes.Length == 1 ? contractTypes[0] : null;
            }

            public DiContainer Owner { get; }
            public Type[] ContractTypes { get; }
            public Type ConcreteType { get; set; }
            public object Id { get; set; }
            public bool IsCached { get; set; }
            public Func<object> Create { get; set; }

            public void SetInstance(object instance)
            {
                _instance = instance;
                _hasInstance = true;
                ConcreteType = instance?.GetType() ?? ConcreteType;
            }

            /// <summary>
            /// Cached bindings create their instance on the first resolve and keep it.
            /// </summary>
            public object GetInstance()
            {
                if (_hasInstance) return _instance;
                var instance = Create != null ? Create() : Owner.Instantiate(ConcreteType);
                if (IsCached) SetInstance(instance);
                return instance;
            }
        }
    }

    public class ConcreteIdBinder
    {
        private readonly DiContainer.Binding _binding;

        internal ConcreteIdBinder(DiContainer.Binding binding)
        {
            _binding = binding;
        }

        public ConcreteIdBinder To<TConcrete>()
        {
            _binding.ConcreteType = typeof(TConcrete);
            return this;
        }

        public ConcreteIdBinder FromInstance(object instance)
        {
            _binding.SetInstance(instance);
            return this;
        }

        public ConcreteIdBinder WithId(object identifier)
        {
            _binding.Id = identifier;
            return this;
        }

        /// <summary>
        /// Each binding keeps its own instance, so there is no cache for a concrete id to share.
        /// </summary>
        public ConcreteIdBinder WithConcreteId(object concreteIdentifier) => this;

        public ConcreteIdBinder AsSingle() => AsCached();

        public ConcreteIdBinder AsCached()
        {
            _binding.IsCached = true;
            return this;
        }
    }
}
