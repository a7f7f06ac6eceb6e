using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.CrossCutting.DataClasses;
using Newtonsoft.Json;

namespace Telvatec.Syretia.CrossCutting.DataModel
{
    /// <summary>
    /// Persisted characteristic of a drawing. Its number, prefix and postfix make up the stamp
    /// label, and its sort number orders the JSON export.
    /// </summary>
    [Table("Characteristics")]
    public class Characteristic : ILocalizable<LocalizedCharacteristic>, IEquatable<Characteristic>
    {
        #region Konstruktoren

        /// <summary>
        /// Every new instance starts with SortNumber "9999" and empty index, prefix and postfix, so
        /// the string concatenations below never see null parts from a fresh object.
        /// </summary>
        public Characteristic()
        {
            // "9999" acts as the unset marker. SortNumberForJsonExport ignores it and falls back
            // to CharacteristicNumber.
            SortNumber = "9999";
            Index = string.Empty;
            Prefix = string.Empty;
            Postfix = string.Empty;
        }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// ID
        /// </summary>
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// ID des Ausgangsmerkmals
        /// </summary>
        public Guid? SourceId { get; set; }

        /// <summary>
        /// Das Ausgangsmerkmal
        /// </summary>
        public Characteristic Source { get; set; }

        /// <summary>
        /// ID des übergeordneten Quellmerkmals beim Vergleich
        /// </summary>
        public Guid? CompareSourceId { get; set; }

        /// <summary>
        /// ID des übergeordneten Quellmerkmals beim Vergleich wo die Merkmale nicht vereinigt wurden
        /// </summary>
        public Guid? DirectCompareSourceId { get; set; }

        /// <summary>
        /// Die Quelle des Merkmals.
        /// </summary>
        public CharacteristicSourceTypeFlag SourceType { get; set; }

        /// <summary>
        /// Gibt an, ob das Merkmal als gelöscht markiert ist.
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Type of the characteristic.
        /// </summary>
        public CharacteristicTypesEnum CharacteristicType { get; set; }

        /// <summary>
        /// The original text from the CAD document.
        /// </summary>
        public string OriginalCadText { get; set; }

        private string _text;
        /// <summary>
        /// The characteristic text.
        /// </summary>
        public string Text
        {
            get => _text;
            // Line breaks are folded to single spaces, so "a\r\nb" and "a\nb" are both stored as
            // "a b". Null stays null.
            set => _text = value?.Replace("\r\n", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Nummer für automatische Nummerierung.
        /// </summary>
        public int? CharacteristicNumber { get; set; }

        /// <summary>
        /// Index of a characteristic row including the value and structure information.
        /// </summary>
        [NotMapped]
        public string Index { get; set; }


        /// <summary>
        /// Nominal value of the characteristic.
        /// </summary>
        public string NominalValue { get; set; }

        /// <summary>
        /// Nominal value of the characteristic as decimal number.
        /// </summary>
        [NotMapped]
        public decimal NominalValueAsDecimal => AngleConverter.ConvertToDecimal(NominalValue) ?? 0;

        /// <summary>
        /// Physical unit of the nominal value.
        /// </summary>
        public UnitEnum NominalUnit { get; set; }

        /// <summary>
        /// Width of the upper tolerance.
        /// </summary>
        public string UpperTolerance { get; set; }

        /// <summary>
        /// Width of the upper tolerance as decimal number.
        /// </summary>
        [NotMapped]
        public decimal UpperToleranceAsDecimal => AngleConverter.ConvertToDecimal(UpperTolerance) ?? 0;

        /// <summary>
        /// Width of lower tolerance.
        /// </summary>
        public string LowerTolerance { get; set; }

        /// <summary>
        /// Width of lower tolerance as decimal number.
        /// </summary>
        [NotMapped]
        public decimal LowerToleranceAsDecimal => AngleConverter.ConvertToDecimal(LowerTolerance) ?? 0;

        /// <summary>
        /// Physical unit of the tolerance values.
        /// </summary>
        public UnitEnum ToleranceUnit { get; set; }

        /// <summary>
        /// Fit of the characteristic.
        /// </summary>
        public string Fit { get; set; }

        /// <summary>
        /// Number of repetitions.
        /// </summary>
        /// <remarks>Count greater 1 adds a "*" to a drawing.</remarks>
        public int Count { get; set; } = 1;

        /// <summary>
        /// Surface roughness.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Type of surface roughness.
        /// </summary>
        public string ReferenceSystem { get; set; }

        /// <summary>
        /// Type of min or max requirement.
        /// </summary>
        public MinMaxEnum MinMax { get; set; }

        /// <summary>
        /// Requirements set in the tolerance field behind the main term.
        /// </summary>
        public CharacteristicConditions Conditions { get; set; }

        /// <summary>
        /// List of conditions as string from the CAD dll.
        /// </summary>
        public string ConditionsString { get; set; }


        /// <summary>
        /// Whether to evaluate the tolerances from a referenced tabulated-tolerance-standard.
        /// </summary>
        /// <remarks>If false the stored tolerances are relevant.</remarks>
        public bool UseToleranceTable { get; set; }

        /// <summary>
        /// ID of the referenced tabulated-tolerance.
        /// </summary>
        public Guid? ToleranceTableId { get; set; }

        /// <summary>
        /// Column to use for tabulated-tolerances.
        /// </summary>
        public string ToleranceTableColumn { get; set; }

        /// <summary>
        /// ID of characteristic class (veralteter EDV-Begriff: "Merkmalsklasse")
        /// </summary>
        public Guid ClassId { get; set; }

        /// <summary>
        /// Gets or sets the characteristic class.
        /// </summary>
        public CharacteristicClass Class { get; set; }

        /// <summary>
        /// ID of special category
        /// </summary>
        public Guid SpecialCategoryId { get; set; }

        /// <summary>
        /// Gets or sets the special category.
        /// </summary>
        public SpecialCategory SpecialCategory { get; set; }

        /// <summary>
        /// List of tagged characteristics for Viewers (Tags equal markings for partial drawings)
        /// </summary>
        public ICollection<TaggedCharacteristic> TaggedCharacteristics { get; set; }

        /// <summary>
        /// List of stamps for a characteristic
        /// </summary>
        public ICollection<Stamp> Stamps { get; set; }

        /// <summary>
        /// List of characteristics in multiple Cad Files
        /// </summary>
        [JsonIgnore]
        public ICollection<ReferencedCadCharacteristic> ReferencedCadCharacteristics { get; set; }

        /// <summary>
        /// List of sachmerkmalleistenView
        /// </summary>
        public ICollection<CharacteristicInspectionPlanVersion> CharacteristicInspectionPlanVersions { get; set; }

        /// <summary>
        /// List of additional properties
        /// </summary>
        public string CustomProperties { get; set; }

        /// <summary>
        /// ICP ID
        /// </summary>
        public int? IcpId { get; set; }

        public string SortNumber { get; set; }

        /// <summary>
        /// Sort number of a characteristic. Must be unique throughout the entire ICP.
        /// </summary>
        [NotMapped]
        public decimal SortNumberAsDecimal
        {
            // Parses with the invariant culture, so "12.5" is read the same on every machine.
            get
            {
                // Null, empty or whitespace sort numbers read as zero.
                if (string.IsNullOrWhiteSpace(SortNumber))
                {
                    return decimal.Zero;
                }
                // A value that fails to parse also leaves zero, because the TryParse result is
                // ignored.
                decimal.TryParse(SortNumber, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out var sortNumberAsDecimal);

                return sortNumberAsDecimal;
            }
        }

        /// <summary>
        /// Export sort key of the form "DDDD|NNNN". A characteristic in the third document version
        /// of its plan (index 2) with SortNumber "12" gives "0002|0012". Without a parent document
        /// and plan version, the "DDDD|" part is left off.
        /// </summary>
        [NotMapped]
        public string SortNumberForJsonExport
        {
            get
            {
                var sortNumberForJsonExport = string.Empty;

                var documentVersion = this.GetParentDocumentVersion();
                var parentIcpVersion = this.GetParentInspectionPlanVersion();
                if (documentVersion != null && parentIcpVersion != null)
                {
                    var documentVersionIndex = GetDocumentVersionIndex(parentIcpVersion, documentVersion);
                    if (documentVersionIndex < 0)
                    {
                        // A document version that is not found in its plan sorts after all found
                        // ones.
                        documentVersionIndex = 9999;
                    }

                    sortNumberForJsonExport += $"{documentVersionIndex:0000}|";
                }

                // A sort number of zero or 9999 counts as unset and is replaced by
                // CharacteristicNumber, or 0 if that is null. Number 7 gives "0007".
                sortNumberForJsonExport += (SortNumberAsDecimal != decimal.Zero && SortNumberAsDecimal != new decimal(9999)) ? $"{SortNumberAsDecimal:0000}" : $"{CharacteristicNumber ?? 0:0000}";


                return sortNumberForJsonExport;
            }
        }

        /// <summary>
        /// Stamp number with prefix and postfix
        /// </summary>
        /// <param name="minNumDigits"></param>
        /// <returns></returns>
        public string StampNumberFull(int minNumDigits)
        {
            // minNumDigits sets the zero padding. Prefix "A", number 5 and 3 digits give "A005". A
            // null number prints as zeros.
            return Prefix + (CharacteristicNumber ?? 0).ToString(string.Format("D{0}", minNumDigits)) + Postfix;
        }

        /// <summary>
        /// Fixed four-digit padding keeps string order equal to numeric order for numbers up to
        /// 9999.
        /// </summary>
        [NotMapped]
        public string StampNumberFullForSorting => $"{Prefix}{CharacteristicNumber ?? 0:0000}{Postfix}";

        public string Prefix { get; set; }

        public string Postfix { get; set; }

        /// <summary>
        /// Navigation properties and collections are compared by reference. Two loads with equal
        /// content but separate collection instances are therefore unequal. CompareSourceId and
        /// DirectCompareSourceId take no part in the comparison.
        /// </summary>
        public bool Equals(Characteristic other)
        {
            if (other == null)
                return false;

            if (other.Id != Id) return false;
            if (other.SourceId != SourceId) return false;
            if (other.Source != Source) return false;
            if (other.SourceType != SourceType) return false;
            if (other.Deleted != Deleted) return false;
            if (other.CharacteristicType != CharacteristicType) return false;
            if (other.OriginalCadText != OriginalCadText) return false;
            if (other.Text != Text) return false;
            if (other.CharacteristicNumber != CharacteristicNumber) return false;
            if (other.NominalValue != NominalValue) return false;
            if (other.NominalUnit != NominalUnit) return false;
            if (other.UpperTolerance != UpperTolerance) return false;
            if (other.LowerTolerance != LowerTolerance) return false;
            if (other.ToleranceUnit != ToleranceUnit) return false;
            if (other.Fit != Fit) return false;
            if (other.Count != Count) return false;
            if (other.Reference != Reference) return false;
            if (other.ReferenceSystem != ReferenceSystem) return false;
            if (other.MinMax != MinMax) return false;
            if (!string.Equals(other.ConditionsString, ConditionsString)) return false;
            if (other.UseToleranceTable != UseToleranceTable) return false;
            if (other.ToleranceTableId != ToleranceTableId) return false;
            if (other.ToleranceTableColumn != ToleranceTableColumn) return false;
            if (other.ClassId != ClassId) return false;
            if (other.Class != Class) return false;
            if (other.SpecialCategoryId != SpecialCategoryId) return false;
            if (other.SpecialCategory != SpecialCategory) return false;
            if (other.TaggedCharacteristics != TaggedCharacteristics) return false;
            if (other.Stamps != Stamps) return false;
            if (other.ReferencedCadCharacteristics != ReferencedCadCharacteristics) return false;
            if (other.CharacteristicInspectionPlanVersions != CharacteristicInspectionPlanVersions) return false;
            if (other.CustomProperties != CustomProperties) return false;
            if (other.LocalizedProperties != LocalizedProperties) return false;
            if (other.IcpId != IcpId) return false;
            if (other.SortNumber != SortNumber) return false;
            if (other.Prefix != Prefix) return false;
            return other.Postfix == Postfix;
        }

        #endregion

        public ICollection<LocalizedCharacteristic> LocalizedProperties { get; set; }

        /// <summary>
        /// The copy shares every collection and navigation object with the original. Changing a
        /// list through the copy also changes it for the original.
        /// </summary>
        public Characteristic ShallowCopy()
        {
            var copy = new Characteristic ();
            CopyContent(this, copy);
            return copy;
        }

        /// <summary>
        /// Does nothing when either argument is null. Reference members are assigned, not cloned.
        /// </summary>
        public static void CopyContent(Characteristic source, Characteristic target)
        {
            if (source == null || target == null) return;

            target.Id = source.Id;
            target.SourceId = source.SourceId;
            target.Source = source.Source;
            target.SourceType = source.SourceType;
            target.CompareSourceId = source.CompareSourceId;
            target.DirectCompareSourceId = source.DirectCompareSourceId;
            target.Deleted = source.Deleted;
            target.CharacteristicType = source.CharacteristicType;
            target.OriginalCadText = source.OriginalCadText;
            // Passes through the Text setter again, which changes nothing because the line breaks
            // were already folded.
            target.Text = source.Text;
            target.CharacteristicNumber = source.CharacteristicNumber;
            target.NominalValue = source.NominalValue;
            target.NominalUnit = source.NominalUnit;
            target.UpperTolerance = source.UpperTolerance;
            target.LowerTolerance = source.LowerTolerance;
            target.ToleranceUnit = source.ToleranceUnit;
            target.Fit = source.Fit;
            target.Count = source.Count;
            target.Reference = source.Reference;
            target.ReferenceSystem = source.ReferenceSystem;
            target.MinMax = source.MinMax;
            target.Conditions = source.Conditions;
            target.ConditionsString = source.ConditionsString;
            target.UseToleranceTable = source.UseToleranceTable;
            target.ToleranceTableId = source.ToleranceTableId;
            target.ToleranceTableColumn = source.ToleranceTableColumn;
            target.ClassId = source.ClassId;
            target.Class = source.Class;
            target.SpecialCategoryId = source.SpecialCategoryId;
            target.SpecialCategory = source.SpecialCategory;
            target.TaggedCharacteristics = source.TaggedCharacteristics;
            target.Stamps = source.Stamps;
            target.ReferencedCadCharacteristics = source.ReferencedCadCharacteristics;
            target.CharacteristicInspectionPlanVersions = source.CharacteristicInspectionPlanVersions;
            target.CustomProperties = source.CustomProperties;
            target.LocalizedProperties = source.LocalizedProperties; // Copy list reference
            target.IcpId = source.IcpId;
            target.SortNumber = source.SortNumber;
            target.Prefix = source.Prefix;
            target.Postfix = source.Postfix;
        }

        /// <summary>
        /// Gets the parent inspection plan version.
        /// </summary>
        /// <returns></returns>
        private InspectionPlanVersion GetParentInspectionPlanVersion()
        {
            var documentVersion = GetParentDocumentVersion();
            if (documentVersion == null)
            {
                return null;
            }

            var parentInspectionPlanVersion = documentVersion.InspectionPlanVersion;
            if (parentInspectionPlanVersion == null)
            {
                return null;
            }


            return parentInspectionPlanVersion;
        }

        /// <summary>
        /// Gets the parent document version.
        /// </summary>
        /// <returns></returns>
        private DocumentVersion GetParentDocumentVersion()
        {
            // The parent document is taken from the first CAD reference only. A characteristic
            // placed in several documents sorts by whichever reference comes first in the
            // collection.
            if (ReferencedCadCharacteristics == null)
            {
                return null;
            }

            if (ReferencedCadCharacteristics.Count <= 0)
            {
                return null;
            }
            
            var referencedCadCharacteristic = ReferencedCadCharacteristics.FirstOrDefault();
            return referencedCadCharacteristic?.Version;
        }

        /// <summary>
        /// Gets the document version index.
        /// </summary>
        /// <param name="planVersion">The plan version.</param>
        /// <param name="documentVersion">The document version.</param>
        /// <returns></returns>
        private static int GetDocumentVersionIndex(InspectionPlanVersion planVersion, DocumentVersion documentVersion)
        {
            // Returns -1 when the plan has no document list, when no document is given, or when
            // the document is not in the plan.
            if (planVersion?.DocumentVersions == null)
            {
                return -1;
            }

            if (documentVersion == null)
            {
                return -1;
            }

            // Orders by title using natural order ("Sheet2" before "Sheet10") and then by version
            // string, so the index stays stable regardless of the order in which the versions were
            // stored.
            var documentVersionsInPlan = planVersion.DocumentVersions.OrderBy(x => x.Title, NaturalOrderComparer.Instance).ThenBy(x => x.Version).ToList();
            var index = -1;
            for (var i = 0; i < documentVersionsInPlan.Count; i++)
            {
                var version = documentVersionsInPlan[i];
                if (version != null)
                {
                    // Matches by Id, not by reference, so a separately loaded instance of the same
                    // document is still found.
                    if (version.Id.Equals(documentVersion.Id))
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Gets the valid or default compare source identifier.
        /// </summary>
        /// <returns></returns>
        public Guid? GetValidOrDefaultCompareSourceId()
        {
            // A null or empty CompareSourceId falls back to the characteristic's own Id.
            return CompareSourceId.IsNullOrEmptyGuid() ? Id : CompareSourceId;
        }

        public bool IsAttributiveType => CharacteristicType == CharacteristicTypesEnum.Attributive;

        public bool IsVariableType => CharacteristicType == CharacteristicTypesEnum.Variable;

        [NotMapped]
        public bool IsDuplicate
        {
            get
            {
                // Counts as a duplicate only when it has a real source Id and the Duplicated flag
                // is set. The flag alone or the Id alone is not enough.
                if (SourceId != null && SourceId != Guid.Empty && SourceType.HasFlag(CharacteristicSourceTypeFlag.Duplicated))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
