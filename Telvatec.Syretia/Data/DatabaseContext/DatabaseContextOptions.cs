/*
 * Builds EF Core options for the database context that point at a SQLite file chosen through
 * DbFile.
 */
using Telvatec.Syretia.Data.DatabaseContext.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Telvatec.Syretia.Data.DatabaseContext
{
    public class DatabaseContextOptions : DbContextOptionsBuilder<global::Telvatec.Syretia.Data.DatabaseContext.DatabaseContext>,
        IDatabaseContextOptions
    {
        private string _dbFile;


        public string DbFile
        {
            get
            {
                return this._dbFile;
            }
            set
            {
                    // Setting the same file again is ignored; a new file re-runs UseSqlite, which
                    // replaces the connection string and gives commands a 60-second timeout.
                    if (value == this._dbFile)
                        return;

                    this._dbFile = value;
                    this.UseSqlite("Data Source=" + this._dbFile, delegate(SqliteDbContextOptionsBuilder sqliteOptions)
                    {
                        sqliteOptions.CommandTimeout(60);
                    });
            }
        }
    }
}
