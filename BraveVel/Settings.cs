/*
 * Keeps application settings as one JSON object, held in memory and mirrored to a file that stores
 * a 32-byte SHA-256 hash of the UTF-8 JSON text followed by that text. The typed Get and Set
 * overloads funnel into ReadObject and WriteObject, which take a shared lock, load the file on
 * first use and then work on the cached object. A missing, unreadable or hash-mismatched file
 * leaves an empty object, so reads return the caller's defaults.
 */
using Evritra.Voice.Addin.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BraveVel
{
    public static class Settings
    {
        private static readonly String SettingsPath = FileUtil.GetSettingsFolder() + "\\" +  "Settings.dat";
        private static readonly String TAG = "Settings";
        private static readonly object mLocker = new object();
        /// <summary>
        /// Null until the first Get or Set calls LoadObject, which always leaves it non-null, so
        /// the file is read at most once per process.
        /// </summary>
        private static JObject mConfigObj = null;
        private static readonly int LEN_HASH = 32;
        private static SHA256Managed mSHA256Managed = new SHA256Managed();

        public static void Set(String key, String value)
        {
            WriteObject(key, value);
        }

        public static void Set(String key, int value)
        {
            WriteObject(key, value);
        }

        public static void Set(String key, Boolean value)
        {
            WriteObject(key, value);
        }

        /// <summary>
        /// The second argument is the default returned when the key is absent; a present key is
        /// converted to the requested type by Value&lt;T&gt;.
        /// </summary>
        public static String Get(string key, string value)
        {
            return (String)ReadObject<String>(key, value);
        }

        public static int Get(string key, int value)
        {
            return (int)ReadObject<int>(key, value);
        }

        public static Boolean Get(string key, Boolean value)
        {
            return (Boolean)ReadObject<Boolean>(key, value);
        }

        private static void WriteObject(String key, object value)
        {
            lock (mLocker)
            {
                if (null == mConfigObj)
                {
                    LoadObject();
                }

                // Replaces any earlier value under the same key, then serializes and rewrites the
                // whole file on every Set.
                mConfigObj[key] = JToken.FromObject(value);
                StoreObject(mConfigObj.ToString());
            }
        }

        private static object ReadObject<T> (String key, object value)
        {
            lock (mLocker)
            {
                if (null == mConfigObj)
                {
                    LoadObject();
                }

                if (mConfigObj[key] == null)
                {
                    return value;
                }
                else
                {
                    return mConfigObj[key].Value<T>();
                }
            }
        }

        private static void LoadObject()
        {
            try
            {
                using (FileStream stream = File.OpenRead(SettingsPath))
                {
                    byte[] origHash = new byte[LEN_HASH];
                    stream.Read(origHash, 0, LEN_HASH);
                    // Everything after the hash is the JSON payload; if its hash differs from the
                    // stored one, execution falls through to the empty-object reset.
                    byte[] buf = new byte[stream.Length - stream.Position];
                    stream.Read(buf, 0, buf.Length);
                    stream.Close();

                    if (CompareBytes(mSHA256Managed.ComputeHash(buf), origHash))
                    {
                        mConfigObj = JObject.Parse(Encoding.UTF8.GetString(buf));
                        return;
                    }
                }
            }
            catch (FileNotFoundException e)
            {
                Logger.Debug(TAG, e.Message);
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
            // Reached on a missing file, any read or parse exception, or a hash mismatch.
            mConfigObj = new JObject();
        }

        private static void StoreObject(String configStr)
        {
            try
            {
                byte[] buf = Encoding.UTF8.GetBytes(configStr);
                byte[] curHash = mSHA256Managed.ComputeHash(buf);
                // File.Create truncates an existing file, so hash and payload fully replace the
                // old contents.
                using (FileStream stream = File.Create(SettingsPath))
                {
                    stream.Write(curHash, 0, curHash.Length);
                    stream.Write(buf, 0, buf.Length);
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
            }
        }

        private static bool CompareBytes(byte[] a, byte[] b)
        {
            if ((a == null) || (b == null) || (a.Length != b.Length))
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
