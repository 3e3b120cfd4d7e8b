/*
 * Checks that Form1 answers a $t payment with ERR while nothing listens on loopback port 7000, and
 * with a terminal transaction once a session is open there, which SendToTerminal then delivers as
 * one line.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RSV232;
using Xunit;

namespace Security.Tests
{
    [Collection("AlnoDor")]
    public class TerminalTests
    {
        private readonly Form1 form = AlnoDor.Form;

        private string[] Pay(string amount)
        {
            form.receiveMessageRenririo("$t");
            form.receiveMessageRenririo(amount.Length.ToString());
            string[] answer = form.receiveMessageRenririo(amount);
            AlnoDor.Sent();
            return answer;
        }

        [Fact]
        public void PaymentWaitsForTheTerminalSessionAndSendsTheTransaction()
        {
            Assert.Equal(new[] { "send", "ERR" }, Pay("12.50"));

            TcpListener terminal = new TcpListener(IPAddress.Loopback, 7000);
            terminal.Start();
            string received = null;
            Thread session = new Thread(() =>
            {
                TcpClient client = terminal.AcceptTcpClient();
                StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                // The thread sends the session line and then waits for one line back, which must
                // equal the transaction the form returned.
                writer.WriteLine("|0046010|SESJA|");
                received = new StreamReader(client.GetStream()).ReadLine();
            }) { IsBackground = true };
            session.Start();
            try
            {
                string[] answer = Pay("12.50");
                Assert.Equal(new[] { "terminal", "|2811111|00|000|12.50|||||||||" }, answer);
                form.SendToTerminal(answer[1]);
                // The five-second timeout keeps a missing line from hanging the test, and a
                // background thread cannot keep the process alive.
                Assert.True(session.Join(5000));
                Assert.Equal(answer[1], received);
            }
            finally
            {
                terminal.Stop();
            }
        }
    }
}
