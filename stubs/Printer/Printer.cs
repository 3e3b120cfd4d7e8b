// Stand-in for the fiscal printer (a device): the far end of the serial line. socat hands it the
// line as stdin/stdout; its paper roll and what it received go to stderr (stubs/state/printer.log).
// It checks each frame (Thermal ESC P ... XOR ESC \, POSNET STX ... # CRC ETX), decodes Mazovia,
// keeps its state (receipts and totals since the daily report, seven VAT rates, header, last
// outcome) and answers: a status byte to DLE and ENQ, an identification to BEL, the totals to 50#s,
// the rates to 22#s and vatget, POSNET status after each POSNET command, and, once 3#e turned error
// reporting on, an error report (ESC P nr #Z command sequence ESC \) for each command it refuses.
// Errors: 1 checksum/CRC, 2 unknown command, 3 not allowed now, 4 bad data, 5 receipt total differs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

class Printer
{
    class Refused : Exception { public int Number; public Refused(int number, string why) : base(why) { Number = number; } }

    static readonly Stream line = Console.OpenStandardOutput();
    static readonly TextWriter roll = Console.Error;
    static readonly RSV232.MazoviaEncoding mazovia = new RSV232.MazoviaEncoding();
    static readonly CultureInfo pl = CultureInfo.InvariantCulture;
    static decimal[] rates = { 23, 8, 5, 0, 100, 101, 101 };
    static string[] header = { "SKLEP TESTOWY" };
    static List<string> receipt;
    static decimal receiptSum;
    static decimal[] receiptTotals;
    static decimal[] totals = new decimal[7];
    static int receipts, sequence;
    static bool lastOk = true, reportErrors;
    static readonly List<KeyValuePair<DateTime, decimal>> dailyReports = new List<KeyValuePair<DateTime, decimal>>();

    static void Main()
    {
        Stream input = Console.OpenStandardInput();
        List<byte> frame = null;
        int b;
        // Here DLE is answered only with 0x64 or 0x60, according to the outcome of the last frame.
        // ENQ is always answered with 0x74, whatever receipt is open. A real Thermal printer sets
        // these status bits from its actual state, such as an open transaction, paper or being
        // online.
        while ((b = input.ReadByte()) >= 0)
        {
            if (frame != null)
            {
                frame.Add((byte)b);
                bool thermalEnd = frame[0] == 0x1B && frame.Count > 3 && b == '\\' && frame[frame.Count - 2] == 0x1B;
                if (thermalEnd || (frame[0] == 0x02 && b == 0x03))
                {
                    Frame(frame.ToArray());
                    frame = null;
                }
            }
            else if (b == 0x1B || b == 0x02)
                frame = new List<byte> { (byte)b };
            else if (b == 0x10)
                Send(new[] { (byte)(lastOk ? 0x64 : 0x60) });
            else if (b == 0x05)
                Send(new byte[] { 0x74 });
            else if (b == 0x07)
                Send("\u001bP1#RDRUKARKA TESTOWA\u001b\\");
            else if (b == 0x18)
                roll.WriteLine("(CAN: przerwanie)");
        }
    }

    static void Send(byte[] data)
    {
        line.Write(data, 0, data.Length);
        line.Flush();
    }

    static void Send(string text)
    {
        Send(mazovia.GetBytes(text));
    }

    static readonly RSV232.InnovaDF1 innova = new RSV232.InnovaDF1();

    // A POSNET answer is framed as AlnoDor frames its commands.
    static string Posnet(string text)
    {
        return mazovia.GetString(innova.ramkaPosnet(text));
    }

    static decimal Amount(string text)
    {
        return decimal.Parse(text.Replace(',', '.'), pl);
    }

    static void Frame(byte[] frame)
    {
        sequence = (sequence + 1) % 100;
        bool posnet = frame[0] == 0x02;
        string command = posnet ? "?" : "??";
        try
        {
            string body;
            if (posnet)
            {
                int hash = Array.LastIndexOf(frame, (byte)'#');
                body = mazovia.GetString(frame, 1, hash - 1);
                command = body.Split('\t')[0];
                if (Encoding.ASCII.GetString(frame, hash + 1, frame.Length - hash - 2) != innova.crc16(frame.Skip(1).Take(hash - 1).ToArray()))
                    throw new Refused(1, "zła suma CRC");
            }
            else
            {
                body = mazovia.GetString(frame, 2, frame.Length - 6);
                int code = body.IndexOfAny(new[] { '$', '#' });
                command = code >= 0 && code + 1 < body.Length ? body.Substring(code, 2) : "??";
                if (!innova.ramkaThermal(body, true).SequenceEqual(frame))
                    throw new Refused(1, "zła suma kontrolna");
            }
            roll.WriteLine("<< " + (posnet ? body.Replace('\t', '|') : body.Replace('\r', '|')));
            string answer = posnet ? PosnetCommand(command, body.Split('\t').Skip(1).Where(f => f.Length > 1).ToDictionary(f => f.Substring(0, 2), f => f.Substring(2)))
                : ThermalCommand(command, body.Substring(0, body.IndexOf(command)).Split(';'), body.Substring(body.IndexOf(command) + 2));
            lastOk = true;
            if (answer != null)
                Send(answer);
        }
        catch (Exception e)
        {
            Refused refused = e as Refused ?? new Refused(4, "złe dane: " + e.Message);
            lastOk = false;
            roll.WriteLine("!! błąd " + refused.Number + " (" + command + ", sekwencja " + sequence.ToString("00") + "): " + refused.Message);
            if (posnet)
                Send(Posnet("ERR\tcm" + command + "\tec" + refused.Number + "\t"));
            if (reportErrors)
                Send("\u001bP" + refused.Number + "#Z" + (command + "??").Substring(0, 2) + sequence.ToString("00") + "\u001b\\");
        }
    }

    static void RequireZeroTotals()
    {
        if (receipts > 0)
            throw new Refused(3, "totalizery niezerowe, najpierw raport dobowy");
    }

    static void Open()
    {
        if (receipt != null)
            throw new Refused(3, "paragon już otwarty");
        receipt = new List<string>();
        receiptSum = 0;
        receiptTotals = new decimal[7];
    }

    static void Line(string name, string qty, int vat, decimal price, decimal value, decimal discount)
    {
        if (receipt == null)
            throw new Refused(3, "brak otwartego paragonu");
        if (vat < 0 || vat > 6 || rates[vat] == 101)
            throw new Refused(4, "nieaktywna stawka PTU");
        receipt.Add(string.Format(pl, "{0,-20} {1} x {2:0.00} {3:0.00} {4}", name, qty, price, value, (char)('A' + vat)) + (discount != 0 ? string.Format(pl, "\n  rabat -{0:0.00}", discount) : ""));
        receiptSum += value - discount;
        receiptTotals[vat] += value - discount;
    }

    static void Close(decimal total, decimal cash)
    {
        if (receipt == null)
            throw new Refused(3, "brak otwartego paragonu");
        List<string> lines = receipt;
        receipt = null;
        if (total != receiptSum)
            throw new Refused(5, string.Format(pl, "suma pozycji {0:0.00} różna od sumy paragonu {1:0.00}, paragon anulowany", receiptSum, total));
        receipts++;
        for (int i = 0; i < 7; i++)
            totals[i] += receiptTotals[i];
        roll.WriteLine("==== " + string.Join(" / ", header) + " ====\nPARAGON FISKALNY nr " + receipts);
        foreach (string l in lines)
            roll.WriteLine(l);
        roll.WriteLine(string.Format(pl, "SUMA PLN {0:0.00}", total) + (cash > 0 ? string.Format(pl, "\nGotówka {0:0.00}  Reszta {1:0.00}", cash, cash - total) : ""));
    }

    static void DailyReport(DateTime date)
    {
        roll.WriteLine("==== RAPORT DOBOWY " + date.ToString("yyyy-MM-dd") + " ====");
        for (int i = 0; i < 7; i++)
            roll.WriteLine(string.Format(pl, "PTU {0} {1,6} sprzedaż {2:0.00}", (char)('A' + i), Rate(i), totals[i]));
        roll.WriteLine("Paragonów: " + receipts + string.Format(pl, ", razem {0:0.00}", totals.Sum()));
        dailyReports.Add(new KeyValuePair<DateTime, decimal>(date, totals.Sum()));
        totals = new decimal[7];
        receipts = 0;
    }

    static void PeriodicReport(DateTime from, DateTime to)
    {
        var reports = dailyReports.Where(r => r.Key >= from && r.Key <= to).ToList();
        roll.WriteLine("==== RAPORT OKRESOWY " + from.ToString("yyyy-MM-dd") + " - " + to.ToString("yyyy-MM-dd") + " ====\nRaportów dobowych: "
            + reports.Count + string.Format(pl, ", sprzedaż {0:0.00}", reports.Sum(r => r.Value)));
    }

    static string Rate(int i)
    {
        return rates[i] == 100 ? "zw." : rates[i] == 101 ? "---" : rates[i].ToString("0.00", pl);
    }

    static void SetRates(IEnumerable<decimal> newRates)
    {
        RequireZeroTotals();
        decimal[] set = newRates.ToArray();
        if (set.Length == 0 || set.Length > 7 || set.Any(r => r < 0 || (r > 99.99m && r != 100 && r != 101)))
            throw new Refused(4, "złe stawki PTU");
        Array.Copy(set, rates, set.Length);
        roll.WriteLine("==== NOWE STAWKI PTU: " + string.Join(" ", Enumerable.Range(0, 7).Select(i => (char)('A' + i) + "=" + Rate(i))) + " ====");
    }

    static void SetHeader(string[] lines)
    {
        RequireZeroTotals();
        header = lines.Where(l => l.Length > 0).ToArray();
        roll.WriteLine("==== NOWY NAGŁÓWEK ====\n" + string.Join("\n", header) + "\n=======================");
    }

    static string ThermalCommand(string command, string[] p, string data)
    {
        string[] fields = data.Split('\r');
        switch (command)
        {
            case "$h":
                Open();
                return null;
            case "$l":
                string[] v = fields[2].Split('/');
                Line(fields[0], fields[1], v[0][0] - 'A', Amount(v[1]), Amount(v[2]), v.Length > 4 && v[3] != "" ? Amount(v[3]) : 0);
                return null;
            case "$e":
                if (p[0] == "0")
                {
                    receipt = null;
                    roll.WriteLine("(zamknięcie okresu / anulowanie transakcji)");
                    return null;
                }
                string[] pay = fields[fields.Length - 1].Split('/');
                Close(Amount(pay[1]), Amount(pay[0]));
                return null;
            case "#r":
                DailyReport(new DateTime(2000 + int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3])));
                return null;
            case "#o":
                PeriodicReport(new DateTime(2000 + int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2])), new DateTime(2000 + int.Parse(p[3]), int.Parse(p[4]), int.Parse(p[5])));
                return null;
            case "#e":
                reportErrors = p[0] == "3";
                roll.WriteLine("(raportowanie błędów " + (reportErrors ? "włączone" : "wyłączone") + ")");
                return null;
            case "#s":
                if (p[0] == "50")
                    return "\u001bP50#X/" + (receipts == 0 ? "1" : "0") + "/" + receipts + "/" + totals.Sum().ToString("0.00", pl) + "/\u001b\\";
                if (p[0] == "22")
                    return "\u001bP2#X/" + string.Join("/", rates.Select(r => r.ToString("0.00", pl))) + "/\u001b\\";
                throw new Refused(4, "nieznane zapytanie " + p[0]);
            case "$f":
                SetHeader(data.Split('\r'));
                return null;
            case "$p":
                SetRates(data.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r == "98.99" ? 100 : r == "99.99" ? 101 : Amount(r)));
                return null;
        }
        throw new Refused(2, "nieznany rozkaz");
    }

    static string PosnetCommand(string command, Dictionary<string, string> f)
    {
        switch (command)
        {
            case "trinit":
                Open();
                break;
            case "trline":
                Line(f["na"], f["il"], int.Parse(f["vt"]), decimal.Parse(f["pr"]) / 100, decimal.Parse(f["wa"]) / 100, f.ContainsKey("rd") ? decimal.Parse(f["rd"]) / 100 : 0);
                break;
            case "trend":
                Close(decimal.Parse(f["to"]) / 100, f.ContainsKey("re") ? decimal.Parse(f["re"]) / 100 : 0);
                break;
            case "dailyrep":
                DailyReport(DateTime.Parse(f["da"], pl));
                break;
            case "periodicrepbydates":
                PeriodicReport(DateTime.Parse(f["fd"], pl), DateTime.Parse(f["td"], pl));
                break;
            case "vatget":
                return Posnet("vatget\t" + string.Join("", rates.Select((r, i) => "v" + (char)('a' + i) + r.ToString("0.00", pl) + "\t")));
            case "vatset":
                SetRates(f.OrderBy(k => k.Key).Select(k => Amount(k.Value)));
                break;
            case "hdrset":
                SetHeader(f["tx"].Split('\n'));
                break;
            default:
                throw new Refused(2, "nieznany rozkaz");
        }
        return Posnet(command + "\t");
    }
}
