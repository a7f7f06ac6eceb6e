/*
 * Brings an existing project database up to the model. Up adds two nullable text columns and one
 * required integer column, then creates a DataRows table keyed by a Guid. Down removes the same
 * objects. The DbContext attribute binds the migration to DatabaseContext, and the migration id
 * sets its place in the order in which migrations are applied.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    /// <summary>
    /// Adds what the model holds and no earlier migration creates: the columns
    /// CharacteristicTags.MappedIcpIds, SpecialCategories.MappedIcpIds and SpecialCategories.UserId
    /// (in the model since V1.2.0.17) and the DataRows table that the JSON export reads.
    /// </summary>
    [DbContext(typeof(DatabaseContext))]
    [Migration("20261213230000_AddMissingColumnsAndDataRows")]
    public class AddMissingColumnsAndDataRows : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing tag rows simply hold null and need no default.
            migrationBuilder.AddColumn<string>(
                name: "MappedIcpIds",
                table: "CharacteristicTags",
                nullable: true);

            // Same nullable column on special categories; existing rows get null.
            migrationBuilder.AddColumn<string>(
                name: "MappedIcpIds",
                table: "SpecialCategories",
                nullable: true);

            // Rows already present get 0.
            migrationBuilder.AddColumn<int>(
                name: "UserId",
                table: "SpecialCategories",
                nullable: false,
                defaultValue: 0);

            // The table holds only its Guid key column.
            migrationBuilder.CreateTable(
                name: "DataRows",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    // The key constraint is named PK_DataRows.
                    table.PrimaryKey("PK_DataRows", x => x.Id);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up: drops the table first, then the three added columns.
            migrationBuilder.DropTable(
                name: "DataRows");

            migrationBuilder.DropColumn(
                name: "MappedIcpIds",
                table: "CharacteristicTags");

            migrationBuilder.DropColumn(
                name: "MappedIcpIds",
                table: "SpecialCategories");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "SpecialCategories");
        }
    }
}
