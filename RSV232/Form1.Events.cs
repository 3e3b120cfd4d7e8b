/*
 * Bridges WebSocket requests to a fiscal printer over a serial port. appServer_NewMessageReceived
 * marshals each message onto the UI thread and passes it to receiveMessageRenririo. That method
 * either answers at once or builds a multi-part document request over several calls, then routes
 * it to signing, receipt printing or a payment terminal. The fields licznik_czesci, rodzaj,
 * dlugosc and czesci hold that state between messages, and the WebSocket handler clears them after
 * each reply it sends. The other handlers choose a printer command format by comparing
 * convertProtocol results with the stored Settings Id, and manage ports, startup registration, the
 * tray icon and window closing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Numerics;
using Newtonsoft.Json;
using RSV232.Properties;
using Microsoft.Win32;
using SuperWebSocket;
using System.Linq;
using Microsoft.Xades;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Collections.Generic;
using SuperWebSocket.Command;
using SuperSocket.SocketBase;
using Ionic.Zip;

namespace RSV232
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs a three-stage state machine keyed on licznik_czesci. Stage 0 takes a type marker,
        /// stage 1 takes the total payload length, and later stages append chunks to czesci until
        /// its length equals dlugosc, then branch on the marker. The result is an action ("send",
        /// "print" or "terminal") plus its payload; null means more parts are expected. For
        /// example, "$j", "12", "abcdef", "ghijkl" returns null three times and runs the $j signing
        /// on the fourth call. Counters are reset here only on errors; on success the caller resets
        /// them.
        /// </summary>
        public String[] receiveMessageRenririo(String message)
        {
            // Read once per call; the $s and $z branches below read the checkbox again directly
            // instead.
            Boolean useNewSign = checkboxSignMode.Checked;
            Console.WriteLine(message);
            string podpisanyXML = null;
            string path = Path.GetTempPath();
            // A version query skips the counters, but its reply is "send", so the caller clears
            // them. A query sent mid-transfer therefore discards the parts gathered so far.
            if (message == "getVersion")
            {
                return new string[] { "send", WersjaProgramu.Text };
            }
            else
            {
                if (licznik_czesci == 0)
                {
                    // Markers are found by substring anywhere in the message, so any text
                    // containing one of these sequences starts a document transfer. Anything else
                    // is a receipt to print right away.
                    if (message.IndexOf("$s") != -1 || message.IndexOf("$j") != -1 || message.IndexOf("$z") != -1 || message.IndexOf("$t") != -1 || (message.IndexOf("$d") != -1) || (message.IndexOf("$7kj") != -1) || (message.IndexOf("$7mj") != -1) || (message.IndexOf("$fis") != -1)) //funkcje dokumentów
                    {
                        rodzaj = message;
                        licznik_czesci++;
                        add2Log(message);
                    }
                    else
                    {
                        // Receipt text is returned unchanged; the WebSocket handler passes it to
                        // wydrukuj_paragon and sends back what that returns.
                        return new string[] { "print", message };
                    }
                    // Reached only after a marker was accepted; null tells the caller to wait for
                    // the next part.
                    return null;
                }
                else if (licznik_czesci == 1)
                {
                    // The second message must be the decimal character count of the whole payload.
                    // A non-numeric value throws here, outside the try block below, so the
                    // exception leaves this method with licznik_czesci still at 1.
                    dlugosc = Int32.Parse(message);
                    licznik_czesci++;
                    add2Log(message);
                    return null;
                }
                else
                {
                    // True for any rodzaj accepted at stage 0, since stage 0 only advances on
                    // these same markers.
                    if (rodzaj.IndexOf("$s") != -1 || rodzaj.IndexOf("$j") != -1 || rodzaj.IndexOf("$z") != -1 || rodzaj.IndexOf("$t") != -1 || (rodzaj.IndexOf("$d") != -1) || (rodzaj.IndexOf("$7kj") != -1) || (rodzaj.IndexOf("$7mj") != -1) || (rodzaj.IndexOf("$fis") != -1)) //funkcje dokumentów
                    {
                        czesci += message;
                        add2Log(message);
                        licznik_czesci++;
                        // Processing starts only on an exact length match. With dlugosc 12, a
                        // 6-character chunk returns null and the next 6-character chunk completes
                        // it.
                        if (czesci.Length != dlugosc)
                        {
                            return null;
                        }

                    }
                    try
                    {
                        // Once fully assembled, $fis payloads are printed like plain receipts.
                        if (rodzaj.IndexOf("$fis") != -1)
                        {
                            return new string[] { "print", czesci };
                        }
                        else if (rodzaj.IndexOf("$s") != -1)
                        {
                            // When ticked, setCryptFile signs in process and a null result goes
                            // back as "Exit"; otherwise getOldSignDekl produces the reply.
                            if (checkboxSignMode.Checked == true)
                            {
                                podpisanyXML = setCryptFile(czesci, "$s");
                                // Called before the null check, so it runs whether or not signing
                                // produced a result.
                                zakonczPopup();
                                if (podpisanyXML == null)
                                {
                                    return new string[] { "send", "Exit" };
                                }
                                return new string[] { "send", podpisanyXML };
                            }
                            return getOldSignDekl(czesci);
                        }
                        else if (rodzaj.IndexOf("$z") != -1) //zus
                        {
                            if (checkboxSignMode.Checked == true)
                            {
                                // setZUSCryptFile builds the complete reply pair itself, and it is
                                // returned unchanged.
                                string[] pakiet = setZUSCryptFile(czesci);
                                zakonczPopup();
                                return pakiet;
                            }

                            // Writes the certificate option as the bool's text, "True" or "False",
                            // to a file in the temp directory next to the zus.xml saved below. The
                            // external process is started with no arguments.
                            string certyfikaty = checkboxCertyfikaty.Checked.ToString();
                            File.WriteAllText(path + "certyfikatyAll.txt", certyfikaty);

                            string outputJson = null;
                            XmlDocument zusXml = new XmlDocument();
                            // Whitespace is preserved so the saved file and the OuterXml returned
                            // later keep it as received.
                            zusXml.PreserveWhitespace = true;
                            // LoadXml throws on malformed XML; the outer catch turns that into an
                            // "ERR|" reply.
                            zusXml.LoadXml(czesci);
                            zusXml.Save(path + "zus.xml");
                            // The executable is resolved against the current working directory,
                            // with stdout redirected so this code can read its progress lines.
                            string nazwa_procesu = "RenririoPodpisywanieZUS.exe";
                            Process proc = new Process();
                            proc.StartInfo.WorkingDirectory = Directory.GetCurrentDirectory();
                            proc.StartInfo.FileName = nazwa_procesu;
                            proc.StartInfo.Arguments = "";
                            proc.StartInfo.UseShellExecute = false;
                            proc.StartInfo.RedirectStandardOutput = true;
                            proc.StartInfo.CreateNoWindow = true;

                            SelectNextControl(ActiveControl, true, true, true, true); //bug SuperWebSocekt sprawia, że program się zawiesza...
                            try
                            {
                                proc.Start();
                                // Reads output until a line of exactly "0" or the end of the
                                // stream. This is the only wait before the result file is read.
                                while (!proc.StandardOutput.EndOfStream)
                                {
                                    string line = proc.StandardOutput.ReadLine();
                                    if (line == "0")
                                    {
                                        break;
                                    }

                                }
                            }
                            catch (Exception e)
                            {
                                AddLogDoPliku(DateTime.Now.ToString(), "Wystąpił problem z procesem podpisywania ZUS. " + e.ToString());
                                // Start or read failures are logged and returned with the
                                // exception message, and the result file is not read.
                                return new string[] { "send", "ERR|" + e.Message };
                            }
                            proc.Close();

                            try
                            {
                                // A missing or unreadable result file leaves podpisanyXML null,
                                // which gives the reply "Cancel" rather than an error.
                                podpisanyXML = File.ReadAllText(path + "zussigned.txt");

                            }
                            catch (Exception)
                            {
                                podpisanyXML = null;
                            }

                            // The JSON reply pairs the loaded document's OuterXml with the
                            // signature text, under the keys "document" and "sign".
                            if (podpisanyXML != null)
                                outputJson = JsonConvert.SerializeObject(new
                                {
                                    document = zusXml.OuterXml,
                                    sign = podpisanyXML
                                });
                            return new string[] { "send", outputJson ?? "Cancel" };
                        }

                        else if (rodzaj.IndexOf("$j") != -1)  //rozpocznij podpisywanie jpk
                        {
                            try
                            {
                                // The $j, $7kj and $7mj branches share this shape. The new path
                                // passes the full marker to getJPKSign; the old path passes a
                                // short code ("", "7kj" or "7mj") to getOldJPK.
                                if (useNewSign == true)
                                {
                                    string[] pakiet = getJPKSign(czesci, "$j");

                                    zakonczPopup();

                                    return pakiet;
                                }
                                else
                                {
                                    return getOldJPK(czesci, "");
                                }
                            }
                            catch (Exception errorJPK)
                            {
                                // Clears the assembly state before returning the error, and the
                                // caller then clears it again on "send".
                                czesci = "";
                                licznik_czesci = 0;
                                Console.WriteLine(Environment.NewLine + Environment.NewLine + " -------- " + errorJPK.ToString() + Environment.NewLine + Environment.NewLine);
                                AddLogDoPliku(DateTime.Now.ToString(), "Błąd wysyłki jpk. " + errorJPK.ToString());
                                return new string[] { "send", "ERR|" + errorJPK.Message };
                            }
                        }
                        else if (rodzaj.IndexOf("$7kj") != -1)  //rozpocznij podpisywanie jpk
                        {
                            try
                            {
                                if (useNewSign == true)
                                {
                                    string[] pakiet = getJPKSign(czesci, "$7kj");

                                    zakonczPopup();

                                    return pakiet;
                                }
                                else
                                {
                                    return getOldJPK(czesci, "7kj");
                                }
                            }
                            catch (Exception errorJPK)
                            {
                                czesci = "";
                                licznik_czesci = 0;
                                Console.WriteLine(Environment.NewLine + Environment.NewLine + " -------- " + errorJPK.ToString() + Environment.NewLine + Environment.NewLine);
                                AddLogDoPliku(DateTime.Now.ToString(), "Błąd wysyłki jpk. " + errorJPK.ToString());
                                return new string[] { "send", "ERR|" + errorJPK.Message };
                            }
                        }
                        else if (rodzaj.IndexOf("$7mj") != -1)  //rozpocznij podpisywanie jpk
                        {
                            try
                            {
                                if (useNewSign == true)
                                {
                                    string[] pakiet = getJPKSign(czesci, "$7mj");

                                    zakonczPopup();

                                    return pakiet;
                                }
                                else
                                {
                                    return getOldJPK(czesci, "7mj");
                                }
                            }
                            catch (Exception errorJPK)
                            {
                                czesci = "";
                                licznik_czesci = 0;
                                Console.WriteLine(Environment.NewLine + Environment.NewLine + " -------- " + errorJPK.ToString() + Environment.NewLine + Environment.NewLine);
                                AddLogDoPliku(DateTime.Now.ToString(), "Błąd wysyłki jpk. " + errorJPK.ToString());
                                return new string[] { "send", "ERR|" + errorJPK.Message };
                            }
                        }
                        else if (rodzaj.IndexOf("$d") != -1)  //podpisywanie dokumentów
                        {
                            try
                            {
                                if (useNewSign == true)
                                {
                                    // getDocumentSign builds the reply pair itself; the old path
                                    // uses getOldSignDoc.
                                    string[] pakiet = getDocumentSign(czesci);

                                    zakonczPopup();

                                    return pakiet;
                                }
                                else
                                {
                                    return getOldSignDoc(czesci);
                                }
                            }
                            catch (Exception errorJPK)
                            {
                                czesci = "";
                                licznik_czesci = 0;
                                Console.WriteLine(Environment.NewLine + Environment.NewLine + " -------- " + errorJPK.ToString() + Environment.NewLine + Environment.NewLine);
                                AddLogDoPliku(DateTime.Now.ToString(), "Błąd podpisu dokumentu. " + errorJPK.ToString());
                                return new string[] { "send", "ERR|" + errorJPK.Message };
                            }
                        }
                        else if (rodzaj.IndexOf("$t") != -1)
                        {
                            // ConnectTerminal must succeed and sesja_terminal must turn true
                            // within the polling window; otherwise the reply is "ERR".
                            if (ConnectTerminal() == true)
                            {
                                Console.WriteLine("...");
                                Boolean ok = false;
                                // Up to 11 checks with a 200 ms sleep after each failed one, so
                                // the wait is at most about 2.2 seconds. It blocks the UI thread,
                                // because this method runs through Invoke.
                                for (int licznik = 0; licznik <= 10; licznik++)
                                {
                                    if (sesja_terminal == true)
                                    {
                                        ok = true;
                                        break;
                                    }
                                    else
                                    {
                                        System.Threading.Thread.Sleep(200);
                                    }
                                }

                                if (ok)
                                {
                                    // The flag is cleared so the next $t request waits for a fresh
                                    // signal.
                                    sesja_terminal = false;
                                    // Wraps the payload between a fixed field prefix and trailing
                                    // empty fields; the handler passes the result to
                                    // SendToTerminal.
                                    string dane = "|2811111|00|000|" + czesci + "|||||||||";

                                    return new string[] { "terminal", dane };
                                }
                                else
                                {
                                    return new string[] { "send", "ERR" };
                                }
                            }
                            else
                            {
                                return new string[] { "send", "ERR" };
                            }

                        }
                        // Reached only if no marker matches rodzaj at this stage.
                        return null;
                    }
                    catch (Exception error)
                    {
                        // Catches exceptions from branches that lack their own catch: it resets
                        // the state, writes to the log file, and returns "ERR|" plus the message.
                        czesci = "";
                        licznik_czesci = 0;
                        AddLogDoPliku(DateTime.Now.ToString(), "Błąd PFX. " + error.ToString());
                        Console.WriteLine(" BŁĄD " + error.Message);
                        return new string[] { "send", "ERR|" + error.Message };
                    }
                }
            }
        }
        /// <summary>
        /// Called by the WebSocket server on its own thread. Invoke runs receiveMessageRenririo on
        /// the UI thread, which reads form controls, and blocks until it returns.
        /// </summary>
        public void appServer_NewMessageReceived(WebSocketSession session, string message) //websocket
        {
            Console.WriteLine("WebSocket new message received: " + message);
            // Overwritten on every message, so it always holds the most recent sender.
            sessionBrowser = session;

            object result = Invoke(new Func<string, String[]>(receiveMessageRenririo), message);
            // Invoke returns object, so the result is enumerated into a string array. A null reply
            // becomes "default", meaning more parts are expected.
            String[] array = result == null ? null : (from object o in (IEnumerable)result select o.ToString()).ToArray();
            if (array == null) array = new String[] { "default" };
            switch (array[0])
            {
                // Each handled action clears czesci and licznik_czesci so the next message starts
                // at stage 0. The default case leaves them so assembly continues.
                case "send":
                    session.Send(array[1]);
                    czesci = "";
                    licznik_czesci = 0;
                    break;
                case "print":
                    // wydrukuj_paragon's return value is sent back to the session as the reply.
                    session.Send(wydrukuj_paragon(array[1]));
                    czesci = "";
                    licznik_czesci = 0;
                    break;
                case "terminal":
                    SendToTerminal(array[1]);
                    czesci = "";
                    licznik_czesci = 0;
                    break;
                default:
                    Console.WriteLine("Nie ma takiej opcji");
                    break;
            }
        }
        /// <summary>
        /// Prints a one-item test receipt of 0.01 to check the printer link. The protocol name
        /// passed to drukujParagon is chosen by comparing convertProtocol results with Settings Id;
        /// two protocol values share the first branch, two share the second, and "THERMAL" is the
        /// fallback.
        /// </summary>
        public void send_Click(object sender, EventArgs e)
        {

            if (comOpen == false)
            {
                MessageBox.Show("Program AlnoDor nie jest połączony z drukarką. Sprawdź czy drukarka jest włączona oraz, w przypadku emulacji USB, zostały poprawnie zainstalowane sterowniki.", "Błąd połączenia z drukarką", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            InnovaDF1 innova = new InnovaDF1();
            String[] pozycja_p = new string[1];
            // A single semicolon-separated item record; "0.01|0|" is passed separately as a
            // pipe-separated field.
            pozycja_p[0] = "Test;1;A;0.01;0.01;0";
            if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"] || convertProtocol(Protocols.POSPAY) == (string)Settings.Default["Id"])
            {
                innova.drukujParagon("POSNET", "0", "0", "0.01|0|", pozycja_p, mySerialPort, Settings.Default["debugCheckbox"].ToString());
            }
            else if (convertProtocol(Protocols.ELAZAB_ZETA) == (string)Settings.Default["Id"] || convertProtocol(Protocols.ELAZAB_MERA) == (string)Settings.Default["Id"])
            {
                innova.drukujParagon("ELZAB", "0", "0", "0.01|0|", pozycja_p, mySerialPort, Settings.Default["debugCheckbox"].ToString());
                // These three branches write an extra control character after the receipt; the
                // first and fallback branches do not.
                mySerialPort.Write("\u0005");
            }
            else if (convertProtocol(Protocols.NOVITUS) == (string)Settings.Default["Id"])
            {
                innova.drukujParagon("NOVITUS", "0", "0", "0.01|0|", pozycja_p, mySerialPort, Settings.Default["debugCheckbox"].ToString());
                mySerialPort.Write("\u0005");
            }
            else if (convertProtocol(Protocols.NOVITUS_BONO) == (string)Settings.Default["Id"])
            {
                innova.drukujParagon("NOVITUS_BONO", "0", "0", "0.01|0|", pozycja_p, mySerialPort, Settings.Default["debugCheckbox"].ToString());
                mySerialPort.Write("\u0005");
            }
            else
            {
                innova.drukujParagon("THERMAL", "0", "0", "0.01|0|", pozycja_p, mySerialPort, Settings.Default["debugCheckbox"].ToString());
            }
        }

        /// <summary>
        /// Requests a daily report for the current date. One protocol frames a tab-separated
        /// command between STX and ETX, with "#" and the crc16 of the command text. The others send
        /// a control character, then an InnovaDF1Write command.
        /// </summary>
        private void raport_dzienny_Click(object sender, EventArgs e)
        {
            if (comOpen == false)
            {
                MessageBox.Show("Program AlnoDor nie jest połączony z drukarką. Sprawdź czy drukarka jest włączona oraz, w przypadku emulacji USB, zostały poprawnie zainstalowane sterowniki.", "Błąd połączenia z drukarką", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string data;
            DateTime current = DateTime.Now;
            // Month and day are not zero-padded, so single-digit values go out as one character in
            // both formats.
            string miesiac = Convert.ToString(current.Month);
            string dzien = Convert.ToString(current.Day);
            string rok = Convert.ToString(current.Year);
            InnovaDF1 innova = new InnovaDF1();

            if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"])
            {
                data = rok + "-" + miesiac + "-" + dzien;
                string komenda = "dailyrep\tda" + data + "\t";
                string crc_posnet = innova.crc16(komenda);
                komenda = "\u0002" + komenda + "#" + crc_posnet + "\u0003";
                mySerialPort.Write(komenda);
            }
            else
            {
                // Keeps only the last two digits of the four-digit year.
                rok = rok.Substring(2, 2);
                data = rok + ";" + miesiac + ";" + dzien;
                mySerialPort.Write("\u0018");
                innova.InnovaDF1Write("1;" + data + "#r", mySerialPort, false);
            }
        }
        /// <summary>
        /// Turns each char into its code as at least two lowercase hex digits, so "A1" gives
        /// "4131". Characters above 0xFF give more than two digits, so the output is not always
        /// twice the input length.
        /// </summary>
        public string ConvertStringToHex(string asciiString)
        {
            string hex = "";
            foreach (char c in asciiString)
            {
                hex += String.Format("{0:x2}", (int)c);
            }
            return hex;

        }
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends the five header boxes as one multi-line header. Empty boxes are skipped, the fifth
        /// line gets no terminator, and nothing is sent if all are empty.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            if (comOpen == false)
            {
                status.Text = "Brak połączenia z wybranym portem";
                MessageBox.Show("Program AlnoDor nie jest połączony z drukarką. Sprawdź czy drukarka jest włączona oraz w przypadku emulacji USB zostały poprawnie zainstalowane sterowniki.", "Błąd połączenia z drukarką", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The line terminator depends on protocol: "\n" for the tab-command protocol, "\r" for
            // all others.
            string enter = "\r";
            if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"])
                enter = "\n";
            InnovaDF1 innova = new InnovaDF1();
            string wys = "";
            if (naglowek1.TextLength > 0) wys += naglowek1.Text + enter;
            if (naglowek2.TextLength > 0) wys += naglowek2.Text + enter;
            if (naglowek3.TextLength > 0) wys += naglowek3.Text + enter;
            if (naglowek4.TextLength > 0) wys += naglowek4.Text + enter;
            if (naglowek5.TextLength > 0) wys += naglowek5.Text;
            if (wys.Length > 0)
            {
                if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"])
                {
                    // Encodes the header with MazoviaEncoding and computes crc16 over those bytes,
                    // not the string, so the checksum matches the bytes actually sent.
                    Encoding enc = new MazoviaEncoding();
                    byte[] naglowek = enc.GetBytes("hdrset\ttx" + wys + "\t");
                    // Written as three separate writes in this order: STX, the encoded body, then
                    // "#", the crc and ETX.
                    mySerialPort.Write("\u0002");
                    string crc_posnet = innova.crc16(naglowek);
                    mySerialPort.Write(naglowek, 0, naglowek.Length);
                    mySerialPort.Write("#" + crc_posnet + "\u0003");
                }
                else
                {
                    innova.InnovaDF1Write("0$f" + wys, mySerialPort, true);
                }
            }
        }
        private void log_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each time the "naglowek" tab is selected with the port open, a fixed command is written;
        /// nothing is sent while the port is closed.
        /// </summary>
        private void tabControl1_Selected(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab == tabControl1.TabPages["naglowek"])
            {
                InnovaDF1 innova = new InnovaDF1();
                if (comOpen == true)
                    innova.InnovaDF1Write("50#s", mySerialPort, false);
            }

        }
        /// <summary>
        /// Enables or disables button4 and button6 together.
        /// </summary>
        public void HeaderButton(Boolean check)
        {
            if (check == false)
            {
                button4.Enabled = false;
                button6.Enabled = false;
            }
            else
            {
                button4.Enabled = true;
                button6.Enabled = true;
            }
        }

        /// <summary>
        /// Requests a periodic report between the two date pickers. Their Text is cut at fixed
        /// positions: day at 0-1, month at 3-4, a four-digit year at 6-9. Any other display layout
        /// yields wrong fields or throws.
        /// </summary>
        private void raport_okresowy_Click(object sender, EventArgs e)
        {
            if (comOpen == false)
            {
                status.Text = "Brak połączenia z wybranym portem";
                MessageBox.Show("Program AlnoDor nie jest połączony z drukarką. Sprawdź czy drukarka jest włączona oraz w przypadku emulacji USB zostały poprawnie zainstalowane sterowniki.", "Błąd połączenia z drukarką", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            InnovaDF1 innova = new InnovaDF1();
            string data_od = dateTimePicker1.Text;
            string data_do = dateTimePicker2.Text;
            if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"])
            {
                // This protocol takes the full year and sends each date in year-month-day order,
                // separated by hyphens.
                string od_rok = data_od.Substring(6, 4);
                string od_mies = data_od.Substring(3, 2);
                string od_dzien = data_od.Substring(0, 2); ;
                string od_data = od_rok + "-" + od_mies + "-" + od_dzien;
                string do_rok = data_do.Substring(6, 4);
                string do_mies = data_do.Substring(3, 2);
                string do_dzien = data_do.Substring(0, 2); ;
                string do_data = do_rok + "-" + do_mies + "-" + do_dzien;

                string komenda = "periodicrepbydates\tfd" + od_data + "\ttd" + do_data + "\t";
                string crc_posnet = innova.crc16(komenda);
                komenda = "\u0002" + komenda + "#" + crc_posnet + "\u0003";
                mySerialPort.Write(komenda);
            }
            else
            {
                // Here only the year's last two digits (positions 8-9) are used. The order becomes
                // year;month;day for each date, followed by a trailing 0 field.
                string od_rok = data_od.Substring(8, 2);
                string od_mies = data_od.Substring(3, 2);
                string od_dzien = data_od.Substring(0, 2); ;

                string do_rok = data_do.Substring(8, 2);
                string do_mies = data_do.Substring(3, 2);
                string do_dzien = data_do.Substring(0, 2); ;

                innova.InnovaDF1Write(od_rok + ";" + od_mies + ";" + od_dzien + ";" + do_rok + ";" + do_mies + ";" + do_dzien + ";0#o", mySerialPort, false);
            }
        }

        /// <summary>
        /// Closing while minimized hides the form to the tray with a balloon tip; closing in normal
        /// state hides the tray icon. A maximized window gets neither.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                Console.WriteLine("AlnoDor zminimalizowany.");
                this.Hide();
                AlnoDor.BalloonTipTitle = "AlnoDor";
                AlnoDor.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                AlnoDor.BalloonTipText = "Program AlnoDor został zminimalizowany. Kliknij w ikonę aby przywrócić aplikację.";
                AlnoDor.Visible = true;
                AlnoDor.ShowBalloonTip(500);
            }
            else if (this.WindowState == FormWindowState.Normal)
            {
                AlnoDor.Visible = false;
            }
        }
        /// <summary>
        /// base.OnFormClosing raises the FormClosing event first, so handlers can cancel before the
        /// prompt appears. Yes ends the process through Environment.Exit; No hides the window to
        /// the tray and cancels the close.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel)
            {
                Console.WriteLine("AlnoDor zminimalizowany.");
                if (MessageBox.Show("Kliknij \"TAK\" aby wyłączyć program lub \"NIE\" aby zminimalizować program do paska zadań.", "AlnoDor", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    AlnoDor.Visible = false;
                    try
                    {
                        // Environment.Exit ends the process and does not return here.
                        Environment.Exit(Environment.ExitCode);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {

                    }
                }
                else
                {
                    this.Hide();
                    AlnoDor.BalloonTipTitle = "AlnoDor";
                    AlnoDor.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    AlnoDor.BalloonTipText = "Program AlnoDor został zminimalizowany. Kliknij w ikonę aby przywrócić aplikację.";
                    AlnoDor.Visible = true;
                    AlnoDor.ShowBalloonTip(500);
                    // Cancelling keeps the form alive while hidden, so the tray icon click can
                    // restore it.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Restores the hidden window from the tray: show it, set normal state, then bring it to
        /// the front.
        /// </summary>
        private void mynotifyicon_MouseClick(object sender, MouseEventArgs e)
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
            this.Focus();
        }

        /// <summary>
        /// Asks the printer for its VAT rate table using the protocol's own command; the reply is
        /// not read here.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (comOpen == false)
            {
                status.Text = "Brak połączenia z wybranym portem";
                MessageBox.Show("Program AlnoDor nie jest połączony z drukarką. Sprawdź czy drukarka jest włączona oraz w przypadku emulacji USB zostały poprawnie zainstalowane sterowniki.", "Błąd połączenia z drukarką", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            InnovaDF1 innova = new InnovaDF1();
            if (comOpen == true)
            {
                if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"])
                {
                    string komenda = "vatget\t";
                    string crc_posnet = innova.crc16(komenda);
                    komenda = "\u0002" + komenda + "#" + crc_posnet + "\u0003";
                    mySerialPort.Write(komenda);
                }
                else
                    innova.InnovaDF1Write("22#s", mySerialPort, false);
            }
        }
        /// <summary>
        /// Fills the seven rate boxes from text[1] to text[7], so the array needs at least 8
        /// entries; text[0] is normalised but not shown. Rates of 100 become "zwolniona" and 101
        /// become "nieaktywna", in dot, comma or integer form. button6_Click maps these labels back
        /// when sending rates.
        /// </summary>
        public void SetDefVat(string[] text)
        {
            for (int i = 7; i >= 0; i--)
            {
                if (text[i] == "100.00" || text[i] == "100,00" || text[i] == "100") text[i] = "zwolniona"; else if (text[i] == "101.00" || text[i] == "101,00" || text[i] == "101") text[i] = "nieaktywna"; ;
            }
            vat1.Text = text[1];
            vat2.Text = text[2];
            vat3.Text = text[3];
            vat4.Text = text[4];
            vat5.Text = text[5];
            vat6.Text = text[6];
            vat7.Text = text[7];
        }
        /// <summary>
        /// Adds or removes a per-user Run registry entry so Windows starts the program at logon
        /// with "/t". The path is quoted so spaces survive, and DeleteValue with false ignores a
        /// missing entry. The choice is also saved in Settings as the string "true" or "false".
        /// </summary>
        private void SetStartup()
        {
            string name = "AlnoDor";
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            if (chkStartUp.Checked)
            {
                key.SetValue(name, "\"" + Application.ExecutablePath + "\" /t");
                Settings.Default["StartApp"] = "true";
                Settings.Default.Save();
            }
            else
            {
                key.DeleteValue(name, false);
                Settings.Default["StartApp"] = "false";
                Settings.Default.Save();
            }
            key.Close();
        }

        private void chkStartUp_CheckedChanged(object sender, System.EventArgs e)
        {
            SetStartup();
        }

        /// <summary>
        /// Rescans the ports and shows a notice when none were found.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            sprawdzPorty();
            if (comboBox1.Items.Count == 0)
            {
                MessageBox.Show("Nie wykryto żadnych urządzeń COM lub COM emulator. Sprawdź czy drukarka jest poprawnie podłączona do komputera.", "Błąd portu", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Rebuilds the port list. It auto-connects only if a stored last port (not the string
        /// "null") is present now, AutoConnect is "true" and no port is open. Otherwise it
        /// preselects the first port, and returns with nothing selected when no ports exist.
        /// </summary>
        private void sprawdzPorty()
        {
            comboBox1.Items.Clear();
            String[] listaPortow = SerialPort.GetPortNames();
            Console.WriteLine("Dostępna liczba portów: " + listaPortow.Length);

            string lastPort = Settings.Default["LastPrinter"].ToString();
            string autoconnect = Settings.Default["AutoConnect"].ToString();
            if (lastPort != "null" && listaPortow.Length > 0 && listaPortow.Contains(lastPort) && autoconnect == "true" && comOpen == false)
            {
                status.Text = "Trwa łączenie z drukarką...";
                mySerialPort.PortName = lastPort;
                // Fixed line settings: 9600 baud, 8 data bits, no parity, one stop bit, no
                // handshake, with DTR and RTS raised.
                mySerialPort.BaudRate = 9600;
                mySerialPort.Parity = Parity.None;
                mySerialPort.DataBits = 8;
                mySerialPort.StopBits = StopBits.One;
                mySerialPort.Handshake = Handshake.None;
                mySerialPort.WriteTimeout = 2000;
                mySerialPort.ReadTimeout = 500;
                if (Type.GetType("Mono.Runtime") == null) mySerialPort.DiscardNull = true; //Mono nie obsługuje DiscardNull (NotImplementedException)
                mySerialPort.DtrEnable = true;
                mySerialPort.RtsEnable = true;
                try
                {
                    if (Type.GetType("Mono.Runtime") == null) mySerialPort.DiscardNull = true; //Mono nie obsługuje DiscardNull (NotImplementedException)
                    mySerialPort.Open();
                    comOpen = mySerialPort.IsOpen;
                    comboBox1.Text = lastPort;
                }
                catch (Exception)
                {
                    // On failure the port is closed and comOpen stays false, so the UI remains in
                    // the disconnected state.
                    comOpen = false;
                    mySerialPort.Close();
                    MessageBox.Show("Wystąpił błąd otwarcia portu. Sprawdź czy drukarka jest poprawnie podłączona do komputera.", "Błąd portu", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (comOpen)
                {
                    status.Text = "Podłączono do urządzenia.";
                    comboBox1.Enabled = false;
                    connect.Enabled = false;
                    disconnect.Enabled = true;

                    // After connecting, a control character is written first; if ignoreErrors is
                    // "true", an InnovaDF1Write command follows.
                    mySerialPort.Write("\u0007");
                    InnovaDF1 innova = new InnovaDF1();
                    if (Settings.Default["ignoreErrors"].ToString() == "true") innova.InnovaDF1Write("3#e", mySerialPort, false);
                }

                // The list is filled after the connection attempt, and the last port is selected
                // again by matching text.
                comboBox1.Items.AddRange(listaPortow);
                foreach (string element in listaPortow)
                {
                    if (element == lastPort)
                    {
                        comboBox1.Text = element;
                    }
                }
            }
            else
            {
                if (listaPortow.Length == 0)
                {
                    return;
                }
                comboBox1.Items.AddRange(listaPortow);
                comboBox1.Text = listaPortow[0];
            }
        }

        /// <summary>
        /// Builds a WebSocket server on the port stored in Settings; Int32.Parse throws if that
        /// value is not a number. It calls Stop on the new instance before Setup, attaches
        /// appServer_NewMessageReceived and starts the server. The instance is held only in this
        /// local variable.
        /// </summary>
        private void SetWebSocketServer()
        {
            string port = Settings.Default["ServerPort"].ToString();
            WebSocketServer appServer = new WebSocketServer();

            appServer.Stop();
            appServer.Setup(Int32.Parse(port));
            appServer.NewMessageReceived += new SessionHandler<WebSocketSession, string>(appServer_NewMessageReceived);
            appServer.Start();
            porttext.Text = port;

        }

        /// <summary>
        /// Sends the rates from the seven VAT boxes. Empty boxes are skipped, so later rates shift
        /// down: with vat2 empty, vat3 goes out as the second rate ("vb" in the tab protocol).
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            if (comOpen == false)
            {
                status.Text = "Brak połączenia z wybranym portem";
                MessageBox.Show("Program AlnoDor nie jest połączony z drukarką. Sprawdź czy drukarka jest włączona oraz w przypadku emulacji USB zostały poprawnie zainstalowane sterowniki.", "Błąd połączenia z drukarką", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            InnovaDF1 innova = new InnovaDF1();
            string sekwencja = "";
            List<Track> trackList = new List<Track>();
            if (vat1.TextLength > 0)
            {
                trackList.Add(new Track
                {
                    text = vat1.Text
                });
            }
            if (vat2.TextLength > 0)
            {
                trackList.Add(new Track
                {
                    text = vat2.Text
                });
            }
            if (vat3.TextLength > 0)
            {
                trackList.Add(new Track
                {
                    text = vat3.Text
                });
            }
            if (vat4.TextLength > 0)
            {
                trackList.Add(new Track
                {
                    text = vat4.Text
                });
            }
            if (vat5.TextLength > 0)
            {
                trackList.Add(new Track
                {
                    text = vat5.Text
                });
            }
            if (vat6.TextLength > 0)
            {
                trackList.Add(new Track
                {
                    text = vat6.Text
                });
            }
            if (vat7.TextLength > 0)
            {
                trackList.Add(new Track
                {
                    text = vat7.Text
                });
            }
            // Letters for up to seven rates. trackList holds at most seven entries, so ile never
            // exceeds 6.
            string[] stawkiVat = { "va", "vb", "vc", "vd", "ve", "vf", "vg" };
            int ile = 0;
            trackList.ForEach(track =>
            {
                if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"])
                {
                    // The tab protocol writes each rate as its letter plus the value, for example
                    // "va23\t", using 101 for nieaktywna and 100 for zwolniona.
                    if (track.text == "nieaktywna")
                        sekwencja = sekwencja + stawkiVat[ile] + "101\t";
                    else if (track.text == "zwolniona")
                        sekwencja = sekwencja + stawkiVat[ile] + "100\t";
                    else
                        sekwencja = sekwencja + stawkiVat[ile] + track.text + "\t";
                }
                else if (convertProtocol(Protocols.NOVITUS) == (string)Settings.Default["Id"])
                {
                    // This protocol separates values with slashes and encodes the two special
                    // states as 99.99 and 98.99 instead of 101 and 100.
                    if (track.text == "nieaktywna")
                        sekwencja += "99.99/";
                    else if (track.text == "zwolniona")
                        sekwencja += "98.99/";
                    else
                        sekwencja = sekwencja + track.text + "/";
                }
                else
                {
                    if (track.text == "nieaktywna")
                        sekwencja += "101/";
                    else if (track.text == "zwolniona")
                        sekwencja += "100/";
                    else
                        sekwencja = sekwencja + track.text + "/";
                }
                ile++;
            });

            // Framed like the other tab commands: STX, the text, "#", crc16, ETX.
            if (convertProtocol(Protocols.POSNET) == (string)Settings.Default["Id"])
            {
                String ustawienieVat = "vatset\t" + sekwencja;
                string crc_posnet = innova.crc16(ustawienieVat);
                ustawienieVat = "\u0002" + ustawienieVat + "#" + crc_posnet + "\u0003";
                mySerialPort.Write(ustawienieVat);
            }
            else
                innova.InnovaDF1Write("7$p" + sekwencja, mySerialPort, false);
        }

        /// <summary>
        /// Writes a single fixed InnovaDF1Write command.
        /// </summary>
        private void button7_Click(object sender, EventArgs e) //zamknij okres 
        {
            InnovaDF1 innova = new InnovaDF1();
            innova.InnovaDF1Write("0$e", mySerialPort, false);
        }

        /// <summary>
        /// Saved as the string "true" or "false", which sprawdzPorty checks on its next scan.
        /// </summary>
        private void autoPrinter_CheckedChanged(object sender, EventArgs e)
        {
            if (autoPrinter.Checked == true)
            {
                Settings.Default["AutoConnect"] = "true";
                Settings.Default.Save();
            }
            else
            {
                Settings.Default["AutoConnect"] = "false";
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Opens the help page through the shell's default handler.
        /// </summary>
        private void help_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.fiscal-help.example/drukarka_fiskalna.php");

        }
    }
}
