namespace Telvatec.Syretia.CrossCutting.DataModel.Enums
{
    /// <summary>
    /// Group of a characteristic class. Stored as integer, so new groups are appended.
    /// </summary>
    public enum ClassGroup
    {
        None,
        Length,
        Angle,
        Radius,
        Chamfer,
        Roundness,
        Roughness,
        GeometricPath,
        GeometricDimensioningTolerancing,
        Position,
        BasicDimension,
        GeneralDimension,
        ControlDimension,
        AuxiliaryDimension,
        DimensionalTitleBlock,
        WeldingSymbols,
        WeldingProperties,
        MarkedBlankValue,
        TorqueWrench,
        Text,
        Bore,
        Shaft,
        DatumClass,
        FeatureControlFrameClass
    }
}
