/*
 * Encrypts a byte array with DES; one shared instance is reached through getInstance, and each
 * call builds and disposes its own provider.
 */
using System.Security.Cryptography;

namespace Beldevo.Year_2021_Rep.Unity
{
    /// <summary>
    /// DES in ECB mode with PKCS padding; the key is the first 8 bytes given.
    /// </summary>
    public class desUtils
    {
        private static readonly desUtils instance = new desUtils();

        public static desUtils getInstance()
        {
            return instance;
        }

        public byte[] encrypt(byte[] data, byte[] key)
        {
            using (var des = new DESCryptoServiceProvider())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                byte[] k = new byte[8];
                // A longer key is cut to its first 8 bytes; a shorter one leaves the rest of k
                // zero.
                System.Array.Copy(key, k, System.Math.Min(8, key.Length));
                des.Key = k;
                using (var encryptor = des.CreateEncryptor())
                {
                    // PKCS7 always pads, so 10 bytes of input give 16 and 8 give 16.
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
