/*
 * Gives the screens one call per usage event, and each call passes the event name and its values
 * to Track. Track reads the UserExperienceAllowed setting at every event, so a change to it
 * applies from the next event on. An allowed event becomes one debug line in the log, with its
 * values joined by commas; a disallowed event leaves no trace. The single instance is created with
 * the class and shared by all callers.
 */
using System;

namespace BraveVel
{
    /// <summary>
    /// Records the usage events of the screens. While the user allows usage data
    /// (UserExperienceAllowed, on by default) each event is written to the log; otherwise nothing
    /// is kept.
    /// </summary>
    public class DataCollector
    {
        private static readonly string TAG = "DataCollector";
        private static readonly DataCollector mInstance = new DataCollector();

        public static DataCollector Instance
        {
            get { return mInstance; }
        }

        /// <summary>
        /// Read from Settings at every access, with true as the default value.
        /// </summary>
        public bool IsAllowed
        {
            get { return Settings.Get("UserExperienceAllowed", true); }
        }

        public void CreatePageMicClick(bool isEnabled) { Track("CreatePageMicClick", isEnabled); }
        public void CreatePageScreenClick(string screenName) { Track("CreatePageScreenClick", screenName); }
        public void CreatePageShow() { Track("CreatePageShow"); }
        public void CreatePageSpeakerClick(bool isEnabled) { Track("CreatePageSpeakerClick", isEnabled); }
        public void CreatePageStartRecClick(string fileName, bool isSpeakerEnabled, bool isMicEnabled, string screenName) { Track("CreatePageStartRecClick", fileName, isSpeakerEnabled, isMicEnabled, screenName); }
        public void HistoryEditTitle() { Track("HistoryEditTitle"); }
        public void HistoryFastForward() { Track("HistoryFastForward"); }
        public void HistoryFinishTranscribe() { Track("HistoryFinishTranscribe"); }
        public void HistoryFinishTranslate(bool success) { Track("HistoryFinishTranslate", success); }
        public void HistoryMenuClick() { Track("HistoryMenuClick"); }
        public void HistoryPauseVideo() { Track("HistoryPauseVideo"); }
        public void HistoryPlayVideo() { Track("HistoryPlayVideo"); }
        public void HistoryRebuildTranscriptionClick() { Track("HistoryRebuildTranscriptionClick"); }
        public void HistoryRebuildTranscriptionDialogShow() { Track("HistoryRebuildTranscriptionDialogShow"); }
        public void HistoryRewind() { Track("HistoryRewind"); }
        public void HistoryStartRebuildTranscription(string language) { Track("HistoryStartRebuildTranscription", language); }
        public void HistoryStartTranscribe(string language) { Track("HistoryStartTranscribe", language); }
        public void HistoryStartTranslate(string language) { Track("HistoryStartTranslate", language); }
        public void HistoryTranslationClick() { Track("HistoryTranslationClick"); }
        public void HistoryTranslationDialogClose() { Track("HistoryTranslationDialogClose"); }
        public void HistoryTranslationDialogShow() { Track("HistoryTranslationDialogShow"); }
        public void HistoryViewRec(bool hasTranscription, bool hasTranslation) { Track("HistoryViewRec", hasTranscription, hasTranslation); }
        public void RecBarIconShow() { Track("RecBarIconShow"); }
        public void RecBarMarkClick() { Track("RecBarMarkClick"); }
        public void RecBarMenuStatus(bool isShown) { Track("RecBarMenuStatus", isShown); }
        public void RecBarPauseRecording(bool isPaused) { Track("RecBarPauseRecording", isPaused); }
        public void RecBarStopClick() { Track("RecBarStopClick"); }
        /// <summary>
        /// The code goes into the log as a plain number; its meaning is up to the caller.
        /// </summary>
        public void RecBarStopDialogDismiss(int dismissCode) { Track("RecBarStopDialogDismiss", dismissCode); }
        public void RecBarStopDialogShow() { Track("RecBarStopDialogShow"); }
        public void RecBarStopRecording(int seconds) { Track("RecBarStopRecording", seconds); }
        public void RecBarTranslationClick() { Track("RecBarTranslationClick"); }

        /// <summary>
        /// Logged like every other event, so it too is dropped while usage data is not allowed.
        /// </summary>
        public void Uninit() { Track("Uninit"); }

        private void Track(string name, params object[] values)
        {
            if (IsAllowed)
            {
                // The whole message goes to Logger as the format with no arguments, so it is
                // written as it stands and braces in a value are not read as format items.
                // Example: CreatePageStartRecClick("a.mp4", true, false, "Screen1") logs "Event
                // CreatePageStartRecClick: a.mp4, True, False, Screen1", and RecBarStopClick logs
                // just "Event RecBarStopClick".
                Logger.Debug(TAG, "Event " + name + (values.Length > 0 ? ": " + string.Join(", ", values) : ""));
            }
        }
    }
}
