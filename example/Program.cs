using System;
using VELTADEX.UTL;

namespace Example
{
    /// <summary>
    /// Chama a biblioteca como um back end: lê as configurações do App.config, grava e lê uma configuração na base de dados e escreve um valor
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

            Settings.SetAppSettingDB("UltimaExecucao", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            Console.WriteLine($"UltimaExecucao (from the database): {Settings.GetAppSettingDB<string>("UltimaExecucao")}");

            Console.WriteLine($"2350.75 por extenso: {NumExtenso.GetValorMonetario(2350.75m)}");
        }
    }
}
