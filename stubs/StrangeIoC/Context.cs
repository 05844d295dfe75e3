// Small working replacement for StrangeIoC: the context that holds the injection binder.
using strange.extensions.injector.api;
using strange.extensions.injector.impl;

namespace strange.extensions.context.api
{
    public interface IContext
    {
        IInjectionBinder injectionBinder { get; }
    }
}

namespace strange.extensions.context.impl
{
    using strange.extensions.context.api;

    public class Context : IContext
    {
        /// <summary>The current context (the one made last); views and modules use it.</summary>
        public static IContext firstContext;

        private readonly IInjectionBinder binder = new InjectionBinder();

        public Context()
        {
            firstContext = this;
        }

        public IInjectionBinder injectionBinder
        {
            get { return binder; }
        }
    }
}
