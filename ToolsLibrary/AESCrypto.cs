using System.Security.Cryptography;

namespace ToolsLibrary
{
    /// <summary>
    /// AES in ECB mode with PKCS7 padding, the key used as given.
    /// </summary>
    public static class AESCrypto
    {
        public static byte[] EncryptAsBytes(byte[] data, byte[] key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptEcb(data, PaddingMode.PKCS7);
            }
        }

        public static byte[] DecryptAsBytes(byte[] data, byte[] key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptEcb(data, PaddingMode.PKCS7);
            }
        }
    }
}
