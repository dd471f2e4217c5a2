/*
 * Sends e-mail through MailKit. MailClient lazily builds one SmtpClientWrapper and keeps it in a
 * static field for later calls. It picks the server and account from a database setting, and the
 * port and SSL flag from the application config. Each Send builds a MIME message with a body part
 * and optional attachments, redirects it to a test address in debug mode, and opens, authenticates
 * and closes a fresh SMTP connection.
 */
using MailKit.Security;
using MimeKit;
using System;
using System.Configuration;
using VELTADEX.Contracts.Email;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTADEX.UTL
{
    public static class MailClient
    {
        private static SmtpClientWrapper _emailClient;

        public static ISmtpClient GetSollatiaEmailClient()
        {
            // Settings are read only on the first call, so changes made afterwards have no effect
            // on the cached client.
            if (_emailClient is null)
            {
                string smtpServer, username, password;
                // The database flag picks between two fixed server and account pairs, and only the
                // primary server name can be overridden from config.
                if (Settings.GetAppSettingDB<bool>("RemetenteAlternativo"))
                {
                    smtpServer = "smtp.gmail.com";
                    username = "noreply.sender@mail.example";
                    password = "<ALTERNATE_SMTP_PASSWORD>";
                }
                else
                {
                    smtpServer = ConfigurationManager.AppSettings.Get("smtpServer") ?? "mail.company.example";
                    username = "info@company.example";
                    password = "<SMTP_PASSWORD>";
                }
                // Missing keys default to port 465 with SSL on. A value that is present but
                // malformed makes int.Parse or bool.Parse throw.
                var smtpPort = int.Parse(ConfigurationManager.AppSettings.Get("smtpPort") ?? "465");
                var smtpSsl = bool.Parse(ConfigurationManager.AppSettings.Get("smtpSsl") ?? "true");

                _emailClient = new SmtpClientWrapper(smtpServer, smtpPort, username, password, smtpSsl);
            }
            return _emailClient;

        }
    }

    public class SmtpClientWrapper : ISmtpClient
    {
        private readonly string _host;
        private readonly int _port;
        private readonly bool _ssl;
        private readonly string _username;
        private readonly string _password;

        public SmtpClientWrapper(string host, int port, string username, string password, bool ssl)
        {
            this._host = host;
            this._port = port;
            this._username = username;
            this._password = password;
            this._ssl = ssl;
        }

        public void Send(
            (string Name, string Address) from,
            IEnumerable<(string Name, string Address)> to,
            IEnumerable<(string Name, string Address)> bcc,
            string subject,
            string body,
            bool isBodyHtml,
            IEnumerable<(string Name, MemoryStream Stream)> attachments = null
        )
        {
            var message = new MimeMessage();

            var fromAddress = new MailboxAddress(from.Name, from.Address);
            // Replies go to the sender address, which is also set as the From header.
            message.Headers[HeaderId.ReplyTo] = fromAddress.ToString(true);
            message.From.Add(fromAddress);
            var isDEBUG = Settings.GetAppSettingDB<bool>("DebugMode");
            var debugAddress = Settings.GetAppSettingDB<string>("EmailTestes");
            // Debug mode is on when the DebugMode setting is true, or when running on one fixed
            // machine name, compared case-insensitively. In debug mode with no test address, the
            // method returns without sending anything.
            if (string.Compare(Environment.MachineName, "DESENVOLVIMENTO", true) == 0) isDEBUG = true;
            if (isDEBUG && string.IsNullOrWhiteSpace(debugAddress)) return;

            if (isDEBUG)
            {
                // All original recipients are replaced by the single test address, used as both
                // name and address. Bcc is skipped below and the subject gets a test prefix.
                to = new List<(string Name, string Address)> { (debugAddress, debugAddress) };
            }

            // To
            foreach (var toRecipient in to)
            {
                message.To.Add(new MailboxAddress(toRecipient.Name, toRecipient.Address));
            }

            //Bcc
            if (bcc != null)
            {
                if (!isDEBUG)
                {
                    foreach (var bccRecipient in bcc)
                    {
                        message.Bcc.Add(new MailboxAddress(bccRecipient.Name, bccRecipient.Address));
                    }
                }
            }

            message.Subject = isDEBUG ? "@@TESTE@@ - " + subject : subject;

            var bodyPart = new TextPart(isBodyHtml ? MimeKit.Text.TextFormat.Html : MimeKit.Text.TextFormat.Text) { Text = body };

            var multipart = new Multipart("mixed");
            multipart.Add(bodyPart);

            //Attachments
            if (attachments != null && attachments.Count() > 0)
            {
                foreach (var attachment in attachments)
                {
                    // The MIME type comes from the attachment's file name. The content is read
                    // from the given stream and Base64-encoded.
                    var attachmentPart = new MimePart(System.Web.MimeMapping.GetMimeMapping(attachment.Name))
                    {
                        Content = new MimeContent(attachment.Stream, ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = attachment.Name
                    };
                    multipart.Add(attachmentPart);
                }
            }

            // now set the multipart/mixed as the message body
            message.Body = multipart;


            //smtp client
            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                // Only certificates with no SSL policy errors are accepted, so a self-signed or
                // mismatched certificate makes Connect fail.
                client.ServerCertificateValidationCallback = (s, c, h, e) => e == System.Net.Security.SslPolicyErrors.None;
                client.Timeout = 10000; // 10 second timeout
                // The third argument is MailKit's useSsl flag. Connect, authenticate and send each
                // throw on failure, and the using block still disposes the client.
                client.Connect(_host, _port, _ssl);
                client.Authenticate(_username, _password);
                client.Send(message);
                client.Disconnect(true);
            }
        }

    }
}
