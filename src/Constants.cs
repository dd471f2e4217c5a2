/*
 * Shared contact email strings, kept together as compile-time constants.
 */
namespace VELTADEX.UTL
{
    public static class Constants
    {
        public const string SOLLATIA_EMAIL_GERAL = "geral@exemplo.example";
        public const string SOLLATIA_EMAIL_SERVICO = "servico@exemplo.example";
    }
}
