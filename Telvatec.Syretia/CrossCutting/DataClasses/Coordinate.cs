namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// A drawing field, given by the labels of its row and column on the drawing border.
    /// </summary>
    public class Coordinate
    {
        public string Row { get; set; }

        public string Column { get; set; }
    }
}
