/*
 * Helpers for the app's encoding and encryption. Base64 over ASCII turns fixed words into file
 * names and simple strings. Enclose and Disclose wrap and unwrap a string between two fragments
 * taken from the TMPDATA resource, which are computed lazily on first use. The RSA helpers share
 * one static provider; they load an embedded public key to encrypt and the embedded full key pair
 * to decrypt, and pass ciphertext as Base64. The file helpers stream data through DES with an
 * ASCII string key, and a static flag picks the Rijndael branches instead.
 */
using System;
using System.Linq ;
using System.Text ;
using System.IO ;
using System.Security.Cryptography;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Security.Principal;
namespace tBreakWpfApplication.client.util
{
    public class CryptUtil
    {

        /// <summary>
        /// One instance is shared by every caller; EncryptData and DecryptData each load a key into
        /// it with FromXmlString, so it holds whichever key was loaded last.
        /// </summary>
        public static RSACryptoServiceProvider rsa ;

        public static void AssignParameter()
        {
            // The provider is created only once; later calls keep the existing instance and its
            // key.
            if (rsa == null)
            {
                CspParameters cspParams = new CspParameters(1);
                cspParams.KeyContainerName = "SpiderContainer";
                
                cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
                cspParams.ProviderName = "Microsoft Strong Cryptographic Provider";

                rsa = new RSACryptoServiceProvider();
            }
            
          
        }

        /***
         * TMP Effects :
         * Break Reference Between Strings
         * 
         * ***/
        public static void AssignTMP()
        {
            Byte[] b = tBreakWpfApplication.Properties.Resources.TMPDATA;
            
            ASCIIEncoding Encoder = new ASCIIEncoding();   
            
            // The resource bytes are read as ASCII text, then Base64-encoded; only the first half
            // of that text is kept.
            String cLeft = EncodeTo64(Encoder.GetString(b));
            cLeft = cLeft.Substring(0, cLeft.Length / 2);
            // The kept half is split again: a 40-character Base64 text leaves 20 characters, split
            // 10/10; a 42-character one leaves 21, split 10/11, with the longer part last.
            int POS = cLeft.Length / 2;

            
            PRETMP = cLeft.Substring(0, POS);
            POSTMP = cLeft.Substring(POS);
            // The lengths are stored so that Disclose can strip the fragments without recomputing
            // them.
            PRETMP_LENGTH = PRETMP.Length;
            POSTMP_LENGTH = POSTMP.Length;
        }
    
        public static String Enclose(String data2Decrypt)
        {
            
            if (PRETMP == null) AssignTMP();
            // With fragments "abc" and "de", Enclose("X") returns "abcXde".
            return PRETMP + data2Decrypt + POSTMP;
        }

        public static String Disclose(String data2Decrypt)
        {

            if (PRETMP == null) AssignTMP();
            // Only the lengths are used, not the fragment text: "abcXde" has length 6, so
            // Substring(3, 6 - 5) returns "X". Input shorter than both fragments together throws
            // ArgumentOutOfRangeException.
            return data2Decrypt.Substring(PRETMP_LENGTH, data2Decrypt.Length  - (PRETMP_LENGTH+POSTMP_LENGTH));
            
        }

      
        public static String EncodeConstString(String toEncode)
        {
            
            // This is plain Base64 of the ASCII bytes and DecodeFrom64 reverses it; characters
            // outside ASCII become '?' before encoding.
            return EncodeTo64(toEncode);

        }

        public static String EncodeTo64(String toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.ASCII.GetBytes(toEncode);
            String returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public static String DecodeFrom64(String encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            String returnValue = System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
            return returnValue;
        }

        /// <summary>
        /// Maps RtlZeroMemory, which ExampleMain uses to overwrite the pinned key string in place.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);

        /// <summary>
        /// EncryptData loads only this public part; DecryptData needs the second string, which adds
        /// the private parameters.
        /// </summary>
        private static string publicOnlyKeyXML = @"<RSAKeyValue><Modulus>zHoodWqH0XMkoGW+y2hDtyyrERx86x9iT0cnXPBIOKTSH11/MWBUIXcSOIAwz4jZ2/6CCk4jHMyWlhv9dKVdPDFFS7SZ+C3dbYt7jpZTpqRtoHvfgRsbD/+joMHC8hV8LMmyusqp3GJShZSslAjjR19+1WyZsgyNRQKHSNFVyu8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private static string publicPrivateKeyXML = @"<RSAKeyValue><Modulus>zHoodWqH0XMkoGW+y2hDtyyrERx86x9iT0cnXPBIOKTSH11/MWBUIXcSOIAwz4jZ2/6CCk4jHMyWlhv9dKVdPDFFS7SZ+C3dbYt7jpZTpqRtoHvfgRsbD/+joMHC8hV8LMmyusqp3GJShZSslAjjR19+1WyZsgyNRQKHSNFVyu8=</Modulus><Exponent>AQAB</Exponent><P>6St6TYEK8yUPqXocyIZxii1r8CQiZAr6rX0D8lrZ9OfYWDYZ00efZjmZBU0Hi5wN0WKW1eCc5FiY09jgjkYKKw==</P><Q>4H977TB6h/0zlL347bskQeN11SM7zK2JBdmqD/45NZO4seu5oDXjM6jvo7b0tafdBHeltqsFcNWwOulxzpw0TQ==</Q><DP>nmCE004ahOsgh0pFcMM5LdUKYvP4VCHNAbhPzPd+4kX0gn5E7mjQ0Zu/34Th4idej2G6+I13o/a13/eJF7plPw==</DP><DQ>FH6u8p1tYkLUVazuL83Y5ob8d+PKjsn862LOqr0bve9pehy6Co1A27N9hSWru3XCsKi3oTCFw6JOf2JWeHU8NQ==</DQ><InverseQ>Zuum0QEp/v0aYx4OpOW8yMcjq/A2SwUYh0rYM3aHEyur+2LoF+nSpcZ4rD7FiDY+SkUfBRX4R7epGgLWmHZNtA==</InverseQ><D>HHbI2Qd6XqK7r4RaWfBqtL4IFjqz/PsCcWzDQwHD2/a9tVYLlbEGJR5xL+JQaSNwyFoWeh7EbobgU4cT8j/uyWmQp2NwAz90JIBa6yGuAiBMUNQUO5ALJeKdN5GDyF9IV2YEYt/Usa7gQAICFxbXzUbv3cQa0P9CvqoBehld2Gk=</D></RSAKeyValue>";
         
        /// <summary>
        /// A null PRETMP means AssignTMP has not run yet; Enclose and Disclose both test it before
        /// use.
        /// </summary>
        private static String PRETMP = null;
        private static String POSTMP = null;
        private static int PRETMP_LENGTH = 0;
        private static int POSTMP_LENGTH = 0;

        /// <summary>
        /// Exports whatever key the shared provider holds: the full pair first, then the public
        /// part only. A freshly generated pair is written only if no FromXmlString call has run
        /// before this one.
        /// </summary>
        public static void AssignNewKey()
        {
            AssignParameter();
            StreamWriter sw = new StreamWriter(@"F:\privatekey.xml") ;

            String PrivateKeyFile = rsa.ToXmlString(true);          // GET PRIVATE KEY 
            sw.Write(PrivateKeyFile);
            sw.Close();

            sw = new StreamWriter(@"F:\publickey.xml");

            String PublicKeyFile = rsa.ToXmlString(false);          // GET PUBLIC KEY 
            sw.Write(PublicKeyFile);
            sw.Close();

        }

        /// <summary>
        /// The text is UTF-8 encoded, RSA-encrypted with PKCS#1 v1.5 padding (fOAEP false) and
        /// returned as Base64. Input longer than the key size minus 11 bytes throws
        /// CryptographicException, which is logged and rethrown.
        /// </summary>
        public static String EncryptData(String data2Encrypt )
        {
            AssignParameter();
            rsa.FromXmlString(publicOnlyKeyXML);
            
            byte[] dataToEncrypt = UTF8Encoding.UTF8.GetBytes(data2Encrypt);
            
            // Encrypt  data.
           
            byte[] encryptedData = new byte[0];

            try
            {
                encryptedData = rsa.Encrypt(dataToEncrypt, false);
            }
            catch (CryptographicException ce)
            {
                FileConsole.WriteLine(ce.Message);
                throw;
            }


            return System.Convert.ToBase64String(encryptedData);
        }

        public static String DecryptData(String data2Decrypt)
        {
            AssignParameter();
            
            // Invalid Base64 throws FormatException here, before any key is loaded, and is not
            // caught.
            byte[] dataToDecrypt = System.Convert.FromBase64String(data2Decrypt);

            rsa.FromXmlString(publicPrivateKeyXML);

            byte[] decryptedData = new byte[0];

            try
            {
                // Ciphertext made with a different public key, or damaged ciphertext, fails the
                // padding check and throws CryptographicException, which is logged and rethrown.
                decryptedData = rsa.Decrypt(dataToDecrypt, false);
            }
            catch (CryptographicException ce)
            {
                FileConsole.WriteLine(ce.Message);
                throw;
            }

            // Convert the byte array back to a string message
            return System.Text.Encoding.UTF8.GetString(decryptedData);
            
        }

        // WORKAROUND - PATCH
        private static bool Rijndael_NOT_WORK = false ;
        
        private static string _cachedSecretKey = null ;
        
        /// <summary>
        /// Rijndael_NOT_WORK is false, so the DES branch runs: 8 random key bytes turned into a
        /// string, where ASCII decoding turns any byte above 127 into '?'.
        /// </summary>
        public static String GenerateRandomKey()
        {
            if (Rijndael_NOT_WORK)
            {
                Rijndael rijn = Rijndael.Create();
                return Encoding.ASCII.GetString(rijn.Key);
            }
            else
            {
                DES desCrypto = DES.Create();
                return Encoding.ASCII.GetString(desCrypto.Key);
            }
            
            
        }

        public static String GenerateKey()
        {
            // The key is decoded from a fixed constant on the first call and cached, so every call
            // returns the same string, not a random one.
            if (_cachedSecretKey != null) return _cachedSecretKey ;
        
            _cachedSecretKey = DecodeFrom64("UlVxa0VvOGU=") ;
            
            return _cachedSecretKey;
        }

        private static ICryptoTransform CreateEncryptor(string sKey)
        {
            ICryptoTransform transform = null;
            if (Rijndael_NOT_WORK)
            {
                var cryptic = Rijndael.Create();
                cryptic.Padding = PaddingMode.None;
                transform = cryptic.CreateEncryptor();
            }
            else
            {
                // The same ASCII bytes serve as both Key and IV, and DES needs exactly 8 bytes for
                // each, so sKey must be 8 ASCII characters or setting Key throws
                // CryptographicException.
                byte[] cKey = Encoding.ASCII.GetBytes(sKey);
                byte[] cIV = Encoding.ASCII.GetBytes(sKey);
                DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider() {
                    Key = cKey,
                    IV = cIV
                };
                // Default DES settings apply: CBC mode with PKCS7 padding, which the decryptor
                // matches because it builds its key and IV from the same sKey.
                transform = cryptic.CreateEncryptor();
            }
            return transform;
        }


        private static ICryptoTransform CreateDecryptor(string sKey)
        {
            ICryptoTransform transform = null;
            if (Rijndael_NOT_WORK)
            {
                var cryptic = Rijndael.Create();
                cryptic.Padding = PaddingMode.None;
                transform = cryptic.CreateDecryptor();
            }
            else
            {
                //DES MUST BE 8 BYTES EXACTLY.
                byte[] cKey = Encoding.ASCII.GetBytes(sKey);
                byte[] cIV = Encoding.ASCII.GetBytes(sKey);
                DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider()
                {
                    Key = cKey,
                    IV = cIV
                };
                transform = cryptic.CreateDecryptor();
                
            }
            return transform;
        }

        public static void EncryptFile(string sInputFilename, string sOutputFilename, string sKey)
        {
            byte[] bytearray = new byte[0] ;
            using (System.IO.FileStream fsInput = new System.IO.FileStream(sInputFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // The whole input file is loaded into memory and handed to the byte-array
                // overload.
                bytearray = new byte[fsInput.Length];
                fsInput.Read(bytearray, 0, bytearray.Length);
                fsInput.Close();
            }
            
            EncryptFile(sOutputFilename, bytearray, sKey);

        }

        public static void EncryptFile(string sOutputFilename, byte[] bytearrayinput, string sKey)
        {
            // FileMode.Create overwrites any existing output. Closing the CryptoStream before the
            // file stream writes the final padded block, so 13 plaintext bytes become 16 bytes on
            // disk.
            using (System.IO.FileStream fsOutput = new System.IO.FileStream(sOutputFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                using (CryptoStream encStream = new CryptoStream(fsOutput, CreateEncryptor(sKey), CryptoStreamMode.Write))
                {
                    encStream.Write(bytearrayinput, 0, bytearrayinput.Length);
                    encStream.Close();
                }
                fsOutput.Close();
                fsOutput.Dispose(); 
            }
            
        }



        /***
         * As String 
         ***/
        public static void DecryptFile(string sInputFilename, string sOutputFilename, string sKey)
        {
            // The round trip goes through text: StreamReader decodes the bytes (UTF-8 by default,
            // or per a byte-order mark), and StreamWriter writes UTF-8, so binary input does not
            // come back byte for byte.
            String sData = DecryptFile(sInputFilename, sKey);
            using(StreamWriter sw = new StreamWriter(sOutputFilename))
            {
                sw.Write(sData);
                sw.Flush();
                sw.Close() ;
                sw.Dispose();
            }
        }

        public static String DecryptFile(string sInputFilename, string sKey)
        {
            String sData = null;
            using (System.IO.FileStream fsread = new System.IO.FileStream(sInputFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // A wrong key usually shows up as a CryptographicException from the padding check
                // at the end of the stream, raised inside ReadToEnd.
                ICryptoTransform desdecrypt = CreateDecryptor(sKey);
                using (CryptoStream cryptostreamDecr = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read))                                
                {
                    using (StreamReader recreateFile = new StreamReader(cryptostreamDecr))                    
                    {
                        sData = recreateFile.ReadToEnd(); 
                    }
                }
                fsread.Close();
                fsread.Dispose(); 
            }
            return sData;
        }


        private static void ExampleMain()
        {
            string key = GenerateKey();
            // The string is pinned so that its characters stay at one address while ZeroMemory
            // overwrites them.
            GCHandle gch = GCHandle.Alloc(key, GCHandleType.Pinned); // allocate memory to hold key, and make sure it doesn't get moved by garbage collection
            
            EncryptFile(@"C:\MyData.txt", @"C:\Encrypted.txt", key);
            DecryptFile(@"C:\Encrypted.txt", @"C:\Decrypted.txt", key);

            // .NET strings are UTF-16 with two bytes per character, so an 8-character key covers
            // 16 bytes.
            ZeroMemory(gch.AddrOfPinnedObject(), key.Length*2); // wipe the key from memory
            gch.Free();
        }

    }
}
