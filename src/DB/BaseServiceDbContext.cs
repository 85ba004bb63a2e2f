using System.Text.Json;
using GALREVAN.BaseService.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseService.DB
{
    public class BaseServiceDbContext : DbContext
    {
        public BaseServiceDbContext(DbContextOptions<BaseServiceDbContext> options) : base(options)
        {
        }

        public DbSet<Organization> Organizations => Set<Organization>();
        public DbSet<ResCustomerGroup> ResCustomerGroup => Set<ResCustomerGroup>();
        public DbSet<Sequence> Sequences => Set<Sequence>();
        public DbSet<CalendarEvent> CalendarEvents => Set<CalendarEvent>();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<CalendarEvent>().Property(x => x.EventHistoriesObject).HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<EventHistory>>(v, (JsonSerializerOptions?)null) ?? new List<EventHistory>());
        }
    }
}
