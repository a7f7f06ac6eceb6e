/*
 * Adds a nullable Guid column CompareSourceId to the Characteristics table and records the whole
 * entity model as it stands once that column exists. Up adds the column and Down drops it.
 * BuildTargetModel runs no SQL and only describes entities, in two passes over the same entity
 * names: first each entity's columns, key, indexes and table, then each entity's relationships and
 * delete rules. Up, Down and the Characteristic entry in BuildTargetModel have to agree on the
 * column's name, table and type, since the recorded model stands for the schema after Up. The new
 * column gets no index and no foreign key in any of them.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    /// <summary>
    /// The migration id sets this migration's place among the migrations for the context and is the
    /// value stored in the migrations history table after Up runs. Renaming it makes an updated
    /// database see this migration as pending again, and rerunning Up would then try to add a
    /// column that already exists.
    /// </summary>
    [Migration("20181025114848_V1.2.0.17")]
    [DbContext(typeof(DatabaseContext))]
    public class V12017 : Migration
    {
        /// <summary>
        /// Runs when the database is brought up to or past this migration. Because the column is
        /// nullable, every existing Characteristics row takes NULL and no default value is needed;
        /// a non-nullable Guid column would need one for rows already present.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the column is added, with no index and no foreign-key constraint. This matches
            // the Characteristic entry below, where CompareSourceId has neither HasIndex nor
            // HasOne.
            migrationBuilder.AddColumn<Guid>(
                name: "CompareSourceId",
                table: "Characteristics",
                nullable: true);
        }

        /// <summary>
        /// Runs when rolling back past this migration. Dropping the column discards every value
        /// stored in it, so applying Up again brings the column back with NULL in every row.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Name and table must match Up exactly, or the rollback fails because the column to
            // drop is not found.
            migrationBuilder.DropColumn(
                name: "CompareSourceId",
                table: "Characteristics");
        }

        /// <summary>
        /// Describes the entity model after Up, using entity names as strings rather than CLR
        /// types, so this record stays fixed when the entity classes change later. Editing it
        /// changes no schema, but it should match what Up produces.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records the Entity Framework Core version the model was captured with; it is
            // metadata only and adds no column or table.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

            // First pass: properties, key, indexes and table name for each entity.
            // ValueGeneratedOnAdd on a Guid key tells EF to produce a key value when a new row is
            // added with the key left at its default.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<bool>("Deleted");

                        b.Property<string>("JsonTable");

                        // Nullable foreign key of the self-reference declared in the second pass,
                        // so a CAD table may have no source.
                        b.Property<Guid?>("SourceId");

                        b.Property<string>("Title");

                        b.HasKey("Id");

                        // Indexes the self-reference column, so finding the tables that name a
                        // given source needs no table scan.
                        b.HasIndex("SourceId");

                        b.ToTable("CadTables");
                    });

            // Join entity between CadTable and InspectionPlanVersion with no key of its own. The
            // composite key makes each pair unique, so linking the same CAD table to the same plan
            // version twice is rejected.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion",
                b =>
                    {
                        b.Property<Guid>("CadTableId");

                        b.Property<Guid>("InspectionPlanVersionId");

                        // The key's leading column, CadTableId, already serves lookups by CAD
                        // table, so only InspectionPlanVersionId needs a separate index for
                        // lookups from the plan-version side.
                        b.HasKey("CadTableId", "InspectionPlanVersionId");

                        b.HasIndex("InspectionPlanVersionId");

                        b.ToTable("CadTableInspectionPlanVersions");
                    });

            // The entity Up changes. Properties after the key follow alphabetical order, so
            // CompareSourceId sits between ClassId and Conditions.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic",

                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<int?>("CharacteristicNumber");

                        b.Property<int>("CharacteristicType");

                        b.Property<Guid>("ClassId");

                        // The column Up adds: a nullable Guid with no HasIndex and no HasOne
                        // anywhere in this model. The database therefore does not check that a
                        // value refers to an existing row, and queries filtering on it get no
                        // index.
                        b.Property<Guid?>("CompareSourceId");

                        b.Property<int>("Conditions");

                        b.Property<int>("Count");

                        b.Property<string>("CustomProperties");

                        b.Property<bool>("Deleted");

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

                        // Nullable foreign key of the Characteristic self-reference declared in
                        // the second pass. Unlike CompareSourceId, it is indexed and backed by a
                        // relationship.
                        b.Property<Guid?>("SourceId");

                        b.Property<int>("SourceType");

                        // ClassId and SpecialCategoryId are non-nullable Guids, so every
                        // characteristic must name one class and one special category. Both
                        // relationships use Restrict in the second pass.
                        b.Property<Guid>("SpecialCategoryId");

                        b.Property<string>("Text");

                        b.Property<string>("ToleranceTableColumn");

                        // Nullable Guid with no relationship in this model, so it is a plain
                        // column that the database does not check against any table.
                        b.Property<Guid?>("ToleranceTableId");

                        b.Property<int>("ToleranceUnit");

                        b.Property<string>("UpperTolerance");

                        b.Property<bool>("UseToleranceTable");

                        b.HasKey("Id");

                        b.HasIndex("ClassId");

                        b.HasIndex("SourceId");

                        b.HasIndex("SpecialCategoryId");

                        b.ToTable("Characteristics");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<int>("CharacteristicType");

                        b.Property<int>("ClassGroup");

                        // IsRequired makes FriendlyName a non-null column. The other string here,
                        // ParentClass, stays nullable, and non-nullable value types such as int
                        // and Guid are required without it.
                        b.Property<string>("FriendlyName")
                            .IsRequired();

                        b.Property<bool>("IsEnabled");

                        b.Property<int>("NominalUnit");

                        b.Property<int>("OldTelvatecId");

                        // Stored as a string with no relationship, so the database does not link
                        // it to another class row.
                        b.Property<string>("ParentClass");

                        b.Property<Guid>("ProjectId");

                        b.Property<int>("QdasClass");

                        b.Property<int>("ToleranceUnit");

                        b.HasKey("Id");

                        b.HasIndex("ProjectId");

                        b.ToTable("CharacteristicClasses");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion",
                b =>
                    {
                        b.Property<Guid>("CharacteristicId");

                        b.Property<Guid>("InspectionPlanVersionId");

                        // Same composite-key pattern as CadTableInspectionPlanVersion: a
                        // characteristic links to a plan version at most once, and the index on
                        // InspectionPlanVersionId covers lookups from that side.
                        b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                        b.HasIndex("InspectionPlanVersionId");

                        b.ToTable("CharacteristicInspectionPlanVersions");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<string>("ColorString");

                        // Required like CharacteristicClass.FriendlyName; ColorString and
                        // MappedIcpIds stay nullable.
                        b.Property<string>("FriendlyName")
                            .IsRequired();

                        b.Property<string>("MappedIcpIds");

                        b.Property<int>("Priority");

                        b.Property<Guid>("ProjectId");

                        b.HasKey("Id");

                        b.HasIndex("ProjectId");

                        b.ToTable("CharacteristicTags");
                    });

            // Holds only a name. Its versions point at it through the optional DocumentId on
            // DocumentVersion, while Document itself carries no foreign key.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Document",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<string>("Name");

                        b.HasKey("Id");

                        b.ToTable("Documents");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        // The file content lives in the row itself as a byte array column,
                        // nullable because no IsRequired is set.
                        b.Property<byte[]>("Binary");

                        b.Property<Guid>("DocumentVersionId");

                        b.Property<string>("FileName");

                        b.Property<bool>("IsLoadable");

                        b.HasKey("Id");

                        b.HasIndex("DocumentVersionId");

                        b.ToTable("DocumentBinaries");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<string>("CustomProperties");

                        b.Property<string>("Description");

                        // DocumentId is nullable while InspectionPlanVersionId is not, so a
                        // document version always belongs to a plan version but may belong to no
                        // document.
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

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<string>("CustomProperties");

                        b.Property<string>("Description");

                        // Required foreign key to Project; the second pass cascades deletes from
                        // Project to this table.
                        b.Property<Guid>("ProjectId");

                        b.Property<string>("Title");

                        b.Property<string>("Version");

                        b.HasKey("Id");

                        b.HasIndex("ProjectId");

                        b.ToTable("InspectionPlanVersions");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<Guid>("CharacteristicId");

                        b.Property<string>("Comment");

                        b.Property<string>("Label");

                        // LanguageCode is required, but no index makes the pair of
                        // CharacteristicId and LanguageCode unique. The schema therefore allows
                        // several rows for one characteristic in the same language.
                        b.Property<string>("LanguageCode")
                            .IsRequired();

                        b.HasKey("Id");

                        b.HasIndex("CharacteristicId");

                        b.ToTable("LocalizedCharacteristics");
                    });

            // Same layout as LocalizedCharacteristic, keyed to a characteristic class: required
            // LanguageCode, indexed parent id, and a cascade from the parent in the second pass.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass",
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

            // Same localized-row layout, keyed to a characteristic tag; these rows are removed
            // with their tag.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag",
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

            // Same localized-row layout, keyed to a special category; these rows are removed with
            // their category.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory",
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

            // Same localized-row layout, keyed to a stamp template. Deleting a template removes
            // these rows, though Restrict rules elsewhere can block that delete.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate",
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

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Project",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<string>("AngleColumn");

                        // AngleTable, LengthTable and RoundnessTable are nullable Guids with no
                        // relationship in this model, each alongside a string column. The database
                        // neither checks nor indexes them.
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

            // Links a characteristic to a document version through its own Guid key rather than a
            // composite one, and no unique index covers the pair. The same characteristic may
            // therefore be referenced several times in one version, each row with its own Handle.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<Guid>("CharacteristicId");

                        b.Property<bool>("Deleted");

                        b.Property<string>("Handle");

                        // Points at a DocumentVersion, not an InspectionPlanVersion, as the second
                        // pass shows.
                        b.Property<Guid>("VersionId");

                        b.HasKey("Id");

                        b.HasIndex("CharacteristicId");

                        b.HasIndex("VersionId");

                        b.ToTable("ReferencedCadCharacteristics");
                    });

            // Same shape as ReferencedCadCharacteristic, linking a stamp to a document version.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp",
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

            // Same shape again, linking a stamp template to a document version.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate",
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

            // Same shape, linking a CAD table to a document version, with an extra OriginalHandle
            // column next to Handle.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable",
                b =>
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

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<string>("FriendlyName")
                            .IsRequired();

                        b.Property<string>("MappedIcpIds");

                        b.Property<string>("ParentCategory");

                        b.Property<int>("Priority");

                        b.Property<Guid>("ProjectId");

                        // Required, so each special category must reference a stamp template. The
                        // Restrict rule in the second pass keeps a template in use here from being
                        // deleted.
                        b.Property<Guid>("StampTemplateId");

                        b.Property<int>("UserId");

                        b.HasKey("Id");

                        b.HasIndex("ProjectId");

                        b.HasIndex("StampTemplateId");

                        b.ToTable("SpecialCategories");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.Stamp",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        // Required foreign keys to Characteristic and StampTemplate; the second
                        // pass cascades from the first and restricts on the second.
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

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                b =>
                    {
                        b.Property<Guid>("Id")
                            .ValueGeneratedOnAdd();

                        b.Property<int>("Alpha");

                        // ColorString, Prefix and Suffix are required strings and map to non-null
                        // columns; the double and int properties are required as value types.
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

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic",
                b =>
                    {
                        b.Property<Guid>("CharacteristicId");

                        b.Property<Guid>("CharacteristicTagId");

                        // Composite key over the two foreign keys, so a tag is attached to a
                        // characteristic at most once.
                        b.HasKey("CharacteristicId", "CharacteristicTagId");

                        b.HasIndex("CharacteristicTagId");

                        // The table name differs from the entity name, so raw SQL and database
                        // tooling must use CharacteristicTagCharacteristics.
                        b.ToTable("CharacteristicTagCharacteristics");
                    });

            // Second pass: reopens each entity by name and adds its relationships to the same
            // entity entry; the foreign-key properties were declared in the first pass. Where no
            // OnDelete is given, the foreign key is nullable and the convention for optional
            // relationships applies, which does not cascade deletes in the database.
            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CadTable",
                b =>
                    {
                        // Self-reference with WithMany() and no inverse navigation: many CAD
                        // tables may share one source, and a source carries no collection of the
                        // tables that name it.
                        b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable",
                                "Source")
                            .WithMany()
                            .HasForeignKey("SourceId");
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion",
                b =>
                    {
                        // Cascade on both sides, so deleting either a CAD table or a plan version
                        // removes their link rows.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.CadTable",
                                "CadTable")
                            .WithMany("CadTableInspectionPlanVersions")
                            .HasForeignKey("CadTableId")
                            .OnDelete(DeleteBehavior.Cascade);

                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion",
                                "InspectionPlanVersion")
                            .WithMany("CadTableInspectionPlanVersions")
                            .HasForeignKey("InspectionPlanVersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                b =>
                    {
                        // Restrict: a class still named by any characteristic cannot be deleted
                        // until those characteristics are moved or removed. Because Project
                        // cascades to CharacteristicClass below, deleting a project also fails
                        // while characteristics still use one of its classes.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass",
                                "Class")
                            .WithMany("Characteristics")
                            .HasForeignKey("ClassId")
                            .OnDelete(DeleteBehavior.Restrict);

                        // Same optional self-reference as CadTable.Source, over the indexed
                        // SourceId; CompareSourceId has no such entry.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                                "Source")
                            .WithMany()
                            .HasForeignKey("SourceId");

                        // Restrict, as with Class: a special category still used by
                        // characteristics cannot be deleted, and the cascade from Project to
                        // SpecialCategory stops at this rule in the same way.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory",
                                "SpecialCategory")
                            .WithMany("Characteristics")
                            .HasForeignKey("SpecialCategoryId")
                            .OnDelete(DeleteBehavior.Restrict);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass",
                b =>
                    {
                        // Deleting a project cascades to its classes, and from there to their
                        // localized rows.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Project",
                                "Project")
                            .WithMany("CharacteristicClasses")
                            .HasForeignKey("ProjectId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion",
                b =>
                    {
                        // Cascade on both sides, so removing a characteristic or a plan version
                        // deletes the link rows between them.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                                "Characteristic")
                            .WithMany("CharacteristicInspectionPlanVersions")
                            .HasForeignKey("CharacteristicId")
                            .OnDelete(DeleteBehavior.Cascade);

                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion",
                                "InspectionPlanVersion")
                            .WithMany("CharacteristicInspectionPlanVersions")
                            .HasForeignKey("InspectionPlanVersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag",
                b =>
                    {
                        // Deleting a project cascades to its tags, then to their localized rows
                        // and their tag links.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Project",
                                "Project")
                            .WithMany("CharacteristicTags")
                            .HasForeignKey("ProjectId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary",
                b =>
                    {
                        // Binaries are deleted with their document version.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                                "DocumentVersion")
                            .WithMany("DocumentBinaries")
                            .HasForeignKey("DocumentVersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                b =>
                    {
                        // No navigation name on this side: a document version reaches its Document
                        // only through DocumentId, while Document exposes DocumentVersions. The
                        // relationship is optional with no OnDelete, so deleting a document does
                        // not delete its versions in the database.
                        b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
                            .WithMany("DocumentVersions")
                            .HasForeignKey("DocumentId");

                        // Together with the cascade from Project to InspectionPlanVersion,
                        // deleting a project removes its plan versions, their document versions,
                        // and through those their binaries and ReferencedCad rows.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion",
                                "InspectionPlanVersion")
                            .WithMany("DocumentVersions")
                            .HasForeignKey("InspectionPlanVersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion",
                b =>
                    {
                        // No navigation on the plan-version side; Project exposes
                        // InspectionPlanVersions, and the link runs through ProjectId.
                        b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project")
                            .WithMany("InspectionPlanVersions")
                            .HasForeignKey("ProjectId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic",
                b =>
                    {
                        // Localized rows are deleted with their characteristic.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                                "Characteristic")
                            .WithMany("LocalizedProperties")
                            .HasForeignKey("CharacteristicId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass",
                b =>
                    {
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass",
                                "CharacteristicClass")
                            .WithMany("LocalizedProperties")
                            .HasForeignKey("CharacteristicClassId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag",
                b =>
                    {
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag",
                                "CharacteristicTag")
                            .WithMany("LocalizedProperties")
                            .HasForeignKey("CharacteristicTagId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory",
                b =>
                    {
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory",
                                "SpecialCategory")
                            .WithMany("LocalizedProperties")
                            .HasForeignKey("SpecialCategoryId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate",
                b =>
                    {
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                                "StampTemplate")
                            .WithMany("LocalizedProperties")
                            .HasForeignKey("StampTemplateId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic",
                b =>
                    {
                        // Restrict: a characteristic still referenced from a document version
                        // cannot be deleted until those rows are gone. One way is to delete the
                        // document version, which cascades to them below.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                                "Characteristic")
                            .WithMany("ReferencedCadCharacteristics")
                            .HasForeignKey("CharacteristicId")
                            .OnDelete(DeleteBehavior.Restrict);

                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                                "Version")
                            .WithMany("ReferencedCadCharacteristics")
                            .HasForeignKey("VersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStamp",
                b =>
                    {
                        // Restrict on the stamp. Since stamps cascade from Characteristic,
                        // deleting a characteristic also fails while any of its stamps is still
                        // referenced here.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Stamp",
                                "Stamp")
                            .WithMany("ReferencedCadStamps")
                            .HasForeignKey("StampId")
                            .OnDelete(DeleteBehavior.Restrict);

                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                                "Version")
                            .WithMany("ReferencedCadStamps")
                            .HasForeignKey("VersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadStampTemplate",
                b =>
                    {
                        // Restrict: a stamp template referenced from a document version cannot be
                        // deleted until those reference rows are removed.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                                "StampTemplate")
                            .WithMany("ReferencedCadStampTemplates")
                            .HasForeignKey("StampTemplateId")
                            .OnDelete(DeleteBehavior.Restrict);

                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                                "Version")
                            .WithMany("ReferencedCadStampTemplates")
                            .HasForeignKey("VersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadTable",
                b =>
                    {
                        // Same rule for CAD tables: a table cannot be deleted while a document
                        // version still references it.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.CadTable",
                                "CadTable")
                            .WithMany("ReferencedCadTables")
                            .HasForeignKey("CadTableId")
                            .OnDelete(DeleteBehavior.Restrict);

                        // Each of the four ReferencedCad entities cascades from its document
                        // version, so deleting a version clears every reference row that points at
                        // it.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion",
                                "Version")
                            .WithMany("ReferencedCadTables")
                            .HasForeignKey("VersionId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory",
                b =>
                    {
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Project",
                                "Project")
                            .WithMany("SpecialCategories")
                            .HasForeignKey("ProjectId")
                            .OnDelete(DeleteBehavior.Cascade);

                        // Restrict: a stamp template assigned to any special category cannot be
                        // deleted while that assignment stands.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                                "StampTemplate")
                            .WithMany("SpecialCategories")
                            .HasForeignKey("StampTemplateId")
                            .OnDelete(DeleteBehavior.Restrict);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.Stamp",
                b =>
                    {
                        // Stamps are deleted with their characteristic, subject to the Restrict
                        // from ReferencedCadStamp above.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                                "Characteristic")
                            .WithMany("Stamps")
                            .HasForeignKey("CharacteristicId")
                            .OnDelete(DeleteBehavior.Cascade);

                        // Restrict: a template used by any stamp cannot be deleted.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                                "StampTemplate")
                            .WithMany("Stamps")
                            .HasForeignKey("StampTemplateId")
                            .OnDelete(DeleteBehavior.Restrict);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.StampTemplate",
                b =>
                    {
                        // Project cascades to stamp templates, but a template delete is still
                        // subject to the Restrict rules from SpecialCategory, Stamp and
                        // ReferencedCadStampTemplate.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Project",
                                "Project")
                            .WithMany("StampTemplates")
                            .HasForeignKey("ProjectId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });

            modelBuilder.Entity(
                "Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic",
                b =>
                    {
                        // Cascade from both the characteristic and the tag, so deleting either
                        // side clears the pairs that include it.
                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.Characteristic",
                                "Characteristic")
                            .WithMany("TaggedCharacteristics")
                            .HasForeignKey("CharacteristicId")
                            .OnDelete(DeleteBehavior.Cascade);

                        b.HasOne(
                                "Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag",
                                "CharacteristicTag")
                            .WithMany("TaggedCharacteristics")
                            .HasForeignKey("CharacteristicTagId")
                            .OnDelete(DeleteBehavior.Cascade);
                    });
        }
    }
}
