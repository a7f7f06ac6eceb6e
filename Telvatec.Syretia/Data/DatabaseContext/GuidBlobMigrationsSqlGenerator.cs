using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace Telvatec.Syretia.Data.DatabaseContext
{
    /// <summary>
    /// Creates the Guid columns that the migrations give no type as BLOB, as EF Core 2 did and as
    /// the values are stored and the viewer reads them. EF Core 3 would create them as TEXT.
    /// </summary>
    public class GuidBlobMigrationsSqlGenerator : SqliteMigrationsSqlGenerator
    {
        public GuidBlobMigrationsSqlGenerator(MigrationsSqlGeneratorDependencies dependencies, IMigrationsAnnotationProvider migrationsAnnotations)
            : base(dependencies, migrationsAnnotations)
        {
        }

        protected override string GetColumnType(string schema, string table, string name, ColumnOperation operation, IModel model)
            => (Nullable.GetUnderlyingType(operation.ClrType) ?? operation.ClrType) == typeof(Guid)
                ? "BLOB"
                : base.GetColumnType(schema, table, name, operation, model);
    }
}
