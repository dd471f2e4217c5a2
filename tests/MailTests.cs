/*
 * Integration tests for mail and scheduling that need the SMTP server whose .eml folder is named
 * by the SMTP_STANDIN_MAIL environment variable. Each test sends with a subject made unique by a
 * GUID. Recebida polls that folder, parsing each file with MimeKit, until a message ending in that
 * subject appears or its time runs out. The envelope headers written ahead of each message let the
 * tests check the real recipients, Bcc included, apart from the To header. The tests cover a
 * direct send, the database DebugMode switch, queued jobs on an in-process Hangfire server, and
 * the JSON round trip of MailPriority.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Hangfire;
using Hangfire.Common;
using MimeKit;
using VELTADEX.Contracts.Email;
using Xunit;

namespace VELTADEX.UTL.Tests
{
    /// <summary>
    /// Static so the job expression needs no instance; the event lets the test block until a worker
    /// has run it.
    /// </summary>
    public static class AcaoAgendada
    {
        public static readonly ManualResetEventSlim Executada = new ManualResetEventSlim();

        public static void Executar() => Executada.Set();
    }

    public class MailTests
    {
        /// <summary>
        /// Under Mono, in xunit's AppDomain, the first read of System.Web's hosting state (Hangfire's
        /// server makes it) switches ConfigurationManager to the web configuration, which reads the
        /// test host's config file instead of this one (mono/mono#20205). That read is made here
        /// first and the client configuration put back. A back end in its own process keeps its
        /// config without this, as the example shows.
        /// </summary>
        static MailTests()
        {
            _ = System.Web.Hosting.HostingEnvironment.ShutdownReason;
            // Both members are non-public, so they are reached by reflection with the non-public
            // flags.
            var client = Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true);
            typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { client });
        }

        /// <summary>
        /// Same mapping as the example: IMailSender jobs get a MailSender, and other types go to
        /// the default activator.
        /// </summary>
        private class MailSenderActivator : JobActivator
        {
            public override object ActivateJob(Type jobType) => jobType == typeof(IMailSender) ? new MailSender() : base.ActivateJob(jobType);
        }

        /// <summary>
        /// The message that the SMTP stand-in kept with this subject, or null once the time is up.
        /// </summary>
        private static MimeMessage Recebida(string subject, int seconds = 0)
        {
            // With the default of zero seconds the time is up after about one scan, so a missing
            // message gives null almost at once.
            var until = DateTime.Now.AddSeconds(seconds);
            do
            {
                var message = Directory.GetFiles(Environment.GetEnvironmentVariable("SMTP_STANDIN_MAIL"), "*.eml")
                    .Select(path => MimeMessage.Load(path))
                    .FirstOrDefault(m => m.Subject.EndsWith(subject));
                if (message != null || DateTime.Now > until) return message;
                Thread.Sleep(200);
            } while (true);
        }

        [Fact]
        public void DirectSendArrivesWhole()
        {
            var subject = "Fatura " + Guid.NewGuid();
            MailClient.GetSollatiaEmailClient().Send(
                ("Geral", Constants.SOLLATIA_EMAIL_GERAL),
                new[] { ("Ana", "ana@exemplo.example") },
                new[] { ("Arquivo", "arquivo@exemplo.example") },
                subject,
                "<p>Segue a fatura.</p>",
                true,
                new[] { ("fatura.pdf", new MemoryStream(Encoding.ASCII.GetBytes("%PDF-1.4"))) });

            // No wait is needed: the server saves the file before it answers, and Send returns
            // only after that answer.
            var message = Recebida(subject);
            Assert.Equal(subject, message.Subject);
            // The Bcc address appears only here, in the envelope line, after the To address.
            Assert.Equal("ana@exemplo.example, arquivo@exemplo.example", message.Headers["X-Envelope-To"]);
            Assert.Equal(Constants.SOLLATIA_EMAIL_GERAL, message.From.Mailboxes.Single().Address);
            Assert.Equal("Ana", message.To.Mailboxes.Single().Name);
            Assert.Contains("Segue a fatura.", message.HtmlBody);
            var attachment = (MimePart)message.Attachments.Single();
            Assert.Equal("fatura.pdf", attachment.FileName);
            Assert.Equal("application/pdf", attachment.ContentType.MimeType);
            var content = new MemoryStream();
            attachment.Content.DecodeTo(content);
            Assert.Equal("%PDF-1.4", Encoding.ASCII.GetString(content.ToArray()));
        }

        [Fact]
        public void DebugModeSendsOnlyToTheTestAddress()
        {
            var to = new[] { ("ana@exemplo.example", "ana@exemplo.example") };
            var bcc = new[] { ("arquivo@exemplo.example", "arquivo@exemplo.example") };
            var from = (Constants.SOLLATIA_EMAIL_GERAL, Constants.SOLLATIA_EMAIL_GERAL);
            try
            {
                // DebugMode is a database setting that every sender reads, so the finally block
                // turns it off whatever fails.
                Assert.True(Settings.SetAppSettingDB("DebugMode", true));
                var dropped = "Sem destino " + Guid.NewGuid();
                MailClient.GetSollatiaEmailClient().Send(from, to, bcc, dropped, "texto", false);
                // With DebugMode on and no EmailTestes set, the mail is dropped; the test expects
                // EmailTestes to be unset when it starts.
                Assert.Null(Recebida(dropped));

                Assert.True(Settings.SetAppSettingDB("EmailTestes", "testes@exemplo.example"));
                var subject = "Aviso " + Guid.NewGuid();
                MailClient.GetSollatiaEmailClient().Send(from, to, bcc, subject, "texto", false);
                var message = Recebida(subject);
                // In debug mode the subject gets the @@TESTE@@ prefix, and To and Bcc are both
                // replaced by the one test address.
                Assert.Equal("@@TESTE@@ - " + subject, message.Subject);
                Assert.Equal("testes@exemplo.example", message.Headers["X-Envelope-To"]);
                Assert.Equal("texto", message.TextBody.Trim());
            }
            finally
            {
                Settings.SetAppSettingDB("DebugMode", false);
            }
        }

        [Fact]
        public void QueuedMailAndScheduledActionsRunOnAWorker()
        {
            var dispatcher = new VELTADEXJobDispatcher();
            // Same options as the example, so workers build MailSender for the IMailSender jobs.
            var options = new BackgroundJobServerOptions { WorkerCount = 2, SchedulePollingInterval = TimeSpan.FromSeconds(1), Activator = new MailSenderActivator() };
            using (new BackgroundJobServer(options))
            {
                var general = "Geral " + Guid.NewGuid();
                var service = "Serviço " + Guid.NewGuid();
                dispatcher.SendMailGeneral(new[] { "ana@exemplo.example", "rui@exemplo.example" }, new string[0], general, "corpo");
                dispatcher.SendMailService(new[] { "ana@exemplo.example" }, new[] { "arquivo@exemplo.example" }, service, "corpo",
                    attachments: new Dictionary<string, byte[]> { { "nota.txt", Encoding.ASCII.GetBytes("nota") } });
                dispatcher.ScheduleAction(() => AcaoAgendada.Executar(), DateTime.Now.AddSeconds(2));

                // Queued mail waits for a worker, so each lookup allows up to 30 seconds.
                var fromGeneral = Recebida(general, 30);
                Assert.Equal(Constants.SOLLATIA_EMAIL_GERAL, fromGeneral.Headers["X-Envelope-From"]);
                Assert.Equal("ana@exemplo.example, rui@exemplo.example", fromGeneral.Headers["X-Envelope-To"]);
                var fromService = Recebida(service, 30);
                Assert.Equal(Constants.SOLLATIA_EMAIL_SERVICO, fromService.Headers["X-Envelope-From"]);
                // For the service mail the sender is the service address, and the Bcc address
                // follows the To address in the envelope.
                Assert.Equal("ana@exemplo.example, arquivo@exemplo.example", fromService.Headers["X-Envelope-To"]);
                Assert.Equal("nota.txt", fromService.Attachments.Single().ContentDisposition.FileName);
                // The action fell due after two seconds; the event is set only once a worker has
                // run it.
                Assert.True(AcaoAgendada.Executada.Wait(TimeSpan.FromSeconds(30)));
            }
        }

        [Fact]
        public void MailPriorityComesBackWholeFromTheJobPayload()
        {
            // Uses the option that Hangfire applies to job arguments, so this is the payload a
            // worker reads back.
            var json = SerializationHelper.Serialize(MailPriority.Normal, SerializationOption.User);
            var priority = SerializationHelper.Deserialize<MailPriority>(json, SerializationOption.User);

            // A new instance comes back, equal to Normal by type and value.
            Assert.Equal(MailPriority.Normal, priority);
            Assert.Equal("Normal", priority.Name);
        }
    }
}
