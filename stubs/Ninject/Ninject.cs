// Stand-in for the Ninject dependency injection container (not served by NuGet here): only what the suite calls.
// Bindings, singleton scope, property values, constructor injection, implicit self-binding of concrete classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Extensions.Xml;
using Ninject.Modules;

namespace Ninject
{
    public class NinjectSettings
    {
        public bool LoadExtensions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public interface IKernel : IServiceProvider
    {
        BindingSyntax<T> Bind<T>();

        void Load(string path);

        T Get<T>();

        object Get(Type service);
    }

    public class Binding
    {
        internal Type Implementation { get; set; }

        internal bool Singleton { get; set; }

        internal object Instance { get; set; }

        internal Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    public class BindingSyntax<T> : Binding
    {
        public BindingSyntax<T> To<TImplementation>() where TImplementation : T
        {
            Implementation = typeof(TImplementation);
            return this;
        }

        public BindingSyntax<T> InSingletonScope()
        {
            Singleton = true;
            return this;
        }

        public BindingSyntax<T> WithPropertyValue(string name, object value)
        {
            Properties[name] = value;
            return this;
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly INinjectModule[] _modules;

        /// <summary>
        /// The settings are ignored and the modules are not loaded here; Ninject's kernel loads the
        /// given modules when it is constructed, and with LoadExtensions it also loads extensions.
        /// </summary>
        public StandardKernel(NinjectSettings settings, params INinjectModule[] modules)
        {
            _modules = modules;
        }

        public BindingSyntax<T> Bind<T>()
        {
            var binding = new BindingSyntax<T>();
            // In this stub, a second Bind for the same type replaces the first; Ninject keeps
            // both, and Get then throws because more than one binding matches.
            _bindings[typeof(T)] = binding;
            return binding;
        }

        internal void Bind(Type service, Binding binding) => _bindings[service] = binding;

        public void Load(string path)
        {
            var module = _modules.OfType<XmlExtensionModule>().FirstOrDefault()
                ?? throw new NotSupportedException("Loading " + path + " needs the XmlExtensionModule.");
            module.Load(this, path);
        }

        public T Get<T>() => (T)Get(typeof(T));

        public object GetService(Type serviceType) => Get(serviceType);

        public object Get(Type service)
        {
            if (service == typeof(IKernel) || service == typeof(IServiceProvider))
            {
                return this;
            }

            if (!_bindings.TryGetValue(service, out var binding))
            {
                if (!IsSelfBindable(service))
                {
                    throw new ActivationException("No binding for " + service.FullName);
                }

                return Create(service);
            }

            if (binding.Instance != null)
            {
                return binding.Instance;
            }

            var instance = Create(binding.Implementation ?? service);
            foreach (var property in binding.Properties)
            {
                var info = instance.GetType().GetProperty(property.Key)
                    ?? throw new ActivationException($"{instance.GetType().FullName} has no property {property.Key}");
                info.SetValue(instance, property.Value);
            }

            if (binding.Singleton)
            {
                binding.Instance = instance;
            }

            return instance;
        }

        private object Create(Type type)
        {
            // The Inject attribute is ignored here, and the constructor with the most resolvable
            // parameters is chosen. Ninject prefers a constructor marked with Inject and also
            // injects properties marked with it.
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault() ?? throw new ActivationException("No constructor of " + type.FullName + " can be resolved");
            return constructor.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        private bool CanResolve(Type type) => type == typeof(IKernel) || _bindings.ContainsKey(type) || IsSelfBindable(type);

        private static bool IsSelfBindable(Type type) => type.IsClass && !type.IsAbstract && type != typeof(string);
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule
    {
    }
}

namespace Ninject.Extensions.Xml
{
    using System.Xml.Linq;

    /// <summary>
    /// Loads bindings from an XML module file: &lt;module&gt;&lt;bind service="type" to="type" scope="singleton"/&gt;&lt;/module&gt;.
    /// </summary>
    public class XmlExtensionModule : INinjectModule
    {
        internal void Load(StandardKernel kernel, string path)
        {
            foreach (var bind in XDocument.Load(path).Descendants("bind"))
            {
                kernel.Bind(Type.GetType((string)bind.Attribute("service"), true), new Binding
                {
                    Implementation = Type.GetType((string)bind.Attribute("to"), true),
                    Singleton = (string)bind.Attribute("scope") == "singleton"
                });
            }
        }
    }
}
