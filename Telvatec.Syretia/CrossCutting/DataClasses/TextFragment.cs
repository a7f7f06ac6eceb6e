namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A piece of a drawing text with its place, rotation and size.
    /// </summary>
    public class TextFragment
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Rotation { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public string Text { get; set; }
    }
}
