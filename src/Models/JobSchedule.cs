/*
 * Entity keyed by ID that records when something was first and last sent; both times stay null
 * until set.
 */
namespace VELTADEX.UTL.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class JobSchedule
    {
        #region Public Properties

        [Key]
        public int ID { get; set; }
        public DateTime? FirstSentOn { get; set; }
        public DateTime? LastSentOn { get; set; }

        #endregion Public Properties
    }
}
