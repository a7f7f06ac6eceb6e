namespace Telvatec.Syretia.Logic.ToleranceTableService.Contract
{
    /// <summary>
    /// The kind of characteristic a tolerance table is made for. Length and LengthMeasurements,
    /// Shape and Roundness name the same group.
    /// </summary>
    public enum ToleranceTableGroup
    {
        Length = 0,
        LengthMeasurements = Length,
        Shape = 1,
        Roundness = Shape,
        Angle = 2,
        CircularRunout = 3,
        UncertainSteepnessTable = 4,
        ProfileLengthTolerance = 5
    }
}
