/*
 * Three wrappers around a private event, for handlers with one, two or no arguments. Callers
 * subscribe and unsubscribe through methods and fire the event through Raise, which does nothing
 * while no handler is attached. Dispose drops every handler at once; new handlers can subscribe
 * afterwards.
 */
using System;
using System.CodeDom.Compiler;

namespace LibEvremex.Framework
{
    public class EventWrapper<T> : IDisposable
    {
        public delegate void EventHandler(T t);

        private event EventHandler Event;

        public void Subscribe(EventHandler handler)
        {
            // Adding the same handler twice makes it run twice per Raise; Unsubscribe removes one
            // occurrence.
            this.Event += handler;
        }

        public void Unsubscribe(EventHandler handler)
        {
            this.Event -= handler;
        }

        /// <summary>
        /// Handlers run synchronously in subscription order; an exception from one skips the rest
        /// and reaches the caller of Raise.
        /// </summary>
        public void Raise(T t)
        {
            this.Event?.Invoke(t);
        }

        /// <summary>
        /// Setting the event to null removes all handlers in one step rather than one by one.
        /// </summary>
        public void Dispose()
        {
            this.Event = null;
        }
    }

    public class EventWrapper<T, U> : IDisposable
    {
        public delegate void EventHandler(T t, U u);

        private event EventHandler Event;

        public void Subscribe(EventHandler handler)
        {
            this.Event += handler;
        }

        public void Unsubscribe(EventHandler handler)
        {
            this.Event -= handler;
        }

        public void Raise(T t, U u)
        {
            this.Event?.Invoke(t, u);
        }

        public void Dispose()
        {
            this.Event = null;
        }
    }

    public class EventWrapper : IDisposable
    {
        public delegate void EventHandler();

        private event EventHandler Event;

        public void Subscribe(EventHandler handler)
        {
            this.Event += handler;
        }

        public void Unsubscribe(EventHandler handler)
        {
            this.Event -= handler;
        }

        public void Raise()
        {
            this.Event?.Invoke();
        }

        public void Dispose()
        {
            this.Event = null;
        }
    }
}
