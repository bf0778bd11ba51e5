/*
 * Computes MD5 digests of a byte array, a prefix of one, a stream or a file, and formats digests
 * as lowercase hexadecimal text; each call creates its own MD5CryptoServiceProvider.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace update
{
    public class Md5Hash
    {
        public static byte[] Hash(byte[] data)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(data);
        }

        public static byte[] Hash(byte[] data, int Length)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(data, 0, Length);
        }

        public static byte[] Hash(Stream Flux)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return md5.ComputeHash(Flux);
        }

        /// <summary>
        /// Opens the file read-only with FileShare.ReadWrite, so a file another process holds open
        /// for writing can still be hashed; the stream is closed even when hashing throws.
        /// </summary>
        public static byte[] Hash(string Filename)
        {
            Stream f = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                return md5.ComputeHash(f);
            }
            finally { f.Close(); }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits; with Separated the pairs are joined by
        /// dashes and the leading dash is dropped, so bytes 0x0A,0xFF give 0a-ff rather than 0aff.
        /// A 16-byte MD5 digest yields 32 or 47 characters.
        /// </summary>
        public static string FormatHash(byte[] Hash, bool Separated)
        {
            if (Separated)
            {
                string Txt = "";
                foreach (byte o in Hash)
                    Txt += "-" + String.Format("{0:x2}", o);
                return Txt.Substring(1);
            }
            else
            {
                string Txt = "";
                foreach (byte o in Hash)
                    Txt += String.Format("{0:x2}", o);
                return Txt;
            }
        }

        public static string HexaHash(byte[] data)
        {
            return FormatHash(Hash(data), false);
        }

        public static string HexaHash(byte[] data, int Len)
        {
            return FormatHash(Hash(data, Len), false);
        }

        public static string SeparatedHexaHash(byte[] data)
        {
            return FormatHash(Hash(data), true);
        }
    }
}
