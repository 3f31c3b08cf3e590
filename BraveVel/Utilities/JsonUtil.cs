/*
 * Wraps Newtonsoft.Json so that null, empty or malformed text gives default(T), with an error
 * logged for bad JSON, instead of throwing; ToString serializes with the default settings.
 */
using Newtonsoft.Json;
using System;

namespace BraveVel
{
    public static class JsonUtil
    {
        private static readonly string TAG = "JsonUtil";

        /// <summary>
        /// The object the JSON text describes; default (null) for empty or bad JSON.
        /// </summary>
        public static T ParseString<T>(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return default(T);
            }
            try
            {
                // For a reference type T the caller can't tell a failed parse from JSON that holds
                // null.
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (Exception e)
            {
                Logger.Error(TAG, "ParseString: " + e.Message);
                return default(T);
            }
        }

        public static string ToString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
