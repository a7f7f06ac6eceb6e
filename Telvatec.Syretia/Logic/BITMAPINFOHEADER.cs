/*
 * Mirrors the Windows GDI BITMAPINFOHEADER field order and types; a struct's default sequential
 * layout lets it marshal as that header.
 */
namespace Telvatec.Syretia.Logic
{
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }
}
