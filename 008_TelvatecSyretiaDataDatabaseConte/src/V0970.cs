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
    }
}
