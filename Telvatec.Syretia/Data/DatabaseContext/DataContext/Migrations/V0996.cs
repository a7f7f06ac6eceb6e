/*
 * Adds two required integer columns, Priority on SpecialCategories and SourceType on
 * Characteristics, in Up, and removes them in Down.
 */
using Telvatec.Syretia.Data.DatabaseContext;
using Telvatec.Syretia.Data.DatabaseContext.DataContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    public partial class V0996 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 lets a non-null column be added to a table that already has rows;
            // each of those rows gets 0.
            migrationBuilder.AddColumn<int>(name: "Priority", table: "SpecialCategories", nullable: false, defaultValue: 0);
            migrationBuilder.AddColumn<int>(name: "SourceType", table: "Characteristics", nullable: false, defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any values stored in these columns.
            migrationBuilder.DropColumn(name: "Priority", table: "SpecialCategories");
            migrationBuilder.DropColumn(name: "SourceType", table: "Characteristics");
        }
    }
}
