/*
 * Adds a table that stores named string attributes for each inspection plan version, and removes
 * it again when the step is reverted. Up creates the table with a composite primary key of plan
 * version id and key, and a foreign key into InspectionPlanVersions that cascades deletes. Down
 * drops the table and every row in it. BuildTargetModel describes the whole entity model as it
 * stands once Up has run. It names each entity by its full type name as a string, and describes
 * the model in two passes: first columns, keys, indexes and table names, then relationships and
 * delete behaviours.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Telvatec.Syretia.Data.DatabaseContext.DataContext;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to DatabaseContext. The Migration attribute
    /// gives the id that orders it among that context's migrations, and the id that is recorded
    /// once it has been applied.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20220105125316_AddInspectionPlanVersionAttributes")]
    public class AddInspectionPlanVersionAttributes : Migration
    {
        /// <summary>
        /// Creates the new table. It can only succeed once the InspectionPlanVersions table exists,
        /// because the foreign key below points at that table's Id column. The table starts empty,
        /// so existing plan versions begin with no attributes.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Key is non-nullable and Value is nullable, so an attribute may have no value but
            // always has a name. No separate index is created here: the primary key below already
            // leads with InspectionPlanVersionId.
            migrationBuilder.CreateTable(
                name: "InspectionPlanVersionAttributes",
                columns: table => new
                {
                    InspectionPlanVersionId = table.Column<Guid>(nullable: false),
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // The composite key makes a key unique within one plan version. A second row
                    // for the same version with the same Key is rejected, while the same Key under
                    // two different versions is allowed. Because InspectionPlanVersionId comes
                    // first, the key's index also serves lookups of all attributes of one version.
                    table.PrimaryKey("PK_InspectionPlanVersionAttributes", x => new { x.InspectionPlanVersionId, x.Key });
                    // Deleting a row in InspectionPlanVersions deletes all of its attributes in
                    // the database itself. Inserting an attribute whose InspectionPlanVersionId
                    // matches no plan version Id fails.
                    table.ForeignKey(
                        name: "FK_InspectionPlanVersionAttributes_InspectionPlanVersions_InspectionPlanVersionId",
                        column: x => x.InspectionPlanVersionId,
                        principalTable: "InspectionPlanVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }

        /// <summary>
        /// Reverses Up by dropping the table. All stored attributes are lost, and running Up again
        /// recreates only an empty table. No other table in the model below points at this one, so
        /// the drop breaks no foreign key.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "InspectionPlanVersionAttributes");
        }

        /// <summary>
        /// The entities here are named by string, not by CLR type, so this description stays fixed
        /// when data model classes are later renamed or changed. Every entity is listed first with
        /// its properties and keys, and listed again further down with its relationships.
        /// Configuration for the same name is merged into one entity, so the two blocks together
        /// describe one table.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The annotation records the product build that this model description belongs to. It
            // is metadata and creates no schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932");

            // SourceId is a nullable reference from one CadTable to another CadTable; the
            // relationship itself is declared in the second half of this method. The index on
            // SourceId lets lookups by source use an index instead of scanning the table.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    // ValueGeneratedOnAdd lets Entity Framework generate the Guid Id when an
                    // entity is added without one. Every entity below that has a single Id key
                    // uses the same setting.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("Deleted");

                    // JsonTable is an unbounded nullable string column. Nothing in the model
                    // constrains or validates its content.
                    b.Property<string>("JsonTable");

                    b.Property<Guid?>("SourceId");

                    b.Property<string>("Title");

                    b.HasKey("Id");

                    b.HasIndex("SourceId");

                    b.ToTable("CadTables");
                });

            // A pure link table between CadTable and InspectionPlanVersion. The composite key
            // allows each pair only once. Only InspectionPlanVersionId gets its own index, because
            // CadTableId already leads the primary key.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CadTableId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CadTableId", "InspectionPlanVersionId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CadTableInspectionPlanVersions");
                });

            // ClassId and SpecialCategoryId are non-nullable Guids, so every characteristic must
            // have both a class and a special category. SourceId, CompareSourceId,
            // DirectCompareSourceId and ToleranceTableId are nullable. Of these four, only
            // SourceId is indexed and tied to a relationship; the other three are plain columns
            // with no foreign key in this model.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    // CharacteristicNumber and IcpId are int?, so their columns accept null. The
                    // other int columns of this entity, such as CharacteristicType, Count, MinMax
                    // and SourceType, are non-nullable.
                    b.Property<int?>("CharacteristicNumber");

                    b.Property<int>("CharacteristicType");

                    b.Property<Guid>("ClassId");

                    b.Property<Guid?>("CompareSourceId");

                    b.Property<int>("Conditions");

                    b.Property<string>("ConditionsString");

                    b.Property<int>("Count");

                    b.Property<string>("CustomProperties");

                    b.Property<bool>("Deleted");

                    b.Property<Guid?>("DirectCompareSourceId");

                    b.Property<string>("Fit");

                    b.Property<int?>("IcpId");

                    // LowerTolerance, UpperTolerance and NominalValue are strings. The database
                    // therefore performs no numeric check or range check on them.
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

                    // UseToleranceTable is a separate bool column. Nothing in this model links its
                    // value to whether ToleranceTableId is set.
                    b.Property<bool>("UseToleranceTable");

                    b.HasKey("Id");

                    b.HasIndex("ClassId");

                    b.HasIndex("SourceId");

                    b.HasIndex("SpecialCategoryId");

                    b.ToTable("Characteristics");
                });

            // FriendlyName has IsRequired and so maps to a non-nullable column. ParentClass has no
            // IsRequired and is nullable. ProjectId is indexed because it is the foreign key to
            // Project, declared below.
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

            // A link table between Characteristic and InspectionPlanVersion, laid out the same way
            // as the CadTable link. Each pair can appear only once, and only the second key column
            // has its own index.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicInspectionPlanVersion", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("InspectionPlanVersionId");

                    b.HasKey("CharacteristicId", "InspectionPlanVersionId");

                    b.HasIndex("InspectionPlanVersionId");

                    b.ToTable("CharacteristicInspectionPlanVersions");
                });

            // FriendlyName is required, and ColorString and MappedIcpIds are nullable strings. The
            // tag belongs to exactly one project through the required, indexed ProjectId.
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

            // A Document holds only an Id and a Name. Its versions point to it through the
            // nullable DocumentId of DocumentVersion, not the other way round.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Document", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.ToTable("Documents");
                });

            // The file content is stored inline as a byte[] column. DocumentVersionId is a
            // required Guid, so each binary belongs to exactly one document version, and deleting
            // that version deletes its binaries.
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

            // Every document version must belong to one inspection plan version, because
            // InspectionPlanVersionId is non-nullable. Belonging to a Document is optional,
            // because DocumentId is nullable. Both foreign keys are indexed.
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

            // An inspection plan version requires a project through ProjectId. It is the principal
            // that the new attributes table points at, and it is also the principal of the link
            // tables and of DocumentVersion.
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

            // This matches the table created in Up: same columns and same composite key. Key
            // carries no IsRequired, yet it is still non-nullable, because primary key properties
            // are always required. There is no HasIndex because the primary key already leads with
            // the foreign key column.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersionAttribute", b =>
                {
                    b.Property<Guid>("InspectionPlanVersionId");

                    b.Property<string>("Key");

                    b.Property<string>("Value");

                    b.HasKey("InspectionPlanVersionId", "Key");

                    b.ToTable("InspectionPlanVersionAttributes");
                });

            // LanguageCode is required, and the translation points to its characteristic through
            // the indexed CharacteristicId. No index makes the pair of CharacteristicId and
            // LanguageCode unique, so this model does not stop two rows with the same language for
            // one characteristic. The other localized entities below follow the same pattern.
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

            // Translations of a characteristic class, with a required LanguageCode and an indexed,
            // required CharacteristicClassId.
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

            // Translations of a characteristic tag, with a required LanguageCode and an indexed,
            // required CharacteristicTagId.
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

            // Translations of a special category, with a required LanguageCode and an indexed,
            // required SpecialCategoryId.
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

            // Translations of a stamp template, with a required LanguageCode and an indexed,
            // required StampTemplateId.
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

            // Project has no foreign key of its own and is the principal at the top of most delete
            // cascades. AngleTable, LengthTable and RoundnessTable are nullable Guids with no
            // relationship declared, so they are plain columns. Each is paired with a string
            // column property.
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

            // Ties a characteristic to a document version through VersionId, together with a
            // string Handle. Both foreign keys are indexed. The Deleted flag is an ordinary bool
            // column.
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

            // Ties a stamp to a document version with a string Handle. Both foreign keys are
            // indexed.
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

            // Ties a stamp template to a document version with a string Handle. Both foreign keys
            // are indexed.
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

            // Ties a CadTable to a document version. It stores both a Handle and an OriginalHandle
            // string, and both foreign keys are indexed.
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

            // Both ProjectId and StampTemplateId are required, so every special category needs a
            // project and a stamp template. UserId is a non-nullable int with no relationship in
            // this model. ParentCategory is a nullable string, not a foreign key.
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

            // A stamp requires both a characteristic and a stamp template. CompareSourceId is
            // nullable and has no relationship declared.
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

            // ColorString, Prefix and Suffix are required strings. Radius, DistanceToText and
            // MinDistanceForConnectionLine are stored as double columns, and Alpha, Form and
            // DefaultPosition as non-nullable ints.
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

            // This entity maps to the table CharacteristicTagCharacteristics rather than to a name
            // derived from the entity name. Any SQL written against it must use that table name.
            // The composite key allows each characteristic–tag pair only once.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.TaggedCharacteristic", b =>
                {
                    b.Property<Guid>("CharacteristicId");

                    b.Property<Guid>("CharacteristicTagId");

                    b.HasKey("CharacteristicId", "CharacteristicTagId");

                    b.HasIndex("CharacteristicTagId");

                    b.ToTable("CharacteristicTagCharacteristics");
                });

            // Relationships start here. The CadTable Source reference gives no OnDelete, so the
            // default for an optional relationship applies. WithMany() without a name means
            // CadTable exposes no collection of the tables that name it as their source.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTable", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CadTable", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");
                });

            // Both sides cascade. Deleting either a CadTable or an inspection plan version removes
            // the link rows that mention it.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CadTableInspectionPlanVersion", b =>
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

            // Restrict means a characteristic class or special category cannot be deleted while
            // any characteristic still points at it. Those characteristics have to be deleted or
            // reassigned first. The Source self-reference has no OnDelete and follows the
            // optional-relationship default.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "Class")
                        .WithMany("Characteristics")
                        .HasForeignKey("ClassId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Source")
                        .WithMany()
                        .HasForeignKey("SourceId");

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("Characteristics")
                        .HasForeignKey("SpecialCategoryId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Deleting a project cascades to its characteristic classes. That cascade can still be
            // blocked by the Restrict relationship from Characteristic to its class.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicClasses")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both sides cascade, so deleting either a characteristic or a plan version removes
            // their link rows.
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

            // Deleting a project deletes its characteristic tags. Their translations and tag links
            // follow through the cascades below.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("CharacteristicTags")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a document version deletes its stored binaries.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentBinary", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "DocumentVersion")
                        .WithMany("DocumentBinaries")
                        .HasForeignKey("DocumentVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The Document relationship has no navigation name on this side and no OnDelete. It is
            // optional, matching the nullable DocumentId.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Document")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("DocumentId");

                    // Deleting an inspection plan version deletes its document versions. Through
                    // them, it also deletes their binaries and all ReferencedCad rows pointing at
                    // them.
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("DocumentVersions")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a project cascades to its inspection plan versions. Together with the
            // relationship below, that also removes every attribute of those versions.
            // InspectionPlanVersion declares no navigation back to its project.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project")
                        .WithMany("InspectionPlanVersions")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Relationship for the new table. The attribute gets an InspectionPlanVersion
            // navigation and the plan version gets an Attributes collection. Cascade here matches
            // the ReferentialAction.Cascade used in Up.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersionAttribute", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.InspectionPlanVersion", "InspectionPlanVersion")
                        .WithMany("Attributes")
                        .HasForeignKey("InspectionPlanVersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Translations cascade with their owner: deleting a characteristic deletes all of its
            // LocalizedCharacteristic rows.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristic", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a characteristic class deletes its translations.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicClass", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicClass", "CharacteristicClass")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicClassId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a characteristic tag deletes its translations.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedCharacteristicTag", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.CharacteristicTag", "CharacteristicTag")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("CharacteristicTagId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a special category deletes its translations.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedSpecialCategory", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", "SpecialCategory")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("SpecialCategoryId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a stamp template deletes its translations.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.LocalizedStampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("LocalizedProperties")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Restrict toward Characteristic means a characteristic that is still referenced from
            // a document version cannot be deleted. Cascade toward DocumentVersion means deleting
            // the document version clears those references, after which the characteristic can be
            // deleted.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.ReferencedCadCharacteristic", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.DocumentVersion", "Version")
                        .WithMany("ReferencedCadCharacteristics")
                        .HasForeignKey("VersionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The same pattern applies to stamps. A referenced stamp cannot be deleted, and
            // deleting the document version removes the reference. Because Stamp cascades from
            // Characteristic, such a reference can also block deleting the characteristic.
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

            // A stamp template that is still referenced from a document version cannot be deleted.
            // Deleting the document version removes the reference.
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

            // A CadTable that is still referenced from a document version cannot be deleted.
            // Deleting the document version removes the reference.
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

            // Deleting a project deletes its special categories. A stamp template still used by
            // any special category cannot be deleted on its own, because of the Restrict
            // relationship.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.SpecialCategory", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("SpecialCategories")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Deleting a characteristic deletes its stamps. A stamp template still used by any
            // stamp cannot be deleted.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.Stamp", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Characteristic", "Characteristic")
                        .WithMany("Stamps")
                        .HasForeignKey("CharacteristicId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", "StampTemplate")
                        .WithMany("Stamps")
                        .HasForeignKey("StampTemplateId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Deleting a project deletes its stamp templates, subject to the Restrict
            // relationships from special categories, stamps and stamp references above.
            modelBuilder.Entity("Telvatec.Syretia.CrossCutting.DataModel.StampTemplate", b =>
                {
                    b.HasOne("Telvatec.Syretia.CrossCutting.DataModel.Project", "Project")
                        .WithMany("StampTemplates")
                        .HasForeignKey("ProjectId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Both sides cascade, so removing either a characteristic or a tag also removes the
            // pairings between them.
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
#pragma warning restore 612, 618
        }
    }
}
