using System.IO;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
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
                answer = form.receiveMessageRenririo("<jpk></jpk>".Substring(0, 9));
            });
            AlnoDor.Sent();
            Assert.Equal(new[] { "send", "Exit" }, answer);
        }

        [Fact]
        public async Task BlobIsPutAndFinishUploadNamesIt()
        {
            File.WriteAllText(Path.GetTempPath() + "jpk.xml.zip.aes", "zaszyfrowane");
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18444/");
            listener.Start();
            string[] seen = new string[4];
            Task server = Task.Run(() =>
            {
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
