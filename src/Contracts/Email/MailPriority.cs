using VELTADEX.UTL;

namespace VELTADEX.Contracts.Email
{
    /// <summary>
    /// Travels with the job through Hangfire's JSON: the constructor's parameter names match the
    /// properties, so the priority comes back whole on the worker.
    /// </summary>
    public class MailPriority : Enumeration
    {
        public static readonly MailPriority Normal = new MailPriority(0, "Normal");

        public MailPriority(int value, string name) : base(value, name)
        {
        }
    }
}
