using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace GarreRa
{
    /// <summary>
    /// Round-trips strings through DES plus Base64, and objects through XML. Encrypt and Decrypt
    /// must keep the same key, IV and character swap.
    /// </summary>
    public static class DataTranslate
    {
        public static string Encrypt(string sSource)
        {
            // DES needs an 8-byte key and IV. These strings give 8 UTF-8 bytes each, and another
            // length makes CreateEncryptor throw.
            string sKeyInfo = "sKeyInfo";
            string sIVRInfo = "sIVRInfo";
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(sSource);
            MemoryStream ms = new MemoryStream();
            DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
            CryptoStream cs = new CryptoStream(ms, desCSP.CreateEncryptor(System.Text.Encoding.UTF8.GetBytes(sKeyInfo),
            System.Text.Encoding.UTF8.GetBytes(sIVRInfo)),
            CryptoStreamMode.Write);
            cs.Write(buff, 0, buff.Length);
            // Writes the padded last block. Without it, ms lacks the final 8-byte block and
            // Decrypt fails.
            cs.FlushFinalBlock();
            // Base64 never emits '%', so swapping '+' for it can be undone exactly in Decrypt.
            return Convert.ToBase64String(ms.ToArray()).Replace("+", "%");
        }

        public static string Decrypt(string sSource)
        {
            string sKeyInfo = "sKeyInfo";
            string sIVRInfo = "sIVRInfo";
            
            // Undoes Encrypt's swap. Input not made by Encrypt throws FormatException or
            // CryptographicException.
            sSource = sSource.Replace("%", "+");
            byte[] buff = Convert.FromBase64String(sSource);
            MemoryStream ms = new MemoryStream();
            DESCryptoServiceProvider desCSP = new DESCryptoServiceProvider();
            CryptoStream cs = new CryptoStream(ms, desCSP.CreateDecryptor(System.Text.Encoding.UTF8.GetBytes(sKeyInfo),
            System.Text.Encoding.UTF8.GetBytes(sIVRInfo)),
            CryptoStreamMode.Write);
            cs.Write(buff, 0, buff.Length);
            cs.FlushFinalBlock();
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        public static string Serialize(Object o)
        {
            // Uses the runtime type, so Deserialize<T> must name that same type.
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            StringBuilder sb = new StringBuilder();
            StringWriter writer = new StringWriter(sb);
            serializer.Serialize(writer, o);
            return sb.ToString();
        }

        public static T Deserialize<T>(string s)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched.
            doc.XmlResolver = null;

            try
            {
                doc.LoadXml(s);
                XmlNodeReader reader = new XmlNodeReader(doc.DocumentElement);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                object result = serializer.Deserialize(reader);
                return (T)result;
            }
            catch
            {
                // Bad XML or a type mismatch returns default(T), which is null for lists.
                return default(T);
            }
        }
    }
}
