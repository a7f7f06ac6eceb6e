/*
 * Adds three many-to-many link tables to the schema: CadTable to InspectionPlanVersion,
 * Characteristic to InspectionPlanVersion, and Characteristic to CharacteristicTag. Each table
 * holds only a pair of integer ids, keyed on the pair, with a cascading foreign key to each side.
 * Up creates all three tables first and then adds one index per table on the second key column.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    public partial class V0970 : Migration
    {
        /// <summary>
        /// The principal tables CadTables, InspectionPlanVersions, Characteristics and
        /// CharacteristicTags, each with an Id column, must already exist before this runs, because
        /// every foreign key created here points at one of them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "CadTableInspectionPlanVersions",
                columns: table => new
                {
                    CadTableId = table.Column<int>(type: "INTEGER", nullable: false),
                    InspectionPlanVersionId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets each pair appear only once. For example, (CadTableId
                    // 5, InspectionPlanVersionId 9) can be stored once, and a second insert of the
                    // same pair is rejected. CadTableId comes first in the key, so lookups by
                    // CadTable alone follow the key's leading column.
                    table.PrimaryKey("PK_CadTableInspectionPlanVersions", x => new { x.CadTableId, x.InspectionPlanVersionId });
                    // Cascade only removes link rows. Deleting CadTable 5 drops its pairs, and
                    // every InspectionPlanVersion stays.
                    table.ForeignKey(
                        name: "FK_CadTableInspectionPlanVersions_CadTables_CadTableId",
                        column: x => x.CadTableId,
                        principalTable: "CadTables",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an inspection plan version likewise removes only its rows in this
                    // table.
                    table.ForeignKey(
                        name: "FK_CadTableInspectionPlanVersions_InspectionPlanVersions_InspectionPlanVersionId",
                        column: x => x.InspectionPlanVersionId,
                        principalTable: "InspectionPlanVersions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "CharacteristicInspectionPlanVersions",
                columns: table => new
                {
                    CharacteristicId = table.Column<int>(type: "INTEGER", nullable: false),
                    InspectionPlanVersionId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The key order matches the first table, with the owning entity first and
                    // InspectionPlanVersionId second. The later index on InspectionPlanVersionId
                    // depends on that order.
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
                    CharacteristicId = table.Column<int>(type: "INTEGER", nullable: false),
                    CharacteristicTagId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // CharacteristicId leads here, so queries by tag alone rely on the separate
                    // index created at the end of Up.
                    table.PrimaryKey("PK_CharacteristicTagCharacteristics", x => new { x.CharacteristicId, x.CharacteristicTagId });
                    table.ForeignKey(
                        name: "FK_CharacteristicTagCharacteristics_Characteristics_CharacteristicId",
                        column: x => x.CharacteristicId,
                        principalTable: "Characteristics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a tag detaches it from every characteristic, and the
                    // characteristics themselves are kept.
                    table.ForeignKey(
                        name: "FK_CharacteristicTagCharacteristics_CharacteristicTags_CharacteristicTagId",
                        column: x => x.CharacteristicTagId,
                        principalTable: "CharacteristicTags",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Only the non-leading key column of each table gets its own index here, so lookups
            // from the plan version side do not scan the whole link table.
            migrationBuilder.CreateIndex(
                name: "IX_CadTableInspectionPlanVersions_InspectionPlanVersionId",
                table: "CadTableInspectionPlanVersions",
                column: "InspectionPlanVersionId");

            migrationBuilder.CreateIndex(
                name: "IX_CharacteristicInspectionPlanVersions_InspectionPlanVersionId",
                table: "CharacteristicInspectionPlanVersions",
                column: "InspectionPlanVersionId");

            // This index supports finding every characteristic that carries a given tag, and it
            // backs the cascade delete from CharacteristicTags.
            migrationBuilder.CreateIndex(
                name: "IX_CharacteristicTagCharacteristics_CharacteristicTagId",
                table: "CharacteristicTagCharacteristics",
                column: "CharacteristicTagId");
        }
    }
}
