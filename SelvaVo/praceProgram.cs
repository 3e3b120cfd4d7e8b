using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Microsoft.Xades;
using System.IO;
using System.Windows.Forms;

namespace SelvaVo
{
    /// <summary>
    /// Runs one upload and writes the gateway reply to odp.txt in the temp folder, where the app
    /// reads it.
    /// </summary>
    public class praceProgram
    {
        /// <summary>
        /// Exit code 0 means odp.txt was written. Any exception gives 1, including a null result
        /// from CreateJPK, because counting the bytes of null throws.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                AddLogDoPliku(DateTime.Now.ToString(), "JPK.exe - start");
                string jpk_v7;

                // Only "7mj" and "7kj" are recognised; any other or missing argument selects the
                // generic InitUploadPatern.xml template.
                if (args.Length > 0)
                {
                    if (args[0] == "7mj")
                    {
                        jpk_v7 = "7mj";
                    }
                    else if (args[0] == "7kj")
                    {
                        jpk_v7 = "7kj";
                    }
                    else
                    {
                        jpk_v7 = "";
                    }
                }
                else
                {
                    jpk_v7 = "";
                }
                AddLogDoPliku(DateTime.Now.ToString(), "JPK.exe - CreateJPK()");
                string text = CreateJPK(jpk_v7);


                AddLogDoPliku(DateTime.Now.ToString(), "JPK.exe - CreateJPK() -> " + text);
                string tmppath = System.IO.Path.GetTempPath();

                int byteCount = Encoding.UTF8.GetByteCount(text);

                Console.WriteLine("Zapisuje plik : " + tmppath + "odp.txt");
                AddLogDoPliku(DateTime.Now.ToString(), "Zapisuje plik : " + tmppath + "odp.txt");
                // File.Create truncates an existing odp.txt, so only the latest reply is kept.
                FileStream fs = File.Create(tmppath + "odp.txt");

                // GetBytes never writes a byte-order mark, even with UTF8Encoding(true), so data
                // holds exactly byteCount bytes.
                byte[] data = new System.Text.UTF8Encoding(true).GetBytes(text);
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


        //przypisanie rejestracji pliku logu do programu
        public static void AddLogDoPliku(string data, string text)
        {
            // AppendText creates the file but not the RenririoPlus folder. Without that folder every
            // call throws, and Main returns 1 at its first log line.
            string path = Environment.GetEnvironmentVariable("AppData") + @"\RenririoPlus\log.txt";
            using (StreamWriter outputFile = File.AppendText(path))
            {
                outputFile.WriteLine(data + " " + text);
            }
        }

        /// <summary>
        /// Needs jpk.xml in the temp folder. The .pem file and the templates are opened by relative
        /// path, so they resolve against the current directory. Returns the gateway reply, a "Błąd
        /// bramki" text when posting throws, or null when no certificate is picked or an earlier
        /// step fails.
        /// </summary>
        public static string CreateJPK(string jpk_v7)
        {
            try
            {
                string tmppath = System.IO.Path.GetTempPath();

                // A fresh key and IV are made on every run. The IV goes into the request as plain
                // base64, and the key goes in wrapped with RSA. KeySize is set before GenerateKey,
                // so the key is 32 bytes (44 base64 characters) and the IV is 16 bytes (24
                // characters).
                AesCryptoServiceProvider aes256 = new AesCryptoServiceProvider();
                aes256.KeySize = 256;
                aes256.BlockSize = 128;
                aes256.Mode = System.Security.Cryptography.CipherMode.CBC;
                aes256.Padding = PaddingMode.PKCS7;
                aes256.GenerateIV();
                String ivBase64 = Convert.ToBase64String(aes256.IV);
                aes256.GenerateKey();

                byte[] encryptedKey;
                SHA256 sha256Hash = SHA256Managed.Create();
                byte[] jpkHash;
                // SHA-256 hash and length of the uncompressed jpk.xml. They later fill the first
                // HashValue and ContentLength.
                FileStream file = System.IO.File.Open(tmppath + "jpk.xml", System.IO.FileMode.Open);
                file.Position = 0;
                jpkHash = sha256Hash.ComputeHash(file);
                long jpkLength = file.Length;

                file.Close();

                // Its public key wraps the AES key below.
                System.Security.Cryptography.X509Certificates.X509Certificate2 gatewayCert =
                    new X509Certificate2("3af5843ae11db6d94edf0ea502b5cd1a.pem");

                //wybor certyfikatu do podpisu dokumetu
                X509Certificate2 myCert = null;
                // The parameterless constructor opens the current user's personal (My) store.
                X509Store store = new X509Store();
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection certCollection = store.Certificates;

                // With validOnly set to true, only certificates that are currently valid and whose
                // chain validates are kept.
                X509Certificate2Collection signingCertificates =
                                            certCollection.Find(X509FindType.FindByKeyUsage,
                                                                X509KeyUsageFlags.NonRepudiation,
                                                                true);

                X509Certificate2Collection signingCertificates2 =
                                            certCollection.Find(X509FindType.FindByKeyUsage,
                                                                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation,
                                                                true);

                X509Certificate2Collection collection = new X509Certificate2Collection();

                collection.AddRange(signingCertificates);
                collection.AddRange(signingCertificates2);

                //badanie czy klient ma pokazywac wszystkie certyfikaty
                if (File.Exists(tmppath + "certyfikatyAll.txt"))
                {
                    // Only the exact text "True", with no trailing newline, shows the whole store.
                    // The flag file is deleted whatever it holds, so the choice lasts for one run.
                    if (File.ReadAllText(tmppath + "certyfikatyAll.txt") == "True")
                    {
                        collection = certCollection;
                    }

                    File.Delete(tmppath + "certyfikatyAll.txt");
                }

                //pokazanie okienka wyboru certyfikatu
                AddLogDoPliku(DateTime.Now.ToString(), "JPK.exe - certyfikaty");



                // The picker needs an owner handle to open in front of other windows. Switching
                // TopMost on and then off raises the form without pinning it. Afterwards the
                // border is removed and the size set to zero, which hides the form while its
                // handle stays valid.
                Form1 f1 = new Form1();
                f1.WindowState = FormWindowState.Normal;

                // Force application to come to foreground.
                f1.Show();
                f1.TopMost = true;
                f1.Activate();
                f1.BringToFront();
                f1.TopMost = false;

                // Reactivate this time to make sure we are FULLY FULLY in the front.
                f1.Activate();
                f1.BringToFront();
                f1.Show(); // Necessary since we might have just hidden it.
                f1.Refresh();
                f1.FormBorderStyle = FormBorderStyle.None;
                f1.Size = new System.Drawing.Size(0, 0);

                // SingleSelection returns at most one certificate, and an empty collection when
                // the user cancels.
                X509Certificate2Collection signerCollection =
                        X509Certificate2UI.SelectFromCollection(
                            collection,
                            "Proszę wybrać certyfikat do podpisu:",
                            "",
                            X509SelectionFlag.SingleSelection,
                            f1.Handle);

                if (signerCollection.Count > 0)
                {
                    myCert = signerCollection[0];
                }
                else
                {
                    // No signer selected.
                    store.Close();
                }

                // Close the certificate store. We do this again here in case the above if test failed.
                store.Close();

                // Exit if no signer was selected.
                if (myCert == null)
                    return null;
                //koniec okienka wyboru certyfikatu

                AddLogDoPliku(DateTime.Now.ToString(), "JPK.exe - myCert - " + myCert);


                // The cast needs gatewayCert to hold an RSA key. Passing false to Encrypt selects PKCS#1
                // v1.5 padding. A 2048-bit key, for example, gives 256 bytes, which is 344 base64
                // characters.
                RSACryptoServiceProvider gatewayKey =
                    (RSACryptoServiceProvider)gatewayCert.PublicKey.Key;


                //Certyfikat podczas szyfrowania wygenerowany wczesniej klucz szyfrujacy kluczem publicznym wystawcy certyfikatu
                encryptedKey = gatewayKey.Encrypt(aes256.Key, false);
                String encryptedKeyBase64 = Convert.ToBase64String(encryptedKey);



                //kompresja ZIP wygenerowanego pliku jpk.xml do plku jpk.xml.zip
                using (FileStream inputFile = new FileStream(tmppath + "jpk.xml", FileMode.Open, FileAccess.Read))
                using (FileStream outputFile = new FileStream(tmppath + "jpk.xml.zip", FileMode.Create, FileAccess.Write))
                using (ZipOutputStream compressionStream = new ZipOutputStream(outputFile))
                {
                    // The entry is named just "jpk.xml" because GetFileName strips the temp
                    // folder. Zip64 records are added only when sizes need them.
                    compressionStream.CompressionMethod = CompressionMethod.Deflate;
                    compressionStream.EnableZip64 = Zip64Option.AsNecessary;
                    compressionStream.PutNextEntry(Path.GetFileName(tmppath + "jpk.xml"));
                    inputFile.CopyTo(compressionStream);
                    AddLogDoPliku(DateTime.Now.ToString(), "JPK.exe - ZIP zrobiony - " + tmppath + "jpk.xml.zip");
                }

                //Szyfrowanie pliku "jpk.xml.zip"
                FileStream fs = new FileStream(tmppath + "jpk.xml.zip.aes", FileMode.Create); //tworznie pliku wynikowego
                // The zip must be fully written by the using block above before it is read here.
                // Closing encStream writes the final PKCS7 block, so it must close before fs. A
                // 1000-byte zip becomes 1008 bytes, and a 1024-byte zip becomes 1040.
                CryptoStream encStream = new CryptoStream(fs, aes256.CreateEncryptor(), CryptoStreamMode.Write); //klasa krptujaca
                FileStream fsIn = new FileStream(tmppath + "jpk.xml.zip", FileMode.Open); //tworznie pliku wejsciowego

                AddLogDoPliku(DateTime.Now.ToString(), "Plik utworzony (?) " + tmppath + "jpk.xml.zip");
                //reszta jest prosta i oczywista wczytujemy collejne bajty z pliku wejsciowego
                //i wrzucamy je do krypto strima, ktory robi reszte
                int data;
                while ((data = fsIn.ReadByte()) != -1)
                    encStream.WriteByte((byte)data);
                fsIn.Close();
                encStream.Close();
                fs.Close();

                //policzenie hashy do kolejnych wysylanych plikow
                String encryptedFileHashBase64;

                using (MD5 md5Hash = MD5.Create())
                {
                    using (fs)
                    {
                        FileStream inputStreamFileAfterEncryption = new FileStream(tmppath + "jpk.xml.zip.aes", FileMode.Open);
                        // MD5 of the encrypted file is 16 bytes, or 24 base64 characters. It fills
                        // the second HashValue.
                        encryptedFileHashBase64 = Convert.ToBase64String(md5Hash.ComputeHash(inputStreamFileAfterEncryption));
                        inputStreamFileAfterEncryption.Close();
                    }
                }
                AddLogDoPliku(DateTime.Now.ToString(), "Plik utworzony (?) " + tmppath + "jpk.xml.zip.aes");

                //wczytanie patern pliku na parametery i moze wiecej
                XmlDocument initUploadDoc = new XmlDocument();
                if (jpk_v7 == "7mj")
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Wczytanie V7MInitUploadPatern.xml ");
                    initUploadDoc.Load(@"V7MInitUploadPatern.xml"); //szablon
                }
                else if (jpk_v7 == "7kj")
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Wczytanie V7KInitUploadPatern.xml ");
                    initUploadDoc.Load(@"V7KInitUploadPatern.xml"); //szablon
                }
                else
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Wczytanie InitUploadPatern.xml ");
                    initUploadDoc.Load(@"InitUploadPatern.xml"); //szablon
                }
                AddLogDoPliku(DateTime.Now.ToString(), "JPK - wczytanie *InitUpload*.xml");

                // Elements are picked by document order. The template needs EncryptionKey, two
                // HashValue elements (the SHA-256 of jpk.xml first, the MD5 of the encrypted file
                // second), IV, two ContentLength elements (the length of jpk.xml first, of the
                // encrypted file second) and FormCode with two attributes. If any is missing,
                // the call throws and the method returns null.
                initUploadDoc.GetElementsByTagName("EncryptionKey")[0].InnerText = encryptedKeyBase64; //wstawienie jednego z parametrow
                initUploadDoc.GetElementsByTagName("HashValue")[0].InnerText = Convert.ToBase64String(jpkHash); //wstawienie jednego z parametrow
                initUploadDoc.GetElementsByTagName("HashValue")[1].InnerText = encryptedFileHashBase64; //wstawienie jednego z parametrow
                initUploadDoc.GetElementsByTagName("IV")[0].InnerText = ivBase64; //wstawienie jednego z parametrow

                //Wazna informacja
                initUploadDoc.GetElementsByTagName("ContentLength")[0].InnerText = jpkLength.ToString();
                initUploadDoc.GetElementsByTagName("ContentLength")[1].InnerText = new FileInfo(tmppath + "jpk.xml.zip.aes").Length.ToString();

                //stworzenie drzewa dokumentu, by moc wyciagnac z niego parametrry
                AddLogDoPliku(DateTime.Now.ToString(), "Wczytanie -> tmpDoc.Load");
                XmlDocument tmpDoc = new XmlDocument();
                // External resources referenced from jpk.xml are not fetched.
                tmpDoc.XmlResolver = null;
                tmpDoc.Load(tmppath + "jpk.xml");
                //wyciagniecie elementow KodFormularza

                String codeFormularza = tmpDoc.GetElementsByTagName("tns:KodFormularza")[0].Attributes[0].Value;
                // Attributes are copied by position, not by name, so both documents need the same
                // attribute order. The element is looked up by the literal prefix "tns".
                String codeFormularzaRzad = tmpDoc.GetElementsByTagName("tns:KodFormularza")[0].Attributes[1].Value;

                //wykorzystanie ich do nowego parametrtu
                initUploadDoc.GetElementsByTagName("FormCode")[0].Attributes[0].Value = codeFormularza; //wstawienie jednego z parametrow
                initUploadDoc.GetElementsByTagName("FormCode")[0].Attributes[1].Value = codeFormularzaRzad; //wstawienie jednego z parametrow

                AddLogDoPliku(DateTime.Now.ToString(), "Zapis -> InitUpload.xml");
                initUploadDoc.Save(tmppath + "InitUpload.xml"); //Zapisanie owtoego formularza

                XmlDocument xmlDoc = new XmlDocument();
                // Whitespace is kept so the document that is signed matches the saved file byte
                // for byte.
                xmlDoc.PreserveWhitespace = true;
                //wczytanie dokumentu InitUpload.xml do obiektu
                xmlDoc.Load(tmppath + "InitUpload.xml");

                Console.WriteLine("Czy mamy plik xmlDoc - " + tmppath + "InitUpload.xml ?");
                AddLogDoPliku(DateTime.Now.ToString(), "Czy mamy plik xmlDoc - " + tmppath + "InitUpload.xml ?");

                Console.WriteLine("Czy mamy myCert - " + myCert);
                AddLogDoPliku(DateTime.Now.ToString(), "Czy mamy myCert - " + myCert);

                //podpisanie dokumentu jako xades
                string xmldata = SignXmlWithCertificateXADES(xmlDoc, myCert);

                //Wysylka podpisanego dokumentu na bramke Ministerstwa Finansow, ktora zwraca odpowiedz
                string gateway = "https://e-dokumenty.mf.gov.pl/api/Storage/InitUploadSigned";
                AddLogDoPliku(DateTime.Now.ToString(), "na bramke (" + gateway + ") sle: " + xmldata);

                string resp = "";

                try
                {
                    resp = PostXMLData2(gateway, xmldata);
                }
                catch (Exception ex)
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Błąd bramki. " + ex.ToString());
                    return "Błąd bramki" + ex.ToString();
                }
                return resp;
            }
            catch (Exception ex)
            {


                Console.WriteLine(Environment.NewLine + Environment.NewLine + "exc -------- " + ex + Environment.NewLine + Environment.NewLine);
                AddLogDoPliku(DateTime.Now.ToString(), "Błąd Create JPK. " + ex.ToString());
                return null;
            }

        }

        //Podpisanie dokumentu w formacie XAdES
        public static string SignXmlWithCertificateXADES(XmlDocument Document, X509Certificate2 cert)
        {
            Reference reference = new Reference();
            // The certificate needs an RSA private key that can be cast to
            // RSACryptoServiceProvider, otherwise this line throws.
            RSACryptoServiceProvider csp = (RSACryptoServiceProvider)cert.PrivateKey;

            //dekodowania dokumentu ze sposobu SignedXML na XadesSignedXml - specjalna odmiana w ktorej mozemy za jednym podejsciem wyslac plik tak by wyslany on zostal podpisany jako xades
            XadesSignedXml signedXml = new XadesSignedXml(Document);
            signedXml.Signature.Id = "signId";
            // An empty Uri signs the whole document. The enveloped transform leaves the Signature
            // element out of the digest, so appending it afterwards does not change the digest.
            reference.Uri = "";
            reference.Id = "r-id-1";
            XmlDsigC14NTransform env2 = new XmlDsigC14NTransform();
            reference.AddTransform(env2);
            XmlDsigEnvelopedSignatureTransform env1 = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env1);

            signedXml.AddReference(reference);
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            if (cert != null)
            {
                signedXml.SigningKey = csp;
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;

                KeyInfo keyinfo = new KeyInfo();
                keyinfo.AddClause(new KeyInfoX509Data(cert));
                // KeyInfo carries both the certificate and its bare RSA public key.
                keyinfo.AddClause(new RSAKeyValue(csp));

                signedXml.KeyInfo = keyinfo;

                // Must match the Target "#signId" set on QualifyingProperties.
                signedXml.Signature.Id = "signId";


                XadesObject xadesObject = new XadesObject();
                xadesObject.Id = "objectId";
                Cert cf = new Cert();
                cf.IssuerSerial.X509IssuerName = cert.IssuerName.Name;
                cf.IssuerSerial.X509SerialNumber = cert.SerialNumber;
                SHA1 sha = new SHA1CryptoServiceProvider();
                // SHA-1 of the DER certificate is 20 bytes. The DigestMethod below must name the
                // same algorithm.
                cf.CertDigest.DigestValue = sha.ComputeHash(cert.RawData);
                cf.CertDigest.DigestMethod.Algorithm = SignedXml.XmlDsigSHA1Url;

                xadesObject.QualifyingProperties.Target = "#" + signedXml.Signature.Id;
                xadesObject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SigningTime = DateTime.Now;
                xadesObject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyImplied = true;
                xadesObject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SigningCertificate.CertCollection.Add(cf);

                DataObjectFormat dataObjectFormat = new DataObjectFormat();
                dataObjectFormat.ObjectReferenceAttribute = "#r-id-1";
                dataObjectFormat.MimeType = "text/xml";
                xadesObject.QualifyingProperties.SignedProperties.SignedDataObjectProperties.DataObjectFormatCollection.Add(dataObjectFormat);

                signedXml.AddXadesObject(xadesObject);
                try
                {
                    //Wlasciwe podpisanie dokumentu za sprawa wbudowanego servisu "ComputeSignature", ktory oblicza podpis dla przekazanego dokumentu
                    signedXml.ComputeSignature();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Wystąpił nieoczekiwany błąd.");
                    Console.WriteLine(e.Message);
                    throw;
                }
                finally
                {
                    Console.WriteLine("Blok finally został wykonany.");
                }

                XmlElement signatureElement = signedXml.GetXml();

                // The signature becomes the last child of the root element. A copy is saved as
                // InitUpload.xml.xades in the temp folder.
                Document.DocumentElement.AppendChild(Document.ImportNode(signatureElement, true));
                string tmppath = System.IO.Path.GetTempPath();
                Document.Save(tmppath + "InitUpload.xml.xades");
                return Document.OuterXml;
            }

            return "";
        }

        //Procedura wykorzystywana do kodowania i wyslania dokumentu do Ministerstwa Finansow
        public static string PostXMLData2(string destinationUrl, string requestXmlFile)
        {
            // This setting applies to the whole process, not just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            string tmppath = System.IO.Path.GetTempPath();
            XmlDocument requestXmlDoc = new XmlDocument();
            requestXmlDoc.PreserveWhitespace = true;
            // Reparsing with whitespace kept leaves the signed content unchanged when it is
            // serialised again.
            requestXmlDoc.LoadXml(requestXmlFile);

            // Create a request using a URL that can receive a post.  
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destinationUrl);

            // Turn the string into a byte array.
            byte[] strin = Encoding.UTF8.GetBytes(requestXmlDoc.OuterXml);
            request.ContentType = @"application/xml; encoding='utf-8'";
            // ContentLength counts UTF-8 bytes, not characters: "Błąd" is 4 characters but 6
            // bytes.
            request.ContentLength = strin.Length;
            request.Method = "POST";

            // Write the bytes into the outgoing stream of data
            using (Stream newStream = request.GetRequestStream())
            {
                newStream.Write(strin, 0, strin.Length);
            }

            // Get response  
            try
            {
                // Non-2xx replies throw WebException, and their body is returned just like a
                // success body. Other 2xx codes fall through to null. When there is no reply at
                // all, ee.Response is null and the exception reaches the caller's "Błąd bramki"
                // handler.
                var httpResponse = (HttpWebResponse)request.GetResponse();

                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    var responseStream = httpResponse.GetResponseStream();
                    var result = new StreamReader(responseStream).ReadToEnd();
                    httpResponse.Close();
                    return result;
                }
            }
            catch (WebException ee)
            {
                if (ee.Response == null)
                    throw;
                using (StreamReader reader = new StreamReader(ee.Response.GetResponseStream()))   
                {
                    string text = reader.ReadToEnd();
                    return text;
                }
            }

            return null;
        }
    }
}
