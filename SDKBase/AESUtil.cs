/*
 * Encrypts UTF-8 text to raw bytes and decrypts it back with AES-128 in ECB mode with PKCS7
 * padding, deriving the 16-byte key from a caller string. Both methods build the key the same way,
 * so text encrypted with a key string round-trips through AESDecrypt given the same key string.
 * ECB takes no IV, and each call creates, uses and clears its own cipher object, so calls share no
 * state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace SDKBase
{
    public static class AESUtil
    {
        private static byte[] _aesKetByte = new byte[]
            {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};

        private static string _aesKeyStr = Encoding.UTF8.GetString(_aesKetByte);

        public static byte[] AesEncryptBytes(string Data, string Key)
        {
            MemoryStream mStream = new MemoryStream();
            RijndaelManaged aes = new RijndaelManaged();

            byte[] plainBytes = Encoding.UTF8.GetBytes(Data);
            byte[] bKey = new Byte[16];
            // Pads the key string with spaces to 16 chars, ASCII-encodes it and keeps the first 16
            // bytes: "abc" becomes abc plus 13 spaces, a longer key is cut to 16, and non-ASCII
            // chars turn into '?'.
            Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = 128;
            aes.Key = bKey;
            CryptoStream cryptoStream = new CryptoStream(mStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            try
            {
                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                // Writes the final PKCS7 padding block, so the ciphertext length is always a
                // multiple of 16: 5 plaintext bytes give 16, exactly 16 give 32.
                cryptoStream.FlushFinalBlock();
                return mStream.ToArray();
            }
            finally
            {
                cryptoStream.Close();
                mStream.Close();
                aes.Clear();
            }
        }

        public static string AESDecrypt(byte[] Data, string Key)
        {
            Byte[] EncryptedData = Data;
            Byte[] bKey = new Byte[16];
            Array.Copy(Encoding.ASCII.GetBytes(Key.PadRight(bKey.Length)), bKey, bKey.Length);
            MemoryStream mSteam = new MemoryStream(EncryptedData);
            RijndaelManaged aes = new RijndaelManaged();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.KeySize = 128;
            aes.Key = bKey;
            CryptoStream cryptoStream = new CryptoStream(mSteam, aes.CreateDecryptor(), CryptoStreamMode.Read);
            try
            {
                // PKCS7 plaintext is never longer than its ciphertext, so a buffer of Data.Length
                // plus slack always fits; only the len bytes actually read are copied out.
                byte[] tmp = new byte[EncryptedData.Length + 32];
                // 一次 Read 可能只读出一部分，读到流结束为止
                int len = 0;
                int read;
                while ((read = cryptoStream.Read(tmp, len, tmp.Length - len)) > 0)
                {
                    len += read;
                }
                byte[] ret = new byte[len];
                Array.Copy(tmp, 0, ret, 0, len);
                // A wrong key or damaged input normally fails the padding check during the reads
                // and throws instead of returning text.
                return Encoding.UTF8.GetString(ret);
            }
            finally
            {
                cryptoStream.Close();
                mSteam.Close();
                aes.Clear();
            }
        }
    }
}
