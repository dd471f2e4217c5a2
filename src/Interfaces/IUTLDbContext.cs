/*
 * Exposes the settings table and the job schedule table as Entity Framework sets on a data context
 * that must be disposed.
 */
using VELTADEX.UTL.Models;
using System;
using System.Data.Entity;

namespace VELTADEX.UTL.Interfaces
{
    public interface IUTLDbContext : IDbContext, IDisposable
    {
        #region Properties

        DbSet<AppSettings> AppSettings { get; set; }
        DbSet<JobSchedule> JobSchedules { get; set; }

        #endregion Properties
    }
}
