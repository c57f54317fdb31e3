/*
 * Decides whether the app runs licensed or as a trial, using a name and key kept in isolated
 * storage application settings. A key is good when, with dashes removed and letters upper-cased,
 * it is 24 characters whose last four match a checksum of the first twenty and whose characters 8
 * and 9 match a byte derived from the first eight. Without a good key, the first TrialExpired call
 * saves a trial start date and the trial ends seven days after it.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows.Controls;

namespace HelpBurnerApplication
{
    public static class LicenseManager
    {
        public const int KEY_GOOD = 0;
        public const int KEY_INVALID = 1;
        public const int KEY_BLACKLISTED = 2;
        public const int KEY_PHONY = 3;

        static string[] BL = new string[] { "" };

        public static bool IsTrial()
        {
            // Re-reads and re-checks the stored key on every call; a missing key fails the
            // checksum, so it counts as a trial.
            return PKV_CheckKey(LicenseKey()) != KEY_GOOD;
        }

        public static bool IsLicensed()
        {
            return !IsTrial();
        }

        public static bool TrialExpired()
        {
            if (IsLicensed())
                return false;

            DateTime savedate = DateTime.MinValue;
            try
            {
                // A missing or unreadable entry ends up as MinValue, which starts the trial clock
                // below.
                savedate = IsolatedStorageSettings.ApplicationSettings["trialdate"] != null ? (DateTime)IsolatedStorageSettings.ApplicationSettings["trialdate"] : DateTime.MinValue;
            }
            catch
            {
                savedate = DateTime.MinValue;
            }

            if (savedate == DateTime.MinValue)
            {
                try
                {
                    savedate = DateTime.Now;
                    // The first call without a good key records now as the start; if saving fails,
                    // a later call starts the clock again.
                    IsolatedStorageSettings.ApplicationSettings["trialdate"] = savedate;
                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
                catch
                {
                }
            }

            // Strictly more than seven days must pass: a start at noon expires just after noon
            // seven days later.
            return savedate.AddDays(7.0) < DateTime.Now;
        }

        public static string LicenseKey()
        {
            string key = null;
            try
            {
                key = IsolatedStorageSettings.ApplicationSettings["key"] != null ? IsolatedStorageSettings.ApplicationSettings["key"] as string : null;
            }
            catch 
            {
            }

            return key;
        }

        /// <summary>
        /// Stores the pair without checking the key; IsTrial decides validity when it next runs.
        /// Errors are swallowed.
        /// </summary>
        public static void Register(string name, string key)
        {
            try
            {
                IsolatedStorageSettings.ApplicationSettings["name"] = name;
                IsolatedStorageSettings.ApplicationSettings["key"] = key;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            catch
            {
            }
        }

        public static byte PKV_GetKeyByte(long Seed, byte a, byte b, byte c)
        {
            // a is kept to 0 to 24 and b to 0 to 2 shift places. C# binds & before ^ before |, so
            // the even case is ((Seed >> a) & 0xff) ^ ((Seed >> b) | c); the cast keeps the low
            // eight bits.
            a = (byte)(a % 25);
            b = (byte)(b % 3);
            if (a % 2 == 0)
                return (byte)((Seed >> a) & 0xff ^ (Seed >> b | c));

            return (byte)((Seed >> a) & 0xff ^ (Seed >> b) & c);
        }

        public static string PKV_GetChecksum(string s)
        {
            // Two running sums, each folded back by 255 when it passes 255. For "A": B = 175 + 65
            // = 240, A = 86 + 240 = 326, folded to 71, giving (71 << 8) + 240 = 18416, "47F0".
            short A = 86, B = 175;
            if (s.Length > 0)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    B += (byte)s[i];
                    if (B > 255)
                        B -= 255;
                    A += B;
                    if (A > 255)
                        A -= 255;
                }
            }
            return ((short)((A << 8) + B)).ToString("X4");
        }

        public static bool PKV_CheckKeyChecksum(string Key)
        {
            if (Key == null)
                return false;

            Key = Key.Replace("-", "").ToUpper();
            // Length is checked after dashes are removed, so dash placement in the entered key
            // does not matter.
            if (Key.Length != 24)
                return false;

            // Last four characters are the checksum of the first twenty, compared as upper-case
            // hex.
            string CS = Key.Substring(20, 4);
            Key = Key.Substring(0, 20);
            return (CS == PKV_GetChecksum(Key));
        }

        public static int PKV_CheckKey(string s)
        {
            if (!PKV_CheckKeyChecksum(s))
                return KEY_INVALID;

            string keys = s.Replace("-", "").ToUpper();
            long seed = 0;
            try
            {
                // Eight hex digits above 7FFFFFFF come out negative from ToInt32; non-hex
                // characters throw, giving KEY_PHONY.
                seed = System.Convert.ToInt32(keys.Substring(0, 8), 16);
            }
            catch
            {
                return KEY_PHONY;
            }

            string recK2 = keys.Substring(8, 2);
            // 14 is even and 4 % 3 is 1, so this is ((seed >> 14) & 0xff) ^ ((seed >> 1) | 0x38),
            // cut to a byte and compared as two hex digits.
            byte tK2 = PKV_GetKeyByte(seed, 14, 4, 0x38);
            if (recK2 != tK2.ToString("X2"))
                return KEY_PHONY;

            return KEY_GOOD;
        }
    }
}
