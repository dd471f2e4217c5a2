/*
 * Hands work to Hangfire. The constructor points Hangfire's global storage at a SQL Server
 * database, and ScheduleAction queues a delayed job. The mail methods enqueue a job that an
 * IMailSender performs later on a Hangfire worker.
 */
using VELTADEX.Contracts.Email;
using Hangfire;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Serilog;

namespace VELTADEX.UTL
{
    public class VELTADEXJobDispatcher
    {
        private static readonly ILogger log = Log.ForContext(typeof(VELTADEXJobDispatcher));

        public VELTADEXJobDispatcher()
        {
            var ds = Settings.DataSource;
            // Throws NullReferenceException when no HangFireDb connection string is configured.
            // The storage setting is process-wide, so every new instance re-applies it.
            var cs = ConfigurationManager.ConnectionStrings["HangFireDb"].ConnectionString;
            cs = ConnectionTools.SetConfiguredDataSource(cs, ds);

            GlobalConfiguration.Configuration.UseSqlServerStorage(cs);

        }

        public void ScheduleAction(System.Linq.Expressions.Expression<Action> action, DateTime date)
        {
            var jobId = BackgroundJob.Schedule(action, date);
            // Only the date part is logged, though the job runs at the full time given.
            log.Information("Scheduled job {jobId} for {date}", jobId, date.ToString("yyyy-MM-dd"));
        }

        public void SendMailGeneral(
            IEnumerable<string> to,
            IEnumerable<string> bcc,
            string subject,
            string body,
            bool isBodyHtml = false,
            Dictionary<string, byte[]> attachments = null,
            DateTime? date = default(DateTime?),
            MailPriority priority = default(MailPriority))
        {
            this.SendMail(
                MailSenders.General, to, bcc, subject, body,
                isBodyHtml, attachments, date, priority
                );
        }

        public void SendMailService(
            IEnumerable<string> to,
            IEnumerable<string> bcc,
            string subject,
            string body,
            bool isBodyHtml = false,
            Dictionary<string, byte[]> attachments = null,
            DateTime? date = default(DateTime?),
            MailPriority priority = default(MailPriority))
        {
            this.SendMail(
                MailSenders.Service, to, bcc, subject, body,
                isBodyHtml, attachments, date, priority
                );
        }

        private void SendMail(
            MailSenders from,
            IEnumerable<string> to,
            IEnumerable<string> bcc,
            string subject,
            string body,
            bool isBodyHtml,
            Dictionary<string, byte[]> attachments = null,
            DateTime? date = default(DateTime?),
            MailPriority priority = default(MailPriority)
        )
        {
            // A missing priority becomes Normal. Recipients are flattened into semicolon-separated
            // strings, and string.Join throws when to or bcc is null.
            priority = priority ?? MailPriority.Normal;
            var toString = string.Join(";", to);
            var bccString = string.Join(";", bcc);
            // Hangfire serializes the call's arguments, including the attachment bytes, into job
            // storage. The job is enqueued at once, and date is only passed on to SendMessage.
            var jobId = BackgroundJob.Enqueue<IMailSender>(
                (mailSender) => mailSender.SendMessage(from, toString, bccString, subject, body, attachments, isBodyHtml, date, priority)
            );
            log.Information("Enqueued job {jobId} for sending mail.", jobId);
        }

    }
}
