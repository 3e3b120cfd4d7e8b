/*
 * Builds and submits a signed upload-initialization request for an XML file that is already in the
 * temp folder, then writes the server's reply to a temp file. Main picks a template variant from
 * its first argument and calls CreateJPK. CreateJPK hashes jpk.xml, zips it, and AES-encrypts the
 * zip with a fresh key and IV. It wraps that key with the RSA public key of a certificate loaded
 * from a .pem file and fills a template with the hashes, lengths, key and IV. The user then picks
 * a signing certificate, SignXmlWithCertificateXADES adds an enveloped XAdES signature, and
 * PostXMLData2 posts the result. Every step reads or writes fixed file names in the temp folder,
 * so each depends on files written by the steps before it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.IO;
using System.Security.Cryptography;
using Ionic.Zip;
using System.Net;
using System.Windows.Forms;
using Microsoft.Xades;
using System.Text;

namespace SelvaVo
{
    class Program
    {
        /// <summary>
        /// Returns 0 once the reply is written and 1 on any exception. When CreateJPK returns null
        /// (no certificate chosen or an internal error), GetByteCount throws on the null string, so
        /// Main prints the message and returns 1.
        /// </summary>
        static int Main(string[] args)
        {

            try
            {

                string jpk_v7;
                if (args.Length > 0)
                {
                    // Only the exact, case-sensitive values "7mj" and "7kj" select a variant. Any
                    // other argument, or none, leaves the empty string, which selects the default
                    // template.
                    if (args[0] == "7mj")
                        jpk_v7 = "7mj";
                    else if (args[0] == "7kj")
                        jpk_v7 = "7kj";
                    else
                        jpk_v7 = "";
                }
                else
                {
                    jpk_v7 = "";
                }

                string text = CreateJPK(jpk_v7);

                string path = System.IO.Path.GetTempPath();
                int byteCount = UTF8Encoding.UTF8.GetByteCount(text);

                // File.Create overwrites any earlier odp.txt.
                FileStream fs = System.IO.File.Create(path + "odp.txt");

                // GetBytes does not emit the preamble even when the encoding is constructed with
                // true, so data's length equals byteCount and the file holds no BOM.
                byte[] data = new UTF8Encoding(true).GetBytes(text);

                fs.Write(data, 0, byteCount);
                fs.Close();

                return 0;
            }
            catch (Exception)
            {
                Console.WriteLine("Wystąpił błąd, skontaktuj się z obsługą techniczną Renririo");
                return 1;
            }
        }
        /// <summary>
        /// Appends one line to log.txt in the current working directory, not the temp folder. Each
        /// call opens and closes the file.
        /// </summary>
        public static void AddLogDoPliku(string data, string text)
        {
            using (StreamWriter w = File.AppendText("log.txt"))
            {
                w.WriteLine(data + " " + text);
            }
        }
        /// <summary>
        /// Returns the server's reply, a fixed error text when posting fails, or null when no
        /// certificate is chosen or any earlier step throws.
        /// </summary>
        public static string CreateJPK(string jpk_v7)
        {

            try
            {
                string path = System.IO.Path.GetTempPath();
                // The 256-bit key and 128-bit IV are random on each call. Both must stay on this
                // provider object because it later creates the encryptor, and its Key is also the
                // value that gets RSA-wrapped.
                AesCryptoServiceProvider aesprov = new AesCryptoServiceProvider();
                aesprov.KeySize = 256;
                aesprov.BlockSize = 128;
                aesprov.Mode = CipherMode.CBC;
                aesprov.Padding = PaddingMode.PKCS7;
                aesprov.GenerateIV();
                string IV_BASE_64 = Convert.ToBase64String(aesprov.IV);
                aesprov.GenerateKey();

                FileStream fsOut;
                CryptoStream cs;
                FileStream fsInput;

                SHA256 sha256 = SHA256.Create();
                byte[] jpkHash;
                FileStream stream = System.IO.File.Open(path + "jpk.xml", FileMode.Open);
                stream.Position = 0;
                // The SHA-256 hash and the length cover the plain jpk.xml and later fill the first
                // HashValue and ContentLength elements.
                jpkHash = sha256.ComputeHash(stream);
                long dlugosc = stream.Length;
                stream.Close();

                byte[] encryptedKey;

                // This certificate from the working directory only supplies the public key that
                // wraps the AES key. It is not used for signing.
                X509Certificate2 certificate = new X509Certificate2("3af5843ae11db6d94edf0ea502b5cd1a.pem");
                X509Certificate2 selectedCert = null;

                X509Store store = new X509Store();
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection col = store.Certificates;
                // Passing true as the last argument keeps only certificates that pass chain
                // validation. The two searches are merged into one candidate list.
                X509Certificate2Collection fillteredCerts = col.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.NonRepudiation, true);
                X509Certificate2Collection fillteredCerts1 = col.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true);

                X509Certificate2Collection sumaCerts = new X509Certificate2Collection();
                sumaCerts.AddRange(fillteredCerts);
                sumaCerts.AddRange(fillteredCerts1);
                // If the marker file contains exactly "True", every certificate in the store is
                // offered, including ones that fail validation. The file is deleted whatever it
                // contains, so the override lasts for one run.
                if (File.Exists(path + "certyfikatyAll.txt"))
                {
                    if (File.ReadAllText(path + "certyfikatyAll.txt") == "True")
                    {
                        sumaCerts = col;
                    }
                    File.Delete(path + "certyfikatyAll.txt");
                }

                // The form is shown, raised and then shrunk to zero size so its handle can act as
                // a foreground owner for the selection dialog.
                Form1 yourForm;
                yourForm = new Form1();
                yourForm.WindowState = FormWindowState.Normal;
                yourForm.Show();
                yourForm.TopMost = true;
                yourForm.Activate();
                yourForm.BringToFront();
                yourForm.TopMost = false;
                yourForm.Activate();
                yourForm.BringToFront();
                yourForm.Show();
                yourForm.Refresh();
                yourForm.FormBorderStyle = FormBorderStyle.None;

                yourForm.Size = new System.Drawing.Size(0, 0);
                // SingleSelection allows at most one certificate, and cancelling returns an empty
                // collection.
                X509Certificate2Collection selectedCerts = X509Certificate2UI.SelectFromCollection(sumaCerts, "Proszę wybrać certyfikat do podpisu:", "", X509SelectionFlag.SingleSelection, yourForm.Handle);

                if (selectedCerts.Count > 0)
                {
                    selectedCert = selectedCerts[0];
                }

                else
                {
                    store.Close();
                }

                store.Close();

                // Returning here happens before the key is wrapped or any output file is written.
                if (selectedCert == null)
                    return null;

                // The cast succeeds only for an RSA key exposed as a CryptoServiceProvider.
                // Passing false to Encrypt selects PKCS#1 v1.5 padding.
                RSACryptoServiceProvider publicKeyEnc = (RSACryptoServiceProvider)certificate.PublicKey.Key;
                encryptedKey = publicKeyEnc.Encrypt(aesprov.Key, false);
                string encodedKey = Convert.ToBase64String(encryptedKey);

                using (FileStream src = new FileStream(path + "jpk.xml", FileMode.Open, FileAccess.Read))
                using (FileStream dest = new FileStream(path + "jpk.xml.zip", FileMode.Create, FileAccess.Write))
                using (ZipOutputStream zipStream = new ZipOutputStream(dest))
                {
                    zipStream.CompressionMethod = CompressionMethod.Deflate;
                    zipStream.EnableZip64 = Zip64Option.AsNecessary;
                    // GetFileName strips the folder, so the archive entry is named just jpk.xml.
                    zipStream.PutNextEntry(Path.GetFileName(path + "jpk.xml"));
                    src.CopyTo(zipStream);
                }

                 // The output is the AES-CBC ciphertext of the zip with PKCS7 padding, so its
                 // length is the next multiple of 16. For example, a 1000-byte zip becomes 1008
                 // bytes.
                 fsOut = new FileStream(path + "jpk.xml.zip.aes", FileMode.Create);

                 cs = new CryptoStream(fsOut,
                                                      aesprov.CreateEncryptor(), CryptoStreamMode.Write);

                 fsInput = new FileStream(path + "jpk.xml.zip", FileMode.Open);

                int data;
                while ((data = fsInput.ReadByte()) != -1)
                    cs.WriteByte((byte)data);

                fsInput.Close();
                // Closing the CryptoStream writes the final padded block. It must run before the
                // file is hashed or measured.
                cs.Close();
                fsOut.Close();

                byte[] hash;
                string hashBase64;
                // The MD5 of the encrypted file fills the second HashValue. Its size fills the
                // second ContentLength.
                using (MD5 md5 = MD5.Create())
                {
                    using (fsOut)
                    {
                        FileStream b = new FileStream(path + "jpk.xml.zip.aes", FileMode.Open);
                        hash = md5.ComputeHash(b);
                        hashBase64 = Convert.ToBase64String(hash);
                        b.Close();
                    }
                }

                XmlDocument XAdESDoc = new XmlDocument();
                // Templates are read from the working directory, chosen by the same flag as in
                // Main.
                if (jpk_v7 == "7mj")
                {
                    XAdESDoc.Load("V7MInitUploadPatern.xml");
                }
                else if (jpk_v7 == "7kj")
                {
                    XAdESDoc.Load("V7KInitUploadPatern.xml");
                }
                else
                {
                    XAdESDoc.Load("InitUploadPatern.xml");
                }
                // Indexes follow document order in the template. A template missing any of these
                // elements throws, and the outer catch then returns null.
                XAdESDoc.GetElementsByTagName("EncryptionKey")[0].InnerText = encodedKey;
                XAdESDoc.GetElementsByTagName("HashValue")[0].InnerText = Convert.ToBase64String(jpkHash);
                XAdESDoc.GetElementsByTagName("HashValue")[1].InnerText = hashBase64;
                XAdESDoc.GetElementsByTagName("IV")[0].InnerText = IV_BASE_64;
                XAdESDoc.GetElementsByTagName("ContentLength")[0].InnerText = dlugosc.ToString();
                XAdESDoc.GetElementsByTagName("ContentLength")[1].InnerText = new FileInfo(path + "jpk.xml.zip.aes").Length.ToString();

                XmlDocument dokument = new XmlDocument();
                dokument.Load(path + "jpk.xml");
                // The first and second attributes are taken by position, not by name, and copied
                // into FormCode in the same positions.
                string KodFormularza = dokument.GetElementsByTagName("tns:KodFormularza")[0].Attributes[0].Value;
                string WersjaSchematu = dokument.GetElementsByTagName("tns:KodFormularza")[0].Attributes[1].Value;

                XAdESDoc.GetElementsByTagName("FormCode")[0].Attributes[0].Value = KodFormularza;
                XAdESDoc.GetElementsByTagName("FormCode")[0].Attributes[1].Value = WersjaSchematu;

                XAdESDoc.Save(path + "InitUpload.xml");

                // Reloading with PreserveWhitespace keeps the text that gets signed identical to
                // the text later posted.
                XmlDocument Document = new XmlDocument();
                Document.PreserveWhitespace = true;
                Document.Load(path + "InitUpload.xml");

                string SignedDoc = SignXmlWithCertificateXADES(Document, selectedCert);

                string destinationUrl = "https://e-dokumenty.mf.gov.pl/api/Storage/InitUploadSigned";
                string response = "";
                // Posting failures are logged and returned as a fixed text, which Main then writes
                // to odp.txt and still returns 0.
                try
                {
                    response = PostXMLData2(destinationUrl, SignedDoc);
                }
                catch (Exception ex)
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Błąd bramki. " + ex.ToString());
                    return "Błąd bramki";
                }
                return response;
            }
            catch (Exception ex)
            {
                // Any other failure is printed, logged, and reported to Main as null.
                Console.WriteLine(Environment.NewLine + Environment.NewLine + "exc -------- " + ex + Environment.NewLine + Environment.NewLine);
                AddLogDoPliku(DateTime.Now.ToString(), "Błąd Create JPK. " + ex.ToString());
                return null;
            }

        }


        /// <summary>
        /// Signs the whole document with an enveloped signature that carries XAdES signed
        /// properties: signing time, an implied policy, and the signing certificate's issuer,
        /// serial number and SHA-1 digest. It also saves a copy to the temp folder and returns the
        /// signed XML.
        /// </summary>
        public static string SignXmlWithCertificateXADES(System.Xml.XmlDocument Document, X509Certificate2 cert)
        {

            Reference reference = new Reference();
            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)cert.PrivateKey;

            XadesSignedXml signedXml = new XadesSignedXml(Document);

            // The chained assignment sets both values to the empty string. An empty reference Uri
            // means the whole document, and the signature Id is replaced with "signId" below.
            signedXml.Signature.Id = reference.Uri = "";
            reference.Id = "r-id-1";
            XmlDsigC14NTransform canon = new XmlDsigC14NTransform();

            reference.AddTransform(canon);

            // The enveloped transform leaves the Signature element out of its own digest. Without
            // it, appending the signature to the root would break verification.
            XmlDsigEnvelopedSignatureTransform env1 = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env1);

            signedXml.AddReference(reference);

            // SignedInfo uses exclusive canonicalization, while the reference itself uses
            // inclusive C14N.
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            if (cert != null)
            {

                signedXml.SigningKey = csp;

                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(cert));
                keyInfo.AddClause(new RSAKeyValue(csp));
                signedXml.KeyInfo = keyInfo;

                signedXml.Signature.Id = "signId";
                XadesObject xadesObject = new XadesObject();
                xadesObject.Id = "objectId";
                Cert xadesCert = new Cert();
                xadesCert.IssuerSerial.X509IssuerName = cert.IssuerName.Name;
                xadesCert.IssuerSerial.X509SerialNumber = cert.SerialNumber;
                SHA1 sha1provider = new SHA1CryptoServiceProvider();
                xadesCert.CertDigest.DigestValue = sha1provider.ComputeHash(cert.RawData);
                xadesCert.CertDigest.DigestMethod.Algorithm = SignedXml.XmlDsigSHA1Url;

                // Target must match the signature Id set just above, which binds these properties
                // to this signature.
                xadesObject.QualifyingProperties.Target = "#" + signedXml.Signature.Id;

                xadesObject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SigningTime = DateTime.Now;

                xadesObject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyImplied = true;
                xadesObject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SigningCertificate.CertCollection.Add(xadesCert);

                DataObjectFormat xadesObjFormat = new DataObjectFormat();
                // This must equal reference.Id, "r-id-1", so the format entry points at the signed
                // reference.
                xadesObjFormat.ObjectReferenceAttribute = "#r-id-1";
                xadesObjFormat.MimeType = "text/xml";
                xadesObject.QualifyingProperties.SignedProperties.SignedDataObjectProperties.DataObjectFormatCollection.Add(xadesObjFormat);

                signedXml.AddXadesObject(xadesObject);
                signedXml.ComputeSignature();

                XmlElement signatureElement = signedXml.GetXml();

                // Appending the signature as the root's last child is what makes it enveloped.
                Document.DocumentElement.AppendChild(Document.ImportNode(signatureElement, true));

                string path = System.IO.Path.GetTempPath();

                Document.Save(path + "InitUpload.xml.xades");
                return Document.OuterXml;
            }
            else return "";

        }
        /// <summary>
        /// Re-parses the signed text with whitespace preserved and posts it as UTF-8. It returns
        /// the body on 200, returns the error body for a WebException that carries a response,
        /// rethrows when there is none, and returns null for other non-error statuses.
        /// </summary>
        static private string PostXMLData2(string destinationUrl, string requestXmlFile)
        {
            XmlDocument requestDoc = new System.Xml.XmlDocument();
            requestDoc.PreserveWhitespace = true;
            requestDoc.LoadXml(requestXmlFile);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destinationUrl);
            byte[] requestByte = System.Text.Encoding.UTF8.GetBytes(requestDoc.OuterXml);
            request.ContentType = "application/xml; encoding='utf-8'";
            // ContentLength counts bytes, not characters. For example, "ą" is one character but
            // two UTF-8 bytes.
            request.ContentLength = requestByte.Length;
            request.Method = "POST";

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(requestByte, 0, requestByte.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Stream responseStream = response.GetResponseStream();
                    string responseStr = new StreamReader(responseStream).ReadToEnd();
                    response.Close();
                    return responseStr;
                }
            }
            catch (WebException webEx)
            {
                // A bare throw keeps the stack trace for the caller's log entry.
                if (webEx.Response == null)
                    throw;
                using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                {
                    var errorResult = reader.ReadToEnd();
                    return errorResult;
                }
            }

            return null;
        }
    }
}
