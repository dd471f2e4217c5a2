using System;
using VELTADEX.UTL;

namespace Example
{
    /// <summary>
    /// Chama a biblioteca como um back end: lê as configurações do App.config e escreve um valor
    /// por extenso.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine($"DataLocation: {Settings.DataLocation}");
            Console.WriteLine($"DataSource: {Settings.DataSource}");
            Console.WriteLine($"Server: {Settings.Server}");
            Console.WriteLine($"smtpServer: {Settings.GetAppSetting("smtpServer")}");
            Console.WriteLine($"UTLDbContext: {Settings.GetConnectionString("UTLDbContext")}");

            Console.WriteLine($"2350.75 por extenso: {NumExtenso.GetValorMonetario(2350.75m)}");
        }
    }
}
