using VELTADEX.Contracts.Email;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTADEX.UTL
{
    /// <summary>
    /// Runs the mail jobs that VELTADEXJobDispatcher enqueues: sends from the sender's address in
    /// Constants through MailClient. Date and priority travel with the job and are not sent.
    /// </summary>
    public class MailSender : IMailSender
    {
        public void SendMessage(
            MailSenders from,
            string to,
            string bcc,
            string subject,
            string body,
            Dictionary<string, byte[]> attachments,
            bool isBodyHtml,
            DateTime? date,
            MailPriority priority)
        {
            var fromAddress = from == MailSenders.Service ? Constants.SOLLATIA_EMAIL_SERVICO : Constants.SOLLATIA_EMAIL_GERAL;
            MailClient.GetSollatiaEmailClient().Send(
                (fromAddress, fromAddress),
                Split(to),
                Split(bcc),
                subject,
                body,
                isBodyHtml,
                attachments?.Select(attachment => (attachment.Key, new MemoryStream(attachment.Value)))
                );
        }

        /// <summary>
        /// Undoes the ";" join of the dispatcher; each address is also its display name.
        /// </summary>
        private static IEnumerable<(string Name, string Address)> Split(string addresses)
        {
            return addresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(address => (address, address));
        }
    }
}
