/*
 * Encrypts and decrypts whole byte arrays with AES in CBC mode and PKCS7 padding, using a
 * caller-supplied key and IV. Both methods run the data through a CryptoStream that writes into a
 * MemoryStream and return that stream's bytes. On a padding failure, AES_Decrypt returns an empty
 * array instead of throwing, and callers treat an empty result as a rejected input.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Zalnovia.Core.UDP
{
    public class AESCrypto
    {
        public AESCrypto()
        {

        }



        public static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes, byte[] IV)
        {
            byte[] encryptedBytes = null;


            using (MemoryStream ms = new MemoryStream())
            {
                using (Aes AES = Aes.Create())
                {

                    AES.KeySize = 256;
                    AES.BlockSize = 128;
                    // Assigning Key resets KeySize to the key's real length, so passwordBytes
                    // decides the AES variant and must be 16, 24 or 32 bytes long. With a 128-bit
                    // block, the IV must be 16 bytes.
                    AES.Key = passwordBytes;
                    AES.IV = IV;
                    AES.Padding = PaddingMode.PKCS7;
                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        // Disposing the CryptoStream flushes the final padded block into ms. It
                        // has to happen before ms.ToArray, or the last block would be missing.
                        cs.Dispose();
                    }

                    encryptedBytes = ms.ToArray();
                }
            }
            return encryptedBytes;
        }

        public static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes, byte[] IV)
        {
            byte[] decryptedBytes = null;

            

            using (MemoryStream ms = new MemoryStream())
            {
                using (Aes AES = Aes.Create())
                {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;
                    AES.Key = passwordBytes;
                    AES.IV = IV;
                    AES.Padding = PaddingMode.PKCS7;
                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        // Padding is checked when the final block is flushed on Dispose, so a
                        // wrong key or corrupt data throws here. The catch turns that into an
                        // empty array.
                        try
                        {
                        cs.Dispose();
                        }catch
                        {
                            //The key was incorrect!
                            return new byte[0];
                        }
                    }
                    decryptedBytes = ms.ToArray();
                }
            }
            return decryptedBytes;
        }
    }
}
