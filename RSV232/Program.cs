/*
 * Starts the program as a single instance and opens Form1, hidden in the tray when the first
 * argument asks for it. A named mutex guards the instance and, under Mono, a byte lock on a temp
 * file is also required. Version holds the current release strings, and checkVersion fills its
 * static url and newVersion fields from a remote XML file, then decides whether to report an
 * update.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Xml;
using System.Threading;

namespace RSV232
{
    public class Track
    {
        public string text
        {
            get;
            set;
        }
        public string rodzaj
        {
            get;
            set;
        }
        public string vat
        {
            get;
            set;
        }
        public bool isPrinter
        {
            get;
            set;
        }
    }
    static class Program
    {
        /// <summary>
        /// Kept in a static field so the stream, and with it the byte lock, stays open for as long
        /// as the process runs.
        /// </summary>
        static FileStream blokada;

        /// <summary>
        /// Under Mono a named mutex is seen only inside its own process, so a lock on a file in
        /// the temp folder tells a second process that AlnoDor is already running.
        /// </summary>
        static bool zablokujInstancje()
        {
            try
            {
                blokada = new FileStream(Path.Combine(Path.GetTempPath(), "AlnoDor.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                // Locking byte 0 works even on an empty file; if another process holds it, Lock
                // throws IOException and the catch returns false.
                blokada.Lock(0, 1);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Punkt wejścia dla głównej aplikacji.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool isNew;
            // isNew comes back false when a mutex with this name already exists.
            Mutex mutex = new System.Threading.Mutex(true, "AlnoDor", out isNew);
            // The Mono.Runtime type exists only under Mono, so the file lock is added there alone.
            if (isNew && Type.GetType("Mono.Runtime") != null)
                isNew = zablokujInstancje();

            if (!isNew)
            {
                MessageBox.Show("AlnoDor jest już uruchomiony na tym komputerze.", "AlnoDor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            else
            {
                bool ifTray;

                // Only the first argument is checked, and only the exact text "/t" (the autostart
                // entry) starts the program hidden in the tray.
                if(args.Length != 0)
                {
                    if (args[0] == "/t")
                        ifTray = true;

                    else
                        ifTray = false;
                }

                else
                {
                    ifTray = false;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1(ifTray));
                // Keeps the mutex referenced until Application.Run returns, so collection cannot
                // release it while the form is open.
                GC.KeepAlive(mutex);
            }
        }
    }
    class Version
    {
        public static string url = "";
        /// <summary>
        /// Stays null until checkVersion reads a version element; being static, a value from an
        /// earlier call persists.
        /// </summary>
        public static string newVersion = null;
        public static string curVersion = "v2.22.02.16 (2022.02)";
        public static string curVersionPolcard = "1.19.11.21";
        public static string date = "2019-10-08";
        public static string name = "Renririo";
        public static string protocolTerminal = "0046010";

        public bool checkVersion() 
        {
            // Times out after 3 seconds, and any failure is printed to the console and does not
            // stop the method.
            string versionUrl = "https://demo.vendor.example/splusversion.xml";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(versionUrl);
            request.Timeout = 3000;
            HttpWebResponse response = null;
            XmlTextReader reader = null;

            try
            {
                response = (HttpWebResponse)request.GetResponse();
                reader = new XmlTextReader(response.GetResponseStream());
                reader.MoveToContent();

                string elementName = "";
                // Only a root named systimp is read; the last opened element's name decides which
                // field the next text node fills.
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "systimp"))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                            elementName = reader.Name;
                        else
                        {
                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
                            {
                                switch (elementName)
                                {
                                    case "version":
                                        {
                                            newVersion = reader.Value;
                                            break;
                                        }

                                    case "url":
                                        {
                                            url = reader.Value;
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            finally
            {
                if (reader != null)
                    reader.Close();
            }

            // Without a version of at least 11 characters there is nothing to compare, so no
            // update is reported.
            if (string.IsNullOrEmpty(newVersion) || newVersion.Length < 11)
                return false;

            string wersja = newVersion.Substring(0, 11);

            if (curVersion.CompareTo(newVersion) < 0)
            {

                // An even last digit reports the update at once; a non-digit there makes int.Parse
                // throw out of the method.
                if (((int.Parse(wersja.Substring(wersja.Length - 1)) % 2) == 0))        
                        return true;

                else
                {
                    DateTime date = DateTime.Now;
                    // Maps DayOfWeek (Sunday 0) to Monday 0 through Sunday 6, for example Friday 5
                    // becomes (5+6)%7 = 4, so cases 4 to 6 are Friday to Sunday.
                    int day = ((int)date.DayOfWeek + 6) % 7;

                    switch (day)
                    {
                        case 4:
                        case 5:
                        case 6:
                            return false;


                        default:
                            {
                                Random rnd = new Random();
                                // Next(1, 11) yields 1 to 10, so from Monday to Thursday an
                                // odd-digit update is reported on about one call in ten.
                                int los = rnd.Next(1, 11);
                                if (los != 1)
                                    return false;

                                else
                                    return true;

                            }
                    }

                
                }
            }
            else
            return false;


        }
    }
    
}
