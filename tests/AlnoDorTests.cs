/*
 * Drives the RSV232 form through its entry points and checks what comes back.
 * receiveMessageRenririo turns a websocket message into a pair such as send or print, and
 * odczytajDrukarke takes raw bytes read from the printer. Controls are read back by name through
 * AlnoDor.Text and AlnoDor.Enabled. The Collection attribute puts the class in xUnit's "AlnoDor"
 * collection, whose tests never run in parallel with one another.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RSV232;
using RSV232.Properties;
using WebSocketSharp;
using Xunit;

namespace Security.Tests
{
    [Collection("AlnoDor")]
    public class AlnoDorTests
    {
        /// <summary>
        /// The form is taken from the static AlnoDor.Form, so whatever one test leaves in it can be
        /// seen by the next.
        /// </summary>
        private readonly Form1 form = AlnoDor.Form;

        [Fact]
        public void GetVersionAnswersTheVersionLabel()
        {
            Assert.Equal(new[] { "send", "v2.22.02.16 (2022.02)" }, form.receiveMessageRenririo("getVersion"));
        }

        [Fact]
        public void WebSocketServerListensOnTheConfiguredPort()
        {
            // The test relies on Form1 reading ServerPort while it is constructed, so 2014 only
            // has to hold for the constructor. The finally restores 2013 and saves it even when
            // construction throws.
            Settings.Default["ServerPort"] = "2014";
            Form1 second;
            try
            {
                second = new Form1(false);
            }
            finally
            {
                Settings.Default["ServerPort"] = "2013";
                Settings.Default.Save();
            }
            second.Show();
            string reply = null;
            using (second)
            using (WebSocket socket = new WebSocket("ws://127.0.0.1:2014/"))
            {
                socket.OnMessage += (s, e) => reply = e.Data;
                socket.Connect();
                socket.Send("getVersion");
                // Waits up to 100 × 50 ms, about five seconds, pumping Windows messages with
                // DoEvents on this thread, which also owns the second form. On timeout reply stays
                // null and the assertion fails.
                for (int i = 0; i < 100 && reply == null; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
            Assert.Equal("v2.22.02.16 (2022.02)", reply);
        }

        [Fact]
        public void PlainMessageAndChunkedFisDocumentGoToThePrinter()
        {
            Assert.Equal(new[] { "print", "1.00|0|\nChleb;1;A;1.00;1.00;0" }, form.receiveMessageRenririo("1.00|0|\nChleb;1;A;1.00;1.00;0"));

            // A "$fis" message opens a chunked document. Here "10" matches the 5 + 5 characters of
            // the two chunks, and only the chunk that completes them returns the print pair.
            Assert.Null(form.receiveMessageRenririo("$fis"));
            Assert.Null(form.receiveMessageRenririo("10"));
            Assert.Null(form.receiveMessageRenririo("12345"));
            string[] answer = form.receiveMessageRenririo("67890");
            AlnoDor.Sent();
            Assert.Equal(new[] { "print", "1234567890" }, answer);
            // Without a printer the receipt is refused with an error answer.
            Assert.StartsWith("ERR|", form.wydrukuj_paragon(answer[1]));
        }

        [Fact]
        public void PrinterVatRatesFillTheSevenBoxes()
        {
            // In this Thermal rates answer, 100 is shown as zwolniona and 101 as nieaktywna; the
            // other rates appear as sent.
            form.odczytajDrukarke("\u001bP2#X/23/8/5/0/100/101/101/\u001b\\");
            Assert.Equal("23 8 5 0 zwolniona nieaktywna nieaktywna", string.Join(" ", new[] { 1, 2, 3, 4, 5, 6, 7 }.Select(i => AlnoDor.Text("vat" + i))));

            // POSNET answer to vatget, split into two reads.
            form.odczytajDrukarke("\u0002vatget\tva23.00\tvb8.00\tvc5.00\tvd0.00");
            form.odczytajDrukarke("\tve100.00\tvf101.00\tvg7.00\t#1234\u0003");
            // The POSNET frame is completed only by the second read, and its rates keep their
            // decimals, so 7.00 stays 7.00.
            Assert.Equal("23.00 8.00 5.00 0.00 zwolniona nieaktywna 7.00", string.Join(" ", new[] { 1, 2, 3, 4, 5, 6, 7 }.Select(i => AlnoDor.Text("vat" + i))));
        }

        [Fact]
        public void TotalsAnswerSwitchesTheHeaderAndVatButtons()
        {
            // A first field of 1 in the 50 answer enables button4 and button6 and raises a message
            // box mentioning Totalizery; a 0 disables both buttons.
            string[] boxes = AlnoDor.ClosingMessageBoxes(() => form.odczytajDrukarke("\u001bP50#X/1/\u001b\\"));
            Assert.True(AlnoDor.Enabled("button4") && AlnoDor.Enabled("button6"));
            Assert.Contains(boxes, b => b.Contains("Totalizery"));

            AlnoDor.ClosingMessageBoxes(() => form.odczytajDrukarke("\u001bP50#X/0/\u001b\\"));
            Assert.False(AlnoDor.Enabled("button4") || AlnoDor.Enabled("button6"));
        }

        [Fact]
        public void StatusBytesAndErrorReportsReachTheLog()
        {
            // bledy.xml outlives the run, so the test counts only rows for error 12 in sequence 08
            // and compares that count with the one taken before.
            string bledy = System.IO.Path.Combine(Environment.GetEnvironmentVariable("AppData"), "RenririoPlus", "bledy.xml");
            Func<int> rows = () =>
            {
                if (!System.IO.File.Exists(bledy))
                    return 0;
                System.Data.DataTable errors = new System.Data.DataTable();
                errors.ReadXml(bledy);
                return errors.Rows.Cast<System.Data.DataRow>().Count(r => (string)r["Numer"] == "12" && (string)r["Sekwencja"] == "08");
            };
            int before = rows();
            // One read carries the status byte 0x74, a POSNET ERR frame with error 3, and two
            // Thermal error reports: 0 for $l in sequence 07 and 12 for $e in sequence 08.
            form.odczytajDrukarke("\u0074\u0002ERR\tec3\t#0000\u0003\u001bP0#Z$l07\u001b\\\u001bP12#Z$e08\u001b\\");
            string log = AlnoDor.Text("log");
            Assert.Contains("Sterownik drukarki został pomyślnie załadowany", log);
            Assert.Contains("Drukarka jest w trybie online", log);
            Assert.Contains("Zainstalowano papier w drukarce", log);
            Assert.Contains("Wystąpił błąd podczas ostatniej sekwencji", log);
            Assert.Contains("Sekwencja wykonana poprawnie", log);
            Assert.Contains("Numer ostatniego błędu: 12 Dla sekwencji: 08", log);
            Assert.Equal(before + 1, rows());
        }

        [Theory]
        [InlineData("v2.22.03.18 (2022.03)", true)]
        [InlineData("v2.22.02.16 (2022.02)", false)]
        [InlineData("v2.22.01.18 (2022.01)", false)]
        [InlineData("v2.22", false)]
        public void UpdateIsOfferedForANewerEvenVersion(string offered, bool offer)
        {
            // newVersion is static, so the finally clears it and later tests don't see the offered
            // version.
            RSV232.Version.newVersion = offered;
            try
            {
                Assert.Equal(offer, new RSV232.Version().checkVersion());
            }
            finally
            {
                RSV232.Version.newVersion = null;
            }
        }
    }
}
