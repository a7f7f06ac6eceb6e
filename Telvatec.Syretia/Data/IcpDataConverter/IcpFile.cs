/*
 * Parses a binary .icp part file into a File object: a versioned header, then a counted list of
 * characteristic records, each of which can carry a stamp. Import checks the path and extension,
 * opens a read-only stream and reads the header fields. It then calls ReadCharacteristic once per
 * record, and that calls ReadStamp when a flag says a stamp follows. All three share one
 * BinaryReader and must consume fields in exact stream order, gated by the FileVersion read first.
 * ReadString handles length-prefixed text, every double is snapped to zero within 1E-05, and
 * GetCoordinate separately maps a point in the drawing frame to row and column labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses;
using File = Telvatec.Syretia.Data.IcpDataConverter.Contract.DataClasses.File;

namespace Telvatec.Syretia.Data.IcpDataConverter
{
    /// <summary>
    /// Represents a SYRETIA part file.
    /// </summary>
    public class IcpFile
    {
        #region Private Members

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogging _logger;

        #endregion

        /// <summary>
        /// Initialize instance.
        /// </summary>
        /// <param name="logger">Logging interface.</param>
        public IcpFile(ILogging logger)
        {
            // The logger is stored as given; Import and every private reader call Trace on it, so
            // it must be usable before any import starts.
            this._logger = logger;
        }

        /// <summary>
        /// Import *.icp file from the harddisk.
        /// </summary>
        /// <param name="fileName">File to import.</param>
        /// <returns>Icp file object.</returns>
        public File Import(string fileName)
        {
            #region Prepare

            // Checks run in a fixed order: a blank name gives ArgumentException, a missing file
            // gives FileNotFoundException, and a wrong extension gives InvalidDataException.
            if (String.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("Invalid filename", fileName);
            if (!System.IO.File.Exists(fileName))
                throw new FileNotFoundException();
            var fileInfo = new FileInfo(fileName);
            // Lowercasing makes the test case-insensitive, so "part.ICP" passes, while
            // "part.icp.bak" fails because its extension is ".bak".
            if (fileInfo.Extension.ToLower() != ".icp")
                throw new InvalidDataException();
            this._logger.Trace("{0}( {1} )", nameof(this.Import), fileName);
            var result = new File { FileName = fileName };
            // FileShare.Read lets other processes keep reading the file while this import holds it
            // open.
            var fileStr = new FileStream(
                fileName,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read);
            var reader = new BinaryReader(fileStr);

            #endregion

            #region Read Header Data

            // Every later block depends on this version number. The blocks follow the byte layout,
            // not ascending version, so reordering them misaligns the stream. For example, version
            // 6 reads the drawing name, skips the demo flag, hash and rotation, then reads the
            // header, the frame and LastUsedFeatureId.
            result.FileVersion = (Int32)reader.ReadUInt32();
            result.DrawingFileName = this.ReadString(reader);

            if (result.FileVersion >= 10)
                result.IsFromDemoVersion = reader.ReadBoolean();

            if (result.FileVersion >= 7)
                result.DrawingFileHashCode = this.ReadString(reader);

            if (result.FileVersion >= 9)
                result.RasterImageRotationAngle = reader.ReadDoubleWithSafeZero();

            if (result.FileVersion >= 5)
            {
                result.Header = new FileHeader
                {
                    IsEdited = reader.ReadBoolean(),
                    PartNo = this.ReadString(reader),
                    PartLabel = this.ReadString(reader),
                    PartRevision = this.ReadString(reader),
                    DrawingNo = this.ReadString(reader),
                    DrawingRevision = this.ReadString(reader),
                    Comment = this.ReadString(reader)
                };
            }

            if (result.FileVersion >= 6)
            {
                result.DrawingFrameData = new DrawingFrameData
                {
                    IsDefined = reader.ReadBoolean(),
                    ColumnCount = (Int32)reader.ReadUInt32(),
                    RowCount = (Int32)reader.ReadUInt32(),
                    ColumnLabels = this.ReadString(reader),
                    RowLabels = this.ReadString(reader)
                };

                // The frame corners are stored as a min triple followed by a max triple;
                // GetCoordinate does not assume min is below max on either axis.
                Double x = reader.ReadDoubleWithSafeZero();
                Double y = reader.ReadDoubleWithSafeZero();
                Double z = reader.ReadDoubleWithSafeZero();
                result.DrawingFrameData.PointMin = new Point3D(x, y, z);
                x = reader.ReadDoubleWithSafeZero();
                y = reader.ReadDoubleWithSafeZero();
                z = reader.ReadDoubleWithSafeZero();
                result.DrawingFrameData.PointMax = new Point3D(x, y, z);
            }

            if (result.FileVersion >= 10)
                result.GraphicFileName = this.ReadString(reader);

            if (result.FileVersion >= 2)
                result.LastUsedFeatureId = (Int32)reader.ReadUInt32();
            if (result.FileVersion >= 8)
                result.LastUsedStampIndex = (Double)((Int32)reader.ReadDoubleWithSafeZero());

            #endregion

            #region Read Characteristics Data

            // The count is followed directly by that many characteristic records laid back to
            // back, with no separator between them.
            result.CharacteristicsCount = (Int32)reader.ReadUInt32();
            int oldFeatureId = 0;

            result.Characteristics = new List<IcpCharacteristic>();
            for (int count = 0; count < result.CharacteristicsCount; count++)
            {
                // Version 1 files store no feature ids, so records are counted instead: after five
                // records LastUsedFeatureId ends as 5.
                if (result.FileVersion < 2)
                    oldFeatureId++;

                var characteristic = this.ReadCharacteristic(result, reader);
                result.Characteristics.Add(characteristic);

                if (result.FileVersion < 2)
                    result.LastUsedFeatureId = oldFeatureId;
            }

            #endregion

            #region Clean Up

            // Closing the BinaryReader also closes the FileStream it wraps.
            reader.Close();
            fileStr.Dispose();
            return result;

            #endregion
        }

        /// <summary>
        /// Gets the row and column name.
        /// </summary>
        /// <param name="frameData">Data of the Rahmen (Frame)</param>
        /// <param name="ptStamp">Stampt position</param>
        /// <param name="strRow">Row index.</param>
        /// <param name="strColumn">Column index.</param>
        /// <returns></returns>
        public bool GetCoordinate(DrawingFrameData frameData, Point3D ptStamp,
            out String strRow, out String strColumn)
        {
            // The outputs start empty, so every false return leaves both empty; a true return can
            // still leave one empty when its label list is too short.
            strRow = string.Empty;
            strColumn = string.Empty;

            if (!frameData.IsDefined)
                return false;

            Point3D ptMin = frameData.PointMin;
            Point3D ptMax = frameData.PointMax;
            int segRow = -1, segCol = -1;

            // Rows split the frame height evenly: with Y from 0 to 100 and 4 rows, each row spans
            // 25.
            double dRowSeg = Math.Abs(ptMax.Y - ptMin.Y) / frameData.RowCount;

            // Here the frame runs upward, and rows are numbered from PointMin. For Y = 30, band 1
            // ends at 25 (no) and band 2 ends at 50 (yes), so the row is 2.
            if (ptMin.Y < ptMax.Y)
            {
                if (ptStamp.Y < ptMin.Y)
                    return false;
                if (ptStamp.Y > ptMax.Y)
                    return false;

                for (int i = 1; i <= frameData.RowCount; i++)
                {
                    if (ptStamp.Y < ptMin.Y + (i * dRowSeg))
                    {
                        segRow = i;
                        break;
                    }
                }
            }
            else
            {
                // Here the frame runs downward from PointMin: with min Y 100, max Y 0 and 4 rows,
                // Y = 80 exceeds 100 - 25 = 75, so the row is 1.
                if (ptStamp.Y > ptMin.Y)
                    return false;
                if (ptStamp.Y < ptMax.Y)
                    return false;

                for (int i = 1; i <= frameData.RowCount; i++)
                {
                    if (ptStamp.Y > ptMin.Y - (i * dRowSeg))
                    {
                        segRow = i;
                        break;
                    }
                }
            }

            // Columns repeat the row logic on X, split evenly by ColumnCount.
            double dColSeg = Math.Abs(ptMax.X - ptMin.X) / frameData.ColumnCount;

            if (ptMin.X < ptMax.X)
            {
                if (ptStamp.X < ptMin.X)
                    return false;
                if (ptStamp.X > ptMax.X)
                    return false;

                for (int i = 1; i <= frameData.ColumnCount; i++)
                {
                    if (ptStamp.X < ptMin.X + (i * dColSeg))
                    {
                        segCol = i;
                        break;
                    }
                }
            }
            else
            {
                if (ptStamp.X > ptMin.X)
                    return false;
                if (ptStamp.X < ptMax.X)
                    return false;

                for (int i = 1; i <= frameData.ColumnCount; i++)
                {
                    if (ptStamp.X > ptMin.X - (i * dColSeg))
                    {
                        segCol = i;
                        break;
                    }
                }
            }

            // An index still at -1 means no band matched, so no label is looked up.
            if ((segCol < 0) || (segRow < 0))
                return false;

            // Labels are separated by any run of spaces, semicolons, commas or tabs, and empty
            // pieces are skipped, so "A;;B" yields A then B.
            char[] trimValues = { ' ', ';', ',', '\t' };

            // The counter numbers labels from 1 to match the 1-based segment index.
            int counter = 0;
            string strOrgLabel;
            string rowLabel = frameData.RowLabels;

            rowLabel = rowLabel.TrimStart(trimValues);
            int pos = rowLabel.IndexOfAny(trimValues);
            // Each pass takes the text before the next separator as a label and stops when its
            // number reaches segRow. Otherwise it cuts that label and the separators after it and
            // searches again.
            while (pos > -1)
            {
                strOrgLabel = rowLabel.Substring(0, pos);
                if (strOrgLabel.Length > 0)
                {
                    counter++;
                    if (counter == segRow)
                    {
                        strRow = strOrgLabel;
                        break;
                    }
                }
                rowLabel = rowLabel.Remove(0, pos);
                rowLabel = rowLabel.TrimStart(trimValues);
                pos = rowLabel.IndexOfAny(trimValues);
            }

            // The last label has no trailing separator, so it is counted here. For "A, B, C" with
            // row 3, the loop counts A and B and the tail C becomes row 3. After a break the
            // counter already equals segRow, so this increment moves past it and the found label
            // is kept.
            rowLabel = rowLabel.TrimEnd(trimValues);
            if (rowLabel.Length > 0)
            {
                counter++;
                if (counter == segRow)
                    strRow = rowLabel;
            }

            // The column labels are parsed the same way against segCol, with the counter reset.
            counter = 0;

            string columnLabel = frameData.ColumnLabels;

            columnLabel = columnLabel.TrimStart(trimValues);
            pos = columnLabel.IndexOfAny(trimValues);
            while (pos > -1)
            {
                strOrgLabel = columnLabel.Substring(0, pos);
                if (strOrgLabel.Length > 0)
                {
                    counter++;
                    if (counter == segCol)
                    {
                        strColumn = strOrgLabel;
                        break;
                    }
                }
                columnLabel = columnLabel.Remove(0, pos);
                columnLabel = columnLabel.TrimStart(trimValues);
                pos = columnLabel.IndexOfAny(trimValues);
            }

            columnLabel = columnLabel.TrimEnd(trimValues);
            if (columnLabel.Length > 0)
            {
                counter++;
                if (counter == segCol)
                    strColumn = columnLabel;
            }
            // True means the point lies inside the frame; a label can still be empty, for example
            // column 5 when only "A B" is listed.
            return true;
        }

        #region Private Stream Readers

        /// <summary>
        /// Reads the data (length + string).
        /// </summary>
        /// <param name="reader">Binary stream reader.</param>
        /// <returns>Readed data.</returns>
        private string ReadString(BinaryReader reader)
        {
            this._logger.Trace("ReadString( {0} )", reader);
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Strings are a 32-bit unsigned length followed by that many bytes. A length of 0
            // returns empty without reading further.
            uint length = reader.ReadUInt32();
            if (length <= 0)
                return string.Empty;

            // On a seekable stream the read is clamped to the bytes remaining, so a length of 50
            // with 20 bytes left reads only 20. The count is also capped at Int32.MaxValue because
            // ReadBytes takes an int.
            long available = reader.BaseStream.CanSeek
                ? Math.Max(reader.BaseStream.Length - reader.BaseStream.Position, 0)
                : Int32.MaxValue;
            long count = Math.Min((long)length, Math.Min(available, Int32.MaxValue));

            byte[] byteName = reader.ReadBytes((Int32)count);
            // Encoding.Default decodes with the platform's default encoding, so non-ASCII text
            // depends on where this runs.
            string name = Encoding.Default.GetString(byteName);

            // This marker, matched without regard to case, comes back as an empty string, the same
            // as a zero length.
            if (name.Equals("ELIASEMPTY", StringComparison.InvariantCultureIgnoreCase))
                name = string.Empty;

            return name;
        }

        /// <summary>
        /// Reads the characteristic. All data for a characteristic.
        /// </summary>
        /// <param name="file">Actual file.</param>
        /// <param name="reader">Binary stream reader.</param>
        /// <returns>Characteristic.</returns>
        private IcpCharacteristic ReadCharacteristic(File file, BinaryReader reader)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            this._logger.Trace("ReadCharacteristic( {0} )", reader);

            // Type and Class are raw 32-bit values cast to enums without a range check, so unknown
            // numbers pass through unchanged.
            var result = new IcpCharacteristic
            {
                Type = (CharacteristicTypeEnum)reader.ReadUInt32(),
                Class = (CharacteristicClassEnum)reader.ReadUInt32()
            };
            // Id and State exist only from version 2 on. Older records get State None and keep the
            // default Id, and Import numbers them instead.
            if (file.FileVersion >= 2)
            {
                result.Id = (Int32)reader.ReadUInt32();
                result.State = (CharacteristicStateEnum)reader.ReadUInt32();
            }
            else result.State = CharacteristicStateEnum.None;

            // The GUID is stored as text; the Guid constructor throws FormatException if that text
            // is not in a GUID format.
            result.GUID = new Guid(this.ReadString(reader));
            result.Label = this.ReadString(reader);

            // This string is read and discarded so the fields after it stay aligned.
            this.ReadString(reader);//old tolerance formatting

            result.DimensionText = this.ReadString(reader);
            result.Comment = this.ReadString(reader);
            result.NominalValue = reader.ReadDoubleWithSafeZero();
            result.UpperTolerance = reader.ReadDoubleWithSafeZero();
            result.LowerTolerance = reader.ReadDoubleWithSafeZero();
            result.UseToleranceTable = reader.ReadBoolean();
            result.ToleranceTableName = this.ReadString(reader);
            result.ToleranceTableColumn = this.ReadString(reader);

            // Two text element blocks share one layout, a flags word and then six strings; the
            // first fills UsedTextElements and the second ParserTextElements.
            var usedTextElement = new CharacteristicTextElement
            {
                Flags = (Int32)reader.ReadUInt32(),
                Text = this.ReadString(reader),
                Value = this.ReadString(reader),
                Fit = this.ReadString(reader),
                Tolerance1 = this.ReadString(reader),
                Tolerance2 = this.ReadString(reader),
                AdditionalInfo = this.ReadString(reader)
            };
            result.UsedTextElements = usedTextElement;

            var parserTextElement = new CharacteristicTextElement
            {
                Flags = (Int32)reader.ReadUInt32(),
                Text = this.ReadString(reader),
                Value = this.ReadString(reader),
                Fit = this.ReadString(reader),
                Tolerance1 = this.ReadString(reader),
                Tolerance2 = this.ReadString(reader),
                AdditionalInfo = this.ReadString(reader)
            };
            result.ParserTextElements = parserTextElement;
            result.ParentCadBlockId = this.ReadString(reader);

            // The view block is flags, then position, target and up vector as three triples, then
            // field width and height, then a perspective flag.
            var viewParameter = new ViewParameter
            {
                Flags = (Int32)reader.ReadUInt32()
            };
            Double x = reader.ReadDoubleWithSafeZero();
            Double y = reader.ReadDoubleWithSafeZero();
            Double z = reader.ReadDoubleWithSafeZero();
            viewParameter.Position = new Point3D(x, y, z);
            x = reader.ReadDoubleWithSafeZero();
            y = reader.ReadDoubleWithSafeZero();
            z = reader.ReadDoubleWithSafeZero();
            viewParameter.Target = new Point3D(x, y, z);
            x = reader.ReadDoubleWithSafeZero();
            y = reader.ReadDoubleWithSafeZero();
            z = reader.ReadDoubleWithSafeZero();
            viewParameter.VectorUp = new Point3D(x, y, z);
            viewParameter.FieldWidth = reader.ReadDoubleWithSafeZero();
            viewParameter.FieldHeight = reader.ReadDoubleWithSafeZero();
            viewParameter.IsPespective = reader.ReadBoolean();
            result.ViewParameter = viewParameter;

            result.TextHeight = reader.ReadDoubleWithSafeZero();

            var textPosition = new Point3D(0.0, 0.0, 0.0);

            // A flag byte says whether four corner points follow. The text position is the
            // midpoint of corners 0 and 3: corners (10,40) and (30,20) give (20,30). Z is forced
            // to 0. Without the box, the position stays at the origin and BoundingBox is not set.
            if (reader.ReadBoolean())
            {
                var box = new Point3D[4];
                for (int i = 0; i < 4; i++)
                {
                    x = reader.ReadDoubleWithSafeZero();
                    y = reader.ReadDoubleWithSafeZero();
                    z = reader.ReadDoubleWithSafeZero();

                    box[i] = new Point3D(x, y, z);
                }
                result.BoundingBox = box;

                textPosition.X = box[3].X - ((box[3].X - box[0].X) / 2);
                textPosition.Y = box[0].Y - ((box[0].Y - box[3].Y) / 2);
                textPosition.Z = 0;
            }
            else
            {
                textPosition.X = 0.0;
                textPosition.Y = 0.0;
                textPosition.Z = 0.0;
            }

            result.TextPosition = textPosition;
            if (file.FileVersion >= 4)
            {
                // From version 4 on, the original text is trimmed and runs of spaces are
                // collapsed, so "  12   H7 " becomes "12 H7"; only the space character is
                // collapsed, not tabs.
                string str = this.ReadString(reader);

                str = str.TrimStart();
                str = str.TrimEnd();
                while (str.Contains("  "))
                    str = str.Replace("  ", " ");

                result.OriginalText = str;
            }

            if (file.FileVersion >= 10)
            {
                result.SpecialCharacteristicTypeId = reader.ReadUInt32();
                result.GraphicFileName = this.ReadString(reader);
            }

            // Count exists only from version 11 on; older records count as 1.
            if (file.FileVersion >= 11)
            {
                result.Count = reader.ReadUInt32();
            }
            else
            {
                result.Count = 1;
            }

            // A count is followed by that many CAD entries, each an id string, a color and a line
            // width; HasCadElements is true only when the count is nonzero.
            var cadElementCount = reader.ReadUInt32();
            result.HasCadElements = (cadElementCount != 0);

            result.CadElementInfos = new List<CadElementInfos>();
            for (int i = 0; i < cadElementCount; i++)
            {
                var cadInfo = new CadElementInfos
                {
                    ObjectId = this.ReadString(reader),
                    Color = (Int32)reader.ReadUInt32(),
                    Linewidth = (Int32)reader.ReadUInt32()
                };
                result.CadElementInfos.Add(cadInfo);
            }

            // The stamp flag is the record's last field. When it is false, Stamp stays unset and
            // the next record starts right after it.
            if (reader.ReadBoolean())
            {
                result.Stamp = this.ReadStamp(file, reader);
            }

            return result;
        }

        /// <summary>
        /// Reads the stamp data.
        /// </summary>
        /// <param name="file">Actual file.</param>
        /// <param name="reader">Binary stream reader.</param>
        /// <returns>Stamp.</returns>
        private IcpStamp ReadStamp(File file, BinaryReader reader)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            this._logger.Trace("ReadStamp({0})", reader);

            // Stamp fields are read in this fixed order: an Int16 type, radius, angle, an Int16
            // text height option, height, height factor, text and name, then two points.
            var result = new IcpStamp
            {
                Type = reader.ReadInt16(),
                Radius = reader.ReadDoubleWithSafeZero(),
                Angle = reader.ReadDoubleWithSafeZero(),
                TextHeightOption = reader.ReadInt16(),
                TextHeight = reader.ReadDoubleWithSafeZero(),
                TextHeightFactor = reader.ReadDoubleWithSafeZero(),
                Text = this.ReadString(reader),
                Name = this.ReadString(reader)
            };

            Double x = reader.ReadDoubleWithSafeZero();
            Double y = reader.ReadDoubleWithSafeZero();
            Double z = reader.ReadDoubleWithSafeZero();
            result.Position = new Point3D(x, y, z);
            x = reader.ReadDoubleWithSafeZero();
            y = reader.ReadDoubleWithSafeZero();
            z = reader.ReadDoubleWithSafeZero();
            result.CharacteristicPosition = new Point3D(x, y, z);

            // CadBlockId is present only from version 3 on.
            if (file.FileVersion >= 3)
            {
                result.CadBlockId = this.ReadString(reader);
            }

            // From version 10 on, color, type id and form are stored. Before that, Form is derived
            // from Type: 0 gives 0, 1 or 2 gives 1, and any other type leaves Form at its default.
            if (file.FileVersion >= 10)
            {
                result.Color = reader.ReadUInt32();
                result.CharacteristicTypeId = reader.ReadUInt32();
                result.Form = reader.ReadUInt32();
            }
            else
            {
                if (result.Type == 0)
                    result.Form = 0;
                if (result.Type == 1)
                    result.Form = 1;
                if (result.Type == 2)
                    result.Form = 1;
            }

            return result;
        }

        #endregion
    }
}
