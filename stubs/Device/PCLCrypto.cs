// Stand-in for the PCLCrypto package (not served): hands on to System.Security.Cryptography.
// Only the members App.xaml.cs calls: AES in ECB mode with no padding.
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm { AesEcb }

    public static class WinRTCrypto
    {
        public static class CryptographicBuffer
        {
            public static byte[] CreateFromByteArray(byte[] value) => (byte[])value.Clone();
            public static void CopyToByteArray(byte[] buffer, out byte[] value) => value = (byte[])buffer.Clone();
            public static byte[] ConvertStringToBinary(string value, Encoding encoding) => encoding.GetBytes(value);
            public static string ConvertBinaryToString(Encoding encoding, byte[] buffer) => encoding.GetString(buffer);
        }

        public static class SymmetricKeyAlgorithmProvider
        {
            public static SymmetricKeyAlgorithm OpenAlgorithm(SymmetricAlgorithm algorithm) => new SymmetricKeyAlgorithm();
        }

        public static class CryptographicEngine
        {
            public static byte[] Encrypt(CryptographicKey key, byte[] data, byte[] iv) => key.Aes.EncryptEcb(data, PaddingMode.None);
            public static byte[] Decrypt(CryptographicKey key, byte[] data, byte[] iv) => key.Aes.DecryptEcb(data, PaddingMode.None);
        }
    }

    public class SymmetricKeyAlgorithm
    {
        public CryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new CryptographicKey(keyMaterial);
    }

    public class CryptographicKey
    {
        internal readonly Aes Aes = Aes.Create();

        internal CryptographicKey(byte[] keyMaterial) => Aes.Key = keyMaterial;
    }
}
