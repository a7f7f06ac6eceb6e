/*
 * Maps CAD stamps from model coordinates into pixel coordinates of a raster image of the drawing.
 * Each stamp is stored under its handle in a dictionary the caller supplies, together with a
 * pixels-per-model-unit scale. PopulateCadStampDictionary reads the viewer extent from the CAD
 * command for the document version and swaps the raster sides for quarter-turn views.
 * CalcAdjustedArea then fits a model window to the raster aspect ratio with a small margin. Each
 * referenced stamp is matched by handle, mapped into that window and rotated to the view angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Logic.CadCommands.Contract;

namespace Telvatec.Syretia.Logic.Exporter.Extensions
{
    public static class CadStampExtensions
    {
        /// <summary>
        /// Existing entries in cadStamps are kept unless a referenced stamp has the same handle, in
        /// which case the new entry overwrites them.
        /// </summary>
        public static void PopulateCadStampDictionary(this object caller, DocumentVersion documentVersion,
            IEnumerable<ReferencedCadStamp> referencedCadStamps, ICadCommandsScoper cadCommandsScoper,
            Dictionary<string, Tuple<CadStamp, double>> cadStamps, uint rasterWidth,
            uint rasterHeight)
        {
            var cadCommand = cadCommandsScoper.Get(documentVersion);

            var extent = new ParamsModelExtent();
            // If reading the extent throws, extent keeps the values of a new ParamsModelExtent and
            // the raster sides stay unswapped. The dimension check below then decides whether
            // positions are computed.
            try
            {
                extent = cadCommand.ViewerModelExtents();

                // A view turned by 90 or 270 degrees shows the model on its side, so width and
                // height are swapped before fitting. The comparison is exact, so only those
                // precise angles trigger the swap.
                if (extent.RotationAngle == 90.0 || extent.RotationAngle == 270.0)
                {
                    var tmp = rasterHeight;
                    rasterHeight = rasterWidth;
                    rasterWidth = tmp;
                }
            }
            catch
            {
                // ignore
            }

            // Zero raster sides or an empty extent would make the divisions below meaningless. In
            // that case every matched stamp gets zero points and a scale of 0.
            var dimensionsValid = rasterWidth != 0 && rasterHeight != 0 && extent.MaxX - extent.MinX > 0 &&
                                  extent.MaxY - extent.MinY > 0;

            var newMin = new Point3D(0, 0, 0);
            var newMax = new Point3D(0, 0, 0);

            if (dimensionsValid)
            {
                CalcAdjustedArea(rasterWidth, rasterHeight, extent, out newMin, out newMax);
            }

            var cadStampsResults = cadCommand.GetCadStamps();

            foreach (var referencedCadStamp in referencedCadStamps)
            {
                if (referencedCadStamp == null)
                {
                    continue;
                }

                var pixelsPerModelUnit = 0.0;

                var handle = referencedCadStamp.Handle;
                if (string.IsNullOrWhiteSpace(handle))
                {
                    continue;
                }

                // string.Equals compares ordinally and case-sensitively. The first reported stamp
                // with the handle is used, and references without a match are skipped.
                var cadStamp = cadStampsResults.FirstOrDefault(s => s.Handle.Equals(handle));

                if (cadStamp == null)
                {
                    continue;
                }

                if (dimensionsValid)
                {
                    var center = cadStamp.Center;
                    var destination = cadStamp.Destination;

                    // Model X maps linearly onto 0..rasterWidth, and Y is flipped because raster
                    // rows grow downward. With a window of X -5.2..15.2 and a width of 200, X = 5
                    // gives (10.2 / 20.4) * 200 = 100.
                    center.X = (center.X - newMin.X) / (newMax.X - newMin.X) * rasterWidth;
                    center.Y = rasterHeight - (center.Y - newMin.Y) / (newMax.Y - newMin.Y) * rasterHeight;
                    center.Z = 0;

                    destination.X = (destination.X - newMin.X) / (newMax.X - newMin.X) * rasterWidth;
                    destination.Y = rasterHeight - (destination.Y - newMin.Y) / (newMax.Y - newMin.Y) * rasterHeight;
                    destination.Z = 0;

                    // Pixels per model unit.
                    pixelsPerModelUnit = rasterWidth / (newMax.X - newMin.X);


                    // At exactly 90 degrees, (x, y) becomes (rasterHeight - y, x). At 270 it
                    // becomes (y, rasterWidth - x), and at 180 both axes are mirrored. These use
                    // the already swapped sides, and any other angle stays unrotated.
                    switch (extent.RotationAngle)
                    {
                        case 90.0:
                        {
                            var tmp = center.X;
                            center.X = rasterHeight - center.Y;
                            center.Y = tmp;

                            tmp = destination.X;
                            destination.X = rasterHeight - destination.Y;
                            destination.Y = tmp;

                            break;
                        }
                        case 180.0:
                            center.X = rasterWidth - center.X;
                            center.Y = rasterHeight - center.Y;

                            destination.X = rasterWidth - destination.X;
                            destination.Y = rasterHeight - destination.Y;

                            break;
                        case 270.0:
                        {
                            var tmp = center.X;
                            center.X = center.Y;
                            center.Y = rasterWidth - tmp;

                            tmp = destination.X;
                            destination.X = destination.Y;
                            destination.Y = rasterWidth - tmp;

                            break;
                        }
                    }
                }
                else
                {
                    cadStamp.Center = new Point3D(0, 0, 0);
                    cadStamp.Destination = new Point3D(0, 0, 0);
                }

                cadStamps[handle] = new Tuple<CadStamp, double>(cadStamp, pixelsPerModelUnit);
            }
        }

        /// <summary>
        /// Widens the narrower axis around the extent center to the raster aspect ratio, then adds
        /// a 1 percent margin on each side of every axis. For a 200 x 100 raster (ratio 2) and a
        /// model of 0..10 on both axes (ratio 1), X widens to -5..15. The margins of 0.2 and 0.1
        /// then give newMin (-5.2, -0.1) and newMax (15.2, 10.1).
        /// </summary>
        private static void CalcAdjustedArea(uint rasterWidth, uint rasterHeight, ParamsModelExtent extent,
            out Point3D newMin, out Point3D newMax)
        {
            var max = new Point3D(extent.MaxX, extent.MaxY, extent.MaxZ);
            var min = new Point3D(extent.MinX, extent.MinY, extent.MinZ);

            var extentCenter = new Point3D(0.5 * (max.X + min.X), 0.5 * (max.Y + min.Y), 0.5 * (max.Z + min.Z));
            var rasterAspectratio = (double)rasterWidth / rasterHeight;
            var modelAspectRatio = (max.X - min.X) / (max.Y - min.Y);

            if (rasterAspectratio > modelAspectRatio)
            {
                var modelWidth = (max.Y - min.Y) * rasterAspectratio;
                max.X = extentCenter.X + 0.5 * modelWidth;
                min.X = extentCenter.X - 0.5 * modelWidth;
            }
            else
            {
                var modelHeight = (max.X - min.X) / rasterAspectratio;
                max.Y = extentCenter.Y + 0.5 * modelHeight;
                min.Y = extentCenter.Y - 0.5 * modelHeight;
            }

            var oldExtent = new Point3D(max.X - min.X, max.Y - min.Y, max.Z - min.Z);

            var boundsIncreaseFactor = 1.0;
            var offset = new Point3D(oldExtent.X * boundsIncreaseFactor / 100,
                oldExtent.Y * boundsIncreaseFactor / 100,
                oldExtent.Z * boundsIncreaseFactor / 100);

            newMax = new Point3D(extentCenter.X + 0.5 * oldExtent.X + offset.X,
                extentCenter.Y + 0.5 * oldExtent.Y + offset.Y,
                extentCenter.Z + 0.5 * oldExtent.Z + offset.Z);
            newMin = new Point3D(extentCenter.X - 0.5 * oldExtent.X - offset.X,
                extentCenter.Y - 0.5 * oldExtent.Y - offset.Y,
                extentCenter.Z - 0.5 * oldExtent.Z - offset.Z);
        }

        /// <summary>
        /// Math.Round without a MidpointRounding argument rounds halves to the even neighbour, so
        /// 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static double Round(this double value)
        {
            return Math.Round(value);
        }
    }
}
