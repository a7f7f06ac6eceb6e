/*
 * Adds the nullable Guid column DirectCompareSourceId to Characteristics on upgrade and removes it
 * on downgrade, matching the designer's model.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    public partial class V1302 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows receive null and need no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "DirectCompareSourceId",
                table: "Characteristics",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any values stored in this column are lost on downgrade.
            migrationBuilder.DropColumn(
                name: "DirectCompareSourceId",
                table: "Characteristics");
        }
    }
}
