/*
 * Exercises the library from a console back end in a fixed order. It prints configuration values
 * read through Settings, writes a value to the database and reads it back, prints an amount in
 * words, and sends one mail at once through MailClient. It then starts an in-process Hangfire
 * server and hands it two mail jobs and one delayed action through VELTADEXJobDispatcher. The
 * server's activator builds MailSender for IMailSender jobs, so queued mail reaches the same
 * MailClient send as the direct one. Main polls Hangfire's monitoring API until three jobs have
 * finished, and disposing the server stops its workers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Hangfire;
using VELTADEX.Contracts.Email;
using VELTADEX.UTL;

namespace Example
{
    /// <summary>
    /// Chama a biblioteca como um back end: lê as configurações do App.config, grava e lê uma
    /// configuração na base de dados, escreve um valor por extenso, envia um email diretamente,
    /// põe dois em fila e agenda uma ação, que um worker Hangfire executa.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// IMailSender is an interface, which the default activator cannot construct, so this maps
        /// it to MailSender and passes every other type to the default.
        /// </summary>
        private class MailSenderActivator : JobActivator
        {
            public override object ActivateJob(Type jobType) => jobType == typeof(IMailSender) ? new MailSender() : base.ActivateJob(jobType);
        }

        /// <summary>
        /// Public and static so a worker can invoke the serialized call without an instance.
        /// </summary>
        public static void AcaoAgendada() => Console.WriteLine($"Scheduled action ran at {DateTime.Now:HH:mm:ss}");

        private static void Main()
        {
            Console.WriteLine($"DataLocation: {Settings.DataLocation}");
            Console.WriteLine($"DataSource: {Settings.DataSource}");
            Console.WriteLine($"Server: {Settings.Server}");
            Console.WriteLine($"smtpServer: {Settings.GetAppSetting("smtpServer")}");
            Console.WriteLine($"UTLDbContext: {Settings.GetConnectionString("UTLDbContext")}");

            Settings.SetAppSettingDB("UltimaExecucao", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Console.WriteLine($"UltimaExecucao (from the database): {Settings.GetAppSettingDB<string>("UltimaExecucao")}");

            Console.WriteLine($"2350.75 por extenso: {NumExtenso.GetValorMonetario(2350.75m)}");

            MailClient.GetSollatiaEmailClient().Send(
                (Constants.SOLLATIA_EMAIL_GERAL, Constants.SOLLATIA_EMAIL_GERAL),
                new[] { ("Cliente", "cliente@exemplo.example") },
                null,
                "Email direto",
                "Enviado pelo MailClient.",
                false);
            Console.WriteLine("Sent one mail directly");

            var dispatcher = new VELTADEXJobDispatcher();
            // Two workers let both mail jobs run at once. The one-second polling interval picks up
            // the three-second action soon after it falls due, where Hangfire's default is 15
            // seconds.
            var options = new BackgroundJobServerOptions { WorkerCount = 2, SchedulePollingInterval = TimeSpan.FromSeconds(1), Activator = new MailSenderActivator() };
            using (new BackgroundJobServer(options))
            {
                dispatcher.SendMailGeneral(new[] { "cliente@exemplo.example" }, new string[0], "Email em fila (geral)", "Enviado por um worker.");
                dispatcher.SendMailService(new[] { "cliente@exemplo.example" }, new[] { "arquivo@exemplo.example" }, "Email em fila (serviço)", "Segue a nota.",
                    attachments: new Dictionary<string, byte[]> { { "nota.txt", Encoding.UTF8.GetBytes("Nota de serviço") } });
                // Due three seconds from now, this is the third job the loop below waits for.
                dispatcher.ScheduleAction(() => AcaoAgendada(), DateTime.Now.AddSeconds(3));

                // Ends once the two mails and the action have run, or failed.
                var monitor = JobStorage.Current.GetMonitoringApi();
                // At 100 ms a try, 300 tries cap the wait at about 30 seconds of sleep if the
                // three jobs never finish.
                for (var tries = 0; monitor.SucceededListCount() + monitor.FailedCount() < 3 && tries < 300; tries++)
                {
                    Thread.Sleep(100);
                }
                Console.WriteLine($"Jobs succeeded: {monitor.SucceededListCount()}, failed: {monitor.FailedCount()}");
            }
        }
    }
}
