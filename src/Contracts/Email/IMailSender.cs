using System;
using System.Collections.Generic;

namespace VELTADEX.Contracts.Email
{
    /// <summary>
    /// Run by a worker for each mail job; to and bcc hold the recipients joined with ";".
    /// </summary>
    public interface IMailSender
    {
        void SendMessage(
            MailSenders from,
            string to,
            string bcc,
            string subject,
            string body,
            Dictionary<string, byte[]> attachments,
            bool isBodyHtml,
            DateTime? date,
            MailPriority priority
        );
    }
}
