namespace VELTADEX.Contracts.Email
{
    /// <summary>
    /// Remetentes de onde os emails em fila são enviados.
    /// </summary>
    public enum MailSenders
    {
        General,
        Service
    }
}
