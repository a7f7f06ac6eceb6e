namespace Telvatec.Syretia.CrossCutting.DataClasses.Settings
{
    /// <summary>
    /// Conversions of settings values for the CAD layer.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// Name of the CAD kernel's drawing module for the render type.
        /// </summary>
        public static string ToModuleName(RenderTypeEnum renderType)
        {
            switch (renderType)
            {
                case RenderTypeEnum.ModuleOD:
                    return "WinGLES2";
                case RenderTypeEnum.ForceSoftwareRendering:
                    return "WinBitmap";
                case RenderTypeEnum.Dx11:
                case RenderTypeEnum.ModuleD3D:
                default:
                    return "WinDirectX";
            }
        }
    }
}
