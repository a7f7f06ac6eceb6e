namespace Telvatec.Syretia.Logic.DataClasses
{
  /// <summary>
  /// Vector formats of the PDF library; the value is handed to the library as its format code.
  /// </summary>
  public enum OutputFormatsEnum
  {
    DXF,
  }
}
