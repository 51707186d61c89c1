// The private half of this key was never kept anywhere: the pair was generated, only this public
// half was copied out, and the private key was discarded at once. No token can verify against it,
// so no licence passes the check until the licence server's operator supplies the real public key.

namespace BWICCompliance.Revit.Licensing;

/// <summary>
/// The licence server's RSA public key, against which the signature of every licence token is
/// checked. It is not secret.
/// </summary>
public static class LicenseServerKey
{
    /// <summary>The key in PEM form (PKCS#1, "RSA PUBLIC KEY").</summary>
    public const string Pem =
        "-----BEGIN RSA PUBLIC KEY-----\n" +
        "MIIBCgKCAQEAuNVWHRxVVZAhOnUkBe7PWUNYE8sGspnp/v3lYrE4Ab+62Hsv7aHN\n" +
        "n7+O8C+DIoYm2B66jn4eUqY+HyilpMIV/bvgfz6g/xZYtXbkDl7dBtxAm8FcfeZQ\n" +
        "m4qrc8xl+vtHmN6PlGYLpkJgdPPGdTcYnD+9krGuyPOfKgeAhAOcwrQEDmhehXun\n" +
        "b6Gj9E/aU2vNBNSOpS/Ytq1GdJtLdZ3QAR2kIsvNd5jv41EJhuFnC0nCX6DOXr/n\n" +
        "JhAisPbHhkkol4wBeL29YkAZBMss5qUYQB5hVF3E131rT5v14XPYzcmikNrXNOJX\n" +
        "P4fAAYPJGlg4t8bOcDpt5HZH5Ss28WTZKwIDAQAB\n" +
        "-----END RSA PUBLIC KEY-----\n";
}
