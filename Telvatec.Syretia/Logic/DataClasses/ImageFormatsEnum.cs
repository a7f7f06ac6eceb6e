namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// Raster formats of the PDF library; the value is handed to the library as its format code.
  /// </summary>
  public enum ImageFormatsEnum
  {
    GIF,
    BMP,
    JPEG,
    PNG,
    TIFF,
  }
}
