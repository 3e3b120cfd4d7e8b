/*
 * Exercises praceProgram's JPK path. CreateJPK runs against a JPK file, a gateway certificate and
 * a signing certificate prepared in the temp folder and the store, and the InitUpload.xml it
 * writes is then checked against them. Other tests verify the XAdES signature, the three
 * InitUpload templates and posting to a local HTTP listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using SelvaVo;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these never race over the
    /// certificate store or the temp files.
    /// </summary>
    [Collection("AlnoDor")]
    public class SelvaVoTests
    {
        [Fact]
        public void CreateJpkFillsTheInitUploadFromTheJpkAndItsEncryptedFile()
        {
            string tmp = Path.GetTempPath();
            X509Certificate2 cert = TestCertificate.Create();
            // The gateway's public certificate, and the signing certificate with its key in the store.
            File.WriteAllBytes("3af5843ae11db6d94edf0ea502b5cd1a.pem", cert.Export(X509ContentType.Cert));
            X509Store store = new X509Store();
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            // WaitForExit makes sure certmgr has finished importing podpis.pfx into the My store
            // before CreateJPK runs.
            Process.Start("certmgr", "-importKey -c -p test My podpis.pfx").WaitForExit();
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("AppData"), "RenririoPlus"));
            // Each of the three Polish letters in Podmiot1 takes two bytes in UTF-8, so the file
            // is three bytes longer than its character count. The first ContentLength check fails
            // unless the byte size is what gets written.
            File.WriteAllText(tmp + "jpk.xml", "<tns:JPK xmlns:tns=\"http://crd.gov.pl/wzor/2021/12/27/11148/\"><tns:Naglowek><tns:KodFormularza kodSystemowy=\"JPK_V7M (2)\" wersjaSchemy=\"1-0E\">JPK_VAT</tns:KodFormularza></tns:Naglowek><tns:Podmiot1>Sklep Żółty</tns:Podmiot1></tns:JPK>");
            File.WriteAllText(tmp + "certyfikatyAll.txt", "True");
            // Deleting any stale InitUpload.xml means the Load below reads only what this run
            // wrote; File.Delete ignores a missing file.
            File.Delete(tmp + "InitUpload.xml");
            try
            {
                AlnoDor.ClosingMessageBoxes(() => praceProgram.CreateJPK("7mj"), DialogResult.OK, "Test podpisu");
            }
            finally
            {
                store.Remove(cert);
                store.Close();
            }

            XmlDocument initUpload = new XmlDocument();
            initUpload.Load(tmp + "InitUpload.xml");
            // ContentLength is read by position: the first must be the plain jpk.xml size and the
            // second the encrypted jpk.xml.zip.aes size.
            XmlNodeList lengths = initUpload.GetElementsByTagName("ContentLength");
            Assert.Equal(new FileInfo(tmp + "jpk.xml").Length.ToString(), lengths[0].InnerText);
            Assert.Equal(new FileInfo(tmp + "jpk.xml.zip.aes").Length.ToString(), lengths[1].InnerText);
            Assert.Equal("JPK_V7M (2)", initUpload.GetElementsByTagName("FormCode")[0].Attributes["systemCode"].Value);
        }

        [Fact]
        public void XadesSignatureOfInitUploadVerifies()
        {
            // Whitespace is kept on both loads so the signed text stays unchanged between signing
            // and checking.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load("V7MInitUploadPatern.xml");
            string signed = praceProgram.SignXmlWithCertificateXADES(doc, TestCertificate.Create());

            XmlDocument received = new XmlDocument { PreserveWhitespace = true };
            received.LoadXml(signed);
            SignedXml check = new SignedXml(received);
            check.LoadXml((XmlElement)received.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(check.CheckSignature());
            Assert.Equal(2, check.SignedInfo.References.Count);
            Assert.Equal("#signId", received.GetElementsByTagName("QualifyingProperties", "http://uri.etsi.org/01903/v1.3.2#")[0].Attributes["Target"].Value);

            // check was built over received, so the next CheckSignature sees this edit, showing
            // that EncryptionKey is covered by a signed reference.
            received.GetElementsByTagName("EncryptionKey")[0].InnerText = "zmieniony";
            Assert.False(check.CheckSignature());
        }

        [Theory]
        [InlineData("InitUploadPatern.xml")]
        [InlineData("V7MInitUploadPatern.xml")]
        [InlineData("V7KInitUploadPatern.xml")]
        public void TemplatesHoldWhatCreateJpkFills(string template)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(template);
            // HashValue is indexed by position, so a template with MD5 before SHA-256 fails here
            // even though both elements exist.
            Assert.Single(doc.GetElementsByTagName("EncryptionKey"));
            Assert.Equal("SHA-256", ((XmlElement)doc.GetElementsByTagName("HashValue")[0]).GetAttribute("algorithm"));
            Assert.Equal("MD5", ((XmlElement)doc.GetElementsByTagName("HashValue")[1]).GetAttribute("algorithm"));
            Assert.Single(doc.GetElementsByTagName("IV"));
            Assert.Equal(2, doc.GetElementsByTagName("ContentLength").Count);
            Assert.Equal(2, doc.GetElementsByTagName("FormCode")[0].Attributes.Count);
        }

        [Theory]
        [InlineData(200, "{\"ReferenceNumber\":\"abc\"}")]
        [InlineData(400, "{\"Code\":120,\"Message\":\"Błąd\"}")]
        public async Task PostXmlData2ReturnsTheGatewayAnswerOrItsErrorBody(int status, string answer)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18443/");
            listener.Start();
            string posted = null;
            // GetContext blocks until PostXMLData2 connects, and posted is read only after the
            // task is awaited.
            Task server = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                posted = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            try
            {
                // Both statuses expect the body back unchanged, so a 400 answer must be returned
                // as text rather than thrown. The ż checks that the payload's encoding survives
                // the round trip.
                Assert.Equal(answer, praceProgram.PostXMLData2("http://127.0.0.1:18443/api/Storage/InitUploadSigned", "<InitUpload>ż</InitUpload>"));
                await server;
                Assert.Equal("<InitUpload>ż</InitUpload>", posted);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
