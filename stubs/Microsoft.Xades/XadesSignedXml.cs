// Stand-in for the XAdES library (not served by the registry). Only the members that AlnoDor and
// SelvaVo call: AddXadesObject puts the QualifyingProperties into a ds:Object and adds the
// reference to its SignedProperties as the second reference of SignedInfo.References.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Xades.Xml;

namespace Microsoft.Xades
{
    public class XadesSignedXml : SignedXml
    {
        public const string XadesNamespaceUri = "http://uri.etsi.org/01903/v1.3.2#";
        private XmlElement signedProperties;

        private readonly string baseUri;

        public XadesSignedXml(XmlDocument document) : base(document)
        {
            baseUri = document.BaseURI;
        }

        public new void ComputeSignature()
        {
            ResolveExternalReferences();
            base.ComputeSignature();
        }

        public new bool CheckSignature()
        {
            ResolveExternalReferences();
            return base.CheckSignature();
        }

        // A reference to a file beside the document (detached signature) is digested from the
        // file's bytes, as on .NET Framework; Mono's SignedXml does not resolve such URIs.
        private void ResolveExternalReferences()
        {
            ArrayList references = new ArrayList(SignedInfo.References);
            SignedInfo.References.Clear();
            foreach (Reference reference in references)
            {
                if (string.IsNullOrEmpty(reference.Uri) || reference.Uri[0] == '#')
                {
                    AddReference(reference);
                    continue;
                }
                Stream content = new MemoryStream(File.ReadAllBytes(new Uri(new Uri(baseUri), reference.Uri).LocalPath));
                Reference file = new Reference(content) { Uri = reference.Uri, Id = reference.Id, Type = reference.Type, DigestMethod = reference.DigestMethod, DigestValue = reference.DigestValue };
                foreach (Transform transform in reference.TransformChain)
                    file.AddTransform(transform);
                AddReference(file);
            }
        }

        public void AddXadesObject(XadesObject xadesObject)
        {
            XmlElement obj = xadesObject.GetXml();
            DataObject dataObject = new DataObject();
            dataObject.LoadXml(obj);
            AddObject(dataObject);
            signedProperties = (XmlElement)obj.GetElementsByTagName("SignedProperties", XadesNamespaceUri)[0];

            Reference reference = new Reference("#" + signedProperties.GetAttribute("Id"));
            reference.Type = "http://uri.etsi.org/01903#SignedProperties";
            reference.AddTransform(new XmlDsigExcC14NTransform());
            AddReference(reference);
        }

        // The SignedProperties lie in the signature's own object until the signature is appended.
        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            XmlElement element = base.GetIdElement(document, idValue);
            if (element == null && signedProperties != null && signedProperties.GetAttribute("Id") == idValue)
                return signedProperties;
            return element;
        }
    }

    public class XadesObject
    {
        public string Id;
        public QualifyingProperties QualifyingProperties = new QualifyingProperties();

        public XmlElement GetXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement obj = doc.CreateElement("ds", "Object", SignedXml.XmlDsigNamespaceUrl);
            obj.SetAttribute("Id", Id);
            doc.AppendChild(obj);
            obj.AppendChild(QualifyingProperties.GetXml(doc, Id + "-SignedProperties"));
            return obj;
        }
    }

    public class QualifyingProperties
    {
        public string Target;
        public SignedProperties SignedProperties = new SignedProperties();

        internal XmlElement GetXml(XmlDocument doc, string signedPropertiesId)
        {
            XmlElement qp = XadesElements.Element(doc, "QualifyingProperties");
            qp.SetAttribute("xmlns:ds", SignedXml.XmlDsigNamespaceUrl);
            qp.SetAttribute("Target", Target);
            XmlElement sp = XadesElements.Element(qp, "SignedProperties");
            sp.SetAttribute("Id", signedPropertiesId);
            SignedProperties.SignedSignatureProperties.AppendXml(XadesElements.Element(sp, "SignedSignatureProperties"));
            XmlElement sdop = XadesElements.Element(sp, "SignedDataObjectProperties");
            foreach (DataObjectFormat format in SignedProperties.SignedDataObjectProperties.DataObjectFormatCollection)
            {
                XmlElement dof = XadesElements.Element(sdop, "DataObjectFormat");
                dof.SetAttribute("ObjectReference", format.ObjectReferenceAttribute);
                XadesElements.Element(dof, "MimeType").InnerText = format.MimeType;
            }
            return qp;
        }
    }

    public class SignedProperties
    {
        public SignedSignatureProperties SignedSignatureProperties = new SignedSignatureProperties();
        public SignedDataObjectProperties SignedDataObjectProperties = new SignedDataObjectProperties();
    }

    public class SignedSignatureProperties
    {
        public DateTime SigningTime;
        public SigningCertificate SigningCertificate = new SigningCertificate();
        public SignaturePolicyIdentifier SignaturePolicyIdentifier = new SignaturePolicyIdentifier();

        internal void AppendXml(XmlElement ssp)
        {
            XadesElements.Element(ssp, "SigningTime").InnerText = XmlConvert.ToString(SigningTime, XmlDateTimeSerializationMode.Local);
            XmlElement sc = XadesElements.Element(ssp, "SigningCertificate");
            foreach (Cert cert in SigningCertificate.CertCollection)
            {
                XmlElement c = XadesElements.Element(sc, "Cert");
                XmlElement digest = XadesElements.Element(c, "CertDigest");
                XadesElements.DsElement(digest, "DigestMethod").SetAttribute("Algorithm", cert.CertDigest.DigestMethod.Algorithm);
                XadesElements.DsElement(digest, "DigestValue").InnerText = Convert.ToBase64String(cert.CertDigest.DigestValue);
                XmlElement issuerSerial = XadesElements.Element(c, "IssuerSerial");
                XadesElements.DsElement(issuerSerial, "X509IssuerName").InnerText = cert.IssuerSerial.X509IssuerName;
                XadesElements.DsElement(issuerSerial, "X509SerialNumber").InnerText = cert.IssuerSerial.X509SerialNumber;
            }
            XmlElement policy = XadesElements.Element(ssp, "SignaturePolicyIdentifier");
            if (SignaturePolicyIdentifier.SignaturePolicyImplied)
                XadesElements.Element(policy, "SignaturePolicyImplied");
        }
    }

    public class SigningCertificate
    {
        public List<Cert> CertCollection = new List<Cert>();
    }

    public class SignaturePolicyIdentifier
    {
        public bool SignaturePolicyImplied;
    }

    public class SignedDataObjectProperties
    {
        public List<DataObjectFormat> DataObjectFormatCollection = new List<DataObjectFormat>();
    }

    public class DataObjectFormat
    {
        public string ObjectReferenceAttribute;
        public string MimeType;
    }

    public class Cert
    {
        public IssuerSerial IssuerSerial = new IssuerSerial();
        public CertDigest CertDigest = new CertDigest();
    }

    public class IssuerSerial
    {
        public string X509IssuerName;
        public string X509SerialNumber;
    }

    public class CertDigest
    {
        public byte[] DigestValue;
        public DigestMethod DigestMethod = new DigestMethod();
    }

    public class DigestMethod
    {
        public string Algorithm;
    }
}

namespace Microsoft.Xades.Xml
{
    public static class XadesElements
    {
        public static XmlElement Element(XmlDocument doc, string name)
        {
            return doc.CreateElement("xades", name, XadesSignedXml.XadesNamespaceUri);
        }

        public static XmlElement Element(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(Element(parent.OwnerDocument, name));
        }

        public static XmlElement DsElement(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("ds", name, SignedXml.XmlDsigNamespaceUrl));
        }
    }
}
