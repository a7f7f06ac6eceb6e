/*
 * Adds a nullable text column, ConditionsString, to the Characteristics table. It then fills that
 * column from the integer Conditions column, writing the name of the CharacteristicConditions
 * member whose value matches, except that the first member is written as an empty string. Down
 * only drops the new column, so Conditions keeps its data and Up can rebuild the same text later.
 * BuildTargetModel is the model snapshot EF Core keeps with the migration: it lists every entity,
 * key, index and relationship as they stand once Up has run. Within Up, AddColumn must come before
 * UpdateData, because the update writes into the column that AddColumn creates.
 */
using System;
using System.Linq;
using Telvatec.Syretia.CrossCutting.DataModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    /// <summary>
    /// Binds the migration to DatabaseContext, so the tooling applies it only for that context. The
    /// id in the Migration attribute fixes where it sorts among the other migrations, and EF
    /// records that id in its history table once Up has run.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20190319153636_ConditionsString")]
    public class ConditionsString : Migration
    {
        /// <summary>
        /// Operations run in the order they are added to the builder. The column therefore exists
        /// before UpdateData targets it; swapping the two calls would make the update refer to a
        /// column that is not there yet.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column must be nullable because existing rows get no default value. Any row
            // whose Conditions value matches no declared member of the enum is skipped by the
            // update below and keeps null here.
            migrationBuilder.AddColumn<string>(
                name: "ConditionsString",
                table: "Characteristics",
                nullable: true);

            // Enum.GetNames and Enum.GetValues both return the members sorted by value. Index i of
            // the names therefore lines up with index i of the values, and the UpdateData call
            // pairs the two arrays by exactly that index.
            var listNames = Enum.GetNames(typeof(CharacteristicConditions));
            // The first entry in value order is replaced by an empty string, so rows holding that
            // value get "" instead of the member's name. For an enum whose members are valued 0, 1
            // and 2, the array becomes "", then the second member's name, then the third member's
            // name.
            listNames[0] = string.Empty;
            // The values come back boxed as the enum type. The Select in the update unboxes each
            // one to int, which works only when the enum's underlying type is int; any other
            // underlying type throws InvalidCastException there. Each int is then turned into its
            // decimal string, so a member valued 3 becomes the key "3".
            var listVals = Enum.GetValues(typeof(CharacteristicConditions));

            // This overload issues one update per key. For each index i, it sets ConditionsString
            // to listNames[i] on the rows where Conditions equals keyValues[i], so both arrays
            // must have the same length, which holds because both come from the same enum. Tracing
            // members valued 0, 1 and 2: rows with Conditions 1 get the second member's name, and
            // rows with 0 get the empty string. Rows whose value is not a declared member are
            // never matched.
            migrationBuilder.UpdateData(
                table: "Characteristics",
                keyColumn: "Conditions",
                keyValues: listVals.Cast<object>().Select(x => ((int) x).ToString()).ToArray(),
                column: "ConditionsString",
                values: listNames);
        }

        /// <summary>
        /// Reverses Up by dropping the column, together with all the text it held. Conditions is
        /// left untouched, so running Up again regenerates the same strings from it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ConditionsString",
                table: "Characteristics");
        }

        /// <summary>
        /// Describes the whole model as it stands after this migration. EF compares this
        /// description, not the database, with the current model when it works out what the next
        /// migration must change, so it has to show Characteristic with ConditionsString, as Up
        /// leaves it.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Stores the EF Core tooling version that produced this snapshot as a model
            // annotation. It creates or alters no table.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

            // Entities are named by their full type name as a string, so this block does not
            // depend on the CLR classes. This first pass declares the columns, keys, indexes and
            // table names of every entity; the foreign keys between them are added in a second
            // pass further down.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    // ValueGeneratedOnAdd marks the Guid key as generated by EF when the entity is
                    // added, rather than supplied by the caller. The same setting appears on every
                    // single-column Id in this snapshot.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Deleted");

                    b.Property<string>("JsonTable");

                    // The nullable Guid makes SourceId optional. It is the foreign key of the
                    // self-reference to another CadTable, which is configured in the relationship
                    // section.
                    b.Property<Guid?>("SourceId");

                    b.Property<string>("Title");

                    b.HasKey("Id");

                    // Each foreign key column gets its own index. This one backs the SourceId
                    // self-reference, so finding the tables that point at a given source does not
                    // scan the whole table.
                    b.HasIndex("SourceId");

                    b.ToTable("CadTables");
                });

            // Join entity between CadTable and InspectionPlanVersion, with no Id of its own. The
            // pair of foreign keys forms the primary key, so a given table can be linked to a
            // given plan version at most once.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CadTableId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CadTableId", "InspectionPlanVersionId");

                    // Only InspectionPlanVersionId gets a separate index. CadTableId is the
                    // leading column of the composite primary key, and that key's index already
                    // serves lookups by it.
                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CadTableInspectionPlanVersions");
                });

            // Characteristic is the table that Up changes. Its property list already contains
            // ConditionsString beside Conditions, matching the schema after the migration.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("CharacteristicNumber");

                    b.Property<int>("CharacteristicType");

                    b.Property<Guid>("ClassId");

                    // CompareSourceId, and DirectCompareSourceId below, are nullable Guids with no
                    // relationship configured in this snapshot. The database keeps them as plain
                    // columns without a foreign key; only SourceId is tied to another
                    // Characteristic.
                    b.Property<Guid?>("CompareSourceId");

                    // Integer column that holds the CharacteristicConditions value. Up uses it as
                    // the key when filling ConditionsString.
                    b.Property<int>("Conditions");

                    // The column added by Up, declared here as an optional string with no length
                    // limit, to match AddColumn with nullable set to true.
                    b.Property<string>("ConditionsString");

                    b.Property<int>("Count");

                    b.Property<string>("CustomProperties");

                    b.Property<bool>("Deleted");

                    b.Property<Guid?>("DirectCompareSourceId");

                    b.Property<string>("Fit");

                    b.Property<int?>("IcpId");

                    b.Property<string>("LowerTolerance");

                    b.Property<int>("MinMax");

                    b.Property<int>("NominalUnit");

                    b.Property<string>("NominalValue");

                    b.Property<string>("OriginalCadText");

                    b.Property<string>("Postfix");

                    b.Property<string>("Prefix");

                    b.Property<string>("Reference");

                    b.Property<string>("ReferenceSystem");

                    b.Property<string>("SortNumber");

                    b.Property<Guid?>("SourceId");

                    b.Property<int>("SourceType");

                    b.Property<Guid>("SpecialCategoryId");

                    b.Property<string>("Text");

                    b.Property<string>("ToleranceTableColumn");

                    // ToleranceTableId also has no foreign key in this snapshot. It is an ordinary
                    // nullable column that sits beside the UseToleranceTable flag and the
                    // ToleranceTableColumn text.
                    b.Property<Guid?>("ToleranceTableId");

                    b.Property<int>("ToleranceUnit");

                    b.Property<string>("UpperTolerance");

                    b.Property<bool>("UseToleranceTable");

                    // A single Guid primary key. The three indexes below cover the foreign keys
                    // ClassId, SourceId and SpecialCategoryId, which are defined in the
                    // relationship section.
                    b.HasKey("Id");

                    b.HasIndex("ClassId");

                    b.HasIndex("SourceId");

                    b.HasIndex("SpecialCategoryId");

                    b.ToTable("Characteristics");
                });

            // CharacteristicClass is the principal that characteristics point to through ClassId.
            // Each class belongs to exactly one project, through its required ProjectId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CharacteristicType");

                    b.Property<int>("ClassGroup");

                    // IsRequired makes FriendlyName a NOT NULL column. Strings without it are
                    // nullable, because string is a reference type; the same rule applies to every
                    // string in this snapshot.
                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<bool>("IsEnabled");

                    b.Property<int>("NominalUnit");

                    b.Property<int>("OldTelvatecId");

                    b.Property<string>("ParentClass");

                    // A non-nullable Guid, so every class must name a project. Deleting that
                    // project cascades to the class, as configured in the relationship section.
                    b.Property<Guid>("ProjectId");

                    b.Property<int>("QdasClass");

                    b.Property<int>("ToleranceUnit");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("CharacteristicClasses");
                });

            // Join entity between Characteristic and InspectionPlanVersion, keyed by the two ids
            // together. As with the CadTable join, only the second key column gets its own index.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CharacteristicInspectionPlanVersions");
                });

            // Tags are owned by a project through the required ProjectId. Characteristics are
            // linked to them through the TaggedCharacteristic join entity at the end of the model.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ColorString");

                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<string>("MappedIcpIds");

                    b.Property<int>("Priority");

                    b.Property<Guid>("ProjectId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("CharacteristicTags");
                });

            // Document carries only a name. Its versions point to it through the optional
            // DocumentId column on DocumentVersion.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("Documents");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // A byte[] property maps to a binary column, so the file content is stored
                    // inside the row itself.
                    b.Property<byte[]>("Binary");

                    // A required foreign key, so every binary belongs to one document version and
                    // is deleted together with it.
                    b.Property<Guid>("DocumentVersionId");

                    b.Property<string>("FileName");

                    b.Property<bool>("IsLoadable");

                    b.HasKey("Id");

                    b.HasIndex("DocumentVersionId");

                    b.ToTable("DocumentBinaries");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CustomProperties");

                    b.Property<string>("Description");

                    // DocumentId is nullable, so a version can exist without a Document.
                    // InspectionPlanVersionId is not nullable, so every version must belong to a
                    // plan version.
                    b.Property<Guid?>("DocumentId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.Property<string>("InternalFileName");

                    b.Property<string>("OriginalFileName");

                    b.Property<string>("OriginalHash");

                    b.Property<string>("Title");

                    b.Property<string>("Version");

                    b.HasKey("Id");

                    b.HasIndex("DocumentId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("DocumentVersions");
                });

            // InspectionPlanVersion is the principal for the document versions and for both join
            // entities that link CAD tables and characteristics to a plan version.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CustomProperties");

                    b.Property<string>("Description");

                    b.Property<Guid>("ProjectId");

                    b.Property<string>("Title");

                    b.Property<string>("Version");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("InspectionPlanVersions");
                });

            // Each Localized entity holds the text of one parent in one language, under its own
            // Id. LanguageCode is required, but no index here spans the parent and the language
            // together, so the database alone does not block a second row for the same pair.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<string>("Comment");

                    b.Property<string>("Label");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.ToTable("LocalizedCharacteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicClassId");

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicClassId");

                    b.ToTable("LocalizedCharacteristicClasses");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicTagId");

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicTagId");

                    b.ToTable("LocalizedCharacteristicTags");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.Property<Guid>("SpecialCategoryId");

                    b.HasKey("Id");

                    b.HasIndex("SpecialCategoryId");

                    b.ToTable("LocalizedSpecialCategories");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("LanguageCode")
                        .IsRequired();

                    b.Property<string>("Name");

                    b.Property<Guid>("StampTemplateId");

                    b.HasKey("Id");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("LocalizedStampTemplates");
                });

            // Project sits at the root of the ownership chain: classes, tags, special categories,
            // stamp templates and plan versions all hold a required ProjectId to it.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Project", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AngleColumn");

                    // AngleTable, LengthTable and RoundnessTable are nullable Guids with no
                    // relationship in this snapshot, so they are plain columns. Each one pairs
                    // with the text column that shares its prefix.
                    b.Property<Guid?>("AngleTable");

                    b.Property<string>("CustomProperties");

                    b.Property<string>("Description");

                    b.Property<string>("LengthColumn");

                    b.Property<Guid?>("LengthTable");

                    b.Property<string>("RoundnessColumn");

                    b.Property<Guid?>("RoundnessTable");

                    b.Property<string>("Title");

                    b.HasKey("Id");

                    b.ToTable("Projects");
                });

            // Each ReferencedCad entity links one item to a DocumentVersion through VersionId and
            // stores a Handle string. The relationships below cascade from the version but
            // restrict deletion of the item.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<bool>("Deleted");

                    b.Property<string>("Handle");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadCharacteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Handle");

                    b.Property<Guid>("StampId");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("StampId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadStamps");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Handle");

                    b.Property<Guid>("StampTemplateId");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("StampTemplateId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadStampTemplates");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CadTableId");

                    b.Property<string>("Handle");

                    b.Property<string>("OriginalHandle");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("CadTableId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadTables");
                });

            // SpecialCategory is owned by a project and must name a stamp template.
            // Characteristics refer to it through SpecialCategoryId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<string>("MappedIcpIds");

                    b.Property<string>("ParentCategory");

                    b.Property<int>("Priority");

                    b.Property<Guid>("ProjectId");

                    // A required Guid, so every special category names exactly one stamp template.
                    // The relationship below refuses to delete a template that a category still
                    // uses.
                    b.Property<Guid>("StampTemplateId");

                    b.Property<int>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("SpecialCategories");
                });

            // A stamp belongs to one characteristic and is drawn from one stamp template. Both
            // foreign keys are required.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid?>("CompareSourceId");

                    b.Property<string>("CustomProperties");

                    b.Property<string>("DrawingCoordinate");

                    b.Property<Guid>("StampTemplateId");

                    b.Property<string>("Text");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("Stamps");
                });

            // Stamp templates are owned by a project. Stamps, special categories and
            // ReferencedCadStampTemplate rows all depend on them.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Alpha");

                    // ColorString, Prefix and Suffix are all NOT NULL here. CharacteristicTag's
                    // ColorString, by contrast, is optional.
                    b.Property<string>("ColorString")
                        .IsRequired();

                    b.Property<int>("DefaultPosition");

                    b.Property<double>("DistanceToText");

                    b.Property<bool>("FillStamp");

                    b.Property<int>("Form");

                    b.Property<double>("MinDistanceForConnectionLine");

                    b.Property<string>("Prefix")
                        .IsRequired();

                    b.Property<Guid>("ProjectId");

                    b.Property<double>("Radius");

                    b.Property<string>("Suffix")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("StampTemplates");
                });

            // The join entity's table name differs from its type name. Raw SQL that targets it has
            // to use CharacteristicTagCharacteristics.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("CharacteristicTagId");

                    b.HasKey("CharacteristicId", "CharacteristicTagId");

                    b.HasIndex("CharacteristicTagId");

                    b.ToTable("CharacteristicTagCharacteristics");
                });

            // The second pass reopens each entity to add its foreign keys. Cascade deletes the
            // dependent rows along with the principal. Restrict makes the database refuse to
            // delete a principal that still has dependents.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    // A self-reference with no inverse navigation, since WithMany is empty. No
                    // delete behavior is stated, so EF's default for an optional relationship
                    // applies to SourceId.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
                {
                    // Both sides cascade, so removing either a CadTable or an
                    // InspectionPlanVersion also removes every link row that mentions it.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
                        .WithMany("CadTableInspectionPlanVersions")
                        .HasForeignKey("CadTableId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("CadTableInspectionPlanVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
                {
                    // Restrict means a CharacteristicClass cannot be deleted while any
                    // characteristic still refers to it through ClassId. The SpecialCategory
                    // relationship just below follows the same rule.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "Class")
                        .WithMany("Characteristics")
                        .HasForeignKey("ClassId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // An optional self-reference to the characteristic it was derived from. As
                    // with CadTable, it has no inverse collection and no stated delete behavior.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("Characteristics")
                        .HasForeignKey("SpecialCategoryId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
                {
                    // Deleting a project cascades to its characteristic classes. The same cascade
                    // is configured below for tags, plan versions, special categories and stamp
                    // templates.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicClasses")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
                {
                    // Link rows disappear when either the characteristic or the plan version is
                    // deleted, just as they do for the CadTable join.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("CharacteristicInspectionPlanVersions")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("CharacteristicInspectionPlanVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicTags")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", b =>
                {
                    // Removing a document version removes all its binaries along with it.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
                        .WithMany("DocumentBinaries")
                        .HasForeignKey("DocumentVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
                {
                    // HasOne names no navigation, so DocumentVersion has no property pointing back
                    // to its Document; only Document exposes DocumentVersions. The key is optional
                    // and no delete behavior is stated.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("DocumentId");

                    // Deleting a plan version cascades to its document versions. Through the
                    // VersionId cascades further down, that in turn removes their ReferencedCad
                    // rows.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", b =>
                {
                    // There is no navigation on the dependent side here either: the project sees
                    // its plan versions, but a plan version only holds ProjectId.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project")
                        .WithMany("InspectionPlanVersions")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
                {
                    // Localized rows are deleted with their parent. The next four blocks repeat
                    // the same pattern, and each parent exposes its rows as LocalizedProperties.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "CharacteristicClass")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicClassId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicTagId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("SpecialCategoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", b =>
                {
                    // The link row goes with its document version, through Cascade on VersionId. A
                    // characteristic that is still referenced from any document version cannot be
                    // deleted, because of Restrict. The stamp, stamp template and CAD table links
                    // below repeat this split.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Stamp", "Stamp")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("StampId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("CadTableId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", b =>
                {
                    // A special category goes with its project. Its stamp template, however, is
                    // protected from deletion while the category still points to it.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
                {
                    // A characteristic's stamps are deleted with it, while a stamp template that
                    // any stamp still uses cannot be deleted.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("Stamps")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("Stamps")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
                {
                    // Stamp templates are removed with their project, like the other project-owned
                    // entities.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("StampTemplates")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
                {
                    // Tag links cascade from both sides, so deleting either a characteristic or a
                    // tag clears the join rows that pair them.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("TaggedCharacteristics")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
                        .WithMany("TaggedCharacteristics")
                        .HasForeignKey("CharacteristicTagId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
