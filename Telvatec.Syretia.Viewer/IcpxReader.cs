/*
 * Loads a project from an icpx SQLite database into the viewer's model objects and builds a
 * display label for each characteristic. ReadProject and ReadProjectAsync read the Projects row,
 * then pull the classes, categories, tags and stamp templates localized for the requested
 * language, plus the inspection plan versions. Each version loads its documents, and each document
 * loads its characteristics together with their stamps. Characteristic-to-tag links are read once
 * into a lookup that is passed down to every document. Other entry points read stored document
 * binaries, map CAD handles to stamp ids, and convert extents and points to WPF Rect and Point
 * values.
 */
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.CrossCutting.DataClasses.ExportModel;
using Telvatec.Syretia.Logic.ToleranceTableService;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace Telvatec.Syretia.Viewer
{
    /// <summary>
    /// Reads the project data from an icpx database
    /// </summary>
    internal static class IcpxReader
    {
        /// <summary>
        /// Builds the Guid-to-name map behind ToleranceTables by loading tolerance table
        /// definitions from a fixed folder under the machine-wide application data directory. An
        /// exception leaves the map empty, or holding only the entries added before it.
        /// GetToleranceTable then shows the table's Guid instead of a name.
        /// </summary>
        private static Dictionary<Guid, string> GetToleranceTableNames()
        {
            var toleranceTables = new Dictionary<Guid, string>();

            try
            {
                // The path is built from CommonApplicationData, so it is the same for every user
                // of the machine.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELVATEC GmbH", "infra-Convert", "ToleranceTables");

                foreach (ToleranceTableImplementation toleranceTable in ToleranceTableService.LoadToleranceTableDefinitions(folder))
                {
                    // The indexer is used rather than Add, so a duplicate Id does not throw; the
                    // definition read later supplies the name.
                    toleranceTables[toleranceTable.Id] = toleranceTable.Name;
                }
            }
            catch
            {
                // in Fehlerfall (z.B. separiert ausgeführte Viewer.exe) wird das ToleranceTable auf Guid abgebildet
            }


            return toleranceTables;
        }

        /// <summary>
        /// Initialized once with the class, so the definition folder is read once per process and
        /// later changes to it are not picked up.
        /// </summary>
        private static readonly Dictionary<Guid, string> ToleranceTables = GetToleranceTableNames();

        /// <summary>
        /// Loads all <see cref="DocumentBinary"/> entries from the icpx
        /// </summary>
        public static IEnumerable<DocumentBinary> ReadDocumentBinaries(SQLiteConnection connection)
        {
            // This is a lazy iterator: the query runs on the first MoveNext, and the connection
            // must stay open until enumeration finishes. The command and reader are disposed when
            // enumeration ends or the enumerator is disposed.
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM DocumentBinaries", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // All four columns must hold the expected storage type. A NULL or a
                    // differently typed value silently skips the row instead of producing a
                    // DocumentBinary.
                    if (!(reader["Binary"] is byte[] binary)) continue;
                    if (!(reader["DocumentVersionId"] is byte[] documentVersionId)) continue;
                    if (!(reader["FileName"] is string fileName)) continue;
                    // SQLite integers arrive as long, and any nonzero value becomes IsLoadable =
                    // true.
                    if (!(reader["IsLoadable"] is long isLoadable)) continue;

                    yield return new DocumentBinary
                    {
                        Binary = binary,
                        DocumentVersionId = new Guid(documentVersionId),
                        FileName = fileName,
                        IsLoadable = isLoadable != 0
                    };
                }
            }
        }


        /// <summary>
        /// Applies the same row filter as ReadDocumentBinaries but buffers every row into a list
        /// before returning. Once the task completes, the caller no longer depends on the reader.
        /// </summary>
        public static async Task<IEnumerable<DocumentBinary>> ReadDocumentBinariesAsync(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM DocumentBinaries", connection))
            using (var reader = await command.ExecuteReaderAsync())
            {
                var documentBinaries = new List<DocumentBinary>();

                while (await reader.ReadAsync())
                {
                    if (!(reader["Binary"] is byte[] binary)) continue;
                    if (!(reader["DocumentVersionId"] is byte[] documentVersionId)) continue;
                    if (!(reader["FileName"] is string fileName)) continue;
                    if (!(reader["IsLoadable"] is long isLoadable)) continue;
                    
                    documentBinaries.Add(new DocumentBinary
                    {
                        Binary = binary,
                        DocumentVersionId = new Guid(documentVersionId),
                        FileName = fileName,
                        IsLoadable = isLoadable != 0
                    });
                }

                return documentBinaries;
            }
        }
     

        /// <summary>
        /// Renders a Guid as an SQLite blob literal that matches the blob columns this class reads
        /// back with new Guid(byte[]). ToByteArray gives the byte order that constructor expects.
        /// BitConverter.ToString produces uppercase hex pairs joined by dashes, and the dashes are
        /// removed, so 16 bytes become X' followed by 32 hex digits and a closing quote.
        /// </summary>
        internal static string Guid4Db(Guid g) => "X'" + BitConverter.ToString(g.ToByteArray()).Replace("-", string.Empty) + "'";

        /// <summary>
        /// Converts a <see cref="CrossCutting.DataClasses.ParamsModelExtent"/> to a <see cref="Rect"/>
        /// </summary>
        internal static Rect ToRect(this ParamsModelExtent extents)
            => extents == null ? Rect.Empty : new Rect(new Point(extents.MinX, extents.MinY), new Point(extents.MaxX, extents.MaxY));

        /// <summary>
        /// Reads only the first Projects row and returns null for an empty table. The nested
        /// queries run on the same connection while this reader is still open. Each ToList forces
        /// one lazy reader to finish before the next one starts.
        /// </summary>
        internal static ProjectModel ReadProject(SQLiteConnection connection, string languageCode)
        {
            using (var command = new SQLiteCommand("SELECT * FROM Projects", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read()) return null;

                var project=new ProjectModel
                {
                    Description = reader["Description"] as string,
                    Name = reader["Title"] as string,
                    Classes = ReadClasses(connection, languageCode).ToList(),
                    Categories = ReadCategories(connection, languageCode).ToList(),
                    CharacteristicTags = ReadTags(connection, languageCode).ToList(), StampTemplates = ReadTemplates(connection, languageCode).ToList()
                };
                // Versions are ordered by Version and then by Name using NaturalOrderComparer.
                // They must be assigned before GenerateLabels, which walks every version, document
                // and characteristic.
                project.InspectionPlanVersions = ReadInspectionPlanVersions(connection).OrderBy(v => v.Version, NaturalOrderComparer.Instance).ThenBy(v => v.Name, NaturalOrderComparer.Instance).ToArray();

                // Runs last because it needs both Classes and every loaded characteristic.
                GenerateLabels(project, languageCode);

                return project;
            }
        }


        /// <summary>
        /// Works like ReadProject, except that executing and advancing the Projects reader is
        /// awaited. The nested reads of classes, categories, tags, templates and versions still run
        /// synchronously.
        /// </summary>
        internal static async Task<ProjectModel> ReadProjectAsync(SQLiteConnection connection, string languageCode)
        {
            using (var command = new SQLiteCommand("SELECT * FROM Projects", connection))
            using (var reader = await command.ExecuteReaderAsync())
            {
                // An empty Projects table yields null, as in ReadProject.
                if (!await reader.ReadAsync()) return null;

                var project = new ProjectModel
                {
                    Description = reader["Description"] as string,
                    Name = reader["Title"] as string,
                    Classes = ReadClasses(connection, languageCode).ToList(),
                    Categories = ReadCategories(connection, languageCode).ToList(),
                    CharacteristicTags = ReadTags(connection, languageCode).ToList(),
                    StampTemplates = ReadTemplates(connection, languageCode).ToList()
                };
                project.InspectionPlanVersions = ReadInspectionPlanVersions(connection).OrderBy(v => v.Version, NaturalOrderComparer.Instance).ThenBy(v => v.Name, NaturalOrderComparer.Instance).ToArray();

                GenerateLabels(project, languageCode);

                return project;
            }
        }



        /// <summary>
        /// Sets Label on every characteristic of every document in every version by filling a
        /// template token by token. Variable characteristics use formatVar and every other type
        /// uses formatAttr. Order matters: text inserted for one token is searched again by each
        /// later Replace, so a class name or nominal value that contains a later token such as {UT}
        /// gets expanded too.
        /// </summary>
        private static void GenerateLabels(ProjectModel project, string languageCode)
        {
            // The tokens are class name, class symbol, nominal value, min/max marker and
            // reference.
            const string formatVar = "{CL} {CLSY} {N} {M} {REF}";
            // Non-variable characteristics show only the class name and the characteristic's text.
            const string formatAttr = "{CL} {TXT}";

            // Reaches each characteristic through Documents and Characteristics, so neither
            // collection may be null here.
            foreach (var c in project.InspectionPlanVersions.SelectMany(i => i.Documents.SelectMany(d => d.Characteristics)))
            {
                // Compares against the enum member's name, because ReadCharacteristics stores
                // CharacteristicType as that name.
                var label = new StringBuilder(c.CharacteristicType == nameof(CharacteristicTypesEnum.Variable) ? formatVar : formatAttr);

                //Klasse
                var classModel = project.Classes.FirstOrDefault(cl => cl.Id == c.ClassId);
                // A ClassId with no loaded class, for example one dropped by ReadClasses, gives an
                // empty class name.
                label.Replace("{CL}", classModel?.Name ?? "");

                //Symbol
                var classSymbol = $"{classModel?.GetSymbol()} ";
                // The symbol is followed by a space. Without a class the token becomes a single
                // space, which the later collapse of spaces absorbs.
                label.Replace("{CLSY}", classSymbol);

                //Min/Max
                if (!string.IsNullOrEmpty(c.MinMax))
                {
                    // For example, MinMax "MAX" becomes "max.". The plus-sign tolerance tokens are
                    // then turned into plain ones, so no leading plus is added.
                    label.Replace("{M}", c.MinMax.ToLower() + ".");
                    label.Replace("{UT+}", "{UT}");
                    label.Replace("{LT+}", "{LT}");
                }
                else
                {
                    // The double space left behind is reduced to one by the regex near the end.
                    label.Replace("{M}", ""); //das Leerzeichen nach {N} bleibt
                }

                // These flags record whether each tolerance counts as present, as judged by
                // IsEffectiveNull.
                bool isUpper = !c.UpperTolerance.IsEffectiveNull();
                bool isLower = !c.LowerTolerance.IsEffectiveNull();
               
                //Wenn NominalValue nicht vorhanden aber mind. einer der Toleranzen ist das für das Label verwendete Format anzuzeigen
                if (c.NominalValue.IsEffectiveNull() && (isUpper|isLower) && label.ToString().Contains("{N}"))
                {
                    // Reached only when the nominal is absent, at least one tolerance is present,
                    // and the label still holds {N}. With lower "9.9" and upper "10.1", {N}
                    // becomes "9.9...10.1"; with a single tolerance, that value alone stands in
                    // for the nominal.
                    if (isLower && isUpper)
                    {
                        label.Replace("{N}", c.LowerTolerance + "..." + c.UpperTolerance);
                    }
                    else
                    {
                        label.Replace("{N}", isLower ? c.LowerTolerance : c.UpperTolerance);
                    }

                    // The tolerance tokens are cleared because the tolerances already appear in
                    // place of {N}.
                    label.Replace("{UT}", "");
                    label.Replace("{LT}", "");
                    label.Replace("{UT+}", "");
                    label.Replace("{LT+}", "");
                }
                else //Bei einem einfachen Format sind die verschiedenen Toleranzen zu ersetzen
                {
                    // Reached when a nominal exists, when no tolerance exists, or when {N} is
                    // missing. A null value removes its token, since StringBuilder.Replace treats
                    // a null replacement as empty.
                    label.Replace("{N}", c.NominalValue);
                    label.Replace("{UT}", c.UpperTolerance);
                    label.Replace("{LT}", c.LowerTolerance);
                    // The WithLeadingPlus forms fill the plus tokens, unless the MinMax branch has
                    // already turned them into plain tokens.
                    label.Replace("{UT+}", c.UpperTolerance.WithLeadingPlus());
                    label.Replace("{LT+}", c.LowerTolerance.WithLeadingPlus());
                }

                //Istwert
                label.Replace("{NFIX}", c.NominalValue);

                //Text
                string txt = c.Value?.Replace(Environment.NewLine, string.Empty) ?? string.Empty;
                // Line breaks are stripped so the label stays on one line. A null Value gives an
                // empty text.
                label.Replace("{TXT}", txt);

                //Wiederholung
                label.Replace("{REP}", c.Count > 1 ? $"({c.Count}x)" : "");

                // These tokens are filled only where an earlier replacement inserted them, and a
                // null field removes its token.
                label.Replace("{F}", c.Fit);
                label.Replace("{C}", c.Comment);
                label.Replace("{CON}", c.Conditions);
                label.Replace("{REF}", c.Reference);

                // Worked example for a variable characteristic with class "Dia", symbol "S",
                // nominal "10", no MinMax and no reference. Replacing gives "Dia S  10  ", the
                // collapse gives "Dia S 10 ", and the trim gives "Dia S 10". Only runs of spaces
                // are collapsed, not tabs.
                var finalLabel = Regex.Replace(label.ToString(), "[ ]{2,}", " "); //remove multiple spaces (there can be multiple spaces because the conditions could be empty) 

                // {SPC} is expanded after the collapse, so a space it produces next to another
                // space survives as a deliberate double space.
                finalLabel = finalLabel.Replace("{SPC}", " ");

                // The trim removes the space left at either end when the first or last token is
                // empty.
                c.Label = finalLabel.Trim();

            }
        }


        /// <summary>
        /// Loads all <see cref="ClassModel"/>s from the database
        /// </summary>
        internal static IEnumerable<ClassModel> ReadClasses(SQLiteConnection connection, string languageCode)
        {
            // Joins each class to its localized row for languageCode, limited to the project by
            // the Projects subquery. A class without a translation in that language is not
            // returned. The method is lazy, so the connection must stay open while it is
            // enumerated.
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM CharacteristicClasses INNER JOIN LocalizedCharacteristicClasses ON CharacteristicClasses.Id = CharacteristicClassId WHERE ProjectId = (SELECT Id FROM Projects) AND LanguageCode=@languageCode", connection))
            {
                // The language code is passed as a parameter rather than spliced into the SQL
                // text.
                command.Parameters.AddWithValue("@languageCode", languageCode);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Id and FriendlyName are required; a row where either is NULL or
                        // differently typed is skipped.
                        if (!(reader["Id"] is byte[] id)) continue;

                        if (!(reader["FriendlyName"] is string fn)) continue;
                        // OldTelvatecId and QdasClass are required. A class missing either is
                        // dropped, and labels then show no class name for its characteristics.
                        if (!(reader["OldTelvatecId"] is long oldTelvatecId)) continue;
                        if (!(reader["QdasClass"] is long qdasClass)) continue;

                        yield return new ClassModel
                        {
                            Id = new Guid(id),
                            FriendlyName = fn,
                            Name = reader["Name"] as string,
                            Description = reader["Description"] as string,
                            OldTelvatecId = (int)oldTelvatecId,
                            QdasClass = (int)qdasClass
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Loads all <see cref="CategoryModel"/>s from the database
        /// </summary>
        internal static IEnumerable<CategoryModel> ReadCategories(SQLiteConnection connection, string languageCode)
        {
            // Uses the same localized join as ReadClasses, but for special categories. Besides Id
            // and FriendlyName, a row needs a StampTemplateId blob and an integer Priority, or it
            // is skipped.
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM SpecialCategories INNER JOIN LocalizedSpecialCategories ON SpecialCategories.Id = SpecialCategoryId WHERE ProjectId = (SELECT Id FROM Projects) AND LanguageCode=@languageCode", connection))
            {
                command.Parameters.AddWithValue("@languageCode", languageCode);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!(reader["Id"] is byte[] id)) continue;

                        if (!(reader["FriendlyName"] is string fn)) continue;
                        if (!(reader["StampTemplateId"] is byte[] stampTemlateId)) continue;
                        if (!(reader["Priority"] is long priority)) continue;

                        yield return new CategoryModel
                        {
                            Id = new Guid(id),
                            FriendlyName = fn,
                            StampTemplateId = new Guid(stampTemlateId),
                            Name = reader["Name"] as string,
                            Description = reader["Description"] as string
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Loads all <see cref="TagModel"/>s from the database
        /// </summary>
        internal static IEnumerable<TagModel> ReadTags(SQLiteConnection connection, string languageCode)
        {
            // Uses the same localized join for characteristic tags. A row needs an Id, a
            // FriendlyName and an integer Priority, which is narrowed to int; ColorString, Name
            // and Description may be null.
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM CharacteristicTags INNER JOIN LocalizedCharacteristicTags ON CharacteristicTags.Id = CharacteristicTagId WHERE ProjectId = (SELECT Id FROM Projects) AND LanguageCode=@languageCode", connection))
            {
                command.Parameters.AddWithValue("@languageCode", languageCode);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!(reader["Id"] is byte[] id)) continue;

                        if (!(reader["FriendlyName"] is string fn)) continue;
                        if (!(reader["Priority"] is long priority)) continue;

                        yield return new TagModel
                        {
                            Id = new Guid(id),
                            ColorString = reader["ColorString"] as string,
                            FriendlyName = fn,
                            Priority = (int)priority,
                            Name = reader["Name"] as string,
                            Description = reader["Description"] as string
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Loads all <see cref="StampTemplateModel"/>s from the database
        /// </summary>
        internal static IEnumerable<StampTemplateModel> ReadTemplates(SQLiteConnection connection, string languageCode)
        {
            // Loads the stamp templates localized for languageCode. Every layout column is
            // required, and a NULL or differently typed value in any of them drops the whole
            // template.
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM StampTemplates INNER JOIN LocalizedStampTemplates ON StampTemplates.Id = StampTemplateId WHERE ProjectId = (SELECT Id FROM Projects) AND LanguageCode=@languageCode", connection))
            {
                command.Parameters.AddWithValue("@languageCode", languageCode);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!(reader["Id"] is byte[] id)) continue;

                        if (!(reader["Alpha"] is long alpha)) continue;
                        if (!(reader["ColorString"] is string colorString)) continue;
                        if (!(reader["DefaultPosition"] is long defaultPosition)) continue;
                        // DistanceToText, MinDistanceForConnectionLine and Radius must come back
                        // as double, i.e. REAL storage. A value stored as INTEGER arrives as long
                        // and fails this test.
                        if (!(reader["DistanceToText"] is double distanceToText)) continue;
                        // FillStamp is stored as an integer, and any nonzero value means true.
                        if (!(reader["FillStamp"] is long fillStamp)) continue;
                        if (!(reader["Form"] is long form)) continue;
                        if (!(reader["MinDistanceForConnectionLine"] is double minDistanceForConnectionLine)) continue;
                        if (!(reader["Radius"] is double radius)) continue;

                        yield return new StampTemplateModel
                        {
                            Id = new Guid(id),
                            ColorString = colorString,
                            DefaultPosition = (int)defaultPosition,
                            DistanceToText = distanceToText,
                            FillStamp = (fillStamp != 0),
                            Form = (int)form,
                            MinDistanceForConnectionLine = minDistanceForConnectionLine,
                            Radius = radius,
                            Name = reader["Name"] as string,
                            Description = reader["Description"] as string
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Loads all <see cref="InspectionPlanVersionModel"/>s from the database
        /// </summary>
        internal static IEnumerable<InspectionPlanVersionModel> ReadInspectionPlanVersions(SQLiteConnection connection)
        {
            // Tag links are read once and shared by all documents of all versions rather than
            // queried per characteristic. Because this is an iterator, the lookup is built on the
            // first MoveNext, not at call time.
            var characteristicTags = ReadCharacteristicTags(connection);

            // Only versions of the project found by the Projects subquery are read, and rows
            // without an Id blob are skipped.
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM InspectionPlanVersions WHERE ProjectId=(SELECT Id FROM Projects)", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (!(reader["Id"] is byte[] id)) continue;

                    var result = new InspectionPlanVersionModel
                    {
                        Id = new Guid(id),
                        Description = reader["Description"] as string,
                        Version = reader["Version"] as string,
                        Name = reader["Title"] as string
                    };

                    // Each version's documents are loaded eagerly with ToArray and sorted by name
                    // with a fresh NaturalOrderComparer, while this version's reader is still
                    // open.
                    result.Documents = ReadDocuments(connection, result.Id, characteristicTags).OrderBy(f => f.Name, new NaturalOrderComparer()).ToArray();

                    yield return result;
                }
            }
        }

        /// <summary>
        /// Creates a lookup from the characteristic ids to their characteristic tag ids
        /// </summary>
        private static ILookup<Guid, Guid> ReadCharacteristicTags(SQLiteConnection connection)
        {
            var characteristicTags = new List<Tuple<Guid, Guid>>();

            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM CharacteristicTagCharacteristics", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Link rows whose ids are not blobs are ignored.
                    if (!(reader["CharacteristicId"] is byte[] characteristicId)) continue;
                    if (!(reader["CharacteristicTagId"] is byte[] characteristicTagId)) continue;

                    characteristicTags.Add(Tuple.Create(new Guid(characteristicId), new Guid(characteristicTagId)));
                }

                // Groups all tag ids under each characteristic. Indexing the lookup with an id
                // that has no links gives an empty sequence, not an error. The rows are fully
                // buffered, so the reader closes before the lookup is used.
                return characteristicTags.ToLookup(t => t.Item1, t => t.Item2);
            }
        }

        /// <summary>
        /// Laods all <see cref="DocumentModel"/>s for an <see cref="InspectionPlanVersionModel"/> from the database
        /// </summary>
        internal static IEnumerable<DocumentModel> ReadDocuments(SQLiteConnection connection, Guid ipv, ILookup<Guid, Guid> characteristicTags)
        {
            // The version id is written into the SQL as a blob literal by Guid4Db. Documents are
            // returned lazily, but each one's characteristics are read eagerly before it is
            // yielded.
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM DocumentVersions WHERE InspectionPlanVersionId=" + Guid4Db(ipv), connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (!(reader["Id"] is byte[] id)) continue;

                    var result = new DocumentModel
                    {
                        Id = new Guid(id),
                        Name = reader["Title"] as string,
                    };

                    // ToArray finishes the characteristic query before the next document row is
                    // read.
                    result.Characteristics = ReadCharacteristics(connection, result.Id, characteristicTags).ToArray();

                    yield return result;
                }
            }
        }


        /// <summary>
        /// Splits a two-character drawing coordinate into column and row, so "B3" gives Column "B"
        /// and Row "3". Null or any other length, including "B12", gives null, and the stamp then
        /// has no field.
        /// </summary>
        private static Coordinate CreateFieldInfo(string coordinate)
        {
            if (coordinate == null || coordinate.Length != 2) return null;

            return new Coordinate()
            {
                Column = coordinate.Substring(0, 1),
                Row = coordinate.Substring(1, 1)
            };
        }

        /// <summary>
        /// Loads all <see cref="CharacteristicModel"/>s of an <see cref="DocumentModel"/> from the database
        /// </summary>
        internal static IEnumerable<CharacteristicModel> ReadCharacteristics(SQLiteConnection connection, Guid doc, ILookup<Guid, Guid> characteristicTags)
        {
            using (SQLiteCommand commandCharacteristic = new SQLiteCommand("PRAGMA table_info ('Characteristics')", connection))
            {

                var columnsCharacteristic = new List<string>();

                using (var reader = commandCharacteristic.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columnsCharacteristic.Add(reader["name"].ToString());
                    }
                }

                using (SQLiteCommand commandStamp = new SQLiteCommand("PRAGMA table_info ('Stamps')", connection))
                {
                    var columnsStamp = new List<string>();

                    using (var reader = commandStamp.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            columnsStamp.Add(reader["name"].ToString());
                        }
                    }

                    // These columns are selected unconditionally. Id and Text are aliased because
                    // Stamps has columns of the same names.
                    string command = "SELECT " +
                                     "Characteristics.Id AS Id, CharacteristicType, ClassId, Count, Fit, LowerTolerance, MinMax, NominalUnit, NominalValue, " +
                                     "Reference, ReferenceSystem, SourceId, SpecialCategoryId, Characteristics.Text AS Text, ToleranceTableColumn, ToleranceTableId, ToleranceUnit, UpperTolerance, ";

                    // IcpId ist optional da ältere Datenbanken diese noch nicht haben.
                    bool hasIcpId = false;
                    if (columnsCharacteristic.Contains("IcpId"))
                    {
                        hasIcpId = true;
                        // Each optional column adds its own trailing comma. The list always ends
                        // with the fixed stamp columns, so no dangling comma remains.
                        command += "IcpId, ";
                    }

                    //CompareSourceId ist optional da ältere Datenbanken diese noch nicht haben.
                    bool hasCompareSourceId = false;
                    if (columnsCharacteristic.Contains("CompareSourceId"))
                    {
                        hasCompareSourceId = true;
                        // Qualified with the table name because Stamps may also have a
                        // CompareSourceId column.
                        command += "Characteristics.CompareSourceId, ";
                    }

                    //DirectCompareSourceId ist optional da ältere Datenbanken diese noch nicht haben.
                    bool hasDirectCompareSourceId = false;
                    if (columnsCharacteristic.Contains("DirectCompareSourceId"))
                    {
                        hasDirectCompareSourceId = true;
                        command += "DirectCompareSourceId, ";
                    }

                    //ConditionsString ist optional da ältere Datenbanken diese noch nicht haben.
                    bool hasConditionsString = false;
                    if (columnsCharacteristic.Contains("ConditionsString"))
                    {
                        hasConditionsString = true;
                        command += "ConditionsString, ";
                    }

                    // Handle and the stamp columns come from the joined tables, so every result
                    // row carries one stamp.
                    command += "ReferencedCadCharacteristics.Handle AS Handle, Stamps.Id AS StampId, DrawingCoordinate, StampTemplateId, Stamps.Text AS StampText";

                    //CompareSourceId ist optional da ältere Datenbanken diese noch nicht haben.
                    bool hasStampCompareSourceId = false;
                    if (columnsStamp.Contains("CompareSourceId"))
                    {
                        hasStampCompareSourceId = true;
                        // Aliased so the reader can tell it apart from the characteristic's
                        // CompareSourceId.
                        command += ", Stamps.CompareSourceId AS StampCompareSourceId ";
                    }

                    command += " FROM Characteristics";

                    // nur die Merkmale und Stempel übernehmen, die im Plan gefunden wurden.
                    command += " INNER JOIN ReferencedCadCharacteristics ON Characteristics.Id = ReferencedCadCharacteristics.CharacteristicId";
                    // Both reference tables are filtered to doc in the WHERE clause, so a
                    // characteristic appears only together with a stamp that is also referenced in
                    // that document version.
                    command += " INNER JOIN ReferencedCadStamps ON Stamps.Id = ReferencedCadStamps.StampId";
                    // Each combination of matching joined rows gives one result row, so a
                    // characteristic with several such stamps is returned once per stamp.
                    command += " INNER JOIN Stamps ON Characteristics.Id = Stamps.CharacteristicId";

                    // Deleted=0 leaves out characteristics flagged as deleted.
                    command += " WHERE Characteristics.Deleted=0 AND ReferencedCadCharacteristics.VersionId=" + Guid4Db(doc) + " AND ReferencedCadStamps.VersionId=" + Guid4Db(doc);
                    // SortNumber ranks first when the column exists. Then come Prefix,
                    // CharacteristicNumber and Postfix, and the CASE turns NULL into '', so a NULL
                    // and an empty prefix rank equally.
                    if (columnsCharacteristic.Contains("SortNumber"))
                    {
                        command += " ORDER BY SortNumber, CASE WHEN Prefix Is NULL Then '' Else Prefix End, CharacteristicNumber, CASE WHEN Postfix Is NULL Then '' Else Postfix End";
                    }
                    else
                    {
                        command += " ORDER BY CASE WHEN Prefix Is NULL Then '' Else Prefix End, CharacteristicNumber, CASE WHEN Postfix Is NULL Then '' Else Postfix End";
                    }

                    using (SQLiteCommand commandRes = new SQLiteCommand(command, connection))
                    using (SQLiteDataReader reader = commandRes.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Required are the characteristic Id, ClassId, SpecialCategoryId and
                            // StampId as blobs, and both unit columns as integers. Any other value
                            // skips the row.
                            if (!(reader["Id"] is byte[] id)) continue;

                            if (!(reader["ClassId"] is byte[] classId)) continue;
                            if (!(reader["NominalUnit"] is long nominalUnit)) continue;

                            if (!(reader["SpecialCategoryId"] is byte[] specialCategoryId)) continue;
                            if (!(reader["ToleranceUnit"] is long toleranceUnit)) continue;
                            if (!(reader["StampId"] is byte[] stampId)) continue;

                            var sourceId = reader["SourceId"] as byte[]; // Guid of SourceChecklist, Project or List. Determines how to handle the CharacteristicsStatus

                            // Each optional id is null when its column is absent or NULL, and
                            // becomes Guid.Empty below.
                            var compareSourceId = hasCompareSourceId ? reader["CompareSourceId"] as byte[] : null;
                            var directCompareSourceId = hasDirectCompareSourceId ? reader["DirectCompareSourceId"] as byte[] : null;
                            var stampCompareSourceId = hasStampCompareSourceId ? reader["StampCompareSourceId"] as byte[] : null;

                            // A NULL tolerance table becomes an empty string via
                            // GetToleranceTable.
                            var toleranceTable = reader["ToleranceTableId"] as byte[];

                            // Defaults apply as follows. A NULL CharacteristicType maps to the
                            // enum's default value before Enum.GetName, a NULL Count becomes 1,
                            // and a NULL SourceId becomes Guid.Empty. IcpId stays null without its
                            // column, and Conditions is empty without ConditionsString. Unit
                            // integers with no UnitEnum member get a null name.
                            var result = new CharacteristicModel
                            {
                                Id = new Guid(id),
                                CharacteristicType = Enum.GetName(typeof(CharacteristicTypesEnum), (CharacteristicTypesEnum?)(reader["CharacteristicType"] as long?) ?? default(CharacteristicTypesEnum)),
                                ClassId = new Guid(classId),
                                Count = (int?)(reader["Count"] as long?) ?? 1,
                                Fit = reader["Fit"] as string,
                                LowerTolerance = reader["LowerTolerance"] as string,
                                MinMax = reader["MinMax"] as string,
                                NominalUnit = Enum.GetName(typeof(UnitEnum), (UnitEnum)nominalUnit),
                                NominalValue = reader["NominalValue"] as string,
                                Reference = reader["Reference"] as string,
                                ReferenceSystem = reader["ReferenceSystem"] as string,
                                SourceId = sourceId == null ? Guid.Empty : (Guid?)new Guid(sourceId),
                                SpecialCategoryId = new Guid(specialCategoryId),
                                Value = reader["Text"] as string,
                                ToleranceTableColumn = reader["ToleranceTableColumn"] as string,
                                ToleranceTable = GetToleranceTable(toleranceTable),
                                ToleranceUnit = Enum.GetName(typeof(UnitEnum), (UnitEnum)toleranceUnit),
                                UpperTolerance = reader["UpperTolerance"] as string,
                                IcpId = hasIcpId ? (int?)(reader["IcpId"] as long?) : null,
                                CompareSourceId = compareSourceId == null ? Guid.Empty : new Guid(compareSourceId),
                                DirectCompareSourceId = directCompareSourceId == null ? Guid.Empty : new Guid(directCompareSourceId),
                                Conditions = hasConditionsString ? reader["ConditionsString"] as string : "",
                                Stamp = new StampModel
                                {
                                    Id = new Guid(stampId),
                                    Field = CreateFieldInfo(reader["DrawingCoordinate"] as string),
                                    Text = reader["StampText"] as string,
                                    CompareSourceId = stampCompareSourceId == null ? Guid.Empty : new Guid(stampCompareSourceId)
                                }
                            };

                            // Tags come from the shared lookup, so a characteristic without links
                            // gets an empty list.
                            result.CharacteristicTagIds = characteristicTags[result.Id].ToList();

                            yield return result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a tolerance table blob to a display name. No blob gives an empty string; an id
        /// missing from ToleranceTables, or mapped to a null name, gives the Guid's string form.
        /// </summary>
        private static string GetToleranceTable(byte[] toleranceTable)
        {
            if (toleranceTable == null) return string.Empty;

            var toleranceTableGuid = new Guid(toleranceTable);
            if (!ToleranceTables.TryGetValue(toleranceTableGuid, out string tableName) || tableName == null)
                tableName = toleranceTableGuid.ToString();

            return tableName;
        }

        /// <summary>
        /// Maps the Handles of the Stamps to their CharacteristicId for a given CAD document.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="docGuid">The document for which the handle stamp guid lookup is required.</param>
        /// <returns></returns>
        internal static Dictionary<string, Guid> ReadStampGuids4Handles(SQLiteConnection connection, Guid docGuid)
        {
            Dictionary<string, Guid> handleGuidLookup;
            // Maps each Handle to the StampId of its row for the given document version. Rows
            // lacking either value are skipped, and a handle that appears twice keeps the last row
            // read.
            using (SQLiteCommand commandRes = new SQLiteCommand("SELECT * FROM ReferencedCadStamps WHERE VersionId=" + Guid4Db(docGuid), connection))
            using (SQLiteDataReader reader = commandRes.ExecuteReader())
            {
                handleGuidLookup = new Dictionary<string, Guid>();

                while (reader.Read())
                {

                    if (!(reader["StampId"] is byte[] stampId)) continue;
                    if (!(reader["Handle"] is string handle)) continue;

                    handleGuidLookup[handle] = new Guid(stampId);
                }
            }

            return handleGuidLookup;
        }


        /// <summary>
        /// Converts a <see cref="CrossCutting.DataClasses.Point3D"/> to <see cref="Point"/>
        /// </summary>
        internal static Point ToPoint(this CrossCutting.DataClasses.Point3D p) => p == null ? new Point(0, 0) : new Point { X = p.X, Y = p.Y };

        /// <summary>
        /// Creates a <see cref="CrossCutting.DataClasses.ParamsModelExtent"/> from two <see cref="CrossCutting.DataClasses.Point3D"/>s
        /// </summary>
        internal static ParamsModelExtent ToParamsModelExtents(Point3D min, Point3D max) => new ParamsModelExtent
        {
            MinX = min.X,
            MinY = min.Y,
            MinZ = min.Z,
            MaxX = max.X,
            MaxY = max.Y,
            MaxZ = max.Z
        };

        /// <summary>
        /// Converts a <see cref="CrossCutting.DataClasses.ParamsModelExtent"/> to a <see cref="Rect"/>
        /// Notwendig für DrawingExtents, da diese größer als der Drawing part sein können und daher verschoben werden müssen
        /// </summary>
        internal static Rect ToRect(this ParamsModelExtent e, Vector offset)
        {
            // A null extent returns Rect.Empty before Offset is reached.
            if (e == null) return Rect.Empty;

            // new Rect(Point, Point) spans both points in any order, so swapped minimum and
            // maximum still give a positive size.
            var r = new Rect(new Point(e.MinX, e.MinY), new Point(e.MaxX, e.MaxY));
            // Rect is a struct, so Offset changes this local copy. For example, min (0,0), max
            // (10,5) and offset (2,-1) give X 2, Y -1, width 10 and height 5.
            r.Offset(offset);

            return r;
        }
    }
}
