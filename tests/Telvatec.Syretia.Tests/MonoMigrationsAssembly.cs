// Test-side filler for Mono: EF Core's migration scan reads Assembly.DefinedTypes, which Mono loads lazily, so the
// ReflectionTypeLoadException of the library's WPF view-model types escapes EF Core's guard and Migrate() fails.
// This MigrationsAssembly lists the same migrations and snapshot from the types that load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;

namespace Telvatec.Syretia.Tests
{
    /// <summary>
    /// Overrides only Migrations and ModelSnapshot and leaves everything else to the base
    /// MigrationsAssembly.
    /// </summary>
    public class MonoMigrationsAssembly : MigrationsAssembly
    {
        private readonly Type _contextType;
        private IReadOnlyDictionary<string, TypeInfo> _migrations;
        private ModelSnapshot _modelSnapshot;

        public MonoMigrationsAssembly(ICurrentDbContext currentContext, IDbContextOptions options, IMigrationsIdGenerator idGenerator,
            IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
            : base(currentContext, options, idGenerator, logger)
        {
            // The context's runtime type is used to filter types by their DbContextAttribute, so
            // migrations of other contexts in the same assembly are skipped.
            _contextType = currentContext.Context.GetType();
        }

        /// <summary>
        /// Built once and cached. SortedList orders entries by migration id. ToDictionary throws if
        /// two migrations share an id.
        /// </summary>
        public override IReadOnlyDictionary<string, TypeInfo> Migrations => _migrations ??= new SortedList<string, TypeInfo>(
            ContextTypes(typeof(Migration))
                .Where(t => t.GetCustomAttribute<MigrationAttribute>() != null)
                .ToDictionary(t => t.GetCustomAttribute<MigrationAttribute>().Id, t => t));

        /// <summary>
        /// The first concrete snapshot type for the context is created once. The result is null
        /// when there is none.
        /// </summary>
        public override ModelSnapshot ModelSnapshot => _modelSnapshot ??= ContextTypes(typeof(ModelSnapshot))
            .Select(t => (ModelSnapshot)Activator.CreateInstance(t.AsType()))
            .FirstOrDefault();

        private IEnumerable<TypeInfo> ContextTypes(Type baseType)
        {
            Type[] types;
            try
            {
                types = Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // e.Types holds null for each type that failed to load, which is why the filter
                // below checks for null.
                types = e.Types;
            }

            // A type is kept only if it is concrete, derives from baseType and names this context
            // in its DbContextAttribute.
            return types.Where(t => t != null && !t.IsAbstract && t.IsSubclassOf(baseType)
                                    && t.GetCustomAttribute<DbContextAttribute>()?.ContextType == _contextType)
                .Select(t => t.GetTypeInfo());
        }
    }
}
