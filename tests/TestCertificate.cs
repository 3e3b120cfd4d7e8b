using System.Security.Cryptography.X509Certificates;

namespace Security.Tests
{
    static class TestCertificate
    {
        // A signing certificate with its private key (key usage digitalSignature and nonRepudiation).
        public static X509Certificate2 Create()
        {
            return new X509Certificate2("podpis.pfx", "test", X509KeyStorageFlags.Exportable);
        }
    }
}
