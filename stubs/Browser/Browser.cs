// Stand-in for the shop's web page (the browser side of AlnoDor's WebSocket on port 2013).
//   mono Browser.exe MESSAGE            a plain message (getVersion, a receipt, ...)
//   mono Browser.exe $KIND FILE|TEXT    a document: the marker, its length, then its parts, as
//                                       receiveMessageRenririo reads them ($s, $z, $j, $7mj, $7kj,
//                                       $fis: the file's text; $d: "ext;" + the file in base64;
//                                       $t: the amount)
// Prints each reply; waits for one (AlnoDor answers once the document is whole).
using System;
using System.IO;
using System.Threading;
using WebSocketSharp;

class Browser
{
    static void Main(string[] args)
    {
        string address = Environment.GetEnvironmentVariable("ALNODOR_WS") ?? "ws://127.0.0.1:2013/";
        AutoResetEvent replied = new AutoResetEvent(false);
        using (WebSocket socket = new WebSocket(address))
        {
            socket.OnMessage += (s, e) => { Console.WriteLine(e.Data); replied.Set(); };
            socket.Connect();
            if (args.Length == 1)
                socket.Send(args[0]);
            else
            {
                string document = File.Exists(args[1]) ? File.ReadAllText(args[1]) : args[1];
                if (args[0] == "$d")
                    document = Path.GetExtension(args[1]).TrimStart('.') + ";" + Convert.ToBase64String(File.ReadAllBytes(args[1]));
                socket.Send(args[0]);
                socket.Send(document.Length.ToString());
                for (int i = 0; i < document.Length; i += 1000)
                    socket.Send(document.Substring(i, Math.Min(1000, document.Length - i)));
            }
            if (!replied.WaitOne(TimeSpan.FromMinutes(3)))
            {
                Console.WriteLine("(brak odpowiedzi)");
                Environment.Exit(1);
            }
        }
    }
}
