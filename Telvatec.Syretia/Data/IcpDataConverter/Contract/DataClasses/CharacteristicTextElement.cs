namespace Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses
{
    /// <summary>
    /// Text of a characteristic split into its parts.
    /// </summary>
    public class CharacteristicTextElement
    {
        public int Flags { get; set; }

        public string Text { get; set; }

        public string Value { get; set; }

        public string Fit { get; set; }

        public string Tolerance1 { get; set; }

        public string Tolerance2 { get; set; }

        public string AdditionalInfo { get; set; }
    }
}
