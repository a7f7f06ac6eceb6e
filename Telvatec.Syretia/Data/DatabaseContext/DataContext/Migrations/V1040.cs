/*
 * Adds a nullable integer IcpId column to the Characteristics table and removes it again on
 * rollback, as one step in the Entity Framework Core migration chain for DatabaseContext. EF runs
 * Up when the database is moved forward past this migration and Down when it is moved back below
 * it, and Down undoes exactly the one change Up makes. BuildTargetModel describes the whole model
 * as it stands once Up has run, naming entities by string rather than by CLR type. It lists every
 * entity's columns, keys and indexes first, then in a second pass every relationship and its
 * delete behavior.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

#pragma warning disable CC0021 // Use nameof

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    /// <summary>
    /// The DbContext attribute binds the migration to DatabaseContext, so EF applies it only to
    /// that context's database. The Migration attribute supplies the ID that EF records in its
    /// history table once Up succeeds. EF sorts migrations by this ID string, so its timestamp
    /// prefix decides where the step falls in the chain.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20180220075554_V1.0.4.0")]
    public class V1040 : Migration
    {
        /// <summary>
        /// Moves the schema forward by a single column. The change is additive, so rows already in
        /// Characteristics are not rewritten beyond receiving the new empty column.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is declared nullable, so existing rows simply hold NULL and no default
            // value is needed. A non-nullable int here would need a default value for rows already
            // in the table.
            migrationBuilder.AddColumn<int>(
                name: "IcpId",
                table: "Characteristics",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by removing the same column from the same table. Table and column names must
        /// match Up exactly, or rolling back fails or drops the wrong column.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every IcpId value stored since Up ran. A later Up
            // recreates the column with all rows set to NULL, not with the old values.
            migrationBuilder.DropColumn(
                name: "IcpId",
                table: "Characteristics");
        }

        /// <summary>
        /// Builds the model EF expects once this migration has been applied, entity by entity, from
        /// string names. Because it uses names rather than the live classes, it stays fixed when
        /// the data model classes change later. Any edit to Up or Down that changes the schema has
        /// to be mirrored here so the two agree.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the EF Core tooling version that produced this model description. It is
            // metadata only and creates no column or table.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.1.0-rtm-22752");

            // CadTable rows can point to another CadTable through SourceId; that self-reference is
            // wired up in the relationship pass further down. Deleted is a plain bool column, so
            // the schema keeps such rows in place and marks them by flag.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    // ValueGeneratedOnAdd on a Guid key tells EF to supply a new Guid when an
                    // entity is added without one. Code that sets Id itself before inserting keeps
                    // its own value.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Deleted");

                    b.Property<string>("JsonTable");

                    // Guid? makes the source optional: a CadTable with no source stores NULL here,
                    // while a non-null value must match the Id of an existing CadTable once the
                    // foreign key is in place.
                    b.Property<Guid?>("SourceId");

                    b.Property<string>("Title");

                    b.HasKey("Id");

                    // An index on the foreign key column speeds up finding every table derived
                    // from a given source, and the same pattern repeats for each foreign key
                    // column throughout the model.
                    b.HasIndex("SourceId");

                    b.ToTable("CadTables");
                });

            // Link entity between CadTable and InspectionPlanVersion with no Id of its own. Each
            // row only records that one table belongs to one plan version.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CadTableId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    // The composite key makes each pair unique: inserting the pair (table A,
                    // version P) a second time fails, so a table appears in a given plan version
                    // at most once.
                    b.HasKey("CadTableId", "InspectionPlanVersionId");

                    // Only the second key column gets its own index, because the composite key
                    // already starts with CadTableId and serves lookups by that column alone.
                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CadTableInspectionPlanVersions");
                });

            // Characteristic is the central entity: class, special category, tags, stamps,
            // localized texts, plan versions and CAD references all hang off it in the
            // relationship pass below.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("CharacteristicNumber");

                    b.Property<int>("CharacteristicType");

                    // ClassId is a non-nullable Guid, so every characteristic must name a class.
                    // SourceId below is Guid? and optional.
                    b.Property<Guid>("ClassId");

                    b.Property<int>("Conditions");

                    b.Property<int>("Count");

                    b.Property<string>("CustomProperties");

                    b.Property<bool>("Deleted");

                    b.Property<string>("Fit");

                    // This is the column Up creates. int? keeps the model in line with the
                    // nullable column, so a characteristic without an IcpId reads back as null
                    // rather than zero.
                    b.Property<int?>("IcpId");

                    // Both tolerances and NominalValue are decimal?, so a characteristic can lack
                    // any of them. NULL here stays distinct from a tolerance of zero.
                    b.Property<decimal?>("LowerTolerance");

                    b.Property<int>("MinMax");

                    b.Property<int>("NominalUnit");

                    b.Property<decimal?>("NominalValue");

                    b.Property<string>("OriginalCadText");

                    b.Property<string>("Reference");

                    b.Property<string>("ReferenceSystem");

                    b.Property<Guid?>("SourceId");

                    b.Property<int>("SourceType");

                    // SpecialCategoryId is required like ClassId, so a characteristic cannot be
                    // saved without a special category.
                    b.Property<Guid>("SpecialCategoryId");

                    b.Property<string>("Text");

                    b.Property<string>("ToleranceTableColumn");

                    // ToleranceTableId is a plain Guid? column. No relationship to it is declared
                    // in this model, so the database does not check it against any table.
                    b.Property<Guid?>("ToleranceTableId");

                    b.Property<int>("ToleranceUnit");

                    b.Property<decimal?>("UpperTolerance");

                    b.Property<bool>("UseToleranceTable");

                    b.HasKey("Id");

                    // ClassId, SourceId and SpecialCategoryId each get their own index. These
                    // three are the foreign keys that the relationship pass declares for this
                    // entity.
                    b.HasIndex("ClassId");

                    b.HasIndex("SourceId");

                    b.HasIndex("SpecialCategoryId");

                    b.ToTable("Characteristics");
                });

            // CharacteristicClass belongs to one project through the required ProjectId. Its
            // localized names and descriptions live in LocalizedCharacteristicClasses.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CharacteristicType");

                    b.Property<int>("ClassGroup");

                    // IsRequired on a string maps to a NOT NULL column, so saving a class without
                    // FriendlyName fails. An empty string is still accepted.
                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<bool>("IsEnabled");

                    b.Property<int>("NominalUnit");

                    b.Property<int>("OldTelvatecId");

                    // ParentClass is stored as a string, not as a foreign key. No relationship is
                    // declared for it, so the database keeps no link to another class.
                    b.Property<string>("ParentClass");

                    b.Property<Guid>("ProjectId");

                    b.Property<int>("QdasClass");

                    b.Property<int>("ToleranceUnit");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.ToTable("CharacteristicClasses");
                });

            // Link entity between Characteristic and InspectionPlanVersion, keyed like the
            // CadTable link: a characteristic can appear in a plan version at most once.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CharacteristicInspectionPlanVersions");
                });

            // Tags are per project and ordered by the Priority integer. Characteristics are
            // attached to tags through the TaggedCharacteristic link entity.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", b =>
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

            // Document holds only a name. Its content is reached through DocumentVersions, and
            // DocumentBinaries hang off each version.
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

                    // The file content is kept in the database as a byte array. A version may
                    // carry several such binaries, each with its own FileName.
                    b.Property<byte[]>("Binary");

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

                    // DocumentId is optional, so a version can exist without a parent Document.
                    // InspectionPlanVersionId below is required.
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

            // InspectionPlanVersion is owned by a project. Join rows, document versions and,
            // through those, CAD references all cascade from it.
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

            // One localized row carries Label and Comment for one language of a characteristic.
            // The parent index is not unique, so a characteristic can hold many such rows.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<string>("Comment");

                    b.Property<string>("Label");

                    // LanguageCode is required in every Localized entity, so no localized row can
                    // be saved without one.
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

            // Project is the root of the model: it has no foreign keys of its own, and classes,
            // tags, plan versions, special categories and stamp templates all refer to it.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Project", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AngleColumn");

                    // AngleTable, LengthTable and RoundnessTable are plain Guid? columns. No
                    // relationship is declared for them, so they are stored as given with no
                    // database check.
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

            // Ties a characteristic to an object in a CAD drawing of one document version,
            // identified by the Handle string. The three ReferencedCad entities that follow use
            // the same layout.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("CharacteristicId");

                    b.Property<bool>("Deleted");

                    // Handle is an unconstrained string with no index, so finding a reference by
                    // handle means scanning the table.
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

                    // ReferencedCadTable keeps two handles, Handle and OriginalHandle. Neither is
                    // required, so both may be NULL.
                    b.Property<string>("OriginalHandle");

                    b.Property<Guid>("VersionId");

                    b.HasKey("Id");

                    b.HasIndex("CadTableId");

                    b.HasIndex("VersionId");

                    b.ToTable("ReferencedCadTables");
                });

            // SpecialCategory is required to have both a project and a stamp template.
            // ParentCategory is a string with no relationship behind it.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("FriendlyName")
                        .IsRequired();

                    b.Property<string>("ParentCategory");

                    b.Property<int>("Priority");

                    b.Property<Guid>("ProjectId");

                    b.Property<Guid>("StampTemplateId");

                    b.HasKey("Id");

                    b.HasIndex("ProjectId");

                    b.HasIndex("StampTemplateId");

                    b.ToTable("SpecialCategories");
                });

            // A stamp joins one characteristic to one stamp template. DrawingCoordinate and Text
            // are free strings and may be NULL.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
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

            // StampTemplate stores the drawing parameters for stamps. ColorString, Prefix and
            // Suffix are required, so an empty string, not NULL, has to be stored when none is
            // wanted.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Alpha");

                    b.Property<string>("ColorString")
                        .IsRequired();

                    b.Property<int>("DefaultPosition");

                    // These double columns are non-nullable, so every template stores a number for
                    // each, even if that number is 0.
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

            // The entity name differs from its table name; queries and raw SQL must use
            // CharacteristicTagCharacteristics. The composite key again allows each characteristic
            // and tag pair only once.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("CharacteristicTagId");

                    b.HasKey("CharacteristicId", "CharacteristicTagId");

                    b.HasIndex("CharacteristicTagId");

                    b.ToTable("CharacteristicTagCharacteristics");
                });

            // Second pass. Calling Entity again with the same name returns the builder for the
            // entity already declared above, so these blocks only add relationships to it.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    // WithMany() with no argument declares the self-reference without an inverse
                    // collection, so a CadTable exposes its Source but no list of tables derived
                    // from it.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
                {
                    // Both links from the join entity cascade: deleting a CadTable or an
                    // InspectionPlanVersion removes the join rows that point to it, but not the
                    // entity on the other side.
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
                    // None of these three relationships has an OnDelete call, so this model
                    // records none of them as cascading.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "Class")
                        .WithMany("Characteristics")
                        .HasForeignKey("ClassId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("Characteristics")
                        .HasForeignKey("SpecialCategoryId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
                {
                    // Example of the cascade from Project: deleting a project removes its classes,
                    // tags, plan versions, special categories and stamp templates, and each of
                    // those carries its own cascading children further down.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicClasses")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicTags")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
                        .WithMany("DocumentBinaries")
                        .HasForeignKey("DocumentVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
                {
                    // HasOne is given no navigation name, so a DocumentVersion has no property
                    // pointing back to its Document. The link can be used only from the Document
                    // side through DocumentVersions.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("DocumentId");

                    // Deleting a plan version cascades to its document versions, and from there to
                    // their binaries and to all three kinds of ReferencedCad rows declared below.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("InspectionPlanVersions")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
                {
                    // Localized rows cascade from their parent, so deleting a characteristic also
                    // deletes its localized texts. The same holds for classes, tags, special
                    // categories and stamp templates below.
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
                    // A CAD reference cascades only from its document version. The link to the
                    // characteristic has no OnDelete, so the model does not remove references when
                    // their characteristic goes.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("CharacteristicId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp", b =>
                {
                    // Stamp and stamp template references follow the same pattern: only VersionId
                    // cascades, and the link to the stamp or template carries no delete behavior.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Stamp", "Stamp")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("StampId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStamps")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("StampTemplateId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadStampTemplates")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "CadTable")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("CadTableId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadTables")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // The stamp template link has no OnDelete, unlike the project link just above.
                    // Only the project side is recorded as cascading for special categories.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("StampTemplateId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
                {
                    // Deleting a characteristic cascades to its stamps, while the link from a
                    // stamp to its template has no OnDelete.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("Stamps")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("Stamps")
                        .HasForeignKey("StampTemplateId");
                });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("StampTemplates")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both sides cascade, so removing either a characteristic or a tag removes the tagging
            // rows that joined them.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
                {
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
