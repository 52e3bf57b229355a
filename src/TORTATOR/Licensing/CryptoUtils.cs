/*
 * Static helpers that read a processor identifier, hash and encrypt text, convert byte arrays to
 * and from hex, two-character base-36 and Base64 text, and pack a date into a day count and back.
 * CreateNormalizedHash builds on CreateSHAHash. The string Encrypt and Decrypt overloads feed
 * UTF-16 bytes into the byte-array overloads. ToBase36String and FromBase36String form an
 * encode/decode pair, as do ConvertDateToDays and ConvertDaysToDate. No method keeps state between
 * calls; they read only the class constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Management;

namespace TORTATOR.Licensing
{
    class CryptoUtils
    {
        // Base36 char mapping: A-Z, 0-9
        private const string base36 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        internal const string adsf908qw3l = "LICENSE_KEY_PLACEHOLDER";
       
        /// <summary>
        /// Queries the WMI Win32_Processor class and returns the ProcessorId of the first instance
        /// enumerated; later instances are iterated but ignored, and with no instances the result
        /// is string.Empty.
        /// </summary>
        public static string GetCPUId()
        {
            string cpuID = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (cpuID == string.Empty)
                {
                    // Get only the first CPU's ID
                    cpuID = mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            return cpuID;
        }
        /// <summary>
        /// Gets a 160 bit SHA hash of a string
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public static Byte[] CreateSHAHash(string inputString)
        {
            // The input is encoded as UTF-16 (Encoding.Unicode), so the same text hashed as ASCII
            // or UTF-8 gives a different 20-byte result.
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            return sha1.ComputeHash(Encoding.Unicode.GetBytes(inputString));
        }
        
        /// <summary>
        /// This method takes an input key and interlaces an obsorting string into it.
        /// </summary>
        /// <param name="key">Input hex string</param>
        /// <param name="obString">Obsorting string</param>
        /// <returns></returns>
        public static string ObfuscateKey(string key, string obString)
        {
            // Alternates characters, obString first: key "ABC" with obString "xy" gives "xAyB",
            // and the second loop appends the leftover "C" to make "xAyBC". If obString is longer
            // than key, its extra characters follow one another with no key characters between
            // them.
            string newKey = "";
            int i = 0;
            for (; i < obString.Length; i++)
            {
                newKey += obString[i];
                if (i < key.Length)
                {
                    newKey += key[i];
                }
            }
            // Take care of any remaining keys
            for (; i < key.Length; i++)
            {
                newKey += key[i];
            }
            return newKey;
        }

        /// <summary>
        /// This method converts a hex string to a byte[] array
        /// </summary>
        /// <param name="inputString">Hex string</param>
        /// <returns>byte array</returns>
        public static byte[] FromHexString(string inputString)
        {
            // Each pair of characters becomes one byte, so "0aff" gives {0x0A, 0xFF}; with an odd
            // length, the last Substring(i, 2) throws ArgumentOutOfRangeException.
            byte[] bytes = new byte[inputString.Length / 2];
            int j = 0;
            for (int i = 0; i < inputString.Length; i += 2)
            {
                // Convert.ToByte with base 16 accepts a 0x prefix, so adding it does not change
                // the parsed value.
                string tmp = "0x" + inputString.Substring(i, 2);
                bytes[j] = Convert.ToByte(tmp, 16);
                j++;
            }
            return bytes;
        }

        /// <summary>
        /// This method converts a byte[] array to a hex string
        /// </summary>
        /// <param name="inputBytes">Input byte[] array</param>
        /// <param name="includeSeparator">True to have a '-' between every 4 bytes</param>
        /// <returns>string, such as xxxxxxxx-xxxxxxxx-xx</returns>
        public static string ToHexString(byte[] inputBytes, bool includeSeparator)
        {
            string hexString = "";
            int count = 0;

            for (int i = 0; i < inputBytes.Length; i++)
            {
                hexString += (inputBytes[i]).ToString("x2");
                // Add a separator every 4 bytes
                if (includeSeparator)
                {
                    // count reaches 3 on the fourth byte of each group, so a dash follows bytes 4,
                    // 8, 12 and so on; the i check keeps a dash from following the last byte. Nine
                    // bytes give xxxxxxxx-xxxxxxxx-xx.
                    if (count >= 3 && i < inputBytes.Length - 1)
                    {
                        hexString += "-";
                        count = 0;
                    }
                    else
                    {
                        count += 1;
                    }
                }
            }
                    
            return hexString;
        }

        /// <summary>
        /// This method converts a date into an integer value: the year x 365 plus
        /// the elapsed days into the year.
        /// </summary>
        /// <param name="date">A valid date</param>
        /// <returns>uint</returns>
        public static uint ConvertDateToDays(DateTime date)
        {
            // Counts every year as 365 days: Year 2000 with DayOfYear 32 gives 2000 * 365 + 32 =
            // 730032.
            uint yearInDays = (uint)date.Year * 365;
            yearInDays = yearInDays + (uint)date.DayOfYear;

            return yearInDays;
        }

        /// <summary>
        /// This method converts an int value to a date.  The formula is presumed to base on 365
        /// days in a year.
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public static DateTime ConvertDaysToDate(uint days)
        {
            // Reverses ConvertDateToDays: 730032 / 365 = 2000 with remainder 32, and adding 31
            // days to the first day of year 2000 lands on day 32 of that year.
            int year = (int)(days / 365);
            int dayRemainder = (int)(days - ( year * 365));
            DateTime date = new DateTime(year, 1, 1);
            date = date.AddDays(dayRemainder - 1);

            return date.Date;
        }

        public static string ToBase36String(byte[] inputBytes)
        {
            // Each byte becomes exactly two characters, so the output is twice as long as the
            // input.
            StringBuilder newStr = new StringBuilder();
            foreach (byte b in inputBytes)
            {
                newStr.Append(ConvertToBase36(b));
            }
            return newStr.ToString();
        }

        public static byte[] FromBase36String(string base36String)
        {
            List<byte> newBytes = new List<byte>();
            // Reads two characters at a time; if the length is odd, the final character is passed
            // on its own.
            for (int i = 0; i < base36String.Length; i += 2)
            {
                newBytes.Add(ConvertFromBase36(base36String.Substring(i, Math.Min(2, base36String.Length - i))));
            }
            return newBytes.ToArray();
        }

        private static byte ConvertFromBase36(string val)
        {
            int base36One = 0;
            int base36Two = 0;

            // Two characters decode as first * 36 + second, so "C2" is 2 * 36 + 28 = 100; a lone
            // character decodes as its own index.
            if (val.Length == 2)
            {
                base36One = base36.IndexOf(val[0]);
                base36Two = base36.IndexOf(val[1]);
            }
            else // Only one valid character was entered
            {
                base36Two = base36.IndexOf(val[0]);
            }

            return (byte)((base36One * 36) + base36Two);
        }

        private static string ConvertToBase36(byte byteVal)
        {
            // The first character is byteVal / 36 and the second is byteVal % 36: 100 gives 'C'
            // (2) and '2' (28). Because 255 / 36 = 7, the first character is always A to H.
            Char tempOne = base36[byteVal / 36];
            return tempOne.ToString() + base36[byteVal % 36].ToString();
        }

        public static byte[] Encrypt(string stringToEncrypt, string password)
        {
            byte[] bytesToEncrypt = Encoding.Unicode.GetBytes(stringToEncrypt);
            return Encrypt(bytesToEncrypt, password);
        }

        public static byte[] Encrypt(byte[] bytesToEncrypt, string password)
        {
            MemoryStream memStream = new MemoryStream();
            // Key (32 bytes) and IV (16 bytes) both come from one PasswordDeriveBytes stream with
            // a fixed salt, so a given password always produces the same pair; Decrypt draws them
            // in the same order and sizes so the two match.
            Rijndael rj = Rijndael.Create();
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            rj.Key = pdb.GetBytes(32);
            rj.IV = pdb.GetBytes(16);

            CryptoStream cryptoStream = new CryptoStream(memStream, rj.CreateEncryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);
            // Close flushes the final padded block into memStream; ToArray is read afterwards,
            // which MemoryStream still allows after it is closed.
            cryptoStream.Close();
            return memStream.ToArray();
        }

        public static byte[] Decrypt(string cipherString, string password)
        {
            // Converts the string with UTF-16, the same encoding the string Encrypt overload uses
            // for its plaintext.
            byte[] bytesToDecrypt = Encoding.Unicode.GetBytes(cipherString);
            return Decrypt(bytesToDecrypt, password);
        }

        public static byte[] Decrypt(byte[] cipherData, string password)
        {
            MemoryStream memStream = new MemoryStream();
            Rijndael rj = Rijndael.Create();
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            rj.Key = pdb.GetBytes(32);
            rj.IV = pdb.GetBytes(16);

            // Decryption also writes through a CryptoStream, so the plaintext lands in memStream
            // and the padding is checked when Close flushes the last block.
            CryptoStream cryptoStream = new CryptoStream(memStream, rj.CreateDecryptor(), CryptoStreamMode.Write);
            cryptoStream.Write(cipherData, 0, cipherData.Length);
            cryptoStream.Close();
            return memStream.ToArray();
        }

        public static string ToBase64String(byte[] inputBytes)
        {
            ToBase64Transform transform = new ToBase64Transform();
            // ToBase64Transform takes 3-byte input blocks and emits 4 characters for each, so 6
            // bytes run 2 loops and give 8 characters.
            int loops = inputBytes.Length / transform.InputBlockSize;
            byte[] outputBytes = new Byte[loops * transform.OutputBlockSize];

            for (int i = 0; i < loops; i++)
            {
                transform.TransformBlock(inputBytes,
                    i * transform.InputBlockSize,
                    transform.InputBlockSize,
                    outputBytes,
                    i * transform.OutputBlockSize);
            }

            return Encoding.ASCII.GetString(outputBytes);
        }

        public static string CreateNormalizedHash(string inputString)
        {
            // Puts digits before letters, unlike the base36 constant, and maps each hash byte by
            // its remainder: byte 200 gives 200 % 36 = 20, which is 'K'.
            string SOURCE_NUM = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            byte[] shaHash = CreateSHAHash(inputString);
            string returnString = "";

            for (int i = 0; i < shaHash.Length; i++)
            {
                returnString += SOURCE_NUM[shaHash[i] % SOURCE_NUM.Length];
                // SHA-1 yields 20 bytes, so dashes follow characters 4, 8, 12 and 16, giving five
                // groups of four: XXXX-XXXX-XXXX-XXXX-XXXX.
                if ((i + 1) % 4 == 0 && i < shaHash.Length - 1)
                {
                    returnString += "-";
                }
            }

            return returnString;
        }
    }
}
