// Small working replacement for StrangeIoC: signals (listeners run in the order added, each once).
using System;
using System.Collections.Generic;

namespace strange.extensions.signal.impl
{
    /// <summary>A signal without arguments.</summary>
    public class Signal
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action callback)
        {
            if (!listeners.Contains(callback))
                listeners.Add(callback);
        }

        public void RemoveListener(Action callback)
        {
            listeners.Remove(callback);
        }

        /// <summary>Calls every listener; the list is copied first, so listeners may add or remove.</summary>
        public void Dispatch()
        {
            foreach (Action listener in listeners.ToArray())
                listener();
        }
    }

    /// <summary>A signal with one argument.</summary>
    public class Signal<T>
    {
        private readonly List<Action<T>> listeners = new List<Action<T>>();

        public void AddListener(Action<T> callback)
        {
            if (!listeners.Contains(callback))
                listeners.Add(callback);
        }

        public void RemoveListener(Action<T> callback)
        {
            listeners.Remove(callback);
        }

        public void Dispatch(T arg)
        {
            foreach (Action<T> listener in listeners.ToArray())
                listener(arg);
        }
    }

    /// <summary>A signal with two arguments.</summary>
    public class Signal<T, U>
    {
        private readonly List<Action<T, U>> listeners = new List<Action<T, U>>();

        public void AddListener(Action<T, U> callback)
        {
            if (!listeners.Contains(callback))
                listeners.Add(callback);
        }

        public void RemoveListener(Action<T, U> callback)
        {
            listeners.Remove(callback);
        }

        public void Dispatch(T arg1, U arg2)
        {
            foreach (Action<T, U> listener in listeners.ToArray())
                listener(arg1, arg2);
        }
    }
}
