/*
 * Entity Framework 6 context for application settings and job schedules. It takes its connection
 * string from the UTLDbContext config entry, then replaces only the data source with
 * Settings.DataSource before any query runs.
 */
using VELTADEX.UTL.Interfaces;
using VELTADEX.UTL.Models;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace VELTADEX.UTL
{
    public class UTLDbContext : DbContext, IUTLDbContext
    {
        public UTLDbContext()
            : base("name=UTLDbContext")
        {
            this.ChangeDatabase("", Settings.DataSource, "", "", "");
        }

        public virtual DbSet<AppSettings> AppSettings { get; set; }
        public virtual DbSet<JobSchedule> JobSchedules { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Both sent-on timestamps map to datetime2, which holds the full DateTime range,
            // unlike SQL Server's datetime.
            modelBuilder.Entity<JobSchedule>()
                .Property(f => f.FirstSentOn)
                .HasColumnType("datetime2");
            modelBuilder.Entity<JobSchedule>()
                .Property(f => f.LastSentOn)
                .HasColumnType("datetime2");
            base.OnModelCreating(modelBuilder);
        }

        DbEntityEntry<TEntity> IDbContext.Entry<TEntity>(TEntity entity)
        {
            return base.Entry(entity);
        }
    }
}
