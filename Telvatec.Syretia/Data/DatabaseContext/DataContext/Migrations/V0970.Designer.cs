using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    public partial class V0970 : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CadTableInspectionPlanVersions");

            migrationBuilder.DropTable(
                name: "CharacteristicInspectionPlanVersions");

            migrationBuilder.DropTable(
                name: "DocumentBinaries");

            migrationBuilder.DropTable(
                name: "LocalizedCharacteristics");

            migrationBuilder.DropTable(
                name: "LocalizedCharacteristicClasses");

            migrationBuilder.DropTable(
                name: "LocalizedCharacteristicTags");

            migrationBuilder.DropTable(
                name: "LocalizedSpecialCategories");

            migrationBuilder.DropTable(
                name: "LocalizedStampTemplates");

            migrationBuilder.DropTable(
                name: "ReferencedCadCharacteristics");

            migrationBuilder.DropTable(
                name: "ReferencedCadStamps");

            migrationBuilder.DropTable(
                name: "ReferencedCadStampTemplates");

            migrationBuilder.DropTable(
                name: "ReferencedCadTables");

            migrationBuilder.DropTable(
                name: "CharacteristicTagCharacteristics");

            migrationBuilder.DropTable(
                name: "Stamps");

            migrationBuilder.DropTable(
                name: "CadTables");

            migrationBuilder.DropTable(
                name: "DocumentVersions");

            migrationBuilder.DropTable(
                name: "CharacteristicTags");

            migrationBuilder.DropTable(
                name: "Characteristics");

            migrationBuilder.DropTable(
                name: "Documents");

            migrationBuilder.DropTable(
                name: "InspectionPlanVersions");

            migrationBuilder.DropTable(
                name: "CharacteristicClasses");

            migrationBuilder.DropTable(
                name: "SpecialCategories");

            migrationBuilder.DropTable(
                name: "StampTemplates");

            migrationBuilder.DropTable(
                name: "Projects");
        }
    }
}
