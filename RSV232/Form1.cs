/*
 * Bridges a browser page to local signing and device hardware. It signs and encrypts JPK reports
 * and uploads them to the tax gateway's storage API, builds XAdES signatures for ZUS files, and
 * produces CMS or XML-DSig signatures for documents and declarations. The older flows instead hand
 * their data to external executables through fixed-name files in the temp folder. It also drives a
 * fiscal printer over a serial port and relays a payment terminal's TCP lines to the browser. The
 * signing entry points return a string array, usually "send" plus a status such as "Exit",
 * "Cancel", "ERR|…", "Bramka…", "OKDOK…" or "ID…". They share the certyfikatPodpisu field and the
 * temp files, so one signing call must finish before the next starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Security.Cryptography.Pkcs;
using Microsoft.Xades;
using SuperSocket.SocketBase;
using System.Data.SqlClient;
using System.Collections;
using System.Numerics;
using System.IO.MemoryMappedFiles;
using System.IO.Ports;
using System.Threading;
using RSV232.Properties;
using SuperWebSocket;

namespace RSV232
{
    public partial class Form1 : Form
    {
        /*
            function:   SIGN JPK v2
        */
        public string[] getJPKSign(string czesci, string context = "$7mj")
        {
            // Holds the InitUploadSigned reply, or a text starting "Błąd bramki" when the post
            // throws. It is only read after the try block, so every failure inside that block has
            // to return on its own.
            string odpInStr = "";
            //Usuwamy stare dane
            deleteFiles("jpk");

            AddLogDoPliku(DateTime.Now.ToString(), "!!! JPK - po nowemu");
            // The picked certificate is stored in a field that the other signing methods also
            // overwrite. Null means the selection dialog was closed without a choice, which is
            // reported as "Exit".
            certyfikatPodpisu = sprawdzCertyfikat();
            if (certyfikatPodpisu == null)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "JPK - Exit - brak certyfikatPodpisu");
                return new string[] { "send", "Exit" };
            }
            AddLogDoPliku(DateTime.Now.ToString(), "JPK - certyfikat ogarnięty");

            try
            {

                // Every intermediate file uses a fixed name in the user's temp folder, so two JPK
                // calls running at once would overwrite each other's files.
                string tempFilePath = System.IO.Path.GetTempPath();
                XmlDocument xmldoc = new XmlDocument();
                // Malformed XML throws here and ends in the outer catch as "ERR|" plus the parser
                // message. Hashing and zipping work on the re-saved file, not on the original
                // string.
                xmldoc.LoadXml(czesci);
                xmldoc.Save(tempFilePath + "jpk.xml");
                // Each call gets a fresh 256-bit key and 128-bit IV for CBC with PKCS7 padding.
                // The IV goes into the InitUpload document in plain base64, while the key is sent
                // only in RSA-encrypted form.
                AesCryptoServiceProvider aesEncryption = new AesCryptoServiceProvider();
                aesEncryption.KeySize = 256;
                aesEncryption.BlockSize = 128;
                aesEncryption.Mode = CipherMode.CBC;
                aesEncryption.Padding = PaddingMode.PKCS7;
                aesEncryption.GenerateIV();
                string aesIv64 = Convert.ToBase64String(aesEncryption.IV);
                aesEncryption.GenerateKey();

                byte[] encryptedData;
                SHA256 shaM = SHA256.Create();
                byte[] hash;
                var fileStream = System.IO.File.Open(tempFilePath + "jpk.xml", FileMode.Open);
                fileStream.Position = 0;

                // This SHA-256 digest and length describe the plain jpk.xml. They fill the first
                // HashValue and the first ContentLength in the template below.
                hash = shaM.ComputeHash(fileStream);
                long contentLength = fileStream.Length;
                fileStream.Close();



                if (certyfikatPodpisu == null)
                    return null;   //no certificate found


                // The AES key is wrapped with the public key of the gateway certificate, using
                // PKCS#1 v1.5 padding because OAEP is false. The cast needs an RSA key exposed as
                // RSACryptoServiceProvider; any other key type throws into the outer catch.
                RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)certificate.PublicKey.Key;
                encryptedData = rsaProvider.Encrypt(aesEncryption.Key, false);
                string encryptedData_key = Convert.ToBase64String(encryptedData);

                // Produces a single-entry Deflate archive whose entry is named "jpk.xml". Zip64
                // records are written only when the size requires them.
                using (FileStream fsIn = new FileStream(tempFilePath + "jpk.xml", FileMode.Open, FileAccess.Read))
                using (FileStream fsOut = new FileStream(tempFilePath + "jpk.xml.zip", FileMode.Create, FileAccess.Write))
                using (ZipOutputStream zip = new ZipOutputStream(fsOut))
                {
                    zip.CompressionMethod = Ionic.Zip.CompressionMethod.Deflate;
                    zip.EnableZip64 = Zip64Option.AsNecessary;
                    zip.PutNextEntry(Path.GetFileName(tempFilePath + "jpk.xml"));
                    fsIn.CopyTo(zip);
                    AddLogDoPliku(DateTime.Now.ToString(), "JPK - ZIP zrobiony - " + tempFilePath + "jpk.xml.zip");
                }

                // The archive is fed byte by byte through the AES encryptor. The cryptoStream must
                // be closed before outFStream so that the final padded block is written; for
                // example, a 100-byte zip becomes 112 bytes and a 96-byte zip also becomes 112
                // because of a full padding block.
                FileStream outFStream = new FileStream(tempFilePath + "jpk.xml.zip.aes", FileMode.Create);
                CryptoStream cryptoStream = new CryptoStream(outFStream, aesEncryption.CreateEncryptor(), CryptoStreamMode.Write);
                FileStream inFStream = new FileStream(tempFilePath + "jpk.xml.zip", FileMode.Open);
                int data;
                while ((data = inFStream.ReadByte()) != -1)
                    cryptoStream.WriteByte((byte)data);
                inFStream.Close();

                cryptoStream.Close();
                outFStream.Close();
                AddLogDoPliku(DateTime.Now.ToString(), "JPK - AES zrobiony - " + tempFilePath + "jpk.xml.zip.aes");

                // The MD5 digest of the encrypted file goes into the second HashValue. The gateway
                // therefore receives a digest for both the plain XML and the encrypted upload.
                using (MD5 md5 = MD5.Create())
                using (outFStream)
                {
                    var fsOut2 = new FileStream(tempFilePath + "jpk.xml.zip.aes", FileMode.Open);
                    string encryptedData_Encryption_Value = Convert.ToBase64String(md5.ComputeHash(fsOut2));
                    fsOut2.Close();

                    //XML from pattern
                    string xmlTempForInitUpload;
                    // The template is chosen by context, with or without the leading "$". "7mj"
                    // gives the V7M template, "7kj" the V7K one, and anything else the generic
                    // InitUpload template. The default argument is "$7mj".
                    if (context == "7mj" || context == "$7mj")
                        xmlTempForInitUpload = "V7MInitUploadPatern.xml";
                    else if (context == "7kj" || context == "$7kj")
                        xmlTempForInitUpload = "V7KInitUploadPatern.xml";
                    else
                        xmlTempForInitUpload = "InitUploadPatern.xml";


                    // Loading replaces the JPK content held in xmldoc. The template is resolved
                    // against the current working directory, so the program must be started from
                    // its own folder.
                    xmldoc.Load(xmlTempForInitUpload);
                    AddLogDoPliku(DateTime.Now.ToString(), "JPK - wczytanie *InitUpload*.xml");

                    // The templates must contain these elements in this order. Index 0 of
                    // HashValue and ContentLength describes the plain XML and index 1 the
                    // encrypted zip. A missing element gives a NullReferenceException that the
                    // outer catch turns into "ERR|…".
                    xmldoc.GetElementsByTagName("EncryptionKey")[0].InnerText = encryptedData_key;
                    xmldoc.GetElementsByTagName("HashValue")[0].InnerText = Convert.ToBase64String(hash);
                    xmldoc.GetElementsByTagName("HashValue")[1].InnerText = encryptedData_Encryption_Value;
                    xmldoc.GetElementsByTagName("IV")[0].InnerText = aesIv64;
                    xmldoc.GetElementsByTagName("ContentLength")[0].InnerText = contentLength.ToString();
                    xmldoc.GetElementsByTagName("ContentLength")[1].InnerText = new FileInfo(tempFilePath + "jpk.xml.zip.aes").Length.ToString();



                    AddLogDoPliku(DateTime.Now.ToString(), "JPK - wczytanie do tmpDoc.Load");

                    XmlDocument tmpDoc = new XmlDocument();
                    tmpDoc.Load(tempFilePath + "jpk.xml");
                    // Both KodFormularza attributes are copied by position, not by name. This
                    // needs the JPK to use the literal "tns" prefix and both documents to list
                    // their attributes in the same order.
                    string FormCode1 = tmpDoc.GetElementsByTagName("tns:KodFormularza")[0].Attributes[0].Value;
                    string FormCode2 = tmpDoc.GetElementsByTagName("tns:KodFormularza")[0].Attributes[1].Value;
                    xmldoc.GetElementsByTagName("FormCode")[0].Attributes[0].Value = FormCode1;
                    xmldoc.GetElementsByTagName("FormCode")[0].Attributes[1].Value = FormCode2;

                    AddLogDoPliku(DateTime.Now.ToString(), "JPK - wykonanie SignXmlWithCertificateXADES()");

                    // The helper returns null on failure and "Cancel" when the user aborts. Both
                    // paths remove the temp files before returning.
                    string signedXmldata = SelvaVo.praceProgram.SignXmlWithCertificateXADES(xmldoc, certyfikatPodpisu);
                    if (signedXmldata == null)
                    {
                        deleteFiles("jpk");
                        AddLogDoPliku(DateTime.Now.ToString(), "JPK - Exit - signedXmldata=null");
                        return new string[] { "send", "Exit" };
                    }
                    if (signedXmldata == "Cancel")    //użytkownik anulował podpisywanie
                    {
                        deleteFiles("jpk");
                        AddLogDoPliku(DateTime.Now.ToString(), "JPK - Exit - Cancel");
                        return new string[] { "Cancel" };
                    }

                    //Wysłanie plików na bramkę!!!
                    string initUploadUrl = "https://e-dokumenty.mf.gov.pl/api/Storage/InitUploadSigned";
                    AddLogDoPliku(DateTime.Now.ToString(), "na bramke (" + initUploadUrl + ") sle [tryb N]: " + signedXmldata);

                    try
                    {
                        // A network exception is turned into text with the "Błąd bramki" prefix.
                        // That way it flows into the same response handling below instead of the
                        // outer catch.
                        odpInStr = SelvaVo.praceProgram.PostXMLData2(initUploadUrl, signedXmldata);
                    }
                    catch(Exception ex)
                    {
                        AddLogDoPliku(DateTime.Now.ToString(), "Błąd bramki. " + ex.ToString());
                        odpInStr = "Błąd bramki" + ex.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while preparing the files shows a message box and returns "ERR|"
                // plus the message. The temp files stay in place until the next call runs
                // deleteFiles.
                Console.WriteLine(Environment.NewLine + Environment.NewLine + "exc -------- " + ex?.ToString() + Environment.NewLine + Environment.NewLine);
                AddLogDoPliku(DateTime.Now.ToString(), "Błąd Create JPK. " + ex.ToString());
                System.Windows.Forms.MessageBox.Show(ex.Message, "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new string[] { "send", "ERR|" + ex.Message };  //- ciąg znaków dla Sendera
            }


            if (odpInStr == null)
            {
                // Minimising and then showing the window is the same hand-back pattern that
                // zakonczPopup wraps. It is used on every exit below.
                WindowState = FormWindowState.Minimized;

                Show();
                return new string[] { "send", "Cancel" };
            }
            else if (odpInStr.StartsWith("Błąd bramki"))
            {
                WindowState = FormWindowState.Minimized;
                Show();
                string phraseOrg = "Błąd bramki";
                // The gateway error is reduced to "-1=" plus the text after the prefix, with
                // leading ':' and spaces trimmed. For example, "Błąd bramki: timeout" becomes
                // "Bramka-1=timeout". Because the prefix is joined to ex.ToString() with no
                // separator, that text starts with the exception type name.
                string tmp = "-1=" + odpInStr.Substring(phraseOrg.Length).TrimStart(new char[] { ':', ' ' });
                return new string[] { "send", "Bramka" + tmp };
            }


            JObject initUploadRes_ref;
            try
            {
                // A reply that is not JSON is reported as a bare "Bramka" with no code.
                initUploadRes_ref = JObject.Parse(odpInStr);
            }
            catch (Exception)
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Bramka" };
            }

            string Code;
            try
            {
                // Json.NET's indexer returns null for a missing property, so ToString throws and
                // Code becomes "". Any Code value present in the reply is treated as a gateway
                // error and returned as "Bramka" plus that code.
                Code = initUploadRes_ref["Code"].ToString();
            }
            catch
            {
                Code = "";
            }
            if (Code != "")
            {
                //Bramka - Resource Not Found
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Bramka" + Code };
            }

            // Only the first file entry and its first header are used, so the request is assumed
            // to carry exactly one file. Its FileName must name a file in the temp folder, because
            // sendBlob reads Path.GetTempPath() plus that name.
            JArray dataArray_ref = (JArray)initUploadRes_ref["RequestToUploadFileList"];
            JArray headerArray_ref = (JArray)dataArray_ref[0]["HeaderList"];
            // The blob upload must finish before FinishUpload is called. This call is outside any
            // try, so a non-success HTTP status from sendBlob throws to the caller.
            sendBlob(dataArray_ref[0]["Url"].ToString(), dataArray_ref[0]["FileName"].ToString(), headerArray_ref[0]["Value"].ToString());

            // The FinishUpload reply is only logged; the result returned to the page depends only
            // on the InitUpload reply.
            PostFinishUpload(JpkURLFinishUpload, initUploadRes_ref["ReferenceNumber"].ToString(), dataArray_ref[0]["BlobName"].ToString());

            deleteFiles("jpk");

            // Success is reported as "ID" followed by the gateway's reference number.
            return new string[] { "send", "ID" + initUploadRes_ref["ReferenceNumber"].ToString() };
        }


        /*
            function:   SIGN DOKUMENT
        */
        public string[] getDocumentSign(string czesci)
        {
            // With "$d", setCryptFile returns null or a string starting "OKDOK", so in practice
            // the final else branch is never taken.
            string return_context = setCryptFile(czesci, "$d");

            if (return_context == null)
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Cancel" };
            }
            else if (return_context.Substring(0, 5) == "OKDOK")
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", return_context };
            }
            else
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Cancel" };
            }
        }

        /*
            function:   SIGN ZUS
        */
        public string[] setZUSCryptFile(string czesciPliku)
        {
            // The certificate is chosen before any files are touched, so cancelling the dialog
            // leaves the previous zus files in place.
            certyfikatPodpisu = sprawdzCertyfikat();

            if (certyfikatPodpisu == null)
                return new string[] { "send", "Exit" };

            //Usuwamy stare dane (zus.xml only)
            deleteFiles("zus");

            string sciezka = Path.GetTempPath();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(czesciPliku);
            // Whitespace is preserved both when saving and when reloading. This keeps the
            // in-memory document identical to zus.xml, which the signature is built over.
            doc.PreserveWhitespace = true;
            doc.Save(sciezka + "zus.xml");
            doc.PreserveWhitespace = true;
            doc.Load(sciezka + "zus.xml");

            // The signer's private key must be a CSP-based RSA key. Any other key type makes this
            // cast throw, and nothing in this method catches it.
            RSACryptoServiceProvider rsaCsp = (RSACryptoServiceProvider)certyfikatPodpisu.PrivateKey;
            XadesSignedXml signedXml = new XadesSignedXml(doc);


            SHA256 SHA_256 = new SHA256CryptoServiceProvider();
            // The data reference points by URI to "zus.xml" rather than to an element Id. Its own
            // Id "Ref_Test" is what DataObjectFormat targets further down.
            Reference reference = new Reference();
            reference.Id = "Ref_Test";
            reference.Uri = "zus.xml";
            reference.DigestMethod = SignedXml.XmlDsigSHA256Url;
            signedXml.AddReference(reference);


            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            if (certyfikatPodpisu != null)
            {
                //dla sprawdzenia tożsamości przez API, dodajemy klucz i jego sposób sygnowania
                signedXml.SigningKey = rsaCsp;
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;

                // Putting the signer certificate in KeyInfo lets the receiving side check the
                // signature without a separate certificate lookup.
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new System.Security.Cryptography.Xml.KeyInfoX509Data(certyfikatPodpisu));
                signedXml.KeyInfo = keyInfo;

                //Ustawienie Id podpisu
                signedXml.Signature.Id = "signId";

                XadesObject Xadesobject = new XadesObject();



                //setting the Cert inside a <CertCollection> element
                Cert certificate = new Cert();
                certificate.IssuerSerial.X509IssuerName = certyfikatPodpisu.IssuerName.Name;
                // The certificate exposes its serial number in hex, while the XAdES IssuerSerial
                // element carries it in decimal. For example, "0A1B" parses to 2587.
                var hexValue = BigInteger.Parse(certyfikatPodpisu.SerialNumber, System.Globalization.NumberStyles.AllowHexSpecifier);
                certificate.IssuerSerial.X509SerialNumber = hexValue.ToString();

                //Setting the CertDigest based on the SHA256 we have declared above
                certificate.CertDigest.DigestValue = SHA_256.ComputeHash(certyfikatPodpisu.RawData);
                certificate.CertDigest.DigestMethod.Algorithm = SignedXml.XmlDsigSHA256Url;

                //setup QualifyingProperties
                Xadesobject.QualifyingProperties.Target = "#" + signedXml.Signature.Id;
                // SigningTime is taken from the local clock at the moment the object is built, not
                // at the moment ComputeSignature runs.
                Xadesobject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SigningTime = DateTime.Now;
                //setup policy
                Xadesobject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyImplied = true;
                //setup certificate
                Xadesobject.QualifyingProperties.SignedProperties.SignedSignatureProperties.SigningCertificate.CertCollection.Add(certificate);

                //setup DataObjectFormat
                DataObjectFormat objDataObjectFormat = new DataObjectFormat();
                // This value must equal "#" plus the data reference's Id ("Ref_Test"), or the
                // format declaration would describe no reference.
                objDataObjectFormat.ObjectReferenceAttribute = "#Ref_Test";
                objDataObjectFormat.MimeType = "text/xml";
                Xadesobject.QualifyingProperties.SignedProperties.SignedDataObjectProperties.DataObjectFormatCollection.Add(objDataObjectFormat);


                signedXml.AddXadesObject(Xadesobject);
                signedXml.SignedInfo.Id = "SgnInfo_Test";
                signedXml.KeyInfo.Id = "Key_Test";


                // The loop treats the second reference, the one after Ref_Test, as the
                // SignedProperties reference. It sets that reference's digest, exclusive C14N
                // transform, Type and Id, which must happen before ComputeSignature computes the
                // digests.
                ArrayList ar = signedXml.SignedInfo.References;
                int count = 0;

                foreach (Reference r in ar)
                {
                    if (count == 1)
                    {
                        r.DigestMethod = SignedXml.XmlDsigSHA256Url;
                        XmlDsigExcC14NTransform excTransform = new XmlDsigExcC14NTransform(false);
                        r.AddTransform(excTransform);
                        r.Type = "http://uri.etsi.org/01903#SignedProperties";
                        r.Id = "Ref_123";
                    }
                    count++;
                }

                // ComputeSignature is where the key store may ask for the PIN. A
                // CryptographicException is logged as a cancelled operation, and any error returns
                // "Exit".
                AddLogDoPliku(DateTime.Now.ToString(), "Przystępuję do podpisu - PIN");

                try
                {
                    signedXml.ComputeSignature();
                }
                catch (CryptographicException ex)
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Przystępuję do podpisu - Anulowano operację "+ex.Message);
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    AddLogDoPliku(DateTime.Now.ToString(), ex.StackTrace);
                    return new string[] { "send", "Exit" };
                }
                catch (Exception ex)
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "!!! Dokument niepodpisany, błąd: " + ex.Message);
                    Console.WriteLine("Wystąpił nieoczekiwany błąd.");
                    System.Windows.Forms.MessageBox.Show(ex.Message, "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Console.WriteLine(ex.Message);
                    return new string[] { "send", "Exit" };
                }



                string xmlString = null;
                // GetXml returns only the detached Signature element, not the signed document. The
                // document itself goes into the envelope separately.
                XmlElement xmlElement = signedXml.GetXml();
                xmlString = xmlElement.OuterXml;


                #region Zapis podpisanego XML do pliku
                //zapis xmlString do pliku
                sciezka = Path.GetTempPath();
                int rozmiar = System.Text.Encoding.UTF8.GetByteCount(xmlString);
                FileStream StreamXML = File.Create(sciezka+"zussigned.txt");
                // UTF8Encoding(true) adds a BOM only through GetPreamble, not GetBytes, so dane is
                // exactly rozmiar bytes long and the file is written without a BOM.
                byte[] dane = new UTF8Encoding(true).GetBytes(xmlString);
                StreamXML.Write(dane, 0, rozmiar);
                StreamXML.Close();

                string xmlString2 = null;
                try
                {
                    // Reading the file back gives the string that is sent. If the read fails,
                    // xmlString2 stays null and the page receives null as the second element.
                    xmlString = File.ReadAllText(sciezka+"zussigned.txt");
                }
                catch (Exception)
                {
                    xmlString = null;
                }
                if (xmlString != null)
                    xmlString2 = JsonConvert.SerializeObject(new SignedXmlEnvelope<string, string>(doc.OuterXml, xmlString));

                #endregion

                try
                {
                    return new string[] { "send", xmlString2 };
                }
                catch (Exception)
                {
                    return new string[] { "" };
                }


            }
            else
                return new string[] { "send", "Exit" };
        }

        /*
            function:   SIGN XADES DEKLARACJA or DOKUMENT
        */
        public string setCryptFile(string czesciPliku, string context = "$s")
        {
            // A null result here reaches getDocumentSign, which reports it as "Cancel".
            certyfikatPodpisu = sprawdzCertyfikat();

            if (certyfikatPodpisu == null)
            {
                return null;
            }

            //Usuwamy stare dane
            deleteFiles("");

            string tempFilePath = Path.GetTempPath();
            // GetBytes never writes the BOM, so dane and rozmiar always agree in length.
            byte[] dane = new UTF8Encoding(true).GetBytes(czesciPliku);
            int rozmiar = System.Text.Encoding.UTF8.GetByteCount(czesciPliku);
            FileStream StreamXML = File.Create(tempFilePath+"deklaracjaxml.txt");
            StreamXML.Write(dane, 0, rozmiar);
            StreamXML.Close();

            RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)certificate.PublicKey.Key;
            RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)certyfikatPodpisu.PrivateKey;
            encryptedData = rsaProvider.Encrypt(aesEncryption.Key, false);
            byte[] data = File.ReadAllBytes(tempFilePath+"deklaracjaxml.txt");
            // SignedCms with detached set to true signs the content bytes but leaves them out of
            // the encoded result. The receiver must already hold the original data to verify it.
            ContentInfo content = new ContentInfo(data);
            SignedCms signedCms = new SignedCms(content, true);

            if (context == "$d")
            {

                CmsSigner signer = new CmsSigner(certyfikatPodpisu);

                try
                {
                    // Passing silent as false lets the key store show its own prompts, such as a
                    // PIN request. A failure or refusal is printed to the console and reported as
                    // null.
                    signedCms.ComputeSignature(signer, false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return null;
                }



                byte[] signedBytes = signedCms.Encode();
                string x = Convert.ToBase64String(signedBytes);
                Console.WriteLine(x);
                // The "OKDOK" prefix marks success for getDocumentSign, which passes the whole
                // string through unchanged.
                return "OKDOK" + x;
            }

            else if (context == "$s")
            {
                // "$s" builds an enveloped XML-DSig over the whole input document. A null result
                // means signing failed and the error has already been logged.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(czesciPliku);
                string podpisanyXML = SignXmlWithCertificate(doc, certyfikatPodpisu, context);
                return podpisanyXML;
            }


            else
                return null;
        }



        /*
            function:   SIGN STARY JPK from EXE-PROGRAM
        */
        public string[] getOldJPK(string czesci, string context = "")
        {
            AddLogDoPliku(DateTime.Now.ToString(), "getOldJPK - start");

            //Przekazujemy dane dla podpisu
            string tempFilePath = Path.GetTempPath();
            // The checkbox state is written as "True" or "False" for the external program to read.
            // The input JPK is saved to the same temp jpk.xml that getJPKSign uses.
            string checkBoxState = checkboxCertyfikaty.Checked.ToString();
            File.WriteAllText(tempFilePath + "certyfikatyAll.txt", checkBoxState);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(czesci);
            doc.Save(tempFilePath + "jpk.xml");

            AddLogDoPliku(DateTime.Now.ToString(), "getOldJPK - StartInfo = new ProcessStartInfo");

            // The external program is resolved against the current working directory. The context
            // is passed as one quoted argument, and standard output is redirected so its progress
            // can be read.
            Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = System.IO.Directory.GetCurrentDirectory(),
                    FileName = "SelvaVo.exe",
                    Arguments = QuoteProcessArgument(context),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };


            AddLogDoPliku(DateTime.Now.ToString(), "getOldJPK - proc.Start();");

            // Moving focus off the active control stops a click from repeating while the external
            // program runs.
            this.SelectNextControl(this.ActiveControl, true, true, true, true);
            try
            {
                proc.Start();
                // This blocks the UI thread until the program writes a line "0" or closes its
                // output. It does not wait for the process to exit.
                while (!proc.StandardOutput.EndOfStream)
                {
                    string line = proc.StandardOutput.ReadLine();
                    if (line == "0")
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "Wystąpił problem z procesem podpisywania JPK. " + ex.ToString());
                System.Windows.Forms.MessageBox.Show(ex.Message, "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new string[] { "send", "ERR|" + ex.Message };
            }

            AddLogDoPliku(DateTime.Now.ToString(), "getOldJPK - po zewnetrznycm programie");



            string odpInStr = null;

            //czytamy odpowiedź z EXE-PROGRAM programu

            try
            {
                // The external program leaves the gateway reply in odp.txt. A missing file means
                // no reply and is reported as "Cancel".
                odpInStr = File.ReadAllText(tempFilePath + "odp.txt");
            }
            catch (Exception)
            {
                Console.WriteLine("Brak/błąd odczytu pliku " + tempFilePath + "odp.txt");
                odpInStr = null;
            }

            
            // File.Delete does not throw for a missing file, so this runs even when the read
            // failed.
            File.Delete(tempFilePath + "odp.txt");
            Console.WriteLine("Tu az dotarlem???");
            if (odpInStr == null)
            {
                WindowState = FormWindowState.Minimized;

                Show();
                return new string[] { "send", "Cancel" };
            }
            
            else if ((odpInStr).StartsWith("Błąd bramki"))
            {
                WindowState = FormWindowState.Minimized;
                Show();
                string phraseOrg = "Błąd bramki";
                // This uses the same reduction as getJPKSign: "Błąd bramki: timeout" becomes
                // "Bramka-1=timeout".
                string tmp = "-1=" + odpInStr.Substring(phraseOrg.Length).TrimStart(new char[] { ':', ' '});
                return new string[] { "send", "Bramka" + tmp };
            }
            
            JObject initUploadRes_ref;
            try
            {
                initUploadRes_ref = JObject.Parse(odpInStr);
            }
            catch (Exception)
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Bramka" };
            }

            string Code;
            try
            {
                // A missing "Code" makes ToString throw on null, which leaves Code empty and means
                // success.
                Code = initUploadRes_ref["Code"].ToString();
            }
            catch
            {
                Code = "";
            }
            if (Code != "")
            {
                //Bramka - Resource Not Found
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Bramka" + Code };
            }

            // As in getJPKSign, only the first file and header are used, and the named file must
            // be in the temp folder.
            JArray dataArray_ref = (JArray)initUploadRes_ref["RequestToUploadFileList"];
            JArray headerArray_ref = (JArray)dataArray_ref[0]["HeaderList"];
            sendBlob(dataArray_ref[0]["Url"].ToString(), dataArray_ref[0]["FileName"].ToString(), headerArray_ref[0]["Value"].ToString());

            PostFinishUpload(JpkURLFinishUpload, initUploadRes_ref["ReferenceNumber"].ToString(), dataArray_ref[0]["BlobName"].ToString());

            return new string[] { "send", "ID" + initUploadRes_ref["ReferenceNumber"].ToString() };

        }

        /// <summary>
        /// Quotes one argument so that the standard Windows command-line parser reads it back
        /// unchanged. A null or empty input returns "", which passes no argument at all.
        /// </summary>
        private static string QuoteProcessArgument(string arg)
        {
            if (string.IsNullOrEmpty(arg))
                return arg ?? "";
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                // Backslashes are counted rather than copied right away, because their meaning
                // depends on what follows them.
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of backslashes before a quote is doubled, and one more is added to escape
                // the quote. For example, a\"b becomes "a\\\"b".
                if (c == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped. For
            // example, C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }



        /*
            function:   SIGN STARY DOKUMENT from EXE-PROGRAM
        */
        public string[] getOldSignDoc(string czesci)
        {
            //Przekazujemy dane dla podpisu
            string tempFilePath = Path.GetTempPath();
            // The checkbox state is passed on, so the external program can offer all certificates
            // in the same way sprawdzCertyfikat does.
            string checkBoxState = checkboxCertyfikaty.Checked.ToString();
            File.WriteAllText(tempFilePath + "certyfikatyAll.txt", checkBoxState);
            string czesciPliku = czesci;
            // The input is expected as a three-character extension, one separator character, then
            // base64 content. Anything shorter than four characters throws here, and nothing
            // catches it.
            byte[] data = Convert.FromBase64String(czesciPliku.Substring(4));
            string tm = System.Text.Encoding.UTF8.GetString(data);
            string plikExt = czesciPliku.Substring(0, 3);
            int rozmiar = System.Text.Encoding.UTF8.GetByteCount(tm);
            byte[] dane = new UTF8Encoding(true).GetBytes(tm);
            // The decoded content is saved as dokument.<ext>, and the extension is also stored in
            // ext.txt for the external program.
            FileStream dokumentXML = File.Create(tempFilePath + "dokument." + plikExt);
            dokumentXML.Write(dane, 0, rozmiar);
            dokumentXML.Close();
            int rozmiarExt = System.Text.Encoding.UTF8.GetByteCount(plikExt);
            byte[] daneExt = new UTF8Encoding(true).GetBytes(plikExt);
            FileStream ExtXML = File.Create(tempFilePath + "ext.txt");
            ExtXML.Write(daneExt, 0, rozmiarExt);
            ExtXML.Close();

            Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = System.IO.Directory.GetCurrentDirectory(),
                    FileName = "RenririoPodpisywanieDokumentow.exe",
                    Arguments = "",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            this.SelectNextControl(this.ActiveControl, true, true, true, true);

            try
            {
                proc.Start();
                // As in getOldJPK, this waits on the UI thread for a "0" line or the end of
                // output, not for the process to exit.
                while (!proc.StandardOutput.EndOfStream)
                {
                    string line = proc.StandardOutput.ReadLine();
                    if (line == "0")
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "Wystąpił problem z procesem podpisywania dokumentów. " + ex.ToString());
                return new string[] { "send", "ERR|" + ex.Message };
            }



            string odpInStr = null;

            //czytamy odpowiedź z EXE-PROGRAM programu

            try
            {
                // The external program's answer is read from doksigned.txt, and only a text
                // starting "OKDOK" counts as a signature.
                odpInStr = File.ReadAllText(tempFilePath + "doksigned.txt");
            }
            catch (Exception)
            {
                odpInStr = null;
            }

            File.Delete(tempFilePath + "doksigned.txt");
            if (odpInStr == null)
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Cancel" };
            }
            
            if (odpInStr.StartsWith("OKDOK"))
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", odpInStr };
            }
            else
            {
                WindowState = FormWindowState.Minimized;
                Show();
                return new string[] { "send", "Cancel" };
            }
        }

        /*
            function:   SIGN STARY DEKLARACJA from EXE-PROGRAM
        */
        public string[] getOldSignDekl(string czesci)
        {
            string odpInStr = null;

            //Przekazujemy dane dla podpisu
            string tempFilePath = Path.GetTempPath();
            // The declaration text is written without a BOM to deklaracjaxml.txt, the file that
            // the external declaration program reads.
            byte[] dane = new UTF8Encoding(true).GetBytes(czesci);
            int rozmiar = System.Text.Encoding.UTF8.GetByteCount(czesci);
            FileStream StreamXML = File.Create(tempFilePath + "deklaracjaxml.txt");
            StreamXML.Write(dane, 0, rozmiar);
            StreamXML.Close();
            string checkBoxState = checkboxCertyfikaty.Checked.ToString();
            File.WriteAllText(tempFilePath + "certyfikatyAll.txt", checkBoxState);

            Process proc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = System.IO.Directory.GetCurrentDirectory(),
                    FileName = "RenririoPodpisywanieDeklaracji.exe",
                    Arguments = "",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            // The form is shown before the external program starts, so its windows have a visible
            // owner to come up over.
            Show();
            this.SelectNextControl(this.ActiveControl, true, true, true, true);

            try
            {
                proc.Start();
                while (!proc.StandardOutput.EndOfStream)
                {
                    string line = proc.StandardOutput.ReadLine();
                    if (line == "0")
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "Wystąpił problem z procesem podpisywania deklaracji. " + ex.ToString());
                return new string[] { "send", "ERR|" + ex.Message };
            }

            //czytamy odpowiedź z EXE-PROGRAM programu

            odpInStr = null;
            try
            {
                // Whatever the external program wrote is passed back as is. Only a missing or
                // unreadable file becomes "Cancel".
                odpInStr = File.ReadAllText(tempFilePath + "deklaracjasigned.txt");
            }
            catch (Exception)
            {
                odpInStr = null;
            }

            czesci = "";
            // The part counter is reset so that the next multi-part message starts from zero.
            licznik_czesci = 0;
            File.Delete(tempFilePath + "deklaracjasigned.txt");
            return new string[] { "send", odpInStr ?? "Cancel" };
        }//getOldSignDekl

        /// <summary>
        /// The port is set to 9600 baud, 8 data bits, no parity, 1 stop bit and no handshake, with
        /// DTR and RTS raised. Writes time out after 2 s and reads after 0.5 s.
        /// </summary>
        private SerialPort mySerialPort = new SerialPort { BaudRate = 9600, Parity = Parity.None, DataBits = 8, StopBits = StopBits.One, Handshake = Handshake.None, WriteTimeout = 2000, ReadTimeout = 500, DtrEnable = true, RtsEnable = true };
        private Boolean comOpen = false;
        /// <summary>
        /// Holds printer bytes that do not yet form a complete frame, carried over between timer
        /// ticks.
        /// </summary>
        private string buforDrukarki = "";
        private int licznik_czesci = 0;
        private string rodzaj = "";
        private int dlugosc = 0;
        private string czesci = "";
        /// <summary>
        /// The browser session that lines from the payment terminal are forwarded to.
        /// </summary>
        private WebSocketSession sessionBrowser;
        /// <summary>
        /// Marked volatile because the terminal reader thread writes it while other threads read
        /// it.
        /// </summary>
        private volatile Boolean sesja_terminal = false;
        private X509Certificate2 certyfikatPodpisu;
        private byte[] encryptedData;
        /// <summary>
        /// A single static AES instance shared by all forms. getJPKSign creates its own instance
        /// and does not use this one.
        /// </summary>
        private static AesCryptoServiceProvider aesEncryption = new AesCryptoServiceProvider { KeySize = 256, BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
        private const string JpkURLFinishUpload = "https://e-dokumenty.mf.gov.pl/api/Storage/FinishUpload";

        //publiczny certyfikat bramki Ministerstwa Finansów
        private X509Certificate2 certificate
        {
            // The gateway's public certificate is loaded from a PEM file in the working directory.
            // Every access reads the file again and returns a new instance.
            get { return new X509Certificate2("PRODUKCJA3802d1e094e5d51c35e745f9a559eb5d.pem"); }
        }

        public Form1(bool ifTray)
        {
            InitializeComponent();
            WersjaProgramu.Text = Version.curVersion;
            // The settings are compared with the lowercase text "true", so any other stored text
            // leaves the box unchecked.
            chkStartUp.Checked = Settings.Default["StartApp"].ToString() == "true";
            autoPrinter.Checked = Settings.Default["AutoConnect"].ToString() == "true";
            // Each Protocols value becomes a list entry whose text is its name and whose value is
            // its number. The entry whose number matches the saved Id is selected.
            foreach (Protocols p in Enum.GetValues(typeof(Protocols)))
            {
                drukarka.Items.Add(new Item(p.ToString(), convertProtocol(p)));
                if (convertProtocol(p) == Settings.Default["Id"].ToString())
                    drukarka.SelectedIndex = drukarka.Items.Count - 1;
            }
            HeaderButton(false);
            sprawdzPorty();
            SetWebSocketServer();

            // The download page opens only if a newer version was found and the user answered Yes.
            // A failure to open it is only logged.
            if (new Version().checkVersion() && MessageBox.Show("Dostępna jest nowa wersja programu AlnoDor: " + Version.newVersion + ". Czy chcesz ją teraz pobrać?", "AlnoDor", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                try
                {
                    Process.Start(Version.url);
                }
                catch (Exception ex)
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Nie można otworzyć " + Version.url + ": " + ex.Message);
                }
            }

            //uruchomienie z autostartu (/t) - program startuje schowany w zasobniku
            if (ifTray)
            {
                // With the autostart flag, the tray icon is shown and the form hides itself as
                // soon as it is first displayed.
                AlnoDor.Visible = true;
                Shown += (s, e) => Hide();
            }
        }

        //zapis do pliku logu %AppData%\RenririoPlus\log.txt
        public static void AddLogDoPliku(string data, string text)
        {
            // The log folder is created first, because the logging helper writes into it.
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("AppData") + @"\RenririoPlus");
            SelvaVo.praceProgram.AddLogDoPliku(data, text);
        }

        //wpis w okienku logu, również z innych wątków
        public void AddLog(string data, string text)
        {
            // Invoke marshals the call to the UI thread and waits for it, so background threads
            // such as the terminal reader can log safely.
            if (log.InvokeRequired)
                Invoke(new SetTextCallback(DopiszLog), data + " " + text);
            else
                DopiszLog(data + " " + text);
        }

        private void DopiszLog(string text)
        {
            log.AppendText(text + Environment.NewLine);
        }

        private void add2Log(string message)
        {
            AddLogDoPliku(DateTime.Now.ToString(), "WebSocket - część wiadomości: " + message);
        }

        private void zakonczPopup()
        {
            WindowState = FormWindowState.Minimized;
            Show();
        }

        //usuwa pliki tymczasowe poprzedniego podpisu: "jpk", "zus" lub "" (deklaracja, dokument)
        private void deleteFiles(string rodzajPlikow)
        {
            string[] pliki;
            // Only the files of the selected kind are removed. File.Delete ignores missing files,
            // so a fresh temp folder causes no error.
            if (rodzajPlikow == "jpk")
                pliki = new string[] { "jpk.xml", "jpk.xml.zip", "jpk.xml.zip.aes", "InitUpload.xml", "InitUpload.xml.xades" };
            else if (rodzajPlikow == "zus")
                pliki = new string[] { "zus.xml", "zussigned.txt" };
            else
                pliki = new string[] { "deklaracjaxml.txt", "deklaracjasigned.txt", "doksigned.txt" };
            foreach (string plik in pliki)
                File.Delete(Path.GetTempPath() + plik);
        }

        //wybór certyfikatu do podpisu, null gdy użytkownik anulował
        private X509Certificate2 sprawdzCertyfikat()
        {
            // The default constructor opens the current user's personal store.
            X509Store store = new X509Store();
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection collection = store.Certificates;
            // Unless the checkbox allows all certificates, the list is limited to valid
            // certificates with signing key usages. The last argument, true, drops certificates
            // that fail validation.
            if (!checkboxCertyfikaty.Checked)
            {
                collection = store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.NonRepudiation, true);
                collection.AddRange(store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
            }
            // Activating the form first lets the owned selection dialog open in front of other
            // windows.
            Activate();
            X509Certificate2Collection wybrane = X509Certificate2UI.SelectFromCollection(collection, "Proszę wybrać certyfikat do podpisu:", "", X509SelectionFlag.SingleSelection, Handle);
            store.Close();
            return wybrane.Count > 0 ? wybrane[0] : null;
        }

        //podpis deklaracji: XML-DSig otoczony (RSA-SHA256), certyfikat w KeyInfo
        public string SignXmlWithCertificate(XmlDocument doc, X509Certificate2 cert, string context)
        {
            try
            {
                SignedXml signedXml = new SignedXml(doc);
                signedXml.SigningKey = cert.PrivateKey;
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
                // An empty URI references the whole document. The enveloped transform leaves the
                // Signature element out of its own digest.
                Reference reference = new Reference("");
                reference.DigestMethod = SignedXml.XmlDsigSHA256Url;
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(cert));
                signedXml.KeyInfo = keyInfo;
                signedXml.ComputeSignature();
                // The signature is imported into the document and appended as the last child of
                // the root element. The result is the full signed document.
                doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
                return doc.OuterXml;
            }
            catch (Exception ex)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "Błąd podpisu (" + context + "): " + ex.ToString());
                return null;
            }
        }

        //wysyłka zaszyfrowanego pliku z folderu tymczasowego na adres z bramki
        public void sendBlob(string url, string fileName, string blobType)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Put, url);
                // Reads the whole file from the temp folder into memory, so the file must still
                // exist when the gateway's upload address is used.
                request.Content = new ByteArrayContent(File.ReadAllBytes(Path.GetTempPath() + fileName));
                request.Headers.Add("x-ms-blob-type", blobType);
                // Result blocks until the PUT completes. EnsureSuccessStatusCode throws on any
                // non-2xx status, which stops the JPK flow before FinishUpload is called.
                client.SendAsync(request).Result.EnsureSuccessStatusCode();
            }
        }

        public string PostFinishUpload(string url, string referenceNumber, string blobName)
        {
            // Serialises to {"ReferenceNumber":…,"AzureBlobNameList":[blobName]}, one blob per
            // reference.
            string json = JsonConvert.SerializeObject(new { ReferenceNumber = referenceNumber, AzureBlobNameList = new string[] { blobName } });
            using (HttpClient client = new HttpClient())
            {
                // The HTTP status is not checked. Whatever body comes back is logged and returned.
                string odp = client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
                AddLogDoPliku(DateTime.Now.ToString(), "FinishUpload: " + odp);
                return odp;
            }
        }

        public string convertProtocol(Protocols p)
        {
            // The enum's numeric value as text; for example, a member with value 2 gives "2". This
            // is the form stored in the "Id" setting.
            return ((int)p).ToString();
        }

        private void drukarka_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected protocol's number is saved at once, so wydrukuj_paragon sees the change
            // on its next call.
            Settings.Default["Id"] = ((Item)drukarka.SelectedItem).Value;
            Settings.Default.Save();
        }

        private void connect_Click(object sender, EventArgs e)
        {
            try
            {
                mySerialPort.PortName = comboBox1.Text;
                // DiscardNull is set only when not running on Mono, which Type.GetType detects by
                // the Mono.Runtime type.
                if (Type.GetType("Mono.Runtime") == null) mySerialPort.DiscardNull = true;
                mySerialPort.Open();
                // comOpen mirrors the port state, and both the timer and wydrukuj_paragon check it
                // before using the port.
                comOpen = mySerialPort.IsOpen;
            }
            catch (Exception ex)
            {
                comOpen = false;
                status.Text = "Brak połączenia z wybranym portem";
                MessageBox.Show("Wystąpił błąd otwarcia portu: " + ex.Message, "Błąd portu", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Settings.Default["LastPrinter"] = comboBox1.Text;
            Settings.Default.Save();
            status.Text = "Podłączono do urządzenia.";
            comboBox1.Enabled = false;
            connect.Enabled = false;
            disconnect.Enabled = true;
            // Once the port is open, a BEL character is sent first. When the ignoreErrors setting
            // is "true", the "3#e" command follows.
            mySerialPort.Write("\u0007");
            if (Settings.Default["ignoreErrors"].ToString() == "true") new InnovaDF1().InnovaDF1Write("3#e", mySerialPort, false);
        }

        private void disconnect_Click(object sender, EventArgs e)
        {
            // The UI is reset even if the port was already closed, so the Connect button becomes
            // available again.
            mySerialPort.Close();
            comOpen = false;
            status.Text = "Rozłączono z urządzeniem.";
            comboBox1.Enabled = true;
            connect.Enabled = true;
            disconnect.Enabled = false;
        }

        //Mono nie zgłasza SerialPort.DataReceived, więc odpowiedzi drukarki odczytuje timer
        private void odczyt_Tick(object sender, EventArgs e)
        {
            // The timer only drains bytes that have already arrived, so it never waits on a read
            // timeout.
            if (comOpen && mySerialPort.IsOpen && mySerialPort.BytesToRead > 0)
                odczytajDrukarke(mySerialPort.ReadExisting());
        }

        //dzieli odpowiedzi drukarki na bajty statusu, ramki Thermal (ESC P ... ESC \) i POSNET (STX ... ETX)
        public void odczytajDrukarke(string dane)
        {
            buforDrukarki += dane;
            FiscalPrinterLogger logger = new FiscalPrinterLogger(this);
            while (buforDrukarki.Length > 0)
            {
                // The first character decides the frame type. ESC opens a frame that ends with ESC
                // followed by a backslash, STX opens one that ends with ETX, and any other
                // character is a single status byte.
                string koniec = buforDrukarki[0] == '\u001b' ? "\u001b\\" : buforDrukarki[0] == '\u0002' ? "\u0003" : "";
                int i = koniec == "" ? 0 : buforDrukarki.IndexOf(koniec, 1);
                // An unfinished frame stays in buforDrukarki until a later tick brings its
                // terminator.
                if (i < 0)
                    return;
                string odp = buforDrukarki.Substring(0, koniec == "" ? 1 : i + koniec.Length);
                buforDrukarki = buforDrukarki.Substring(odp.Length);
                AddLogDoPliku(DateTime.Now.ToString(), "Drukarka: " + odp);
                if (koniec == "")
                    logger.CheckLog(Convert.ToString(odp[0], 2).PadLeft(8, '0').ToCharArray());
                else if (koniec == "\u0003" && !odp.Contains("vatget"))
                    logger.CheckLogPosnet(odp);
                else
                {
                    // ESC frames, and STX frames containing "vatget", are split on '/' with field
                    // 0 replaced by the whole frame.
                    string[] pola = odp.Split('/');
                    pola[0] = odp;
                    logger.CheckLog2(pola);
                }
            }
        }

        //paragon ze strony: pierwsza linia "suma|wpłata|", kolejne "nazwa;ilość;stawka;cena;wartość;rabat"
        public string wydrukuj_paragon(string message)
        {
            if (comOpen == false)
                return "ERR|Program AlnoDor nie jest połączony z drukarką";
            // Carriage returns and empty lines are dropped. An empty message makes linie[0] throw
            // inside the try below, which is reported as "ERR|".
            string[] linie = message.Replace("\r", "").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string typ;
            // The stored Id is mapped to a printer dialect. Unknown values fall back to THERMAL,
            // and an Id that is not a number throws here outside the try.
            switch ((Protocols)Int32.Parse(Settings.Default["Id"].ToString()))
            {
                case Protocols.POSNET:
                case Protocols.POSPAY:
                    typ = "POSNET";
                    break;
                case Protocols.ELAZAB_ZETA:
                case Protocols.ELAZAB_MERA:
                    typ = "ELZAB";
                    break;
                case Protocols.NOVITUS:
                    typ = "NOVITUS";
                    break;
                case Protocols.NOVITUS_BONO:
                    typ = "NOVITUS_BONO";
                    break;
                default:
                    typ = "THERMAL";
                    break;
            }
            try
            {
                return new InnovaDF1().drukujParagon(typ, "0", "0", linie[0], linie.Skip(1).ToArray(), mySerialPort, Settings.Default["debugCheckbox"].ToString());
            }
            catch (Exception ex)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "Błąd wydruku paragonu: " + ex.ToString());
                return "ERR|" + ex.Message;
            }
        }

        //połączenie z terminalem płatniczym; pierwsza wiadomość terminala otwiera sesję
        public Boolean ConnectTerminal()
        {
            try
            {
                // Any previous terminal connection is closed first, so only one reader thread
                // holds an open socket.
                if (socketServer != null)
                    socketServer.Close();
                socketServer = new TcpClient(Settings.Default["TerminalAddress"].ToString(), Int32.Parse(Settings.Default["TerminalPort"].ToString()));
                // Reading runs on a background thread, so the blocking ReadLine calls never freeze
                // the UI and the thread does not keep the process alive.
                new Thread(czytajTerminal) { IsBackground = true }.Start(socketServer);
                return true;
            }
            catch (Exception ex)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "Brak połączenia z terminalem: " + ex.Message);
                return false;
            }
        }

        private void czytajTerminal(object klient)
        {
            try
            {
                StreamReader reader = new StreamReader(((TcpClient)klient).GetStream(), Encoding.UTF8);
                // The first line only marks that a session exists and is not forwarded to the
                // browser.
                sesja_terminal = reader.ReadLine() != null;
                string linia;
                while ((linia = reader.ReadLine()) != null)
                {
                    AddLogDoPliku(DateTime.Now.ToString(), "Terminal: " + linia);
                    // Each later line goes unchanged to the browser session. The loop ends when
                    // the terminal closes the connection.
                    sessionBrowser.Send(linia);
                }
            }
            catch (Exception ex)
            {
                AddLogDoPliku(DateTime.Now.ToString(), "Terminal rozłączony: " + ex.Message);
            }
        }

        public void SendToTerminal(string dane)
        {
            // Messages are newline-terminated UTF-8, matching the line-based reading in
            // czytajTerminal. ConnectTerminal must have succeeded before this is called.
            byte[] bajty = Encoding.UTF8.GetBytes(dane + "\n");
            socketServer.GetStream().Write(bajty, 0, bajty.Length);
        }

    }//public partial class Form1 : Form
}//namespace RSV232
