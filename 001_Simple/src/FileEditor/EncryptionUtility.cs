/*
 * Encrypts and decrypts byte arrays and strings with Rijndael, using a key and IV held by the
 * instance that can be replaced at any time through the Key and IV properties. The string
 * overloads wrap the byte overloads: text is UTF-8 encoded and the ciphertext Base64 encoded, so a
 * string from Encrypt(string) is read back only by Decrypt(string) with the same key and IV. Every
 * call builds a new RijndaelManaged with its default CBC mode, PKCS7 padding and 16-byte block, so
 * no cipher state carries over between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Simple.FileEditor
{
    public class EncryptionUtility
    {
        private static readonly Encoding m_encoding = new UTF8Encoding();

        /// <summary>
        /// A Rijndael key must be 16, 24 or 32 bytes, so this length selects a 256-bit key; the IV
        /// below must match the 16-byte block size.
        /// </summary>
        private static byte[] m_defaultKey = new byte[]    //32
    {
    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };

        private static byte[] m_defaultIV = new byte[]    //16
    {
    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
    };
 
        /// <summary>
        /// The constructor and setters keep the caller's array reference, so changing that array
        /// afterwards changes the key or IV used by later calls; sizes are checked only when a
        /// transform is created.
        /// </summary>
        private byte[] m_key;
        private byte[] m_IV;

        // Default Constructor uses static key and IV
        public EncryptionUtility()
            : this(m_defaultKey, m_defaultIV)
        {
        }

        // constructor with key and IV params
        public EncryptionUtility(byte[] key, byte[] IV)
        {
            m_key = key;
            m_IV = IV;
        }

        public byte[] Key
        {
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
            }
        }

        public byte[] IV
        {
            get
            {
                return m_IV;
            }
            set
            {
                m_IV = value;
            }
        }

        public string Encrypt(string data)
        {
            // Example: a 5-byte UTF-8 string pads to one 16-byte block, which comes back as a
            // 24-character Base64 string.
            return Convert.ToBase64String(Encrypt(m_encoding.GetBytes(data)));
        }

        public byte[] Encrypt(byte[] data)
        {
            RijndaelManaged creds = new RijndaelManaged();
            byte[] returnData;
            // encrypt as we insert the data
            using (ICryptoTransform encryptor = creds.CreateEncryptor(m_key, m_IV))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream writer = new CryptoStream(stream, encryptor,
                                                                  CryptoStreamMode.Write))
                    {
                        // 1.) encrypt and write data to memory stream
                        writer.Write(data, 0, data.Length);
                        // FlushFinalBlock writes the padded last block before ToArray reads the
                        // buffer; PKCS7 always pads, so 16 input bytes yield 32 output bytes.
                        writer.FlushFinalBlock();
                        returnData = stream.ToArray();
                    }
                }
            }
            return returnData;
        }

        public string Decrypt(string encryptedData)
        {
            return m_encoding.GetString(DecryptInternal(Convert.FromBase64String(encryptedData)));
        }

        public byte[] Decrypt(byte[] encryptedData)
        {
            return DecryptInternal(encryptedData);
        }

        /// <summary>
        /// Both Decrypt overloads end here; padding is checked and stripped when the final block is
        /// read, so a wrong key or IV usually surfaces as a CryptographicException from CopyTo.
        /// </summary>
        private byte[] DecryptInternal(byte[] encrypedData)
        {
            RijndaelManaged creds = new RijndaelManaged();
            byte[] data;
            // decrypt as we pass through
            using (ICryptoTransform decryptor = creds.CreateDecryptor(m_key, m_IV))
            {
                using (MemoryStream stream = new MemoryStream(encrypedData))
                {
                    // create a crypto stream
                    using (CryptoStream reader = new CryptoStream(stream, decryptor,
                                                                  CryptoStreamMode.Read))
                    {
                        // copy the decrypted bytes out of our crypto stream
                        using (MemoryStream writer = new MemoryStream())
                        {
                            reader.CopyTo(writer);
                            data = writer.ToArray();
                        }
                    }
                }
            }
            return data;
        }
    }
}
