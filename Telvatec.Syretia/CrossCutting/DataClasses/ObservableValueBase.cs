namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A settings value that knows whether it has changed since the last reset. The settings file
    /// handles all its values through this base class; each derived type also has a public static
    /// ValueType.
    /// </summary>
    public abstract class ObservableValueBase
    {
        /// <summary>
        /// True after a change since the last ResetChanged.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public abstract bool HasChanged { get; }

        /// <summary>
        /// Takes over the given value, as returned by GetValue of a value of the same type.
        /// </summary>
        public abstract void AddValue(object value);

        public abstract object GetValue();

        /// <summary>
        /// What has changed since the last reset, as a value of the same type, or null if nothing
        /// has.
        /// </summary>
        public abstract ObservableValueBase GetChanged();

        public abstract void ResetChanged();
    }
}
