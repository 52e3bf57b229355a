/*
 * Checks license keys, keeps them encrypted in the registry, marks a license as in use with a
 * named mutex, and records trial periods in an encrypted file. A key is checked by stripping
 * dashes, Base36-decoding it and decrypting it with a password chained from the username, a fixed
 * string and the product ID. On success the check yields the expiry and license count. The
 * registry copy of the key uses the same chain plus GetCPUId, so reading and writing must derive
 * it identically. Trial data is a single TrialLicense row stored as XML, and a LastUse stamp later
 * than the clock is treated as no trial.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Data;
using System.IO;
using System.Text;
using System.Threading;
using TORTATOR.Utilities;

namespace TORTATOR.Licensing.Management
{
    /// <summary>
    /// Result of a key check. Its defaults mean invalid, no expiry and zero licenses, which is what
    /// callers get when decoding fails.
    /// </summary>
    class LicenseInfo
    {
        public bool Valid = false;
        public DateTime Expires = DateTime.MinValue;
        public ushort LicenseCount = 0;
    }

    class LicenseManager
    {
        /// <summary>
        /// Holds the mutex most recently taken by LockLicense so that UnlockLicense can release it.
        /// </summary>
        static Mutex instanceMutex;

        public static bool IsValidLicense(string productID, string username, string licenseKey)
        {
            return GetLicenseInfo(productID, username, licenseKey).Valid;
        }

        public static LicenseInfo GetLicenseInfo(string productID, string username, string licenseKey)
        {
            LicenseInfo result = new LicenseInfo();

            // Dashes are only formatting, so ABCD-EFGH decodes the same as ABCDEFGH.
            licenseKey = licenseKey.Replace("-", "");

            // Any decoding or decryption failure is swallowed and leaves result at its invalid
            // defaults, so a wrong username, product or key reads as Valid false rather than
            // throwing.
            try
            {
                string obfuscatedNameKey = CryptoUtils.ObfuscateKey(username, "LICENSE_OBFUSCATION_KEY_PLACEHOLDER");

                // Each step takes the previous output, so both the username and the product ID
                // must match those used when the key was made.
                obfuscatedNameKey = CryptoUtils.ObfuscateKey(obfuscatedNameKey, productID);

                result = DecryptLicenseInfo(licenseKey, obfuscatedNameKey);
            }
            catch
            {
            }

            return result;
        }

        public static LicenseInfo GetLicenseInfoFromRegistry(string productID)
        {
            return LicenseManager.GetLicenseInfo(productID, ReadUsernameFromRegistry(productID), ReadLicenseKeyFromRegistry(productID));
        }

        static LicenseInfo DecryptLicenseInfo(string data, string password)
        {
            byte[] decryptedData = CryptoUtils.Decrypt(CryptoUtils.FromBase36String(data), password);

            // The payload holds the expiry as a DateTime.ToBinary value in bytes 0-7, then the
            // license count as a 16-bit value at offset 8, the size of a long.
            long ticks = BitConverter.ToInt64(decryptedData, 0);

            LicenseInfo li = new LicenseInfo();
            li.Expires = DateTime.FromBinary(ticks);
            li.LicenseCount = BitConverter.ToUInt16(decryptedData, Marshal.SizeOf(typeof(long)));
            // Valid only means decryption and parsing succeeded; the expiry is not compared with
            // the current time here.
            li.Valid = true;

            return li;
        }

        public static string ReadLicenseKeyFromRegistry(string productID)
        {
            try
            {
                // CreateSubKey opens the key, or creates it if absent, and missing values default
                // to an empty string.
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey("Software\\TORTATOR\\Licensing\\" + productID);

                string obfuscatedNameKey = CryptoUtils.ObfuscateKey((string)regKey.GetValue("Username", ""), "LICENSE_OBFUSCATION_KEY_PLACEHOLDER");

                obfuscatedNameKey = CryptoUtils.ObfuscateKey(obfuscatedNameKey, productID);
                // Unlike GetLicenseInfo, this chain adds the CPU ID, and it must match
                // WriteLicenseKeyToRegistry step for step.
                obfuscatedNameKey = CryptoUtils.ObfuscateKey(obfuscatedNameKey, CryptoUtils.GetCPUId());

                byte[] encryptedKey = CryptoUtils.FromHexString((string)regKey.GetValue("Key", ""));

                // The key was stored as UTF-16 bytes, so it is decoded with Encoding.Unicode; any
                // failure returns an empty string.
                return System.Text.Encoding.Unicode.GetString(CryptoUtils.Decrypt(encryptedKey, obfuscatedNameKey));
            }
            catch
            {
            }

            return "";
        }

        public static string ReadUsernameFromRegistry(string productID)
        {
            try
            {
                RegistryKey regKey = Registry.LocalMachine.CreateSubKey("Software\\TORTATOR\\Licensing\\" + productID);
                return (string)regKey.GetValue("Username", "");
            }
            catch
            {
            }

            return "";
        }


        public static void WriteLicenseKeyToRegistry(string productID, string username, string licenseKey)
        {
            string obfuscatedNameKey = CryptoUtils.ObfuscateKey(username, "LICENSE_OBFUSCATION_KEY_PLACEHOLDER");

            obfuscatedNameKey = CryptoUtils.ObfuscateKey(obfuscatedNameKey, productID);
            obfuscatedNameKey = CryptoUtils.ObfuscateKey(obfuscatedNameKey, CryptoUtils.GetCPUId());

            // Mirrors ReadLicenseKeyFromRegistry: UTF-16 bytes, encrypted, then stored as hex
            // text.
            byte[] raw = System.Text.Encoding.Unicode.GetBytes(licenseKey);
            string encrypted = CryptoUtils.ToHexString(CryptoUtils.Encrypt(raw, obfuscatedNameKey), false);

            RegistryKey regKey = Registry.LocalMachine.CreateSubKey("Software\\TORTATOR\\Licensing\\" + productID);
            regKey.SetValue("Username", username);
            regKey.SetValue("Key", encrypted);
        }


        public static bool LockLicense(string productID, string licenseKey, bool machineWide)
        {
            // Product P, key K and user u1 give the name PK-u1 when not machineWide, letting each
            // user hold one instance; machine-wide gives PK.
            string mutexName = productID + licenseKey;

            if (!machineWide)
                mutexName += "-" + Environment.UserName;

            bool createdNew;

            instanceMutex = new Mutex(true, mutexName, out createdNew);
            // createdNew is false when a mutex of that name already exists, which signals the
            // license is already in use.
            return createdNew;
        }

        public static bool LockLicense(string licenseKey, bool machineWide)
        {
            // With an empty product ID, the mutex name is just the key, plus the user suffix when
            // not machineWide.
            return LockLicense("", licenseKey, machineWide);
        }

        public static void UnlockLicense()
        {
            if (instanceMutex != null)
            {
                // A mutex is owned by the thread that created it, so this must run on the thread
                // that called LockLicense.
                instanceMutex.ReleaseMutex();
                instanceMutex.Close();

                instanceMutex = null;
            }
        }

        static string GetTrialFilename(string productID)
        {
            return "c:\\recycler\\" + productID + ".dat";
        }

        public static void StartTrial(DateTime expires, string productID)
        {
            TrialLicenseData tl = new TrialLicenseData();

            TrialLicenseData.TrialLicenseRow existing = GetTrialLicenseInfo(productID);

            // An existing row keeps its original expiry only if its LastUse is not in the future;
            // otherwise a fresh row with the given expiry is written.
            if ((existing != null) && (existing.LastUse <= DateTime.Now))
            {
                existing.LastUse = DateTime.Now;
                // ImportRow copies the row's values into the new dataset's table.
                tl.TrialLicense.ImportRow(existing);
            }
            else
            {
                tl.TrialLicense.AddTrialLicenseRow(productID, expires, DateTime.Now);
            }

            // FileMode.Create overwrites any earlier trial file.
            FileStream fs = new FileStream(GetTrialFilename(productID), FileMode.Create);

            byte[] data = CryptoUtils.Encrypt(tl.GetXml(), "LICENSE_OBFUSCATION_KEY_PLACEHOLDER");

            fs.Write(data, 0, data.Length);

            fs.Close();
        }

        public static void StartTrial(int expiresInDays, string trialBitmapFilename)
        {
            // Date truncates to midnight, so a trial started in the afternoon with 30 days ends at
            // the start of the thirtieth day.
            StartTrial(DateTime.Now.AddDays(expiresInDays).Date, trialBitmapFilename);
        }

        static TrialLicenseData.TrialLicenseRow GetTrialLicenseInfo(string productID)
        {
            try
            {
                TrialLicenseData tl = new TrialLicenseData();

                string filename = GetTrialFilename(productID);

                if (File.Exists(filename))
                {
                    FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);

                    byte[] data = new byte[fs.Length];

                    fs.Read(data, 0, (int)fs.Length);

                    string decData = System.Text.Encoding.Unicode.GetString(CryptoUtils.Decrypt(data, ""));

                    StringReader sr = new StringReader(decData);

                    fs.Dispose();

                    tl.ReadXml(sr);

                    sr.Dispose();

                    // Only the first row is used, and only when its ProductID matches the one
                    // asked for.
                    if ((tl.TrialLicense.Count > 0) && (tl.TrialLicense[0].ProductID == productID))
                        return tl.TrialLicense[0];
                }
            }
            catch
            {
            }

            // A missing, unreadable or mismatched file yields null.
            return null;
        }

        public static DateTime GetTrialExpiration(string productID)
        {
            TrialLicenseData.TrialLicenseRow row = GetTrialLicenseInfo(productID);

            // A LastUse later than now is treated as having no trial and returns MinValue.
            if ((row != null) && (row.LastUse <= DateTime.Now))
                return row.ExpirationDate;
            else
                return DateTime.MinValue;
        }

        public static bool HasTrialExpired(string productID)
        {
            TrialLicenseData.TrialLicenseRow row = GetTrialLicenseInfo(productID);

            // The trial is live only when a row exists, its LastUse is not in the future, and its
            // expiry is at or after now; a missing file therefore reads as expired.
            if ((row != null) && ((row.LastUse <= DateTime.Now) && (row.ExpirationDate >= DateTime.Now)))
                return false;
            else
                return true;
        }
    }
}
