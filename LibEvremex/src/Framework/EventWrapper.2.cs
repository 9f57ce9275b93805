/*
 * Hides a private event behind Subscribe, Unsubscribe and Raise, in versions with one argument,
 * two arguments or none. Outside code attaches handlers and fires the event through these methods
 * and never touches the delegate directly.
 */
namespace LibEvremex.Framework
{
    using System;

    public class EventWrapper<T> : IDisposable
    {
        private event EventHandler Event;

        public void Subscribe(EventHandler handler)
        {
            this.Event += handler;
        }

        public void Unsubscribe(EventHandler handler)
        {
            this.Event -= handler;
        }

        public void Raise(T t)
        {
            // With no subscribers the null-conditional invoke does nothing. Handlers run
            // synchronously in subscription order, and an exception from one stops the rest.
            this.Event?.Invoke(t);
        }

        public void Dispose()
        {
            // Clearing the delegate detaches every handler at once; the wrapper stays usable, and
            // later Subscribe calls work again.
            this.Event = null;
        }

        /// <summary>
        /// Handlers must match this nested delegate type, not System.EventHandler.
        /// </summary>
        public delegate void EventHandler(T t);
    }

    public class EventWrapper<T, U> : IDisposable
    {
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

        public delegate void EventHandler(T t, U u);
    }

    public class EventWrapper : IDisposable
    {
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

        public delegate void EventHandler();
    }
}
