using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A list in the settings. Its change is the items that are not among those it held at the last
    /// reset, so only added items are saved, and loading them adds them to the list.
    /// </summary>
    public class ObservableList<T> : ObservableValueBase
    {
        private List<T> _resetItems = new List<T>();

        public ObservableList()
        {
            Value = new List<T>();
        }

        public static Type ValueType => typeof(T);

        public List<T> Value { get; set; }

        [JsonIgnore]
        public override bool HasChanged => AddedItems().Any();

        public void Append(T item)
        {
            Value.Add(item);
        }

        public void Remove(T item)
        {
            Value.Remove(item);
        }

        /// <summary>
        /// Adds the given items that the list does not hold yet.
        /// </summary>
        public override void AddValue(object value)
        {
            foreach (var item in (IEnumerable<T>)value)
            {
                if (!Value.Contains(item))
                {
                    Value.Add(item);
                }
            }
        }

        public override object GetValue()
        {
            return Value;
        }

        public override ObservableValueBase GetChanged()
        {
            var added = AddedItems().ToList();
            return added.Any() ? new ObservableList<T> { Value = added } : null;
        }

        public override void ResetChanged()
        {
            _resetItems = Value.ToList();
        }

        private IEnumerable<T> AddedItems()
        {
            return Value.Where(item => !_resetItems.Contains(item));
        }
    }
}
