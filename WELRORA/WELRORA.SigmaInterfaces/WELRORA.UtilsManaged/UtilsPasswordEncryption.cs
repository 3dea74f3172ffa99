using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The passwords of the users as stored in the database: AES encrypted, Base64 text.
    /// </summary>
    public static class UtilsPasswordEncryption
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("WELRORA.CondorSigma.Users");

        /// <summary>
        /// The stored text of the password.
        /// </summary>
        public static string EncryptString(string password)
        {
            using (Aes aes = CreateAes())
            using (var stream = new MemoryStream())
            {
                using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(password);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// The password from its stored text; an empty one for none.
        /// </summary>
        public static SecureString DecryptString(string encrypted)
        {
            var result = new SecureString();
            if (!string.IsNullOrEmpty(encrypted))
            {
                using (Aes aes = CreateAes())
                using (var crypto = new CryptoStream(new MemoryStream(Convert.FromBase64String(encrypted)), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    foreach (char c in reader.ReadToEnd())
                    {
                        result.AppendChar(c);
                    }
                }
            }
            result.MakeReadOnly();
            return result;
        }

        /// <summary>
        /// The text of the password (e.g. to show it in a password box).
        /// </summary>
        public static string ToInsecureString(SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            IntPtr pointer = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(pointer);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(pointer);
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (var key = new Rfc2898DeriveBytes("CondorSigma", Salt, 1000))
            {
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }
    }
}
