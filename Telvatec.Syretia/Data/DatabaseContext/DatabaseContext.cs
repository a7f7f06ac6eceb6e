/*
 * Maps the inspection-plan entities onto a SQLite database through EF Core and reports saves to an
 * optional subscriber helper. Either options passed in by the caller or a file path chosen in the
 * constructor decide the database. OnConfiguring applies the path only when no options came in,
 * and it always swaps in the BLOB-writing migrations SQL generator. OnModelCreating sets the
 * composite keys of the link tables and the cascade deletes, and it stores every Guid property as
 * bytes. Each of the four save overloads runs the base save and then passes the row count to the
 * helper. Helper methods add a query for a document version's characteristics, a bulk insert and
 * manual connection control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvatec.Syretia.CrossCutting.DataModel;
using Telvatec.Syretia.Data.DatabaseContext.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Telvatec.Syretia.Data.DatabaseContext
{
    public class DatabaseContext : DbContext
    {
        /// <summary>
        /// Both options-taking constructors set this; while it is true, OnConfiguring leaves the
        /// choice of provider and connection to the passed options.
        /// </summary>
        private readonly bool _isLoadedWithOptions;
        private readonly string _dbPath;
        /// <summary>
        /// Only the two-argument constructor assigns this, so a context built any other way saves
        /// without notifying anyone.
        /// </summary>
        private readonly ISubscriberHelper _subscriberHelper;

        /// <summary>
        /// The chain runs the base constructor and the SQLite initialisation first, and stores the
        /// helper only afterwards.
        /// </summary>
        public DatabaseContext(DbContextOptions options, ISubscriberHelper subscriberHelper) : this(options)
        {
            _isLoadedWithOptions = true;
            _subscriberHelper = subscriberHelper;
        }
        
        /// <summary>
        /// An explicit null argument selects ./test.icpx, resolved against the current working
        /// directory; a call with no argument binds to the parameterless constructor instead, which
        /// sets no path.
        /// </summary>
        public DatabaseContext(string databaseName = null) : this() 
        { 
            _dbPath = databaseName ?? "./test.icpx";
        }

        public DatabaseContext(DbContextOptions options) : base(options)
        {
            _isLoadedWithOptions = true;
            InitSqLitePcl();
        }

        public DatabaseContext()
        {
            InitSqLitePcl();
        }

        public DbSet<Project> Projects { get; set; } = null!;
        public DbSet<InspectionPlanVersion> InspectionPlanVersions { get; set; } = null!;
        public DbSet<DocumentVersion> DocumentVersions { get; set; } = null!;
        public DbSet<DocumentBinary> DocumentBinaries { get; set; } = null!;
        public DbSet<Characteristic> Characteristics { get; set; } = null!;
        public DbSet<Document> Documents { get; set; } = null!;
        public DbSet<CharacteristicTag> CharacteristicTags { get; set; } = null!;
        public DbSet<CharacteristicClass> CharacteristicClasses { get; set; } = null!;
        public DbSet<SpecialCategory> SpecialCategories { get; set; } = null!;
        public DbSet<StampTemplate> StampTemplates { get; set; } = null!;
        public DbSet<Stamp> Stamps { get; set; } = null!;
        public DbSet<CadTable> CadTables { get; set; } = null!;
        public DbSet<CadTableInspectionPlanVersion> CadTableInspectionPlanVersions { get; set; } = null!;
        public DbSet<CharacteristicInspectionPlanVersion> CharacteristicInspectionPlanVersions { get; set; } = null!;
        public DbSet<TaggedCharacteristic> TaggedCharacteristics { get; set; } = null!;
        public DbSet<ReferencedCadCharacteristic> ReferencedCadCharacteristics { get; set; } = null!;
        public DbSet<ReferencedCadStamp> ReferencedCadStamps { get; set; } = null!;
        public DbSet<ReferencedCadTable> ReferencedCadTables { get; set; } = null!;
        public DbSet<ReferencedCadStampTemplate> ReferencedCadStampTemplates { get; set; } = null!;
        public DbSet<LocalizedCharacteristic> LocalizedCharacteristic { get; set; } = null!;
        public DbSet<LocalizedCharacteristicClass> LocalizedCharacteristicClasses { get; set; } = null!;
        public DbSet<LocalizedSpecialCategory> LocalizedSpecialCategories { get; set; } = null!;
        public DbSet<LocalizedCharacteristicTag> LocalizedCharacteristicTags { get; set; } = null!;  
        public DbSet<LocalizedStampTemplate> LocalizedStampTemplates { get; set; } = null!;
        public DbSet<InspectionPlanVersionAttribute> InspectionPlanVersionAttributes { get; set; } = null!;
        public DbSet<DocumentAnnotation> DocumentAnnotations { get; set; } = null!;
        public DbSet<DataRow> DataRows { get; set; } = null!;

        /// <summary>
        /// Every constructor reaches this, directly or through chaining, so the native SQLite
        /// provider is set up before EF opens a connection.
        /// </summary>
        private static void InitSqLitePcl()
        {
            SQLitePCL.Batteries_V2.Init();
        }
        
        /// <summary>
        /// The helper hears about a save only after the base save completes; if that save throws or
        /// is cancelled, nothing is reported, while a count of zero is still reported.
        /// </summary>
        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            int changes = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            _subscriberHelper?.DatabaseModified(changes);
            return changes;
        }

        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            // This goes straight to the base bool overload, because the base version of this
            // overload dispatches to the override above and would report the save twice.
            int changes = await base.SaveChangesAsync(true, cancellationToken);
            _subscriberHelper?.DatabaseModified(changes);
            return changes;
        }

        public override int SaveChanges()
        {
            // This calls the base bool overload directly for the same reason as the async version:
            // it avoids a second notification through the override below.
            int changes = base.SaveChanges(true);
            _subscriberHelper?.DatabaseModified(changes);
            return changes;
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            int changes = base.SaveChanges(acceptAllChangesOnSuccess);
            _subscriberHelper?.DatabaseModified(changes);
            return changes;
        }

        /// <summary>
        /// setup the DbContext for SQLite when no options were passed in
        /// </summary>
        /// <param name="optionsBuilder"></param>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!_isLoadedWithOptions)
            {
                optionsBuilder.UseSqlite($"Data Source={_dbPath}");
            }
            // This also runs when options were passed in, so migrations of every context of this
            // type create their columns through the replaced generator.
            optionsBuilder.ReplaceService<IMigrationsSqlGenerator, GuidBlobMigrationsSqlGenerator>();
        }
        
        /// <summary>
        /// OnModelCreating - configures EF with the composite primary keys, relationships and delete behaviors
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Link rows between characteristics and tags are keyed by the pair of ids, so a
            // characteristic can carry a given tag only once.
            modelBuilder.Entity<TaggedCharacteristic>()
                .HasKey(tc => new { tc.CharacteristicId, tc.CharacteristicTagId });
            modelBuilder.Entity<TaggedCharacteristic>()
                .HasOne(tc => tc.CharacteristicTag)
                .WithMany(tag => tag.TaggedCharacteristics)
                .HasForeignKey(tc => tc.CharacteristicTagId);
            modelBuilder.Entity<TaggedCharacteristic>()
                .HasOne(tc => tc.Characteristic)
                .WithMany(c => c.TaggedCharacteristics)
                .HasForeignKey(tc => tc.CharacteristicId);
            // Likewise, a characteristic is linked to a given inspection plan version at most
            // once.
            modelBuilder.Entity<CharacteristicInspectionPlanVersion>()
                .HasKey(ci => new { ci.CharacteristicId, ci.InspectionPlanVersionId });
            modelBuilder.Entity<CharacteristicInspectionPlanVersion>()
                .HasOne(ci => ci.InspectionPlanVersion)
                .WithMany(i => i.CharacteristicInspectionPlanVersions)
                .HasForeignKey(ci => ci.InspectionPlanVersionId);
            modelBuilder.Entity<CharacteristicInspectionPlanVersion>()
                .HasOne(ci => ci.Characteristic)
                .WithMany(c => c.CharacteristicInspectionPlanVersions)
                .HasForeignKey(ci => ci.CharacteristicId);
            // The CAD table links follow the same pattern, with one row per table and plan version
            // pair.
            modelBuilder.Entity<CadTableInspectionPlanVersion>()
                .HasKey(ci => new { ci.CadTableId, ci.InspectionPlanVersionId });
            modelBuilder.Entity<CadTableInspectionPlanVersion>()
                .HasOne(ci => ci.InspectionPlanVersion)
                .WithMany(i => i.CadTableInspectionPlanVersions)
                .HasForeignKey(ci => ci.InspectionPlanVersionId);
            modelBuilder.Entity<CadTableInspectionPlanVersion>()
                .HasOne(ci => ci.CadTable)
                .WithMany(c => c.CadTableInspectionPlanVersions)
                .HasForeignKey(ci => ci.CadTableId);
            // Removing a characteristic, CAD table, stamp or stamp template also removes the CAD
            // reference rows that point at it.
            modelBuilder.Entity<ReferencedCadCharacteristic>()
                .HasOne(c => c.Characteristic)
                .WithMany(r => r.ReferencedCadCharacteristics)
                .OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<ReferencedCadTable>()
                .HasOne(c => c.CadTable)
                .WithMany(r => r.ReferencedCadTables)
                .OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<ReferencedCadStamp>()
                .HasOne(s => s.Stamp)
                .WithMany(r => r.ReferencedCadStamps)
                .OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<ReferencedCadStampTemplate>()
                .HasOne(s => s.StampTemplate)
                .WithMany(r => r.ReferencedCadStampTemplates)
                .OnDelete(DeleteBehavior.Cascade);
            // These cascades chain: deleting a stamp template removes its special categories, then
            // the characteristics in those categories, and with them their stamps and CAD
            // references.
            modelBuilder.Entity<SpecialCategory>()
                .HasOne(s => s.StampTemplate)
                .WithMany(st => st.SpecialCategories)
                .OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Stamp>()
                .HasOne(s => s.StampTemplate)
                .WithMany(s => s.Stamps)
                .OnDelete(DeleteBehavior.Cascade);
            // Deleting a characteristic also deletes its stamps, as the project file does.
            modelBuilder.Entity<Stamp>()
                .HasOne(s => s.Characteristic)
                .WithMany(r => r.Stamps)
                .OnDelete(DeleteBehavior.Cascade);
            modelBuilder.Entity<Characteristic>()
                .HasOne(s => s.SpecialCategory)
                .WithMany(s => s.Characteristics)
                .OnDelete(DeleteBehavior.Cascade);
            // Deleting a characteristic class likewise removes all characteristics of that class.
            modelBuilder.Entity<Characteristic>()
                .HasOne(s => s.Class)
                .WithMany(c => c.Characteristics)
                .OnDelete(DeleteBehavior.Cascade);
            // An attribute key can appear only once per plan version.
            modelBuilder.Entity<InspectionPlanVersionAttribute>().HasKey(a => new
            {
                a.InspectionPlanVersionId,
                a.Key
            });
            // The project files hold every Guid as a 16-byte BLOB, as EF Core 2 wrote it and as the
            // viewer reads it. EF Core 3 would write TEXT, so the Guids are converted back to bytes,
            // and GuidBlobMigrationsSqlGenerator creates their columns as BLOB.
            foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(t => t.GetProperties())
                         .Where(p => p.ClrType == typeof(Guid) || p.ClrType == typeof(Guid?)))
            {
                // A Guid is written as its 16-byte array and rebuilt on read; on Guid? properties
                // EF passes nulls through without calling the converter.
                property.SetValueConverter(new GuidToBytesConverter());
            }
        }

        /// <summary>
        /// The characteristics of a document version that are not deleted, in the order of their
        /// sort numbers.
        /// </summary>
        public IQueryable<Characteristic> GetDocumentCharacteristics(Guid documentVersionId)
        {
            // The result stays an IQueryable, so the filter and sort run in SQLite when the caller
            // enumerates it. Sorting by length first gives numeric order for plain numbers, giving
            // 2, 9, 10 rather than 10, 2, 9. Strings of equal length then compare directly, so 1a
            // comes before 1b.
            return Characteristics
                .Where(c => !c.Deleted && c.ReferencedCadCharacteristics.Any(r => r.VersionId == documentVersionId && !r.Deleted))
                .OrderBy(c => c.SortNumber.Length)
                .ThenBy(c => c.SortNumber);
        }

        /// <summary>
        /// Stores new characteristics under the Ids they were given on the client side, with
        /// their stamps, CAD references, tags, translations and plan version links.
        /// </summary>
        public void UpdateCharacteristicClientIds(IEnumerable<Characteristic> characteristics)
        {
            // AddRange marks the characteristics as Added, together with the untracked entities
            // reachable through their navigations, and keeps the Ids already set on them. If this
            // context already tracks another instance with the same Id, AddRange throws.
            AddRange(characteristics);
            // The save happens at once through the override, so the subscriber helper is told
            // about the inserted rows.
            SaveChanges();
        }

        /// <summary>
        /// Opens the current database connection 
        /// </summary>
        /// <returns></returns>
        public bool OpenConnection()
        {
            try
            {
                // EF Core leaves open a connection it did not open itself, so opening it here
                // keeps one SQLite connection alive across queries until CloseConnection.
                var connection = Database?.GetDbConnection();
                if(connection == null)
                    return false;
                connection.Open();
                return true;
            }
            catch
            {
                // Any error from getting or opening the connection is swallowed and shows only as
                // false.
                return false;
            }
        }

        /// <summary>
        /// Closes the current database connection 
        /// </summary>
        /// <returns></returns>
        public bool CloseConnection()
        {
            try
            {
                // A missing connection counts as closed and returns true; only an exception from
                // Close yields false.
                var connection = Database?.GetDbConnection();
                connection?.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
