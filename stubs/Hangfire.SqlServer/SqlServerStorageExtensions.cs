// Stand-in for the package Hangfire.SqlServer (not its code): SQL Server can't be had here, so
// UseSqlServerStorage keeps the jobs in memory with the package Hangfire.InMemory, one storage per
// connection string, as one database would be.
using System.Collections.Concurrent;
using Hangfire.InMemory;

namespace Hangfire
{
    public static class SqlServerStorageExtensions
    {
        private static readonly ConcurrentDictionary<string, InMemoryStorage> Storages = new ConcurrentDictionary<string, InMemoryStorage>();

        public static IGlobalConfiguration<JobStorage> UseSqlServerStorage(this IGlobalConfiguration configuration, string nameOrConnectionString)
        {
            return configuration.UseStorage<JobStorage>(Storages.GetOrAdd(nameOrConnectionString, _ => new InMemoryStorage()));
        }
    }
}
