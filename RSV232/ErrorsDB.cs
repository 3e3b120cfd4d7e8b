using System;
using System.Data;
using System.IO;

namespace RSV232
{
    /// <summary>
    /// Rejestr błędów drukarki: tabela (data, numer błędu, sekwencja) zapisywana w pliku
    /// bledy.xml w folderze danych programu (%AppData%\RenririoPlus).
    /// </summary>
    public class ErrorsDB
    {
        private static string Plik
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("AppData") ?? "", "RenririoPlus", "bledy.xml"); }
        }

        private static DataTable Bledy()
        {
            DataTable tabela = new DataTable("Bledy");
            if (File.Exists(Plik))
                tabela.ReadXml(Plik);
            else
            {
                tabela.Columns.Add("Data", typeof(DateTime));
                tabela.Columns.Add("Numer", typeof(string));
                tabela.Columns.Add("Sekwencja", typeof(string));
            }
            return tabela;
        }

        public void Error(string numer, string sekwencja)
        {
            DataTable tabela = Bledy();
            tabela.Rows.Add(DateTime.Now, numer, sekwencja);
            Directory.CreateDirectory(Path.GetDirectoryName(Plik));
            tabela.WriteXml(Plik, XmlWriteMode.WriteSchema);
        }
    }
}
