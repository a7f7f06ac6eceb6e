/*
 * Exposes a native document conversion library as static methods over P/Invoke; several turn a
 * nonzero native status into a FlySdkException, others return the raw value or map it to a bool or
 * default extents. Render settings such as image scaling, pixel size, color depth, DPI and
 * rotation are set by separate native calls, so the PDF render methods set them just before a
 * conversion and reverse scaling and rotation right after. Layer selections reach the library as a
 * VgPsLayerInfo block that AllocLayerStruct copies into CoTaskMem memory, which the caller frees
 * after its native call. PdfGetPageSize reports extents in millimetres, which PdfConvert2Image
 * turns into a pixel size at the requested DPI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Telvatec.Syretia.Logic.DataClasses;

namespace Telvatec.Syretia.Logic
{
  public class FlySdkWrapper
  {
    private const int SdkLicenseKey = 0;

    #region DLL Imports

    /// <summary>
    /// Functions with Uni in their name take paths as UTF-16 (LPWStr), the others as ANSI (LPStr),
    /// so only the Uni variants carry paths with characters outside the system ANSI code page.
    /// </summary>
    [DllImport("vgpsflow.Dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPsConvert([MarshalAs(UnmanagedType.LPStr)] string inF, [MarshalAs(UnmanagedType.LPStr)] string outF, int Format, IntPtr CBFunc);
    [DllImport("vgpsflow.Dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPsBitmapConvert([MarshalAs(UnmanagedType.LPStr)] string inF, [MarshalAs(UnmanagedType.LPStr)] string outF, int Format, IntPtr CBFunc);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern void VgPsLoadOptions(int app, [MarshalAs(UnmanagedType.LPStr)] string filename);
    /// <summary>
    /// Public and bound through EntryPoint to a native export with a different name, so callers
    /// reach it without a wrapper.
    /// </summary>
    [DllImport("vgflow.dll", EntryPoint = "ViEwSetMessageFile", CallingConvention = CallingConvention.StdCall)]
    public static extern void SetMessageFile([MarshalAs(UnmanagedType.LPStr)] string filename);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPsGetNoPages();
    [DllImport("vgpsflow.Dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPsUniLoad([MarshalAs(UnmanagedType.LPWStr)] string inF);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPsSavePageAs([MarshalAs(UnmanagedType.LPStr)] string outF, int Format, int Pageno);
    [DllImport("vgflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgSetFontPath([MarshalAs(UnmanagedType.LPStr)] string fname);
    [DllImport("vgpsflow.Dll", CallingConvention = CallingConvention.StdCall)]
    private static extern void VgPsSetLicense(int license);
    [DllImport("vgflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgSetImageScale(bool isScale);
    [DllImport("vgflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgSetImagePixWorH(int width, int height);
    [DllImport("vgflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgSetColorMode(int mode);
    [DllImport("vgflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgRotate(int rotation);
    [DllImport("vgflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgSetColorDepth(int colorDepth);
    [DllImport("vgflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgSetDPI(int dpi);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfUniNoPages([MarshalAs(UnmanagedType.LPWStr)] string inF);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern void VgPdfUniGetLayerInfoOnPage([MarshalAs(UnmanagedType.LPWStr)] string inF, int pageNumber, IntPtr layerPointer);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfConvertPage2Image([MarshalAs(UnmanagedType.LPStr)] string inF, [MarshalAs(UnmanagedType.LPStr)] string outF, int format, int pageNumber, IntPtr callback, IntPtr layerInfo);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfUniConvertPage2Image([MarshalAs(UnmanagedType.LPWStr)] string inF, [MarshalAs(UnmanagedType.LPWStr)] string outF, int format, int pageNumber, IntPtr callback, IntPtr layerInfo);
    /// <summary>
    /// Fills the header and a pointer to a native pixel buffer by ref; PdfConvertPage2DIB hands
    /// that buffer back through VgPdfDeleteImageDIB once it has copied it.
    /// </summary>
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfUniConvertPage2DIB([MarshalAs(UnmanagedType.LPWStr)] string inF, int Pageno, IntPtr layerPointer, ref BITMAPINFOHEADER headerPointer, ref IntPtr imageData, IntPtr callback);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfUniEncryptConvertPage2Vector([MarshalAs(UnmanagedType.LPWStr)] string inF, [MarshalAs(UnmanagedType.LPWStr)] string outF, int Format, int pageNumber, IntPtr layerPointer,[MarshalAs(UnmanagedType.LPStr)] string password);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern void VgPdfDeleteImageDIB(IntPtr imageData);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfUniGetPageSize([MarshalAs(UnmanagedType.LPWStr)] string inF, int pageNo, IntPtr extent, int useCropBox);
    [DllImport("vgflow.dll", EntryPoint = "VgSetPasswdPDF", CallingConvention = CallingConvention.StdCall)]
    public static extern void SetPasswordPDF([MarshalAs(UnmanagedType.LPStr)] string password);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfUniEncrypted([MarshalAs(UnmanagedType.LPWStr)] string inFile);
    [DllImport("vgpsflow.dll", CallingConvention = CallingConvention.StdCall)]
    private static extern int VgPdfUniCheckEncryption([MarshalAs(UnmanagedType.LPWStr)] string inFile,[MarshalAs(UnmanagedType.LPStr)] string password);
    #endregion

    #region Wrapper Methods

    /// <summary>
    /// A nonzero native status means failure and becomes a FlySdkException; no callback is
    /// supplied.
    /// </summary>
    public static void Convert(string inF, string outF, OutputFormatsEnum Format)
    {
      if(VgPsConvert(inF, outF, (int) Format, IntPtr.Zero) != 0)
      {
        throw new FlySdkException("Convert-Function Error. Check Parameters");
      }
    }

    public static void ImageConvert(string inF, string outF, ImageFormatsEnum Format)
    {
      if(VgPsBitmapConvert(inF, outF, (int) Format, IntPtr.Zero) != 0)
      {
        throw new FlySdkException("ImageConvert-Function Error. Check Parameters");
      }
    }

    /// <summary>
    /// The native function returns nothing, so only an exception from the call itself, such as a
    /// missing DLL, becomes a FlySdkException.
    /// </summary>
    public static void LoadOptions(int app, string filename)
    {
      try
      {
        VgPsLoadOptions(app, filename);
      }
      catch
      {
        throw new FlySdkException("LoadOptions-Function Error. Check Parameters");
      }
    }

    public static int GetNoPages()
    {
      return VgPsGetNoPages();
    }

    /// <summary>
    /// Returns the native status as is and does not throw on a failure code, so callers must check
    /// the value.
    /// </summary>
    public static int Load(string inF)
    {
      return VgPsUniLoad(inF);
    }

    public static int SavePageAs(string outF, OutputFormatsEnum Format, int Pageno)
    {
      return VgPsSavePageAs(outF, (int) Format, Pageno);
    }

    /// <summary>
    /// The native return value is discarded; only an exception raised by the call becomes a
    /// FlySdkException.
    /// </summary>
    public static void SetFontPath(string fName)
    {
      try
      {
        VgSetFontPath(fName);
      }
      catch
      {
        throw new FlySdkException("VgSetFontPath Error. Check Parameters");
      }
    }

    public static void Unlock()
    {
      VgPsSetLicense(SdkLicenseKey);
    }

    public static int PdfNoPages(string inF)
    {
      return VgPdfUniNoPages(inF);
    }

    /// <summary>
    /// Allocates room for one VgPsLayerInfo, lets the native call fill it for the page, copies it
    /// back into managed memory and frees the block before reading names; any exception is replaced
    /// by a FlySdkException with a fixed message.
    /// </summary>
    public static IList<string> PdfGetLayerInfoOnPage(string inF, int pageNumber)
    {
      try
      {
        var pLayerInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VgPsLayerInfo)));
        VgPdfUniGetLayerInfoOnPage(inF, pageNumber, pLayerInfo);
        var layerInfo = (VgPsLayerInfo)Marshal.PtrToStructure(pLayerInfo, typeof(VgPsLayerInfo));
        Marshal.FreeCoTaskMem(pLayerInfo);
        // Only the first nol of the 1024 slots are used; with nol 3 the list holds the names from
        // slots 0 to 2.
        return layerInfo.names.Take(layerInfo.nol).Select(e=>(string)e).ToList();
      }
      catch
      {
        throw new FlySdkException("PDFGetLayerInfoOnPage-Function Error");
      }
    }

    /// <summary>
    /// Renders one PDF page to an image file at the given DPI, color mode, rotation and layer set,
    /// sizing the output from the page extents when they are usable.
    /// </summary>
    public static void PdfConvert2Image(string inF, string outF, int pageNumber, IList<string> layers, int dpi, ColorModeEnum colorMode, int pageRotation)
    {
      try
      {
        var extents = PdfGetPageSize(inF, pageNumber);
        var mmWidth = (float)(extents.urX - extents.llX);
        var mmHeight = (float)(extents.urY - extents.llY);
        var pLayerInfo = AllocLayerStruct(layers);

        // A failed size lookup returns default-constructed extents; when width or height is not
        // positive, or implausibly large, pixel sizing is skipped and only the DPI setting
        // applies.
        if(mmWidth > 0.0 && mmWidth < 1000000 && mmHeight > 0.0 && mmHeight < 1000000)
        {
          // Millimetres to pixels: an A4 width of 210 mm at 300 DPI gives 300 × 210 / 25.4 ≈
          // 2480.3, rounded to 2480; the 297 mm height gives 3508.
          var width = (int) Math.Round(dpi * mmWidth / 25.4f);
          var height = (int) Math.Round(dpi * mmHeight / 25.4f);
          VgSetImageScale(true);
          VgSetImagePixWorH(width, height);
        }

        VgSetColorDepth((int)colorMode);
        VgSetDPI(dpi);
        // Set only around this conversion; the call below with the negated angle follows it.
        VgRotate(pageRotation);

        // The reversing calls run before the status check, so they also run when the conversion
        // reports a failure code.
        var result = VgPdfUniConvertPage2Image(inF, outF, 13, pageNumber, IntPtr.Zero, pLayerInfo);
        VgRotate(-pageRotation);
        VgSetImageScale(false);
        Marshal.FreeCoTaskMem(pLayerInfo);

        if(result != 0)
        {
          // Thrown inside the try, so the catch below wraps it again and callers see its text
          // nested in the outer message.
          throw new FlySdkException($"Conversion to image failed: Error={result}");
        }
      }
      catch(Exception ex)
      {
        throw new FlySdkException($"Conversion to image failed: {ex}");
      }
    }

    /// <summary>
    /// Maps the five named formats to GDI+ ImageFormat values; any other value falls back to Png.
    /// </summary>
    private static ImageFormat ConvertToImageFormat(ImageFormatsEnum format)
    {
      switch(format)
      {
        case ImageFormatsEnum.GIF:
          return ImageFormat.Gif;
        case ImageFormatsEnum.BMP:
          return ImageFormat.Bmp;
        case ImageFormatsEnum.JPEG:
          return ImageFormat.Jpeg;
        case ImageFormatsEnum.PNG:
          return ImageFormat.Png;
        case ImageFormatsEnum.TIFF:
          return ImageFormat.Tiff;
      }

      return ImageFormat.Png;
    }

    /// <summary>
    /// Returns a pointer to a VgPsLayerInfo in CoTaskMem memory that the caller must free with
    /// Marshal.FreeCoTaskMem; a null list returns IntPtr.Zero and allocates nothing, and more than
    /// 1024 names throws on the names array.
    /// </summary>
    private static IntPtr AllocLayerStruct(IList<string> layers)
    {
      if(layers == null)
      {
        return IntPtr.Zero;
      }
      else
      {
        var pLayerInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VgPsLayerInfo)));
        var layerInfo = new VgPsLayerInfo();
        // Init must run first, since names starts out null in a new struct.
        layerInfo.Init();
        layerInfo.nol = layers.Count;

        for(var i = 0; i < layers.Count; ++i)
        {
          layerInfo.names[i] = layers[i];
        }

        Marshal.StructureToPtr(layerInfo, pLayerInfo, true);
        return pLayerInfo;
      }
    }

    /// <summary>
    /// Renders a page to an in-memory 24-bit bitmap of the requested pixel size; unlike
    /// PdfConvert2Image it sets no DPI or color depth.
    /// </summary>
    public static Bitmap PdfConvertPage2DIB(string inF, int pageNumber, IList<string> layers, int pixelWidth, int pixelHeight, int pageRotation)
    {
      BITMAPINFOHEADER header = new();
      IntPtr imageDataPointer = new();
      var pLayerInfo = AllocLayerStruct(layers);

      VgSetImageScale(true);
      VgSetImagePixWorH(pixelWidth, pixelHeight);
      VgRotate(pageRotation);
      var result = VgPdfUniConvertPage2DIB(inF, pageNumber, pLayerInfo, ref header, ref imageDataPointer, IntPtr.Zero);
      VgRotate(-pageRotation);
      VgSetImageScale(false);
      Marshal.FreeCoTaskMem(pLayerInfo);

      if(result != 0)
      {
        throw new FlySdkException($"PDFConvertPage2DIB-Function Error ({result})");
      }
      else
      {
        try
        {
          // A DIB height may be negative for top-down rows, so absolute values give the real size.
          var h = Math.Abs(header.biHeight);
          var w = Math.Abs(header.biWidth);
          // biSizeImage covers padded rows, so its excess over w*h*3 divided by h is the per-row
          // padding: w=101, h=10 gives 303-byte rows padded to 304, biSizeImage 3040, padding
          // (3040-3030)/10 = 1 and a stride of 304. A zero height makes this division throw, which
          // the catch turns into a FlySdkException.
          var padding = (int)(header.biSizeImage - (w * h * 3)) / h;
          // The inner Bitmap only wraps the native buffer, so the outer Bitmap copies the pixels
          // before VgPdfDeleteImageDIB releases that buffer.
          var bitmap = new Bitmap(new Bitmap(w, h, (w * 3) + padding, PixelFormat.Format24bppRgb, imageDataPointer));
          VgPdfDeleteImageDIB(imageDataPointer);
          return bitmap;
        }
        catch(Exception ex)
        {
          throw new FlySdkException($"Error in PDF to raster conversion: {ex}");
        }
      }
    }
    
    /// <summary>
    /// Rotation order is the reverse of the raster methods: negated angle before the conversion,
    /// the angle itself after.
    /// </summary>
    public static void PdfConvertPageWithLayers(string inF, string outF, OutputFormatsEnum format, int pageNumber, IList<string> layers, int pageRotation, string password="")
    {
      var pLayerInfo = AllocLayerStruct(layers);
      VgRotate(-pageRotation);
      var result = VgPdfUniEncryptConvertPage2Vector(inF, outF, (int)format, pageNumber, pLayerInfo,password);
      VgRotate(pageRotation);
      Marshal.FreeCoTaskMem(pLayerInfo);

      if(result != 0)
      {
        throw new FlySdkException("VgPdfConvertPage - Function Error.Check Parameters");
      }
    }

    /// <summary>
    /// Asks for the page box, or the crop box when cropBox is true, and converts it from points to
    /// millimetres; on a nonzero status it returns default-constructed extents instead of throwing.
    /// </summary>
    public static PdfExtents PdfGetPageSize(string inFilename, int pageNumber, bool cropBox = false)
    {
      var pExtents = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(PdfExtents)));

      if(VgPdfUniGetPageSize(inFilename, pageNumber, pExtents, cropBox ? 1 : 0) != 0)
      {
        Marshal.FreeCoTaskMem(pExtents);
        return new PdfExtents();
      }
      else
      {
        var extents = (PdfExtents) Marshal.PtrToStructure(pExtents, typeof(PdfExtents));
        Marshal.FreeCoTaskMem(pExtents);

        // 25.4 / 72 ≈ 0.3528 mm per point, so a 595-point page width becomes about 209.9 mm.
        const double f = 1.0 / 72.0 * 25.4; // points to mm

        extents.llX *= f;
        extents.llY *= f;
        extents.urX *= f;
        extents.urY *= f;

        return extents;
      }
    }

    public static bool IsPdfEncrypted(string filename)
    {
      // Any nonzero native result counts as encrypted.
      return VgPdfUniEncrypted(filename) != 0;
    }

    public static bool IsPdfPasswordCorrect(string filename, string password)
    {
      return VgPdfUniCheckEncryption(filename, password) != 0;
    }
    #endregion

  }

  /// <summary>
  /// Mirrors the native layer block: a 32-bit count followed by 1024 inline ANSI string slots in
  /// sequential layout.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
  public struct VgPsLayerInfo
  {
    public Int32 nol;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
    public StringSizeConst1024AsString[] names;

    public void Init()
    {
      this.names = new StringSizeConst1024AsString[1024];
    }

    /// <summary>
    /// One inline ANSI string slot of 512 characters including the terminating null, converted to
    /// and from string implicitly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct StringSizeConst1024AsString
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
      private string Value;
      public static implicit operator string(StringSizeConst1024AsString source)
      {
        return source.Value;
      }

      public static implicit operator StringSizeConst1024AsString(string source)
      {
        // A 512-character ByValTStr keeps at most 511 characters plus the terminator, so longer
        // input is refused; a null source throws on Length.
        if(source.Length >= 512) throw new System.Exception("String too large for field: " + source);
        return new StringSizeConst1024AsString { Value = source };
      }
    }
  }

  /// <summary>
  /// Carries only a message; wrapped exceptions appear as text, never as InnerException.
  /// </summary>
  public class FlySdkException : Exception
  {
    public FlySdkException(string message) : base(message) { }
  }
}
