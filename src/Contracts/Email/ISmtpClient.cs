/*
 * Declares the synchronous send that MailSender and the example call: each party is a name and
 * address pair, and attachments are named streams that default to none.
 */
using System.Collections.Generic;
using System.IO;

namespace VELTADEX.Contracts.Email
{
    /// <summary>
    /// Envia um email diretamente pelo servidor SMTP.
    /// </summary>
    public interface ISmtpClient
    {
        void Send(
            (string Name, string Address) from,
            IEnumerable<(string Name, string Address)> to,
            IEnumerable<(string Name, string Address)> bcc,
            string subject,
            string body,
            bool isBodyHtml,
            IEnumerable<(string Name, MemoryStream Stream)> attachments = null
        );
    }
}
