// SMTP server stand-in (not a mail server): listens on 127.0.0.1 at PORT, offers AUTH and accepts
// any credentials, offers no TLS, and keeps each message it receives in FOLDER as a .eml file whose
// first two lines, X-Envelope-From and X-Envelope-To, give the sender and every recipient (Bcc too);
// the rest is the message as received: subject, body and attachments.
// Usage: SmtpStandIn PORT FOLDER
using System.Buffers;
using System.Net;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;

Directory.CreateDirectory(args[1]);
var options = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, int.Parse(args[0]))).AllowUnsecureAuthentication(true))
    .Build();
var services = new ServiceProvider();
services.Add(new FolderMessageStore(args[1]));
services.Add(new AnyUserAuthenticator());
Console.WriteLine($"SMTP stand-in listening on 127.0.0.1:{args[0]}, keeping messages in {args[1]}");
await new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);

class FolderMessageStore(string folder) : MessageStore
{
    int count;

    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var path = Path.Combine(folder, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref count):D4}.eml");
        var envelope = $"X-Envelope-From: {Address(transaction.From)}\r\nX-Envelope-To: {string.Join(", ", transaction.To.Select(Address))}\r\n";
        // Written aside, then moved, so a reader never sees half a message.
        using (var file = File.Create(path + ".part"))
        {
            await file.WriteAsync(System.Text.Encoding.UTF8.GetBytes(envelope), cancellationToken);
            foreach (var segment in buffer) await file.WriteAsync(segment, cancellationToken);
        }
        File.Move(path + ".part", path);
        Console.WriteLine($"Kept {path}");
        return SmtpResponse.Ok;
    }

    static string Address(IMailbox mailbox) => $"{mailbox.User}@{mailbox.Host}";
}

class AnyUserAuthenticator : UserAuthenticator
{
    public override Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken) => Task.FromResult(true);
}
