using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Metadata;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    [DbContext(typeof(DatabaseContext))]
    [Migration("20170308173013_V0.9.7.0")]
    public partial class V0970 : Migration
    {
        /// <summary>
        /// Creates the 24 tables of the first project file version with their keys, foreign keys and
        /// indexes, as the target model in BuildTargetModel describes them. Every later migration
        /// builds on these tables, so a new project file migrates from empty. A required
        /// relationship without a cascade in that model gets Restrict, as the later target models
        /// state it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every table is created with its foreign keys inside CreateTable. SQLite's ALTER
            // TABLE cannot add a constraint to an existing table, so a key left out here cannot be
            // added by a later AddForeignKey. The order creates each principal table before the
            // tables that point at it. A new table with a foreign key belongs after its principal.
            migrationBuilder.CreateTable(
                name: "CadTables",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Deleted = table.Column<bool>(nullable: false),
                    JsonTable = table.Column<string>(nullable: true),
                    SourceId = table.Column<Guid>(nullable: true),
                    Title = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // SourceId points back into this same table and is nullable, so a row without
                    // a source holds null. Because of Restrict, a CadTables row cannot be deleted
                    // while another row names it as its source. That holds even when the Deleted
                    // flag is set, since the flag leaves the row and its key in place.
                    table.PrimaryKey("PK_CadTables", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CadTables_CadTables_SourceId",
                        column: x => x.SourceId,
                        principalTable: "CadTables",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Documents has no foreign keys of its own. Its rows are removed only explicitly,
            // never by a cascade from another table.
            migrationBuilder.CreateTable(
                name: "Documents",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Documents", x => x.Id);
                });

            // Projects is the root that the Cascade keys below hang from. AngleTable, LengthTable
            // and RoundnessTable are plain Guid columns with no foreign key. The database accepts
            // any value there, and deleting a CadTables row leaves them unchanged.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    AngleColumn = table.Column<string>(nullable: true),
                    AngleTable = table.Column<Guid>(nullable: true),
                    CustomProperties = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    LengthColumn = table.Column<string>(nullable: true),
                    LengthTable = table.Column<Guid>(nullable: true),
                    RoundnessColumn = table.Column<string>(nullable: true),
                    RoundnessTable = table.Column<Guid>(nullable: true),
                    Title = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Projects", x => x.Id);
                });

            // Deleting a Project cascades here. Characteristics point at this table with Restrict,
            // so the cascade, and with it the whole Project delete, fails while any characteristic
            // still uses one of the project's classes.
            migrationBuilder.CreateTable(
                name: "CharacteristicClasses",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CharacteristicType = table.Column<int>(nullable: false),
                    ClassGroup = table.Column<int>(nullable: false),
                    FriendlyName = table.Column<string>(nullable: false),
                    IsEnabled = table.Column<bool>(nullable: false),
                    NominalUnit = table.Column<int>(nullable: false),
                    OldTelvatecId = table.Column<int>(nullable: false),
                    ParentClass = table.Column<string>(nullable: true),
                    ProjectId = table.Column<Guid>(nullable: false),
                    QdasClass = table.Column<int>(nullable: false),
                    ToleranceUnit = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CharacteristicClasses", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CharacteristicClasses_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Deleting a Project cascades here, and from here on to LocalizedCharacteristicTags
            // and to the link rows in CharacteristicTagCharacteristics.
            migrationBuilder.CreateTable(
                name: "CharacteristicTags",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    ColorString = table.Column<string>(nullable: true),
                    FriendlyName = table.Column<string>(nullable: false),
                    Priority = table.Column<int>(nullable: false),
                    ProjectId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CharacteristicTags", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CharacteristicTags_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Deleting a version cascades to its DocumentVersions and, through them, to
            // DocumentBinaries and all ReferencedCad rows. It also removes its link rows to
            // CadTables and Characteristics but not the CadTables or Characteristics rows
            // themselves.
            migrationBuilder.CreateTable(
                name: "InspectionPlanVersions",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CustomProperties = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    ProjectId = table.Column<Guid>(nullable: false),
                    Title = table.Column<string>(nullable: true),
                    Version = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InspectionPlanVersions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_InspectionPlanVersions_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Prefix, Suffix and ColorString are NOT NULL, so an insert must supply a value. An
            // empty string still passes. A template cannot be deleted while SpecialCategories,
            // Stamps or ReferencedCadStampTemplates rows use it, because all three point here with
            // Restrict.
            migrationBuilder.CreateTable(
                name: "StampTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Alpha = table.Column<int>(nullable: false),
                    ColorString = table.Column<string>(nullable: false),
                    DefaultPosition = table.Column<int>(nullable: false),
                    DistanceToText = table.Column<double>(nullable: false),
                    FillStamp = table.Column<bool>(nullable: false),
                    Form = table.Column<int>(nullable: false),
                    MinDistanceForConnectionLine = table.Column<double>(nullable: false),
                    Prefix = table.Column<string>(nullable: false),
                    ProjectId = table.Column<Guid>(nullable: false),
                    Radius = table.Column<double>(nullable: false),
                    Suffix = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StampTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_StampTemplates_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "CadTableInspectionPlanVersions",
                columns: table => new
                {
                    CadTableId = table.Column<Guid>(nullable: false),
                    InspectionPlanVersionId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    // The pair is the key, so linking the same CadTable to the same version twice
                    // fails on insert. CadTableId leads this key, which is why it gets no separate
                    // index below.
                    table.PrimaryKey("PK_CadTableInspectionPlanVersions", x => new { x.CadTableId, x.InspectionPlanVersionId });
                    // Both sides cascade: deleting either a CadTable or a version removes only the
                    // link row.
                    table.ForeignKey(
                        name: "FK_CadTableInspectionPlanVersions_CadTables_CadTableId",
                        column: x => x.CadTableId,
                        principalTable: "CadTables",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_CadTableInspectionPlanVersions_InspectionPlanVersions_InspectionPlanVersionId",
                        column: x => x.InspectionPlanVersionId,
                        principalTable: "InspectionPlanVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "DocumentVersions",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CustomProperties = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    DocumentId = table.Column<Guid>(nullable: true),
                    InspectionPlanVersionId = table.Column<Guid>(nullable: false),
                    InternalFileName = table.Column<string>(nullable: true),
                    OriginalFileName = table.Column<string>(nullable: true),
                    OriginalHash = table.Column<string>(nullable: true),
                    Title = table.Column<string>(nullable: true),
                    Version = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentVersions", x => x.Id);
                    // DocumentId is nullable, so a version may exist without a Document. A
                    // Document cannot be deleted while any version still points to it.
                    table.ForeignKey(
                        name: "FK_DocumentVersions_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This key is required and cascades: every document version belongs to exactly
                    // one inspection plan version and goes with it.
                    table.ForeignKey(
                        name: "FK_DocumentVersions_InspectionPlanVersions_InspectionPlanVersionId",
                        column: x => x.InspectionPlanVersionId,
                        principalTable: "InspectionPlanVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // No unique index covers CharacteristicClassId together with LanguageCode. The schema
            // accepts two rows for the same class and language, so any one-per-language rule has
            // to be kept by the code that writes them. The same holds for the other Localized
            // tables.
            migrationBuilder.CreateTable(
                name: "LocalizedCharacteristicClasses",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CharacteristicClassId = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    LanguageCode = table.Column<string>(nullable: false),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalizedCharacteristicClasses", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocalizedCharacteristicClasses_CharacteristicClasses_CharacteristicClassId",
                        column: x => x.CharacteristicClassId,
                        principalTable: "CharacteristicClasses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "LocalizedCharacteristicTags",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CharacteristicTagId = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    LanguageCode = table.Column<string>(nullable: false),
                    Name = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalizedCharacteristicTags", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocalizedCharacteristicTags_CharacteristicTags_CharacteristicTagId",
                        column: x => x.CharacteristicTagId,
                        principalTable: "CharacteristicTags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "LocalizedStampTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    LanguageCode = table.Column<string>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    StampTemplateId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalizedStampTemplates", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocalizedStampTemplates_StampTemplates_StampTemplateId",
                        column: x => x.StampTemplateId,
                        principalTable: "StampTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FriendlyName is NOT NULL. A category belongs to a project by cascade and needs a
            // stamp template.
            migrationBuilder.CreateTable(
                name: "SpecialCategories",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    FriendlyName = table.Column<string>(nullable: false),
                    ParentCategory = table.Column<string>(nullable: true),
                    ProjectId = table.Column<Guid>(nullable: false),
                    StampTemplateId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SpecialCategories", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SpecialCategories_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict here means a stamp template stays as long as a category refers to
                    // it. Deleting the category first is the only way to free the template.
                    table.ForeignKey(
                        name: "FK_SpecialCategories_StampTemplates_StampTemplateId",
                        column: x => x.StampTemplateId,
                        principalTable: "StampTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Characteristics has no ProjectId. It reaches its project only through ClassId and
            // SpecialCategoryId, both Restrict, so no cascade from a Project ever removes
            // characteristics. The decimal columns are stored by the SQLite provider as text,
            // which keeps their exact digits. ToleranceTableId has no foreign key, so any Guid is
            // accepted and deleting a CadTables row does not touch it.
            migrationBuilder.CreateTable(
                name: "Characteristics",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CharacteristicNumber = table.Column<int>(nullable: true),
                    CharacteristicType = table.Column<int>(nullable: false),
                    ClassId = table.Column<Guid>(nullable: false),
                    Conditions = table.Column<int>(nullable: false),
                    Count = table.Column<int>(nullable: false),
                    CustomProperties = table.Column<string>(nullable: true),
                    Deleted = table.Column<bool>(nullable: false),
                    Fit = table.Column<string>(nullable: true),
                    LowerTolerance = table.Column<decimal>(nullable: true),
                    MinMax = table.Column<int>(nullable: false),
                    NominalUnit = table.Column<int>(nullable: false),
                    NominalValue = table.Column<decimal>(nullable: true),
                    OriginalCadText = table.Column<string>(nullable: true),
                    Reference = table.Column<string>(nullable: true),
                    ReferenceSystem = table.Column<string>(nullable: true),
                    SourceId = table.Column<Guid>(nullable: true),
                    SpecialCategoryId = table.Column<Guid>(nullable: false),
                    Text = table.Column<string>(nullable: true),
                    ToleranceTableColumn = table.Column<string>(nullable: true),
                    ToleranceTableId = table.Column<Guid>(nullable: true),
                    ToleranceUnit = table.Column<int>(nullable: false),
                    UpperTolerance = table.Column<decimal>(nullable: true),
                    UseToleranceTable = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Characteristics", x => x.Id);
                    // With Restrict on both ClassId and SpecialCategoryId, a project's
                    // characteristics must be deleted before the project. Otherwise the cascade
                    // into CharacteristicClasses or SpecialCategories is refused.
                    table.ForeignKey(
                        name: "FK_Characteristics_CharacteristicClasses_ClassId",
                        column: x => x.ClassId,
                        principalTable: "CharacteristicClasses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // A characteristic that another one names as its SourceId cannot be deleted
                    // until that reference is cleared or the referring row is deleted first.
                    table.ForeignKey(
                        name: "FK_Characteristics_Characteristics_SourceId",
                        column: x => x.SourceId,
                        principalTable: "Characteristics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_Characteristics_SpecialCategories_SpecialCategoryId",
                        column: x => x.SpecialCategoryId,
                        principalTable: "SpecialCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Binary holds the file content as a blob in the row. Deleting the document version
            // cascades here and removes the content with it.
            migrationBuilder.CreateTable(
                name: "DocumentBinaries",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Binary = table.Column<byte[]>(nullable: true),
                    DocumentVersionId = table.Column<Guid>(nullable: false),
                    FileName = table.Column<string>(nullable: true),
                    IsLoadable = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentBinaries", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DocumentBinaries_DocumentVersions_DocumentVersionId",
                        column: x => x.DocumentVersionId,
                        principalTable: "DocumentVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "LocalizedSpecialCategories",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Description = table.Column<string>(nullable: true),
                    LanguageCode = table.Column<string>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    SpecialCategoryId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalizedSpecialCategories", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LocalizedSpecialCategories_SpecialCategories_SpecialCategoryId",
                        column: x => x.SpecialCategoryId,
                        principalTable: "SpecialCategories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ReferencedCadStampTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Handle = table.Column<string>(nullable: true),
                    StampTemplateId = table.Column<Guid>(nullable: false),
                    VersionId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReferencedCadStampTemplates", x => x.Id);
                    // A template referenced from a drawing version cannot be deleted while this
                    // row exists. Deleting the document version removes the row through the
                    // cascade on VersionId.
                    table.ForeignKey(
                        name: "FK_ReferencedCadStampTemplates_StampTemplates_StampTemplateId",
                        column: x => x.StampTemplateId,
                        principalTable: "StampTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReferencedCadStampTemplates_DocumentVersions_VersionId",
                        column: x => x.VersionId,
                        principalTable: "DocumentVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ReferencedCadTables",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CadTableId = table.Column<Guid>(nullable: false),
                    Handle = table.Column<string>(nullable: true),
                    OriginalHandle = table.Column<string>(nullable: true),
                    VersionId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReferencedCadTables", x => x.Id);
                    // Restrict keeps a CadTable as long as any drawing version references it. The
                    // usual way to free it is deleting the document version, which cascades here.
                    table.ForeignKey(
                        name: "FK_ReferencedCadTables_CadTables_CadTableId",
                        column: x => x.CadTableId,
                        principalTable: "CadTables",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReferencedCadTables_DocumentVersions_VersionId",
                        column: x => x.VersionId,
                        principalTable: "DocumentVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "CharacteristicInspectionPlanVersions",
                columns: table => new
                {
                    CharacteristicId = table.Column<Guid>(nullable: false),
                    InspectionPlanVersionId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    // The pair is the key, so the same characteristic cannot be linked to the same
                    // version twice. CharacteristicId leads the key and gets no separate index.
                    table.PrimaryKey("PK_CharacteristicInspectionPlanVersions", x => new { x.CharacteristicId, x.InspectionPlanVersionId });
                    table.ForeignKey(
                        name: "FK_CharacteristicInspectionPlanVersions_Characteristics_CharacteristicId",
                        column: x => x.CharacteristicId,
                        principalTable: "Characteristics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_CharacteristicInspectionPlanVersions_InspectionPlanVersions_InspectionPlanVersionId",
                        column: x => x.InspectionPlanVersionId,
                        principalTable: "InspectionPlanVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "CharacteristicTagCharacteristics",
                columns: table => new
                {
                    CharacteristicId = table.Column<Guid>(nullable: false),
                    CharacteristicTagId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    // The pair is the key, so a tag is attached to a characteristic at most once.
                    // Deleting either side removes only the link row.
                    table.PrimaryKey("PK_CharacteristicTagCharacteristics", x => new { x.CharacteristicId, x.CharacteristicTagId });
                    table.ForeignKey(
                        name: "FK_CharacteristicTagCharacteristics_Characteristics_CharacteristicId",
                        column: x => x.CharacteristicId,
                        principalTable: "Characteristics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_CharacteristicTagCharacteristics_CharacteristicTags_CharacteristicTagId",
                        column: x => x.CharacteristicTagId,
                        principalTable: "CharacteristicTags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "LocalizedCharacteristics",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CharacteristicId = table.Column<Guid>(nullable: false),
                    Comment = table.Column<string>(nullable: true),
                    Label = table.Column<string>(nullable: true),
                    LanguageCode = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocalizedCharacteristics", x => x.Id);
                    // Localized texts of a characteristic go with it when it is deleted.
                    table.ForeignKey(
                        name: "FK_LocalizedCharacteristics_Characteristics_CharacteristicId",
                        column: x => x.CharacteristicId,
                        principalTable: "Characteristics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ReferencedCadCharacteristics",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CharacteristicId = table.Column<Guid>(nullable: false),
                    Handle = table.Column<string>(nullable: true),
                    VersionId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReferencedCadCharacteristics", x => x.Id);
                    // This Restrict blocks deleting a characteristic that still appears in any
                    // drawing version. The ReferencedCadCharacteristics rows have to go first, for
                    // example by deleting their document version.
                    table.ForeignKey(
                        name: "FK_ReferencedCadCharacteristics_Characteristics_CharacteristicId",
                        column: x => x.CharacteristicId,
                        principalTable: "Characteristics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReferencedCadCharacteristics_DocumentVersions_VersionId",
                        column: x => x.VersionId,
                        principalTable: "DocumentVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Stamps cascade from their characteristic, but ReferencedCadStamps point at a stamp
            // with Restrict. Deleting a characteristic whose stamp is still referenced in a
            // drawing version fails at that second step.
            migrationBuilder.CreateTable(
                name: "Stamps",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    CharacteristicId = table.Column<Guid>(nullable: false),
                    CustomProperties = table.Column<string>(nullable: true),
                    DrawingCoordinate = table.Column<string>(nullable: true),
                    StampTemplateId = table.Column<Guid>(nullable: false),
                    Text = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Stamps", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Stamps_Characteristics_CharacteristicId",
                        column: x => x.CharacteristicId,
                        principalTable: "Characteristics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // A stamp template cannot be deleted while any stamp uses it.
                    table.ForeignKey(
                        name: "FK_Stamps_StampTemplates_StampTemplateId",
                        column: x => x.StampTemplateId,
                        principalTable: "StampTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            migrationBuilder.CreateTable(
                name: "ReferencedCadStamps",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Handle = table.Column<string>(nullable: true),
                    StampId = table.Column<Guid>(nullable: false),
                    VersionId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReferencedCadStamps", x => x.Id);
                    // A stamp cannot be deleted, directly or by cascade from its characteristic,
                    // while a drawing version still references it.
                    table.ForeignKey(
                        name: "FK_ReferencedCadStamps_Stamps_StampId",
                        column: x => x.StampId,
                        principalTable: "Stamps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_ReferencedCadStamps_DocumentVersions_VersionId",
                        column: x => x.VersionId,
                        principalTable: "DocumentVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns on its own. Without these indexes, every
            // Restrict check and every cascade scans the whole child table. All 34 foreign keys
            // above get an index here except the 3 that lead a composite primary key, which gives
            // the 31 CreateIndex calls.
            migrationBuilder.CreateIndex(
                name: "IX_CadTables_SourceId",
                table: "CadTables",
                column: "SourceId");

            migrationBuilder.CreateIndex(
                name: "IX_CharacteristicClasses_ProjectId",
                table: "CharacteristicClasses",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_CharacteristicTags_ProjectId",
                table: "CharacteristicTags",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_InspectionPlanVersions_ProjectId",
                table: "InspectionPlanVersions",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_StampTemplates_ProjectId",
                table: "StampTemplates",
                column: "ProjectId");

            // Only the second column of the composite key needs its own index. Lookups by
            // CadTableId already use the primary key, whose leading column it is.
            migrationBuilder.CreateIndex(
                name: "IX_CadTableInspectionPlanVersions_InspectionPlanVersionId",
                table: "CadTableInspectionPlanVersions",
                column: "InspectionPlanVersionId");

            // DocumentId is nullable. Rows with null are indexed too but never match a Document.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentVersions_DocumentId",
                table: "DocumentVersions",
                column: "DocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentVersions_InspectionPlanVersionId",
                table: "DocumentVersions",
                column: "InspectionPlanVersionId");

            migrationBuilder.CreateIndex(
                name: "IX_LocalizedCharacteristicClasses_CharacteristicClassId",
                table: "LocalizedCharacteristicClasses",
                column: "CharacteristicClassId");

            migrationBuilder.CreateIndex(
                name: "IX_LocalizedCharacteristicTags_CharacteristicTagId",
                table: "LocalizedCharacteristicTags",
                column: "CharacteristicTagId");

            migrationBuilder.CreateIndex(
                name: "IX_LocalizedStampTemplates_StampTemplateId",
                table: "LocalizedStampTemplates",
                column: "StampTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_SpecialCategories_ProjectId",
                table: "SpecialCategories",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_SpecialCategories_StampTemplateId",
                table: "SpecialCategories",
                column: "StampTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_Characteristics_ClassId",
                table: "Characteristics",
                column: "ClassId");

            // This index serves both lookups of copies by source and the Restrict check when a
            // source characteristic is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Characteristics_SourceId",
                table: "Characteristics",
                column: "SourceId");

            migrationBuilder.CreateIndex(
                name: "IX_Characteristics_SpecialCategoryId",
                table: "Characteristics",
                column: "SpecialCategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentBinaries_DocumentVersionId",
                table: "DocumentBinaries",
                column: "DocumentVersionId");

            migrationBuilder.CreateIndex(
                name: "IX_LocalizedSpecialCategories_SpecialCategoryId",
                table: "LocalizedSpecialCategories",
                column: "SpecialCategoryId");

            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadStampTemplates_StampTemplateId",
                table: "ReferencedCadStampTemplates",
                column: "StampTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadStampTemplates_VersionId",
                table: "ReferencedCadStampTemplates",
                column: "VersionId");

            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadTables_CadTableId",
                table: "ReferencedCadTables",
                column: "CadTableId");

            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadTables_VersionId",
                table: "ReferencedCadTables",
                column: "VersionId");

            // As with the CadTable links, CharacteristicId leads the primary key, so only
            // InspectionPlanVersionId is indexed here.
            migrationBuilder.CreateIndex(
                name: "IX_CharacteristicInspectionPlanVersions_InspectionPlanVersionId",
                table: "CharacteristicInspectionPlanVersions",
                column: "InspectionPlanVersionId");

            // CharacteristicId leads the primary key of this link table, so only
            // CharacteristicTagId needs its own index.
            migrationBuilder.CreateIndex(
                name: "IX_CharacteristicTagCharacteristics_CharacteristicTagId",
                table: "CharacteristicTagCharacteristics",
                column: "CharacteristicTagId");

            migrationBuilder.CreateIndex(
                name: "IX_LocalizedCharacteristics_CharacteristicId",
                table: "LocalizedCharacteristics",
                column: "CharacteristicId");

            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadCharacteristics_CharacteristicId",
                table: "ReferencedCadCharacteristics",
                column: "CharacteristicId");

            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadCharacteristics_VersionId",
                table: "ReferencedCadCharacteristics",
                column: "VersionId");

            migrationBuilder.CreateIndex(
                name: "IX_Stamps_CharacteristicId",
                table: "Stamps",
                column: "CharacteristicId");

            migrationBuilder.CreateIndex(
                name: "IX_Stamps_StampTemplateId",
                table: "Stamps",
                column: "StampTemplateId");

            // This index backs the Restrict check that runs whenever a stamp is deleted, including
            // deletes cascading from a characteristic.
            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadStamps_StampId",
                table: "ReferencedCadStamps",
                column: "StampId");

            migrationBuilder.CreateIndex(
                name: "IX_ReferencedCadStamps_VersionId",
                table: "ReferencedCadStamps",
                column: "VersionId");
        }
    }
}
