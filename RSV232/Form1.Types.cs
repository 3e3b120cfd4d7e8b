/*
 * Declares shared pieces of the Form1 form: a static TcpClient, two delegate types that take one
 * string, a name/value Item, a Protocols enum with fixed numbers, a hex digit table and a
 * cross-domain policy reply. JsonMessege bundles a source, a socket key and a content string, all
 * set by its one constructor.
 */
using System.Linq;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Microsoft.Xades;
using Microsoft.Xades.Xml;
using System.Xml.XPath;
using Ionic.Zip;
using System.Security.Principal;
using System.Security.AccessControl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace RSV232
{
    public partial class Form1 : Form
    {
        public static TcpClient socketServer = null;
        private delegate void SetTextCallback(string text);
        private delegate void SetTextDeleg(string data);
        private class Item
        {
            public string Name;
            public string Value;
            public Item(string name, string value)
            {
                Name = name; Value = value;
            }
            /// <summary>
            /// Only Name is returned, so wherever an Item is turned into text its Value stays
            /// hidden.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }
        /// <summary>
        /// The numbers are explicit and have gaps (there is no 4), so any int cast to this enum
        /// must use exactly these values.
        /// </summary>
        public enum Protocols
        {
            POSNET = 3,
            EPSON = 5,
            NOVITUS_BONO = 6,
            NOVITUS = 7,
            ELAZAB_MERA = 8,
            ELAZAB_ZETA = 9,
            POSPAY = 10

        };
        /// <summary>
        /// A character's index equals its digit value, for example 'A' sits at index 10.
        /// </summary>
        static readonly string mHexDigits = "0123456789ABCDEF";
        private string version;
        /// <summary>
        /// Allows access from any domain to any port, and the trailing "\0" adds a null character
        /// after the XML.
        /// </summary>
        static string response = "<?xml version=\"1.0\"?><cross-domain-policy><allow-access-from domain=\"*\" to-ports=\"*\" /></cross-domain-policy>\0";

    }
    public class websocket { }

    public class JsonMessege
    {
        public string source;
        public string socketKey;
        public string content;

        public JsonMessege(string sourceX, string socketKeyX, string messageX)
        {
            source = sourceX;
            socketKey = socketKeyX;
            content = messageX;
        }
    }
}
