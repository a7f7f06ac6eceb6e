/*
 * Adds a required boolean Deleted column to the ReferencedCadCharacteristics table and removes it
 * again when the migration is reverted. Rows that already exist are given false. Up and Down are
 * exact inverses for the schema, but any values stored in the column are lost on revert.
 * BuildTargetModel records the whole entity model as it stands once Up has run. It names every
 * entity by a string, so the record stays fixed even when the entity classes change later. Its
 * first pass declares each entity's columns, keys, indexes and table, and its second pass declares
 * the relationships, which refer back to properties from the first pass.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    /// <summary>
    /// DbContext binds this migration to DatabaseContext, so it is only picked up for that context.
    /// The Migration id is the key EF stores in its history table once the migration is applied,
    /// and migrations are ordered by comparing these ids. Renaming the id makes an already applied
    /// database treat this as a new, pending migration.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20170321123200_V0.9.9.0")]
    public class V0990 : Migration
    {

        /// <summary>
        /// The column is non-nullable, and defaultValue false gives every existing row a value.
        /// Without it, the NOT NULL column could not be added to a table that already holds rows.
        /// The matching Deleted property in BuildTargetModel below must stay in step with this
        /// operation.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "Deleted",
                table: "ReferencedCadCharacteristics",
                nullable: false,
                defaultValue: false);
        }

        /// <summary>
        /// Drops only the column added in Up and leaves every other column and row of
        /// ReferencedCadCharacteristics in place. Running Up again afterwards refills the column
        /// with false, not with the values it held before.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Deleted",
                table: "ReferencedCadCharacteristics");
        }

        /// <summary>
        /// EF reads this method as the model this migration leads to, not the current entity
        /// classes. Later migrations are computed as differences against model snapshots like this
        /// one, so editing it to follow newer model changes would skew those comparisons.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core tooling produced this snapshot. It is metadata only and
            // creates no column or table.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752");

            // Entities are named by full type name as a string, not by CLR type, so this snapshot
            // keeps compiling if the class is renamed or removed. SourceId has no relationship
            // here; the self-reference to another CadTable is added in the relationship pass
            // further down.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable",
                b =>
                {
                    // A Guid key marked ValueGeneratedOnAdd lets EF supply the key when a new
                    // entity is added without one, so callers need not assign Id before saving.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Deleted");

                    b.Property<string>("JsonTable");

                    b.Property<Guid?>("SourceId");

                    b.Property<string>("Title");

                    b.HasKey("Id");

                    // The index backs the nullable self-referencing foreign key declared later,
                    // which makes lookups of tables derived from a given source row indexed.
                    b.HasIndex("SourceId");

                    b.ToTable("CadTables");
                });

            // Join entity between CadTable and InspectionPlanVersion. The composite key makes each
            // pair unique, so linking the same table to the same plan version twice is rejected.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion",
                b =>
                {
                    b.Property<Guid>("CadTableId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CadTableId", "InspectionPlanVersionId");

                    // The composite key already leads with CadTableId and serves lookups by that
                    // column, so only InspectionPlanVersionId needs its own index.
                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CadTableInspectionPlanVersions");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("CharacteristicNumber");

                    b.Property<int>("CharacteristicType");

                    // ClassId and SpecialCategoryId are non-nullable Guids, so every
                    // characteristic must refer to an existing CharacteristicClass and
                    // SpecialCategory. SourceId is nullable and may be left empty.
                    b.Property<Guid>("ClassId");

                    b.Property<int>("Conditions");

                    b.Property<int>("Count");

                    b.Property<string>("CustomProperties");

                    b.Property<bool>("Deleted");

                    b.Property<string>("Fit");

                    // LowerTolerance, NominalValue and UpperTolerance are nullable decimals, so a
                    // characteristic can be stored with any of these values absent rather than
                    // forced to zero.
                    b.Property<decimal?>("LowerTolerance");

                    b.Property<int>("MinMax");

                    b.Property<int>("NominalUnit");

                    b.Property<decimal?>("NominalValue");

                    b.Property<string>("OriginalCadText");

                    b.Property<string>("Reference");

                    b.Property<string>("ReferenceSystem");

                    b.Property<Guid?>("SourceId");

                    b.Property<Guid>("SpecialCategoryId");

                    b.Property<string>("Text");

                    b.Property<string>("ToleranceTableColumn");

                    // ToleranceTableId has no relationship in this model, so it is a plain
                    // nullable column with no foreign key constraint behind it.
                    b.Property<Guid?>("ToleranceTableId");

                    b.Property<int>("ToleranceUnit");

                    b.Property<decimal?>("UpperTolerance");

                    b.Property<bool>("UseToleranceTable");

                    b.HasKey("Id");

                    b.HasIndex("ClassId");

                    b.HasIndex("SourceId");

                    b.HasIndex("SpecialCategoryId");

                    b.ToTable("Characteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CharacteristicType");

                    b.Property<int>("ClassGroup");

                    // IsRequired makes this string column NOT NULL; string properties without it,
                    // such as ParentClass, accept null.
                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<bool>("IsEnabled");

                    b.Property<int>("NominalUnit");

                    b.Property<int>("OldTelvatecId");

                    b.Property<string>("ParentClass");

                    b.Property<Guid>("ProjectId");

                    b.Property<int>("QdasClass");

                    b.Property<int>("ToleranceUnit");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("CharacteristicClasses");
                });

            // Second join entity with the same shape as CadTableInspectionPlanVersion. It links
            // characteristics to plan versions with one row per unique pair, and has a separate
            // index on the non-leading key column.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion",
                b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CharacteristicInspectionPlanVersions");
                });

            // FriendlyName is required, while ColorString may be null. Priority is a plain int
            // with no index or uniqueness rule here.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("ColorString");

                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<int>("Priority");

                    b.Property<Guid>("ProjectId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("CharacteristicTags");
                });

            // Document holds only an Id and a Name. Its versions point at it through the nullable
            // DocumentId of DocumentVersion, so a version may exist without a document.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Document",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("Documents");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // Binary keeps the file contents in the row itself as a byte array. Each
                    // DocumentBinary belongs to exactly one DocumentVersion through the required
                    // DocumentVersionId.
                    b.Property<byte[]>("Binary");

                    b.Property<Guid>("DocumentVersionId");

                    b.Property<string>("FileName");

                    b.Property<bool>("IsLoadable");

                    b.HasKey("Id");

                    b.HasIndex("DocumentVersionId");

                    b.ToTable("DocumentBinaries");
                });

            // A DocumentVersion has two parents: an optional Document and a required
            // InspectionPlanVersion. Both foreign keys are indexed for lookups from either side.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CustomProperties");

                    b.Property<string>("Description");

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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion",
                b =>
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

            // Each localized row carries text for one LanguageCode for its parent characteristic.
            // LanguageCode is required, and the parent index is not unique, so this model places
            // no uniqueness rule on a parent and language pair.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic",
                b =>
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

            // Same per-language layout as LocalizedCharacteristic, keyed to a CharacteristicClass
            // through the required CharacteristicClassId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass",
                b =>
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

            // Same per-language layout, attached to a CharacteristicTag and removed with it by the
            // cascade declared below.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag",
                b =>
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

            // Same per-language layout, attached to a SpecialCategory through the required
            // SpecialCategoryId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory",
                b =>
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

            // Same per-language layout, attached to a StampTemplate through the required
            // StampTemplateId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate",
                b =>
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

            // Project is the root that CharacteristicClass, CharacteristicTag,
            // InspectionPlanVersion, SpecialCategory and StampTemplate each point to through a
            // required ProjectId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Project",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AngleColumn");

                    // AngleTable, LengthTable and RoundnessTable are nullable Guid columns with no
                    // relationship declared, so the database does not check them against any
                    // table. Each pairs with a string column of the same prefix.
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

            // The only entity changed by Up: its Deleted property here is the column that Up adds
            // and Down drops.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<bool>("Deleted");

                    b.Property<string>("Handle");

                    // VersionId refers to a DocumentVersion, not an InspectionPlanVersion, as the
                    // relationship pass below shows. The same holds for VersionId on the other
                    // ReferencedCad entities.
                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadCharacteristics");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp",
                b =>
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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate",
                b =>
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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CadTableId");

                    b.Property<string>("Handle");

                    // ReferencedCadTable is the only ReferencedCad entity that keeps an
                    // OriginalHandle next to Handle, so both values can be stored for the same
                    // reference.
                    b.Property<string>("OriginalHandle");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("CadTableId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadTables");
                });

            // A SpecialCategory needs both a project and a stamp template, because both foreign
            // keys are non-nullable Guids.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<string>("ParentCategory");

                    b.Property<Guid>("ProjectId");

                    b.Property<Guid>("StampTemplateId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("SpecialCategories");
                });

            // A Stamp belongs to one characteristic and one stamp template through two required
            // foreign keys. DrawingCoordinate and Text are free strings.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<string>("CustomProperties");

                    b.Property<string>("DrawingCoordinate");

                    b.Property<Guid>("StampTemplateId");

                    b.Property<string>("Text");

                    b.HasKey("Id");

                    b.HasIndex("CharacteristicId");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("Stamps");
                });

            // ColorString, Prefix and Suffix are required strings. The geometric settings Radius,
            // DistanceToText and MinDistanceForConnectionLine are non-nullable doubles, so each
            // template row holds a value for every one of them.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Alpha");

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

            // Join entity between Characteristic and CharacteristicTag with a composite key, so a
            // tag is applied to a characteristic at most once.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic",
                b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("CharacteristicTagId");

                    b.HasKey("CharacteristicId", "CharacteristicTagId");

                    b.HasIndex("CharacteristicTagId");

                    // The table name differs from the entity name, so raw SQL or database tooling
                    // must use CharacteristicTagCharacteristics, not TaggedCharacteristic.
                    b.ToTable("CharacteristicTagCharacteristics");
                });

            // Relationship pass: every entity is registered again only to add foreign keys. These
            // refer to properties and entities declared above, so they come after all of those
            // declarations.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable",
                b =>
                {
                    // Self-reference with WithMany() and no inverse collection: a CadTable can
                    // name another CadTable as Source, but the source has no navigation back to
                    // the tables that point at it.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");
                });

            // Both links cascade, so deleting either a CadTable or an InspectionPlanVersion
            // removes the join rows that name it, and never the other side.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
                        .WithMany("CadTableInspectionPlanVersions")
                        .HasForeignKey("CadTableId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("CadTableInspectionPlanVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                b =>
                {
                    // Relationships written without OnDelete leave the delete behavior to EF's
                    // default for that relationship. The ones marked Cascade delete dependents
                    // together with their principal.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "Class")
                        .WithMany("Characteristics")
                        .HasForeignKey("ClassId");

                    // Optional self-reference through the nullable SourceId, with no collection on
                    // the source side, matching the CadTable Source relationship.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("Characteristics")
                        .HasForeignKey("SpecialCategoryId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass",
                b =>
                {
                    // Deleting a Project cascades to its CharacteristicClasses,
                    // CharacteristicTags, InspectionPlanVersions, SpecialCategories and
                    // StampTemplates, and from there to every dependent those relationships mark
                    // as Cascade.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicClasses")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("CharacteristicInspectionPlanVersions")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("CharacteristicInspectionPlanVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicTags")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
                        .WithMany("DocumentBinaries")
                        .HasForeignKey("DocumentVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                b =>
                {
                    // HasOne names no navigation on DocumentVersion, so only
                    // Document.DocumentVersions exposes this link. The foreign key is the nullable
                    // DocumentId.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("DocumentId");

                    // Deleting an InspectionPlanVersion cascades to its DocumentVersions, which in
                    // turn cascade to their DocumentBinaries and all ReferencedCad rows tied to
                    // them.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("InspectionPlanVersions")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic",
                b =>
                {
                    // Each localized entity cascades from its parent, so deleting a
                    // characteristic, class, tag, category or template also removes its
                    // per-language rows.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "CharacteristicClass")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicClassId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicTagId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("SpecialCategoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic",
                b =>
                {
                    // Here the cascade runs only from the DocumentVersion side; the link to
                    // Characteristic is declared without OnDelete and uses the default behavior.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("CharacteristicId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp",
                b =>
                {
                    // Same split as ReferencedCadCharacteristic: cascade from the DocumentVersion
                    // named Version, default behavior toward the Stamp.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Stamp", "Stamp")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("StampId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate",
                b =>
                {
                    // Cascade from the DocumentVersion, with default behavior toward the
                    // StampTemplate that the reference names.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("StampTemplateId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable",
                b =>
                {
                    // A ReferencedCadTable is removed with its DocumentVersion. Its link to
                    // CadTable uses default delete behavior.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("CadTableId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory",
                b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Only the Project link cascades for SpecialCategory; the required
                    // StampTemplate link has no OnDelete and uses the default behavior.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("StampTemplateId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp",
                b =>
                {
                    // Stamps are deleted with their Characteristic, while the link to their
                    // StampTemplate uses the default behavior.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("Stamps")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("Stamps")
                        .HasForeignKey("StampTemplateId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                b =>
                {
                    // StampTemplates cascade from their Project, which brings their localized rows
                    // and every dependent marked Cascade toward them into the Project delete as
                    // well.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("StampTemplates")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic",
                b =>
                {
                    // Both sides cascade, so deleting a characteristic or a tag removes only the
                    // join rows that connect them, never the other entity.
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
