/*
 * Holds a value together with an observer event that a new instance can take over from a previous
 * one.
 */
namespace LibEvremex.Framework
{
    using System;

    public class ObservableValue<T> : IDisposable
    {
        private event Observer Event;

        private T _value;

        public ObservableValue()
            : this(default(T))
        {
        }

        /// <summary>
        /// Chains previous event handler to this instance, allowing the preservation of observers.
        /// </summary>
        public ObservableValue(ObservableValue<T> previous)
            : this(previous._value)
        {
            // Copies the delegate reference, so the new instance starts with the same observers.
            // Delegates are immutable, so later adds or removes on either instance do not affect
            // the other.
            this.Event = previous.Event;
        }

        public ObservableValue(T initialValue)
        {
            this.Event = null;
            this._value = initialValue;
        }

        public void RemoveObserver(in Observer observer)
        {
            this.Event -= observer;
        }

        public void Dispose()
        {
            this.Event = null;
        }

        public delegate void Observer(in T value);
    }
}
