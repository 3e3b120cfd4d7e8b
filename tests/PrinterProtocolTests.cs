/*
 * Checks InnovaDF1's framing and MazoviaEncoding directly, with no form or printer involved. It
 * covers the POSNET CRC, the Thermal checksum and character mapping, whole receipts in both
 * protocols, and Polish letters sent both ways.
 */
using System.Linq;
using System.Text;
using RSV232;
using Xunit;

namespace Security.Tests
{
    public class PrinterProtocolTests
    {
        private readonly InnovaDF1 innova = new InnovaDF1();

        private static string Text(byte[] frame)
        {
            return new MazoviaEncoding().GetString(frame);
        }

        [Fact]
        public void PosnetCrcIsCcittOverTheCommandBytes()
        {
            // 31C3 is the CCITT (XMODEM) CRC-16 of "123456789". The string overload hashes the
            // Mazovia bytes, as the next assert shows.
            Assert.Equal("31C3", innova.crc16("123456789"));
            Assert.Equal(innova.crc16(new MazoviaEncoding().GetBytes("hdrset\ttxŁódź\t")), innova.crc16("hdrset\ttxŁódź\t"));
            Assert.Equal("\u0002trend\tto1\t#" + innova.crc16("trend\tto1\t") + "\u0003", Text(innova.ramkaPosnet("trend\tto1\t")));
        }

        [Fact]
        public void ThermalFrameCarriesTheXorChecksumAndMazoviaWhenAsked()
        {
            Assert.Equal("\u001bP0$h83\u001b\\", Encoding.ASCII.GetString(innova.ramkaThermal("0$h", false)));
            byte[] header = innova.ramkaThermal("0$fŻółw", true);
            // Skip(5) passes ESC, P and "0$f"; Ż, ó and ł then become the Mazovia bytes A1, A2 and
            // 92. Without Mazovia, Ż turns into "?".
            Assert.Equal(new byte[] { 0xA1, 0xA2, 0x92 }, header.Skip(5).Take(3).ToArray());
            Assert.Equal("?", Encoding.ASCII.GetString(innova.ramkaThermal("0$fŻ", false), 5, 1));
        }

        [Fact]
        public void ReceiptFramesForPosnetAndThermal()
        {
            string[] positions = { "Chleb;1;A;4.50;4.50;0", "Mleko;2;B;3,20;6.00;0.40" };
            // POSNET amounts are in grosze (4.50 → pr450, 10.50 → to1050, 0.40 → rd40), and rates
            // A and B become vt0 and vt1. The Substring drops STX and the trailing #, four CRC
            // digits and ETX. The Thermal strip drops ESC P at the front and the checksum with ESC
            // \ at the end.
            Assert.Equal(new[] { "trinit\tbm0\t", "trline\tnaChleb\tvt0\tpr450\til1\twa450\t", "trline\tnaMleko\tvt1\tpr320\til2\twa600\trd40\t", "trend\tto1050\tfp0\tre2000\t" },
                innova.ramkiParagonu("POSNET", "0", "0", "10.50|20.00|", positions).Select(f => Text(f).Substring(1, Text(f).Length - 7)));
            Assert.Equal(new[] { "0$h", "1$lChleb\r1\rA/4.50/4.50/", "2$lMleko\r2\rB/3,20/6.00/0.40/", "1;0$e0\r0\r20.00/10.50/" },
                innova.ramkiParagonu("NOVITUS", "0", "0", "10.50|20.00|", positions).Select(f => Text(f).Substring(2, Text(f).Length - 6)));
        }

        [Fact]
        public void MazoviaCarriesPolishLettersBothWays()
        {
            MazoviaEncoding mazovia = new MazoviaEncoding();
            byte[] bytes = mazovia.GetBytes("Zażółć gęślą jaźń ĄĆĘŁŃÓŚŹŻ");
            Assert.Equal(new byte[] { 0x5A, 0x61, 0xA7, 0xA2, 0x92, 0x8D }, bytes.Take(6).ToArray());
            Assert.Equal("Zażółć gęślą jaźń ĄĆĘŁŃÓŚŹŻ", mazovia.GetString(bytes));
            // € has no Mazovia byte, so it is sent as "?" and read back as "?".
            Assert.Equal("?", mazovia.GetString(mazovia.GetBytes("€")));
        }
    }
}
