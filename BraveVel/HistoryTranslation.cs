/*
 * Translates every transcribed segment of a history item through an HTTP service and reports each
 * status change to the handler given at construction. CreateTranslation and ContinueTranslate both
 * lead into StartTranslate. StartTranslate maps the language codes through Constants.LanguageMap
 * and then awaits TextTranslate for each segment in turn. TextTranslate builds a JSON event, posts
 * it with a bearer token and extracts targetText from the reply. Every status update passes
 * through StatusChanged, which halts the work once the item is being deleted. StartTranslate is
 * async void, so callers return before translation ends and learn of progress only through the
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static BraveVel.HistoryAuth;

namespace BraveVel
{
    public class HistoryTranslation
    {
        private static readonly string TAG = "HistoryTranslation";

        /// <summary>
        /// needStore is true for the start, failure and finish transitions and false for the
        /// per-segment progress updates.
        /// </summary>
        public delegate void StatusChangedHandler(HistoryProperty history, bool needStore);

        private StatusChangedHandler mStatusChangedHandler;

        public void CreateTranslation(HistoryProperty item, string language)
        {
            bool isNew = true;
            Logger.Debug(TAG, $"CreateTranslation {item.Name} -> {language}");

            // If the target language is unchanged, isNew stays false, so finished segments are
            // kept and only empty ones are sent. If it changed, the new target is stored and every
            // segment is translated again.
            if (item.TranscriptionItem.LanguageTarget == language)
            {
                isNew = false;
            }
            else
            {
                item.TranscriptionItem.LanguageTarget = language;
            }
            StartTranslate(item, isNew);
        }

        public void ContinueTranslate(HistoryProperty item)
        {
            // Only segments whose Translation is null or empty are sent, so work resumes after the
            // last stored result.
            bool isNew = false;
            Logger.Debug(TAG, $"ContinueTranslate {item.Name}");
            StartTranslate(item, isNew);
        }

        public HistoryTranslation(StatusChangedHandler handler)
        {
            mStatusChangedHandler = handler;
        }

        /// <summary>
        /// Returns false and pins the status to Deleted when the item is Deleting or Deleted, which
        /// makes StartTranslate stop. Otherwise HasTranslation is true only for TranslateFinished,
        /// and any other status, including Translating, clears it.
        /// </summary>
        private bool StatusChanged(HistoryProperty history, TranscribeStatus status, bool needStore)
        {
            if ((history.TranscriptionItem.Status == TranscribeStatus.Deleted) || (history.TranscriptionItem.Status == TranscribeStatus.Deleting))
            {
                history.TranscriptionItem.Status = TranscribeStatus.Deleted;
                return false;
            }

            if (status == TranscribeStatus.TranslateFinished)
            {
                history.HasTranslation = true;
            }
            else
            {
                history.HasTranslation = false;
            }
            history.TranscriptionItem.Status = status;
            mStatusChangedHandler?.Invoke(history, needStore);
            return true;
        }

        private class TranslatePost
        {
            public class Header
            {
                /// <summary>
                /// The @ prefixes let the C# keywords namespace and event serve as property names.
                /// </summary>
                public string @namespace { get; set; }
                public string name { get; set; }
                public string messageId { get; set; }
                public string dialogRequestId { get; set; }
            }

            public class Language
            {
                public string source { get; set; }
                public string target { get; set; }
            }

            public class Payload
            {
                public string text { get; set; }
                public Language language { get; set; }
            }

            public class Event
            {
                public Header header { get; set; }
                public Payload payload { get; set; }
            }

            public Event @event { get; set; }
        }

        /// <summary>
        /// Only directive.payload.targetText is read from the reply.
        /// </summary>
        private class TranslateResponse
        {
            public class Payload
            {
                public string targetText { get; set; }
            }

            public class Directive
            {
                public Payload payload { get; set; }
            }

            public Directive directive { get; set; }
        }

        private async void StartTranslate(HistoryProperty item, bool isNew)
        {
            string source;
            string target;

            try
            {
                // A language code that is missing from LanguageMap, or is null, throws here. The
                // throw is reported as TranslateFailed before any request is sent.
                source = Constants.LanguageMap[item.TranscriptionItem.LanguageSource];
                target = Constants.LanguageMap[item.TranscriptionItem.LanguageTarget];
            }
            catch (Exception e)
            {
                Logger.Exception(TAG, e);
                StatusChanged(item, TranscribeStatus.TranslateFailed, true);
                return;
            }

            // Checks for deletion once before any segment is touched.
            if (!StatusChanged(item, TranscribeStatus.Translating, true))
            {
                return;
            }

            // With zero segments the loop is skipped and the item goes straight to
            // TranslateFinished at 100. The division only runs inside the loop, so it never
            // divides by zero.
            int total = item.TranscriptionItem.Text.Length;

            for (int i = 0; i < total; i++)
            {
                var one = item.TranscriptionItem.Text[i];

                if (isNew || string.IsNullOrEmpty(one.Translation))
                {
                    // Progress is taken before segment i is sent. With 4 segments and i = 2 this
                    // gives 200 / 4 = 50, and the last segment shows 75, so 100 is set only after
                    // the loop.
                    item.TranscriptionItem.ProgressTranslate = (i * 100) / total;
                    // Rechecks deletion before each request, so deleting an item stops the work at
                    // the next segment.
                    if (!StatusChanged(item, TranscribeStatus.Translating, false))
                    {
                        return;
                    }
                    one.Translation = await TextTranslate(one.Transcription, source, target);
                    if (one.Translation == null)
                    {
                        Logger.Debug(TAG, "CreateTranslation failed");
                        // Segments translated before the failure keep their text, so
                        // ContinueTranslate can carry on from the first empty one.
                        StatusChanged(item, TranscribeStatus.TranslateFailed, true);
                        return;
                    }
                }
            }
            Logger.Debug(TAG, "CreateTranslation finished");

            item.TranscriptionItem.ProgressTranslate = 100;
            StatusChanged(item, TranscribeStatus.TranslateFinished, true);

            return;
        }

        private async Task<String> TextTranslate(string text, string languageSource, string languageTarget)
        {
            // Empty input skips the request and returns an empty string, which StartTranslate does
            // not treat as a failure.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Each request gets fresh GUIDs for messageId and dialogRequestId.
            TranslatePost data = new TranslatePost()
            {
                @event = new TranslatePost.Event()
                {
                    header = new TranslatePost.Header()
                    {
                        @namespace = "SpeechRecognizer",
                        name = "TranslateText",
                        messageId = Guid.NewGuid().ToString(),
                        dialogRequestId = Guid.NewGuid().ToString()
                    },
                    payload = new TranslatePost.Payload()
                    {
                        text = text,
                        language = new TranslatePost.Language()
                        {
                            source = languageSource,
                            target = languageTarget
                        }
                    }
                }
            };

            string body = JsonUtil.ToString(data);

            // Token comes from HistoryAuth through the static using, and it is awaited again for
            // every segment.
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + await Token() }
            };

            string res_str = await new HttpUtil().PostAsync(Constants.TextTranslateURL, body, headers);
            TranslateResponse res = JsonUtil.ParseString<TranslateResponse>(res_str);
            // Returns null when the reply does not parse or lacks targetText, and StartTranslate
            // treats null as failure.
            if (res != null)
            {
                if ((res.directive != null) && (res.directive.payload != null) && (res.directive.payload.targetText != null))
                {
                    return res.directive.payload.targetText;
                }
            }

            return null;
        }
    }
}
