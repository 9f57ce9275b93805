using System;

namespace LibEvremex.Framework
{
    public class ObservableValue<T> : IDisposable
    {
        public delegate void Observer(in T value);

        private T _value;

        public ObservableValue() : this(default(T))
        {
        }

        /// <summary>
        /// Starts with the previous instance's observers, so both notify the same subscribers.
        /// </summary>
        public ObservableValue(ObservableValue<T> previous) : this(previous._value)
        {
            Event = previous.Event;
        }

        public ObservableValue(T initialValue)
        {
            Event = null;
            _value = initialValue;
        }

        private event Observer Event;

        public T GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Stores the value and hands it to every observer.
        /// </summary>
        public void Update(in T value)
        {
            _value = value;
            Event?.Invoke(in _value);
        }

        /// <summary>
        /// The observer is called at once with the value held now, then on each Update.
        /// </summary>
        public void Observe(in Observer observer)
        {
            Event += observer;
            observer(in _value);
        }

        public void RemoveObserver(in Observer observer)
        {
            Event -= observer;
        }

        /// <summary>
        /// Drops all observers; the held value is kept.
        /// </summary>
        public void Dispose()
        {
            Event = null;
        }
    }
}
