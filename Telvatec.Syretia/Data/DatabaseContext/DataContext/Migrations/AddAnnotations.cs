using Microsoft.EntityFrameworkCore.Migrations;

namespace Telvatec.Syretia.Data.DatabaseContext.DataContext.Migrations
{
    public partial class AddAnnotations : Migration
    {
    }
}
