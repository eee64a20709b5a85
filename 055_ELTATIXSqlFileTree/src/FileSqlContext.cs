/*
 * Maps Item rows to a SQLite database through Entity Framework Core. The constructor stores the
 * connection string and then creates the schema if it is absent, which in turn calls
 * OnConfiguring. OnModelCreating stores both boolean flags as integer columns.
 */
using ELTATIX.SqlFileTree;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace ELTATIX.SqlFileTree;

public class FileSqlContext : DbContext
{
    public DbSet<Item> items { get; set; } = null!;

    public string ConnectionString { get; set; }

    public FileSqlContext(string connectionString)
    {
        // This must be set before EnsureCreated, because that call configures the context and
        // OnConfiguring reads this string.
        ConnectionString = connectionString;
        Database.EnsureCreated();
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        optionsBuilder.UseSqlite(ConnectionString);
        optionsBuilder.EnableSensitiveDataLogging();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Writes true as 1 and false as 0; on reading, only 1 becomes true, so a stored 2 reads
        // back as false.
        var boolConverter = new ValueConverter<bool, int>(
            b => b ? 1 : 0,
            i => i == 1);

        modelBuilder.Entity<Item>()
            .Property(e => e.is_dir)
            .HasConversion(boolConverter);

        modelBuilder.Entity<Item>()
            .Property(e => e.is_locked)
            .HasConversion(boolConverter);
            
        base.OnModelCreating(modelBuilder);
    }
}
