/*
 * Entity Framework Core context that exposes one table set per model type and always opens the
 * SQLite database file named by DATABASE_FILE, since the constructor takes no options.
 */
using DataGenerator.DataAccess.Models;
using Microsoft.EntityFrameworkCore;

namespace DataGenerator.DataAccess
{
    public class DbModel : DbContext
    {
        public const string DATABASE_FILE = "DataGenerator.db";
        public DbSet<CharacterSet> CharacterSets { get; set; }

        public DbSet<Connection> Connections { get; set; }

        public DbSet<Dictionary> Dictionaries { get; set; }

        public DbSet<DictionaryValue> DictionaryValues { get; set; }

        public DbSet<RegularExpression> RegularExpressions { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // This runs on every configuration pass and does not check
            // optionsBuilder.IsConfigured, so SQLite is always the provider.
            optionsBuilder.UseSqlite("Data Source=" + DATABASE_FILE);
        }

        public DbModel()
        {
        }
    }
}
