/*
 * Holds one settings value and marks it changed only when a different value is set; writing an
 * equal value raises nothing. The flag stays set until ResetChanged. AddValue goes through the
 * Value setter, so loading a value also raises OnValueChanged and sets the flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A value that tells its listeners when it changes and remembers that it has changed.
    /// </summary>
    public class ObservableValue<T> : ObservableValueBase
    {
        private T _value;
        private bool _hasChanged;

        /// <summary>
        /// Writes the field directly, so the start value neither raises the event nor counts as a
        /// change.
        /// </summary>
        public ObservableValue(T value)
        {
            _value = value;
        }

        public static Type ValueType => typeof(T);

        /// <summary>
        /// Raised with the new value when a different value is set.
        /// </summary>
        public event EventHandler<T> OnValueChanged;

        public T Value
        {
            get => _value;
            set
            {
                // Default comparer: null equals null, and for reference types without their own
                // Equals, equality is by reference.
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                // Set before listeners run, so a handler already sees HasChanged as true.
                _hasChanged = true;
                OnValueChanged?.Invoke(this, value);
            }
        }

        [JsonIgnore]
        public override bool HasChanged => _hasChanged;

        public static implicit operator T(ObservableValue<T> observableValue) => observableValue.Value;

        public override void AddValue(object value)
        {
            Value = (T)value;
        }

        public override object GetValue()
        {
            return Value;
        }

        public override ObservableValueBase GetChanged()
        {
            // Returns this rather than a copy, so later changes show in the returned value too.
            return _hasChanged ? this : null;
        }

        public override void ResetChanged()
        {
            _hasChanged = false;
        }

        public override string ToString()
        {
            return _value?.ToString();
        }
    }
}
