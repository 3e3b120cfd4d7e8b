// Stand-in for the external signers that AlnoDor's old sign mode starts from its working folder:
// RenririoPodpisywanieDeklaracji.exe, RenririoPodpisywanieZUS.exe and
// RenririoPodpisywanieDokumentow.exe are this one program, which does the job its file name names.
// It reads the temp files AlnoDor writes, lets the user pick the certificate (certyfikatyAll.txt
// "True": the whole store), signs (XML-DSig for the declaration, XAdES for ZUS, CMS for a
// document), writes the file AlnoDor reads and prints 0. Cancelled: no file.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Xades;

class Signer
{
    [STAThread]
    static void Main()
    {
        string tmp = Path.GetTempPath();
        string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        X509Store store = new X509Store();
        store.Open(OpenFlags.ReadOnly);
        X509Certificate2Collection certificates = store.Certificates;
        if (!File.Exists(tmp + "certyfikatyAll.txt") || File.ReadAllText(tmp + "certyfikatyAll.txt") != "True")
            certificates = certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.NonRepudiation, true);
        File.Delete(tmp + "certyfikatyAll.txt");
        X509Certificate2Collection chosen = X509Certificate2UI.SelectFromCollection(certificates, "Podpis: " + name, "Proszę wybrać certyfikat do podpisu:", X509SelectionFlag.SingleSelection, IntPtr.Zero);
        store.Close();
        if (chosen.Count > 0)
        {
            X509Certificate2 cert = chosen[0];
            if (name.EndsWith("Dokumentow"))
            {
                string ext = File.ReadAllText(tmp + "ext.txt");
                SignedCms cms = new SignedCms(new ContentInfo(File.ReadAllBytes(tmp + "dokument." + ext)), true);
                cms.ComputeSignature(new CmsSigner(cert));
                File.WriteAllText(tmp + "doksigned.txt", "OKDOK" + Convert.ToBase64String(cms.Encode()));
            }
            else
            {
                bool zus = name.EndsWith("ZUS");
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(tmp + (zus ? "zus.xml" : "deklaracjaxml.txt"));
                XadesSignedXml signed = new XadesSignedXml(doc) { SigningKey = cert.PrivateKey };
                signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
                signed.Signature.Id = "signId";
                Reference reference = new Reference(zus ? "zus.xml" : "") { Id = "r-id-1", DigestMethod = SignedXml.XmlDsigSHA256Url };
                if (!zus)
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.KeyInfo = new KeyInfo();
                signed.KeyInfo.AddClause(new KeyInfoX509Data(cert));
                if (zus)
                {
                    XadesObject xades = new XadesObject { Id = "objectId" };
                    xades.QualifyingProperties.Target = "#signId";
                    xades.QualifyingProperties.SignedProperties.SignedSignatureProperties.SigningTime = DateTime.Now;
                    xades.QualifyingProperties.SignedProperties.SignedSignatureProperties.SignaturePolicyIdentifier.SignaturePolicyImplied = true;
                    signed.AddXadesObject(xades);
                }
                signed.ComputeSignature();
                if (zus)
                    File.WriteAllText(tmp + "zussigned.txt", signed.GetXml().OuterXml);
                else
                {
                    doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
                    File.WriteAllText(tmp + "deklaracjasigned.txt", doc.OuterXml);
                }
            }
        }
        Console.WriteLine("0");
    }
}
