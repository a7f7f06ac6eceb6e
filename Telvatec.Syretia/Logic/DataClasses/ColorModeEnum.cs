namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// Colour mode of a raster conversion, handed to the PDF library as its colour-depth code. The
  /// import dialog picks the code by list position (1 full colour, 2 colour map, 3 grey scale,
  /// 4 monochrome).
  /// </summary>
  public enum ColorModeEnum
  {
    VG_TRUECOLOR = 1,
    VG_COLORMAP = 2,
  }
}
