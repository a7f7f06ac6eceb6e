/*
 * Color helpers that pack channels into 32-bit values in ARGB or RGBA byte order, replace or scale
 * alpha, and alpha-blend two packed ARGB values into an opaque result.
 */
using System;
using System.Windows.Media;

namespace Telvatec.Syretia.Ui.ViewModels.Extensions
{
    public static class HelperExtensions
    {
        /// <summary>
        /// Convert a color to an ARGB uint compatible with the COLORREF representation of ARGB.
        /// </summary>
        /// <param name="color">The System.Windows.Media.Color value that will be converted.</param>
        /// <returns>The hexedecimal ARGB Windows native format of Color.</returns>
        public static uint ToArgb(this Color color)
        {
            // Packs the bytes from high to low as A, R, G, B; for example A=255, R=16, G=32, B=48
            // gives 0xFF102030.
            return (uint)(color.A << 24) | (uint)(color.R << 16) | (uint)(color.G << 8) | color.B;
        }

        public static Color SetTransparency(this Color color, byte alpha)
        {
            // Color is a struct, so this changes only the copy that was passed in; callers must
            // use the returned value.
            color.A = alpha;
            return color;
        }

        public static Color AddTransparency(this Color color, float alpha)
        {
            // Scales all four channels by alpha, so 0.5 turns A=200, R=100 into A=100, R=50.
            return Color.FromArgb((byte)(alpha * color.A), (byte)(alpha * color.R), (byte)(alpha * color.G), (byte)(alpha * color.B));
        }

        public static int ToRgba(this Color color)
        {
            return (color.R << 24) | (color.G << 16) | (color.B << 8) | color.A;
        }

        public static uint Blend(uint src, uint dst)
        {
            // 4278190080 equals 0xff000000, so this yields the source alpha byte divided by 255.
            float srcAlpha = (src & 0xff000000u) / 4278190080f;
            if (srcAlpha == 0)
                return dst;

            float dstAlpha = 1 - srcAlpha;
            float b = (src & 0xff) * srcAlpha + (dst & 0xff) * dstAlpha;
            src >>= 8;
            dst >>= 8;
            float g = (src & 0xff) * srcAlpha + (dst & 0xff) * dstAlpha;
            src >>= 8;
            dst >>= 8;
            float r = (src & 0xff) * srcAlpha + (dst & 0xff) * dstAlpha;
            // Each channel is truncated, not rounded, and the result is always fully opaque
            // whatever the destination alpha was.
            return (uint)b + ((uint)g << 8) + ((uint)r << 16) + 0xff000000u;
        }
    }
}
