using System.Runtime.InteropServices;

namespace Telvatec.Syretia.Logic
{
  /// <summary>
  /// Page extents as the PDF library fills them: lower-left and upper-right corner. The library
  /// gives points; FlySdkWrapper.PdfGetPageSize turns them into millimetres.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct PdfExtents
  {
    public double llX;
    public double llY;
    public double urX;
    public double urY;
  }
}
