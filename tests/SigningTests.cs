/*
 * Drives Form1 through receiveMessageRenririo, a three-message exchange of a kind code, a length
 * and a document, and checks the two-element answers it returns. The tests cover signing a
 * declaration, the old external-signer mode, a certificate without its key, and the blob upload
 * followed by FinishUpload. Form checkboxes a test changes are restored in finally, since every
 * test shares AlnoDor.Form.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json.Linq;
using RSV232;
using Xunit;

namespace Security.Tests
{
    [Collection("AlnoDor")]
    public class SigningTests
    {
        private readonly Form1 form = AlnoDor.Form;

        [Fact]
        public void DeclarationSignatureVerifies()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Deklaracja xmlns=\"http://crd.gov.pl/wzor\"><Podmiot>Sklep Żółty</Podmiot></Deklaracja>");
            string signed = form.SignXmlWithCertificate(doc, TestCertificate.Create(), "$s");

            XmlDocument received = new XmlDocument { PreserveWhitespace = true };
            received.LoadXml(signed);
            SignedXml check = new SignedXml(received);
            check.LoadXml((XmlElement)received.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(check.CheckSignature());
            // Changing the first child's text after signing must make the same check fail.
            received.DocumentElement.FirstChild.InnerText = "Sklep Zielony";
            Assert.False(check.CheckSignature());
        }

        [Fact]
        public void JpkWithTheCertificateDialogCancelledAnswersExit()
        {
            string[] answer = null;
            AlnoDor.ClosingMessageBoxes(() =>
            {
                form.receiveMessageRenririo("$7mj");
                form.receiveMessageRenririo("9");
                // Substring keeps the first nine characters, "<jpk></jp", matching the length 9
                // sent before it; the answer comes from this third message.
                answer = form.receiveMessageRenririo("<jpk></jpk>".Substring(0, 9));
            });
            AlnoDor.Sent();
            Assert.Equal(new[] { "send", "Exit" }, answer);
        }

        /// <summary>
        /// Sends the kind, then the document length, then the document, and returns the answer of
        /// the last call. Length counts UTF-16 characters, so "Żółty" adds 5 whatever its byte
        /// size.
        /// </summary>
        private string[] Send(string kind, string document)
        {
            form.receiveMessageRenririo(kind);
            form.receiveMessageRenririo(document.Length.ToString());
            string[] answer = form.receiveMessageRenririo(document);
            AlnoDor.Sent();
            return answer;
        }

        // An external signer of the old mode: a script in the working folder.
        private static void Signer(string name, string script)
        {
            // The shebang and chmod let the script run under its .exe name, and WaitForExit makes
            // it executable before the test goes on.
            File.WriteAllText(name, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x " + name).WaitForExit();
        }

        [Fact]
        public void OldSignModeAnswersWhenTheSignerIsMissingFailsOrLeavesNoFile()
        {
            // Unchecking checkboxSignMode selects the old mode, in which external signer programs
            // are run.
            CheckBox newMode = (CheckBox)form.Controls.Find("checkboxSignMode", true)[0];
            newMode.Checked = false;
            string zus = "<KEDU xmlns=\"http://www.zus.pl/2011/KEDU_5\"><ZUSDRA>Żółty</ZUSDRA></KEDU>";
            try
            {
                // No signer script exists yet, so the ZUS document must come back with an ERR|
                // answer; the next call sends text that is not XML as $j.
                Assert.StartsWith("ERR|", Send("$z", zus)[1]);
                Assert.StartsWith("ERR|", Send("$j", "to nie jest XML")[1]);

                // The earlier output file is deleted, so a signer that only prints 0 leaves no
                // zussigned.txt, and the form must answer Cancel.
                File.Delete(Path.GetTempPath() + "zussigned.txt");
                Signer("RenririoPodpisywanieZUS.exe", "echo 0");
                Assert.Equal(new[] { "send", "Cancel" }, Send("$z", zus));

                // This signer writes ERR into doksigned.txt and still prints 0, so a file exists
                // but holds a failure, which must also give Cancel.
                Signer("RenririoPodpisywanieDokumentow.exe", "printf ERR > '" + Path.GetTempPath() + "doksigned.txt'; echo 0");
                Assert.Equal(new[] { "send", "Cancel" }, Send("$d", "pdf;JVBERi0xLjQ="));
            }
            finally
            {
                newMode.Checked = true;
                File.Delete("RenririoPodpisywanieZUS.exe");
                File.Delete("RenririoPodpisywanieDokumentow.exe");
            }
        }

        [Fact]
        public void DocumentSignedWithACertificateWithoutItsKeyAnswersCancel()
        {
            // A .cer file holds only the certificate, so the store gets it without a private key
            // to sign with.
            X509Certificate2 cert = new X509Certificate2("bezklucza.cer");
            File.WriteAllBytes("PRODUKCJA3802d1e094e5d51c35e745f9a559eb5d.pem", TestCertificate.Create().Export(X509ContentType.Cert));
            X509Store store = new X509Store();
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            CheckBox all = (CheckBox)form.Controls.Find("checkboxCertyfikaty", true)[0];
            all.Checked = true;
            string[] answer = null;
            try
            {
                AlnoDor.ClosingMessageBoxes(() => answer = Send("$d", "pdf;JVBERi0xLjQ="), DialogResult.OK, "Bez klucza");
            }
            finally
            {
                all.Checked = false;
                store.Remove(cert);
                store.Close();
            }
            // The assertion runs after cleanup, so a failure still leaves the store and checkbox
            // as they were.
            Assert.Equal(new[] { "send", "Cancel" }, answer);
        }

        [Fact]
        public async Task BlobIsPutAndFinishUploadNamesIt()
        {
            // sendBlob gets only the file name, and the asserted PUT body is the text written here
            // in the temp folder.
            File.WriteAllText(Path.GetTempPath() + "jpk.xml.zip.aes", "zaszyfrowane");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18444/");
            listener.Start();
            string[] seen = new string[4];
            Task server = Task.Run(() =>
            {
                // The PUT must arrive first because sendBlob is called before PostFinishUpload. It
                // gets a 201 before the second request is taken.
                HttpListenerContext put = listener.GetContext();
                seen[0] = put.Request.HttpMethod + " " + put.Request.Headers["x-ms-blob-type"];
                seen[1] = new StreamReader(put.Request.InputStream).ReadToEnd();
                put.Response.StatusCode = 201;
                put.Response.Close();
                HttpListenerContext finish = listener.GetContext();
                seen[2] = new StreamReader(finish.Request.InputStream).ReadToEnd();
                byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"Message\":\"ok\"}");
                finish.Response.OutputStream.Write(body, 0, body.Length);
                finish.Response.Close();
            });
            try
            {
                form.sendBlob("http://127.0.0.1:18444/blob/b1", "jpk.xml.zip.aes", "BlockBlob");
                Assert.Equal("{\"Message\":\"ok\"}", form.PostFinishUpload("http://127.0.0.1:18444/api/Storage/FinishUpload", "ref1", "b1"));
                await server;
            }
            finally
            {
                listener.Close();
            }
            Assert.Equal("PUT BlockBlob", seen[0]);
            Assert.Equal("zaszyfrowane", seen[1]);
            JObject finishUpload = JObject.Parse(seen[2]);
            Assert.Equal("ref1", (string)finishUpload["ReferenceNumber"]);
            Assert.Equal("b1", (string)finishUpload["AzureBlobNameList"][0]);
        }
    }
}
