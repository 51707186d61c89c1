using System;
using System.Security.Cryptography;

namespace DalviRo.Licensing
{
    /// <summary>Reads an RSA public key written in PEM.</summary>
    public static class RsaPublicKey
    {
        /// <summary>
        /// The public key of a PEM "PUBLIC KEY" (SubjectPublicKeyInfo) or "RSA PUBLIC KEY" (PKCS#1)
        /// block. Anything else, a private key included, is refused with an ArgumentException.
        /// </summary>
        public static RSAParameters FromPem(string pem)
        {
            if (string.IsNullOrWhiteSpace(pem))
                throw new ArgumentException("No public key was given.", nameof(pem));

            PemFields fields;
            if (!PemEncoding.TryFind(pem, out fields))
                throw new ArgumentException("The public key is not in PEM form.", nameof(pem));

            var label = pem[fields.Label];
            var der = Convert.FromBase64String(pem[fields.Base64Data]);
            using (var rsa = RSA.Create())
            {
                try
                {
                    int read;
                    if (label == "PUBLIC KEY")
                        rsa.ImportSubjectPublicKeyInfo(der, out read);
                    else if (label == "RSA PUBLIC KEY")
                        rsa.ImportRSAPublicKey(der, out read);
                    else
                        throw new ArgumentException("A PEM block labelled \"" + label + "\" is not an RSA public key.", nameof(pem));
                }
                catch (CryptographicException ex)
                {
                    throw new ArgumentException("The public key could not be read: " + ex.Message, nameof(pem), ex);
                }
                return rsa.ExportParameters(false);
            }
        }
    }
}
