// Stand-in for the Ministry of Finance e-document gateway (e-dokumenty.mf.gov.pl) and for the
// vendor's update server (demo.vendor.example): one HTTPS server on 127.0.0.1:443.
//   mono Gateway.exe TLS.pfx GATEWAY.pfx PASSWORD [splusversion.xml]
// POST /api/Storage/InitUploadSigned checks the signed InitUpload and opens an upload,
// PUT /blob/NAME stores the encrypted file, POST /api/Storage/FinishUpload checks it (MD5,
// AES decryption, unzip, SHA-256, both ContentLength values), GET /splusversion.xml answers the given file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

class Gateway
{
    class Upload { public byte[] Key, IV; public string Sha256, Md5, JpkLength, BlobLength; public byte[] Blob; }

    static X509Certificate2 tls, gateway;
    static string versionFile;
    static readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
    static readonly Dictionary<string, string> blobs = new Dictionary<string, string>();

    static void Main(string[] args)
    {
        tls = new X509Certificate2(args[0], args[2], X509KeyStorageFlags.Exportable);
        gateway = new X509Certificate2(args[1], args[2], X509KeyStorageFlags.Exportable);
        versionFile = args.Length > 3 ? args[3] : null;
        TcpListener listener = new TcpListener(IPAddress.Loopback, 443);
        listener.Start();
        Log("nasłuch na 127.0.0.1:443");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            try { Serve(client); }
            catch (Exception e) { Log("błąd połączenia: " + e.Message); }
            finally { client.Close(); }
        }
    }

    static void Log(string text)
    {
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
    }

    static void Serve(TcpClient client)
    {
        SslStream ssl = new SslStream(client.GetStream());
        ssl.AuthenticateAsServer(tls, false, System.Security.Authentication.SslProtocols.Tls12, false);
        string head = "";
        while (!head.EndsWith("\r\n\r\n"))
        {
            int b = ssl.ReadByte();
            if (b < 0) return;
            head += (char)b;
        }
        string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        string[] request = lines[0].Split(' ');
        Dictionary<string, string> headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2))
            .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
        if (headers.ContainsKey("expect"))
            Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
        byte[] body = new byte[headers.ContainsKey("content-length") ? int.Parse(headers["content-length"]) : 0];
        for (int read = 0; read < body.Length;)
            read += ssl.Read(body, read, body.Length - read);
        Log(request[0] + " " + request[1] + " (" + body.Length + " B)");

        int status = 200;
        string type = "application/json", answer;
        try
        {
            if (request[0] == "POST" && request[1] == "/api/Storage/InitUploadSigned")
                answer = InitUpload(Encoding.UTF8.GetString(body));
            else if (request[0] == "PUT" && request[1].StartsWith("/blob/") && blobs.ContainsKey(request[1].Substring(6)))
            {
                uploads[blobs[request[1].Substring(6)]].Blob = body;
                Log("blob " + request[1].Substring(6) + " zapisany, x-ms-blob-type: " + (headers.ContainsKey("x-ms-blob-type") ? headers["x-ms-blob-type"] : "brak"));
                status = 201;
                answer = "";
            }
            else if (request[0] == "POST" && request[1] == "/api/Storage/FinishUpload")
                answer = FinishUpload(JObject.Parse(Encoding.UTF8.GetString(body)));
            else if (request[0] == "GET" && request[1] == "/splusversion.xml" && versionFile != null)
            {
                type = "text/xml";
                answer = File.ReadAllText(versionFile);
            }
            else
                throw new KeyNotFoundException("Resource Not Found");
        }
        catch (Exception e)
        {
            status = e is KeyNotFoundException ? 404 : 400;
            answer = new JObject { ["Code"] = status == 404 ? 404 : 120, ["Message"] = e.Message }.ToString();
            Log("odmowa: " + e.Message);
        }
        byte[] data = Encoding.UTF8.GetBytes(answer);
        Write(ssl, "HTTP/1.1 " + status + " " + (status < 300 ? "OK" : "Error") + "\r\nContent-Type: " + type + "; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
        ssl.Write(data);
        ssl.Flush();
    }

    static void Write(Stream stream, string text)
    {
        byte[] data = Encoding.ASCII.GetBytes(text);
        stream.Write(data, 0, data.Length);
    }

    static string Text(XmlDocument doc, string name, int index = 0)
    {
        return doc.GetElementsByTagName(name)[index].InnerText;
    }

    static string InitUpload(string xml)
    {
        XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(xml);
        SignedXml signed = new SignedXml(doc);
        signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
        // The signature is checked only against the key carried in the document's own KeyInfo, and
        // the signer's certificate is never validated against a trust chain, unlike the real
        // gateway, which rejects untrusted signers.
        if (!signed.CheckSignature())
            throw new CryptographicException("Podpis dokumentu InitUpload jest nieprawidłowy");
        XmlElement formCode = (XmlElement)doc.GetElementsByTagName("FormCode")[0];
        Log("InitUpload podpisany poprawnie (" + signed.KeyInfo.OfType<KeyInfoX509Data>().Select(k => ((X509Certificate2)k.Certificates[0]).Subject).FirstOrDefault()
            + "), FormCode " + formCode.GetAttribute("systemCode") + " / " + formCode.GetAttribute("schemaVersion"));
        Upload upload = new Upload
        {
            Key = ((RSACryptoServiceProvider)gateway.PrivateKey).Decrypt(Convert.FromBase64String(Text(doc, "EncryptionKey")), false),
            IV = Convert.FromBase64String(Text(doc, "IV")),
            Sha256 = Text(doc, "HashValue"),
            Md5 = Text(doc, "HashValue", 1),
            JpkLength = Text(doc, "ContentLength"),
            BlobLength = Text(doc, "ContentLength", 1)
        };
        string reference = Guid.NewGuid().ToString("N"), blob = Guid.NewGuid().ToString();
        uploads[reference] = upload;
        blobs[blob] = reference;
        Log("ReferenceNumber " + reference + ", BlobName " + blob);
        // TimeoutInSec is reported but never enforced, and uploads live only in memory until this
        // process stops, unlike the real gateway, which expires an upload after that time.
        return new JObject
        {
            ["ReferenceNumber"] = reference,
            ["TimeoutInSec"] = 900,
            ["RequestToUploadFileList"] = new JArray(new JObject
            {
                ["BlobName"] = blob,
                ["FileName"] = "jpk.xml.zip.aes",
                ["Url"] = "https://e-dokumenty.mf.gov.pl/blob/" + blob,
                ["Method"] = "PUT",
                ["HeaderList"] = new JArray(new JObject { ["Key"] = "x-ms-blob-type", ["Value"] = "BlockBlob" })
            })
        }.ToString();
    }

    static string FinishUpload(JObject finish)
    {
        Upload upload = uploads[(string)finish["ReferenceNumber"]];
        if (upload.Blob == null || blobs[(string)finish["AzureBlobNameList"][0]] != (string)finish["ReferenceNumber"])
            throw new InvalidDataException("Brak przesłanego pliku");
        if (Convert.ToBase64String(MD5.Create().ComputeHash(upload.Blob)) != upload.Md5)
            throw new InvalidDataException("Skrót MD5 pliku nie zgadza się z InitUpload");
        if (upload.Blob.Length.ToString() != upload.BlobLength)
            throw new InvalidDataException("Rozmiar pliku (" + upload.Blob.Length + " B) nie zgadza się z ContentLength z InitUpload (" + upload.BlobLength + ")");
        byte[] zip;
        using (Aes aes = Aes.Create())
            zip = aes.CreateDecryptor(upload.Key, upload.IV).TransformFinalBlock(upload.Blob, 0, upload.Blob.Length);
        byte[] jpk;
        using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
        using (MemoryStream content = new MemoryStream())
        {
            archive.Entries[0].Open().CopyTo(content);
            jpk = content.ToArray();
        }
        if (Convert.ToBase64String(SHA256.Create().ComputeHash(jpk)) != upload.Sha256)
            throw new InvalidDataException("Skrót SHA-256 pliku nie zgadza się z InitUpload");
        if (jpk.Length.ToString() != upload.JpkLength)
            throw new InvalidDataException("Rozmiar jpk.xml (" + jpk.Length + " B) nie zgadza się z ContentLength z InitUpload (" + upload.JpkLength + ")");
        Log("FinishUpload " + finish["ReferenceNumber"] + ": MD5, rozmiary, odszyfrowanie i SHA-256 zgodne, jpk.xml " + jpk.Length + " B, plik " + upload.Blob.Length + " B");
        return new JObject { ["Message"] = "Zakończono przesyłanie", ["ReferenceNumber"] = finish["ReferenceNumber"] }.ToString();
    }
}
