/*
 * Wraps .NET hashing, symmetric ciphers and RSA behind helpers that take and return strings. Text
 * is turned into bytes (UTF-8, or UTF-16 for RSA), processed, and returned as Base64. Each class
 * picks its algorithm once in its constructor from a nested enum and keeps that instance for every
 * later call. Because of this, keys and IVs set or read through the properties stay in place
 * between Encrypt and Decrypt. Any enum value that is not handled makes the constructor throw.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Allera.Cryptography
{
    // NOTE: Hash process is only ONE way
    public class Hash
    {
        #region Private Fields
        /// <summary>
        /// Chosen once by the constructor and reused by every HashText call on this instance.
        /// </summary>
        private HashAlgorithm mhash; 
        #endregion
        
        #region Public Constructor
        public Hash(HashType hashType)
        {
            switch (hashType)
            {
                case HashType.MD5:
                    mhash = new MD5CryptoServiceProvider();
                    break;
                case HashType.SHA1:
                    mhash = new SHA1CryptoServiceProvider();
                    break;
                case HashType.SHA256:
                    mhash = new SHA256Managed();
                    break;
                case HashType.SHA384:
                    mhash = new SHA384Managed();
                    break;
                case HashType.SHA512:
                    mhash = new SHA512Managed();
                    break;
                default:
                    throw new Exception("Unsupported hash algorithm");
            }                
        }
        #endregion
        
        #region Public Methods
        /// <summary>
        /// The same text always gives the same Base64 digest for a given algorithm. For example,
        /// SHA256 produces 32 bytes, which become a 44-character string.
        /// </summary>
        public String HashText(String TextToHash)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(TextToHash);

            byte[] hashBytes = mhash.ComputeHash(plainBytes);

            return Convert.ToBase64String(hashBytes);
        } 
        #endregion

        public enum HashType
        {
            MD5,
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }
    }
    
    public class Symmetric
    {
        #region Private Fields
        /// <summary>
        /// Holds the chosen cipher. Its Key and IV are exposed below as Base64, and the decrypting
        /// instance must be given the same values that the encrypting instance used.
        /// </summary>
        SymmetricAlgorithm mCSP;

        public String Key
        {
            get
            {
                return Convert.ToBase64String(mCSP.Key);
            }
            set
            {
                // The decoded byte length must be one the algorithm accepts, otherwise the
                // provider throws. For example, DES takes 8 bytes.
                mCSP.Key = Convert.FromBase64String(value);
            }
        }

        public String IV
        {
            get
            {
                return Convert.ToBase64String(mCSP.IV);
            }
            set
            {
                mCSP.IV = Convert.FromBase64String(value);
            }
        }
        #endregion
        
        #region Public Constructors
        public Symmetric(SymmetricType symmetricType)
        {
            switch (symmetricType)
            {
                case SymmetricType.DES:
                    mCSP = new DESCryptoServiceProvider();
                    break;
                case SymmetricType.RC2:
                    mCSP = new RC2CryptoServiceProvider();
                    break;
                case SymmetricType.Rijndael:
                    mCSP = new RijndaelManaged();
                    break;
                case SymmetricType.TripleDES:
                    mCSP = new TripleDESCryptoServiceProvider();
                    break;
                default:
                    throw new Exception("Unsupported symmetric algorithm");
            }
        }
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Replaces the current key with a freshly generated one and returns it as Base64.
        /// </summary>
        private String genKey()
        {
            mCSP.GenerateKey();

            return Convert.ToBase64String(mCSP.Key);
        }

        private String genIV()
        {
            mCSP.GenerateIV();
            return Convert.ToBase64String(mCSP.IV);
        }

        /// <summary>
        /// The UTF-8 bytes are pushed through an encrypting CryptoStream into memory, and the
        /// ciphertext is returned as Base64. With the default PKCS7 padding and DES's 8-byte block,
        /// five ASCII characters become 8 cipher bytes, which encode to 12 characters.
        /// </summary>
        public String Encrypt(String TextToEncrypt)
        {
            ICryptoTransform encryptor = mCSP.CreateEncryptor(mCSP.Key, mCSP.IV);
            
            byte[] byteinput = Encoding.UTF8.GetBytes(TextToEncrypt);
            
            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
            csEncrypt.Write(byteinput, 0, byteinput.Length);
            // Writes the padded last block. Without it, ToArray would miss the final block of
            // ciphertext.
            csEncrypt.FlushFinalBlock();
            csEncrypt.Close();
            return Convert.ToBase64String(msEncrypt.ToArray());
        }

        /// <summary>
        /// Reverses Encrypt: Base64 decode, decrypt with the current Key and IV, then UTF-8 decode.
        /// Any exception, such as bad Base64, a wrong key or bad padding, is caught and an empty
        /// string is returned.
        /// </summary>
        public String Decrypt(String TextToDecrypt)
        {
            try 
            {
                ICryptoTransform decryptor = mCSP.CreateDecryptor(mCSP.Key, mCSP.IV);
                
                byte[] bytein = Convert.FromBase64String(TextToDecrypt);
                
                MemoryStream msDecrypt = new MemoryStream();
                CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write);
                csDecrypt.Write(bytein, 0, bytein.Length);
                csDecrypt.FlushFinalBlock();
                csDecrypt.Close();
                return Encoding.UTF8.GetString(msDecrypt.ToArray());
            }
            catch
            {
                return "";
            }
        }

        #endregion

        public enum SymmetricType
        {
            DES,
            TripleDES,
            Rijndael,
            RC2
        }
    }
    
    public class Asymmetric
    {
        #region Private Fields
        /// <summary>
        /// Holds the RSA key pair. The provider creates the pair unless one of the XML setters
        /// below replaces it.
        /// </summary>
        RSACryptoServiceProvider rsa;

        public string PublicKeyXml
        {
            get
            {
                return rsa.ToXmlString(false);
            }
            set
            {
                rsa.FromXmlString(value);
            }
        }

        /// <summary>
        /// The XML includes the private parameters. Both setters call FromXmlString, so assigning
        /// public-only XML leaves an instance that can encrypt but cannot decrypt.
        /// </summary>
        public string PrivateKeyXml
        {
            get
            {
                return rsa.ToXmlString(true);
            }
            set
            {
                rsa.FromXmlString(value);
            }
        }
        #endregion

        #region Public Constructors
        public Asymmetric(AsymmetricType asymmetricType)
        {
            switch (asymmetricType)
            {
                case AsymmetricType.RSA:
                    rsa = new RSACryptoServiceProvider();
                    break;
                default:
                    throw new Exception("Unsupported asymmetric algorithm");
            }
        } 
        #endregion
        
        #region Public Methods
        /// <summary>
        /// Uses UTF-16, so each character takes two bytes. RSA limits the input size: with a
        /// 1024-bit key, PKCS#1 v1.5 padding allows 117 bytes (58 characters) and OAEP allows 86
        /// bytes (43 characters).
        /// </summary>
        public String Encrypt(String TextToEncrypt, Boolean DoOAEPPadding)
        {
            UnicodeEncoding ByteConverter = new UnicodeEncoding();
            byte[] dataToEncrypt = ByteConverter.GetBytes(TextToEncrypt);
            return Convert.ToBase64String(rsa.Encrypt(dataToEncrypt, DoOAEPPadding));
        }

        /// <summary>
        /// Must be called with the same padding flag that was used to encrypt. The UTF-16 decoding
        /// mirrors Encrypt.
        /// </summary>
        public String Decrypt(String TextToDecrypt, Boolean DoOAEPPadding)
        {
            UnicodeEncoding ByteConverter = new UnicodeEncoding();
            byte[] dataToDecrypt = Convert.FromBase64String(TextToDecrypt);
            return ByteConverter.GetString(rsa.Decrypt(dataToDecrypt, DoOAEPPadding));
        } 
        #endregion

        public enum AsymmetricType
        {
            RSA
        }
    }
}
