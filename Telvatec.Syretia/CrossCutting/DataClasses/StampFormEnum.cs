namespace Telvatec.Syretia.CrossCutting.DataClasses
{
    /// <summary>
    /// Outline of a stamp.
    /// </summary>
    public enum StampFormEnum
    {
        VdaForm,
        CircleForm,
        TriangleForm,
        SquareForm,
        RhombusForm,
        HexagonForm,
        TriangleInCircleForm
    }
}
