/*
 * Checks that EncryptionUtility round-trips text and arbitrary bytes, including a sequence that
 * isn't valid UTF-8, and that a utility built with a different key and IV can't recover the text.
 */
using System.Security.Cryptography;
using System.Text;
using Simple.FileEditor;
using Xunit;

namespace Simple.Tests
{
    public class EncryptionUtilityTests
    {
        [Fact]
        public void EncryptsAndDecryptsStringsAndBytes()
        {
            var crypt = new EncryptionUtility();
            string encrypted = crypt.Encrypt("My Music\\song.mp3");
            Assert.NotEqual("My Music\\song.mp3", encrypted);
            Assert.Equal("My Music\\song.mp3", crypt.Decrypt(encrypted));

            byte[] data = Encoding.UTF8.GetBytes("bytes");
            Assert.Equal(data, crypt.Decrypt(crypt.Encrypt(data)));
            byte[] binary = { 0x00, 0xFF, 0xC3, 0x28 };
            Assert.Equal(binary, crypt.Decrypt(crypt.Encrypt(binary)));
        }

        [Fact]
        public void DecryptWithAnotherKeyFails()
        {
            byte[] key = new byte[32];
            key[0] = 1;
            string encrypted = new EncryptionUtility().Encrypt("secret text");
            var other = new EncryptionUtility(key, new byte[16]);

            // Decrypting with the wrong key may either throw CryptographicException or yield other
            // text. Both outcomes pass, as long as the original text isn't returned.
            string result = null;
            try
            {
                result = other.Decrypt(encrypted);
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("secret text", result);
        }
    }
}
