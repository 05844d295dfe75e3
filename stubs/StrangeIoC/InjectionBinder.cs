// Small working replacement for StrangeIoC: an injection binder of shared instances.
using System;
using System.Collections.Generic;
using System.Reflection;
using strange.extensions.injector.api;

namespace strange.extensions.injector.api
{
    public interface IInjectionBinder
    {
        void Bind<T>();
        void Unbind<T>();
        T GetInstance<T>();
        void Inject(object target);
    }
}

namespace strange.extensions.injector.impl
{
    /// <summary>
    /// Each bound type is one shared instance, made on first need by its parameterless constructor
    /// and then injected itself.
    /// </summary>
    public class InjectionBinder : IInjectionBinder
    {
        // Bound types; the value stays null until the instance is first needed.
        private readonly Dictionary<Type, object> bindings = new Dictionary<Type, object>();

        /// <summary>Binds T; binding again starts a fresh instance.</summary>
        public void Bind<T>()
        {
            bindings[typeof(T)] = null;
        }

        public void Unbind<T>()
        {
            bindings.Remove(typeof(T));
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        public object GetInstance(Type t)
        {
            object instance;
            if (!bindings.TryGetValue(t, out instance))
                throw new InvalidOperationException("No binding for " + t.FullName);
            if (instance == null)
            {
                instance = Activator.CreateInstance(t);
                bindings[t] = instance;
                Inject(instance);
            }
            return instance;
        }

        /// <summary>Fills every public [Inject] property of target, inherited ones included.</summary>
        public void Inject(object target)
        {
            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite && property.IsDefined(typeof(InjectAttribute), true))
                    property.SetValue(target, GetInstance(property.PropertyType));
            }
        }
    }
}
