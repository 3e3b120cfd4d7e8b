// Stand-in for the card payment terminal (a device): TCP on 127.0.0.1, port given (default 7000,
// AlnoDor's TerminalPort setting). Messages are lines of UTF-8 text. When AlnoDor connects it opens
// the session with "|<protocol>|SESJA|"; each transaction "|2811111|00|000|<amount>|||||||||" is
// answered "|2811112|00|000|<amount>|ZAAKCEPTOWANA|<authorisation code>|", or with result 005
// "ODRZUCONA" for an amount it can't read. It logs what it got.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Terminal
{
    static readonly Random random = new Random();

    static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 7000);
        listener.Start();
        Log("nasłuch na " + listener.LocalEndpoint);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Session(client)) { IsBackground = true }.Start();
        }
    }

    static void Log(string text)
    {
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
    }

    static void Session(TcpClient client)
    {
        using (client)
        {
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            Log("sesja otwarta");
            writer.WriteLine("|0046010|SESJA|");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Log("otrzymano: " + line);
                string[] fields = line.Split('|');
                decimal amount;
                string answer = fields.Length > 4 && fields[1] == "2811111" && decimal.TryParse(fields[4].Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out amount) && amount > 0
                    ? "|2811112|00|000|" + amount.ToString("0.00", CultureInfo.InvariantCulture) + "|ZAAKCEPTOWANA|" + random.Next(100000, 1000000) + "|"
                    : "|2811112|00|005|" + (fields.Length > 4 ? fields[4] : "") + "|ODRZUCONA||";
                Log("odpowiedź: " + answer);
                writer.WriteLine(answer);
            }
            Log("sesja zamknięta");
        }
    }
}
