using BraveVel.Resource;
using System.Collections.Generic;
using System.Configuration;

namespace BraveVel
{
    /// <summary>
    /// The online service's addresses, all under the base address of the ServiceBaseUrl setting in
    /// the program's .config file, and the service's language codes.
    /// </summary>
    public static class Constants
    {
        private static string mServiceBaseUrl = ConfigurationManager.AppSettings["ServiceBaseUrl"];

        public static string ServiceBaseUrl
        {
            get { return mServiceBaseUrl; }
            set { mServiceBaseUrl = value != null && !value.EndsWith("/") ? value + "/" : value; }
        }

        public static string TokenURL { get { return ServiceBaseUrl + "auth/token"; } }
        public static string TranscribeNewURL { get { return ServiceBaseUrl + "transcribe/new"; } }
        public static string TranscribeReadURL { get { return ServiceBaseUrl + "transcribe/read"; } }
        public static string TranscribeDeleteURL { get { return ServiceBaseUrl + "transcribe/delete"; } }
        public static string TextTranslateURL { get { return ServiceBaseUrl + "translate/text"; } }

        /// <summary>
        /// From the language ids the player offers (their English names) to the service's codes.
        /// </summary>
        public static readonly Dictionary<string, string> LanguageMap = new Dictionary<string, string>
        {
            { StringResources.LanguageChineseInEnglish, "zh" },
            { StringResources.LanguageEnglishInEnglish, "en" },
            { StringResources.LanguageJapaneseInEnglish, "ja" },
            { StringResources.LanguageKoreanInEnglish, "ko" },
        };
    }
}
