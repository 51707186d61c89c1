using System;
using System.Collections.Generic;
using System.Text;

namespace DalviRo.Licensing
{
    /// <summary>
    /// The unpadded URL-safe Base64 of compact signed tokens (RFC 7515): "-" and "_" in place of
    /// "+" and "/", and no "=".
    /// </summary>
    public static class Base64Url
    {
        /// <summary>
        /// The three dot-separated parts of a compact token: header, payload and signature.
        /// Throws FormatException unless there are exactly three, none of them empty.
        /// </summary>
        public static IReadOnlyList<string> Split(string token)
        {
            if (token == null)
                throw new FormatException("No licence token was given.");

            var parts = token.Trim().Split('.');
            if (parts.Length != 3)
                throw new FormatException("A licence token has three parts separated by dots; this one has " + parts.Length + ".");
            foreach (var part in parts)
                if (part.Length == 0)
                    throw new FormatException("A part of the licence token is empty.");
            return parts;
        }

        /// <summary>
        /// The bytes one part encodes. Throws FormatException for characters outside the URL-safe
        /// alphabet, padding, or a length no encoding can have.
        /// </summary>
        public static byte[] Decode(string text)
        {
            if (text == null)
                throw new FormatException("Nothing was given to decode.");

            var standard = new StringBuilder(text.Length + 3);
            foreach (var c in text)
            {
                if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c >= '0' && c <= '9')
                    standard.Append(c);
                else if (c == '-')
                    standard.Append('+');
                else if (c == '_')
                    standard.Append('/');
                else
                    throw new FormatException("'" + c + "' is not a URL-safe Base64 character.");
            }

            // One character left over carries only six bits, which is less than a byte.
            if (standard.Length % 4 == 1)
                throw new FormatException("The text has a length no Base64 encoding can have.");
            while (standard.Length % 4 != 0)
                standard.Append('=');
            return Convert.FromBase64String(standard.ToString());
        }
    }
}
