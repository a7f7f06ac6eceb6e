/*
 * Defines the built-in inspection plan version attributes: twelve keys, each with a priority and a
 * display name in eight languages. Generate builds new attribute objects lazily on each
 * enumeration. Get turns one such enumeration into a list when the class is first initialised and
 * returns that same list to every caller. CsvKeys names a subset of those keys as plain strings,
 * kept apart from the attribute objects.
 */
using System.Collections.Generic;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataModel;

namespace Telvatec.Syretia.CrossCutting.Settings
{
    /// <summary>
    /// Static holder with no state beyond Get and CsvKeys, both set up during type initialisation.
    /// An exception inside Generate would therefore surface as a type initialisation failure on
    /// first use of the class.
    /// </summary>
    public static class DefaultInspectionPlanVersionAttributes
    {
        /// <summary>
        /// Gets the list of default inspection plan version attributes.
        /// </summary>
        public static ICollection<InspectionPlanVersionAttribute> Get { get; } = Generate().ToList();

        /// <summary>
        /// Iterator method: no object is created until the sequence is enumerated, and every
        /// enumeration yields twelve new instances, so changes to one result do not show in another
        /// or in Get. Priorities run from 12 down to 1 in yield order and each value is used once.
        /// Inserting an attribute means choosing its number relative to these.
        /// </summary>
        public static IEnumerable<InspectionPlanVersionAttribute> Generate()
        {
            // Highest priority, 12. Every attribute carries the same eight language codes in the
            // same order, en, de, fr, zh, it, es, cs, bg, each paired with that language's display
            // text. A further language has to be added to all twelve blocks to keep them uniform.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "Owner",
                Priority = 12,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Legal owner"),
                    new LocalizedAttribute("de", "Gesetzlicher Eigentümer"),
                    new LocalizedAttribute("fr", "Propriétaire légal"),
                    new LocalizedAttribute("zh", "法定所有人"),
                    new LocalizedAttribute("it", "Proprietario legale"),
                    new LocalizedAttribute("es", "Propietario legal"),
                    new LocalizedAttribute("cs", "Právní vlastník"),
                    new LocalizedAttribute("bg", "Законен собственик"),
                }
            };
            // PartNumber is the first of the six keys also listed in CsvKeys; its key string must
            // stay identical to the entry there.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "PartNumber",
                Priority = 11,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Identification number"),
                    new LocalizedAttribute("de", "Sachnummer"),
                    new LocalizedAttribute("fr", "Numéro d'identification"),
                    new LocalizedAttribute("zh", "识别号"),
                    new LocalizedAttribute("it", "Numero di identificazione"),
                    new LocalizedAttribute("es", "Número de identificación"),
                    new LocalizedAttribute("cs", "Číslo dílu"),
                    new LocalizedAttribute("bg", "Идентификационен номер"),
                }
            };
            // RevisionPart, priority 10, also appears in CsvKeys, directly after PartNumber as it
            // does here.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "RevisionPart",
                Priority = 10,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Revision index"),
                    new LocalizedAttribute("de", "Änderungsindex"),
                    new LocalizedAttribute("fr", "Index des révisions"),
                    new LocalizedAttribute("zh", "修订指数"),
                    new LocalizedAttribute("it", "Indice di revisione"),
                    new LocalizedAttribute("es", "Índice de revisión"),
                    new LocalizedAttribute("cs", "Index změn"),
                    new LocalizedAttribute("bg", "Индекс на ревизиите"),
                }
            };
            // Date has priority 9 and is not in CsvKeys, so only the attribute object carries this
            // key.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "Date",
                Priority = 9,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Date of issue"),
                    new LocalizedAttribute("de", "Ausgabedatum"),
                    new LocalizedAttribute("fr", "Date d'émission"),
                    new LocalizedAttribute("zh", "签发日期"),
                    new LocalizedAttribute("it", "Data di emissione"),
                    new LocalizedAttribute("es", "Fecha de emisión"),
                    new LocalizedAttribute("cs", "Datum vydání"),
                    new LocalizedAttribute("bg", "Дата на издаване"),
                }
            };
            // Title and TitleSupplementary are separate keys with adjacent priorities 8 and 7;
            // only Title is in CsvKeys.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "Title",
                Priority = 8,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Title"),
                    new LocalizedAttribute("de", "Titel"),
                    new LocalizedAttribute("fr", "Titre"),
                    new LocalizedAttribute("zh", "标题"),
                    new LocalizedAttribute("it", "Titolo"),
                    new LocalizedAttribute("es", "Título"),
                    new LocalizedAttribute("cs", "Název"),
                    new LocalizedAttribute("bg", "Заглавие"),
                }
            };
            yield return new InspectionPlanVersionAttribute
            {
                Key = "TitleSupplementary",
                Priority = 7,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Supplementary title"),
                    new LocalizedAttribute("de", "Zusätzlicher Titel"),
                    new LocalizedAttribute("fr", "Titre supplémentaire"),
                    new LocalizedAttribute("zh", "补充标题"),
                    new LocalizedAttribute("it", "Titolo supplementare"),
                    new LocalizedAttribute("es", "Título complementario"),
                    new LocalizedAttribute("cs", "Další název"),
                    new LocalizedAttribute("bg", "Допълнително заглавие"),
                }
            };
            // DrawingNumber (6) and DrawingRevision (5) both belong to CsvKeys, in this same
            // order.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "DrawingNumber",
                Priority = 6,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Drawing number"),
                    new LocalizedAttribute("de", "Zeichnungsnummer"),
                    new LocalizedAttribute("fr", "Numéro du dessin"),
                    new LocalizedAttribute("zh", "图纸编号"),
                    new LocalizedAttribute("it", "Numero di disegno"),
                    new LocalizedAttribute("es", "Número de dibujo"),
                    new LocalizedAttribute("cs", "Číslo výkresu"),
                    new LocalizedAttribute("bg", "Номер на чертежа"),
                }
            };
            yield return new InspectionPlanVersionAttribute
            {
                Key = "DrawingRevision",
                Priority = 5,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Revision status of drawing"),
                    new LocalizedAttribute("de", "Änderungsstand Zeichnung"),
                    new LocalizedAttribute("fr", "Statut de révision du dessin"),
                    new LocalizedAttribute("zh", "图纸的修订状态"),
                    new LocalizedAttribute("it", "Stato di revisione del disegno"),
                    new LocalizedAttribute("es", "Estado de revisión del dibujo"),
                    new LocalizedAttribute("cs", "Výkres stavu revize"),
                    new LocalizedAttribute("bg", "Статус на ревизия на чертежа"),
                }
            };
            // Material, Mass and Editor, priorities 4 down to 2, are left out of CsvKeys.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "Material",
                Priority = 4,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Material"),
                    new LocalizedAttribute("de", "Material"),
                    new LocalizedAttribute("fr", "Matériau"),
                    new LocalizedAttribute("zh", "材料"),
                    new LocalizedAttribute("it", "Materiale"),
                    new LocalizedAttribute("es", "Material"),
                    new LocalizedAttribute("cs", "Materiál"),
                    new LocalizedAttribute("bg", "Материал"),
                }
            };
            yield return new InspectionPlanVersionAttribute
            {
                Key = "Mass",
                Priority = 3,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Mass"),
                    new LocalizedAttribute("de", "Masse"),
                    new LocalizedAttribute("fr", "Masse"),
                    new LocalizedAttribute("zh", "群体"),
                    new LocalizedAttribute("it", "Massa"),
                    new LocalizedAttribute("es", "Masa"),
                    new LocalizedAttribute("cs", "Hromadné"),
                    new LocalizedAttribute("bg", "Маса"),
                }
            };
            // Editor, priority 2, is the second lowest and is not in CsvKeys.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "Editor",
                Priority = 2,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Editor"),
                    new LocalizedAttribute("de", "Bearbeiter"),
                    new LocalizedAttribute("fr", "Rédacteur"),
                    new LocalizedAttribute("zh", "编辑"),
                    new LocalizedAttribute("it", "Editore"),
                    new LocalizedAttribute("es", "Editor"),
                    new LocalizedAttribute("cs", "Editor"),
                    new LocalizedAttribute("bg", "Редактор"),
                }
            };
            // Lowest priority, 1, and the last attribute yielded. Its key TestPlanComment is the
            // final entry of CsvKeys, although its English display name is just Comment.
            yield return new InspectionPlanVersionAttribute
            {
                Key = "TestPlanComment",
                Priority = 1,
                LocalizedProperties = new[]
                {
                    new LocalizedAttribute("en", "Comment"),
                    new LocalizedAttribute("de", "Bemerkung"),
                    new LocalizedAttribute("fr", "Commentaire"),
                    new LocalizedAttribute("zh", "评论"),
                    new LocalizedAttribute("it", "Commento"),
                    new LocalizedAttribute("es", "Comentario"),
                    new LocalizedAttribute("cs", "Komentář"),
                    new LocalizedAttribute("bg", "Коментар"),
                }
            };
        }

        /// <summary>
        /// Six of the twelve keys, in the order they appear in Generate (priorities 11, 10, 8, 6,
        /// 5, 1). The field is readonly, but arrays are mutable, so callers can still replace its
        /// elements. Nothing ties these strings to the attributes beyond equal text, so renaming a
        /// Key in Generate needs the same edit here.
        /// </summary>
        public static readonly string[] CsvKeys =
        {
            "PartNumber", "RevisionPart", "Title", "DrawingNumber", "DrawingRevision", "TestPlanComment",
        };
    }
}
