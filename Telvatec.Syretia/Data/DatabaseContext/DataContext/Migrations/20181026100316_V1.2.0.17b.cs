/*
 * Adds a nullable Guid column CompareSourceId to the Stamps table in Up and drops it again in
 * Down, and carries a full description of the entity model as it stands once that change is
 * applied. Up and Down are inverse schema steps that EF Core's migration runner applies in id
 * order, along with the other migrations of DatabaseContext. BuildTargetModel does not touch the
 * database. It rebuilds the model in memory in two passes over the same entity names: the first
 * declares each table's columns, keys and indexes, and the second adds the relationships and their
 * delete behaviors.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to DatabaseContext. The Migration attribute's
    /// id is what EF Core sorts migrations by, and it is the value recorded in the migrations
    /// history table once Up succeeds, so changing it makes the migration look unapplied to
    /// existing databases.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20181026100316_V1.2.0.17b")]
    public class V12017b : Migration
    {
        /// <summary>
        /// The column is added as nullable, so every existing Stamps row gets null and the
        /// statement needs no default value. No index or foreign key is created, which matches the
        /// Stamp entity further down, where CompareSourceId is a plain property with no
        /// relationship.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<Guid>(
                name: "CompareSourceId",
                table: "Stamps",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping the column, which discards any CompareSourceId values stored by
        /// then. Running Down and then Up again brings the column back with every row set to null.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CompareSourceId",
                table: "Stamps");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Stores, as an annotation on the model, the EF Core version string that produced this
            // description.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

            // First pass: each Entity call declares one table's properties, primary key, indexes
            // and table name. The same names are passed to Entity again in the second pass, and EF
            // merges both calls into one entity. SourceId is nullable and indexed because it is
            // the foreign key of the optional self-reference added later.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
            {
                // ValueGeneratedOnAdd marks the Guid key as generated when the row is added rather
                // than supplied by the caller. Every entity below with a single Id key is declared
                // the same way, while the three join entities use composite keys instead.
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<bool>("Deleted");

                b.Property<string>("JsonTable");

                b.Property<Guid?>("SourceId");

                b.Property<string>("Title");

                b.HasKey("Id");

                b.HasIndex("SourceId");

                b.ToTable("CadTables");
            });

            // Join entity between CadTable and InspectionPlanVersion. The composite key on both
            // ids keeps each pair to one row. Only InspectionPlanVersionId gets its own index,
            // because lookups by CadTableId can use the key, where it is the leading column.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
            {
                b.Property<Guid>("CadTableId");

                b.Property<Guid>("InspectionPlanVersionId");

                b.HasKey("CadTableId", "InspectionPlanVersionId");

                b.HasIndex("InspectionPlanVersionId");

                b.ToTable("CadTableInspectionPlanVersions");
            });

            // The indexes cover the three foreign keys: ClassId and SpecialCategoryId are
            // required, and SourceId is optional. CompareSourceId, IcpId and ToleranceTableId are
            // stored values with no relationship in this model, so the database does not check
            // that they match an existing row.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<int?>("CharacteristicNumber");

                b.Property<int>("CharacteristicType");

                b.Property<Guid>("ClassId");

                // Same nullable Guid shape as the column Up adds to Stamps, and like that one it
                // has no index and no relationship here.
                b.Property<Guid?>("CompareSourceId");

                b.Property<int>("Conditions");

                b.Property<int>("Count");

                b.Property<string>("CustomProperties");

                b.Property<bool>("Deleted");

                b.Property<string>("Fit");

                b.Property<int?>("IcpId");

                // NominalValue, LowerTolerance and UpperTolerance are plain text columns, so the
                // schema itself places no numeric format or range on them.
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

            // Belongs to one Project through the indexed ProjectId. FriendlyName is the only
            // property marked required, so it maps to a non-null column while the other strings
            // here may be null.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<int>("CharacteristicType");

                b.Property<int>("ClassGroup");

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

            // Same composite-key pattern as the CadTable join above, linking characteristics to
            // inspection plan versions with at most one row per pair.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
            {
                b.Property<Guid>("CharacteristicId");

                b.Property<Guid>("InspectionPlanVersionId");

                b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                b.HasIndex("InspectionPlanVersionId");

                b.ToTable("CharacteristicInspectionPlanVersions");
            });

            // FriendlyName is required, and ProjectId is indexed because it is the foreign key the
            // Project cascade uses in the second pass.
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

            // Holds only a name. Its versions point back to it through the optional DocumentId on
            // DocumentVersion.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Document", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Name");

                b.HasKey("Id");

                b.ToTable("Documents");
            });

            // Binary is a byte-array column, so the file content is kept in the row itself. Each
            // row belongs to exactly one DocumentVersion through the required, indexed
            // DocumentVersionId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<byte[]>("Binary");

                b.Property<Guid>("DocumentVersionId");

                b.Property<string>("FileName");

                b.Property<bool>("IsLoadable");

                b.HasKey("Id");

                b.HasIndex("DocumentVersionId");

                b.ToTable("DocumentBinaries");
            });

            // DocumentId is nullable, so a version can exist without a Document, while
            // InspectionPlanVersionId is a required Guid. Both are indexed as foreign keys.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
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

            // Required ProjectId, indexed for the cascade from Project; the relationship in the
            // second pass declares no navigation on this side.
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

            // All five Localized entities share this shape: a required LanguageCode plus the
            // required id of the row being translated, indexed as a foreign key. No unique index
            // covers parent id and language together, so the schema alone allows several rows for
            // the same parent and language.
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

            // Project has no foreign keys of its own and is the principal that five entities
            // cascade from. AngleTable, LengthTable and RoundnessTable are nullable Guids with no
            // relationship, each stored next to a column-name string.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Project", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("AngleColumn");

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

            // Each of the four ReferencedCad entities links one item to a DocumentVersion through
            // VersionId and stores a Handle string, with both foreign keys indexed.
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

                // ReferencedCadTable is the only one of the four that keeps an OriginalHandle next
                // to Handle.
                b.Property<string>("OriginalHandle");

                b.Property<Guid>("VersionId");

                b.HasKey("Id");

                b.HasIndex("CadTableId");

                b.HasIndex("VersionId");

                b.ToTable("ReferencedCadTables");
            });

            // StampTemplateId and ProjectId are required and indexed foreign keys. UserId is an
            // int with no relationship in this model.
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

                b.Property<Guid>("StampTemplateId");

                b.Property<int>("UserId");

                b.HasKey("Id");

                b.HasIndex("ProjectId");

                b.HasIndex("StampTemplateId");

                b.ToTable("SpecialCategories");
            });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
            {
                b.Property<Guid>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<Guid>("CharacteristicId");

                // This is the column Up adds. Declaring it nullable with no index and no
                // relationship keeps this model matching the schema that Up produces.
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

            // ColorString, Prefix and Suffix are required strings. Radius, DistanceToText and
            // MinDistanceForConnectionLine are doubles, and Alpha, DefaultPosition and Form are
            // ints, with no range enforced by the schema.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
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

            // Joins characteristics to tags with a composite key, so each tag appears at most once
            // per characteristic. Only CharacteristicTagId gets a separate index, since the key
            // already leads with CharacteristicId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
            {
                b.Property<Guid>("CharacteristicId");

                b.Property<Guid>("CharacteristicTagId");

                b.HasKey("CharacteristicId", "CharacteristicTagId");

                b.HasIndex("CharacteristicTagId");

                // The table name differs from the entity name, so raw SQL has to use
                // CharacteristicTagCharacteristics.
                b.ToTable("CharacteristicTagCharacteristics");
            });

            // Second pass. HasOne names the principal type and, where given, the navigation on
            // this side; WithMany names the principal's collection; HasForeignKey reuses a
            // property declared above. This self-reference sets no delete behavior, so EF's
            // default for an optional relationship applies and deleting a source table does not
            // cascade to tables that point at it.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
            {
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "Source")
                    .WithMany()
                    .HasForeignKey("SourceId");
            });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
            {
                // Both sides cascade, so deleting either a CadTable or an InspectionPlanVersion
                // removes its link rows and leaves the other side untouched.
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
                // Restrict means a CharacteristicClass cannot be deleted while any Characteristic
                // still refers to it. The same applies to SpecialCategory below, so those
                // characteristics must be moved or removed first.
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "Class")
                    .WithMany("Characteristics")
                    .HasForeignKey("ClassId")
                    .OnDelete(DeleteBehavior.Restrict);

                // Optional self-reference like CadTable's Source, with no delete behavior set, so
                // EF's default for optional relationships applies.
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
                // Deleting a Project removes its characteristic classes; their translations then
                // follow through their own cascade.
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                    .WithMany("CharacteristicClasses")
                    .HasForeignKey("ProjectId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
            {
                // Both links cascade, as in the CadTable join, so removing either side deletes
                // only the pair rows.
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
                // Binaries are deleted together with their DocumentVersion.
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
                    .WithMany("DocumentBinaries")
                    .HasForeignKey("DocumentVersionId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
            {
                // No navigation is named on the DocumentVersion side, so only
                // Document.DocumentVersions exposes this link. DocumentId is optional and no
                // delete behavior is set, so EF's default for optional relationships applies.
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
                    .WithMany("DocumentVersions")
                    .HasForeignKey("DocumentId");

                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                    .WithMany("DocumentVersions")
                    .HasForeignKey("InspectionPlanVersionId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", b =>
            {
                // No navigation on this side either, but ProjectId is required and Cascade is set.
                // Deleting a Project therefore removes its inspection plan versions, and through
                // them their join rows and DocumentVersions.
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project")
                    .WithMany("InspectionPlanVersions")
                    .HasForeignKey("ProjectId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
            {
                // Each of the five Localized entities maps to a collection named
                // LocalizedProperties on its parent, always with Cascade, so translations go away
                // with the row they translate.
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
                // Every ReferencedCad entity pairs Restrict on the referenced item with Cascade on
                // VersionId. Deleting a DocumentVersion clears its references, but a
                // Characteristic still referenced from any version cannot be deleted.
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
                // Same pairing: a Stamp that a document version still references cannot be
                // deleted.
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
                // A StampTemplate that a document version references is protected the same way.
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
                // A CadTable referenced from any document version cannot be deleted until those
                // references are gone.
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
                // SpecialCategory cascades from its Project but uses Restrict toward
                // StampTemplate, so a template cannot be removed while any category uses it.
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
                // Stamps are deleted along with their Characteristic, while a StampTemplate used
                // by any Stamp cannot be deleted. CompareSourceId has no HasOne here, which is why
                // Up creates no foreign key for it.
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
                // Templates cascade from their Project, and their translations cascade from them
                // in turn.
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                    .WithMany("StampTemplates")
                    .HasForeignKey("ProjectId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
            {
                // Both sides cascade, so deleting a Characteristic or a CharacteristicTag removes
                // only the tag assignments that involve it.
                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                    .WithMany("TaggedCharacteristics")
                    .HasForeignKey("CharacteristicId")
                    .OnDelete(DeleteBehavior.Cascade);

                b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
                    .WithMany("TaggedCharacteristics")
                    .HasForeignKey("CharacteristicTagId")
                    .OnDelete(DeleteBehavior.Cascade);
            });
#pragma warning restore 612, 618
        }
    }
}
