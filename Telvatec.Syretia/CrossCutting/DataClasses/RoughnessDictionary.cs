namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A roughness text of the drawing and the text it is read as.
    /// </summary>
    public class RoughnessDictionary
    {
        public RoughnessDictionary(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
