/*
 * Plain enumerations for subtitle colours, theme, search and service modes, a staged transcription
 * status and view identifiers. None sets explicit values, so each member's integer is its position
 * from zero, and inserting a member renumbers every later one.
 */
using System.Runtime.Serialization;

namespace BraveVel
{
    /// <summary>
    /// Each member carries EnumMember with no Value, so data-contract serialization writes the
    /// member name, and renaming one changes the serialized text.
    /// </summary>
    public enum E_SubtileFontColor
    {
        [EnumMember]
        SilverGray,
        [EnumMember]
        Green,
        [EnumMember]
        BlueSky,
        [EnumMember]
        Red,
        [EnumMember]
        Pink,
        [EnumMember]
        Yellow
    }

    /// <summary>
    /// Themes the -theme option names.
    /// </summary>
    public enum ThemeType
    {
        Light,
        Dark,
        HighContrast
    }

    public enum SearchState
    {
        Nomarl,
        ToSearch,
        Completed
    }

    public enum ServiceType
    {
        None,
        Translation,
        VoiceInput
    }

    /// <summary>
    /// Stages run get audio, upload, transcribe, translate, each with its own Failed and Finished
    /// member; Deleting and Deleted sit apart.
    /// </summary>
    public enum TranscribeStatus
    {
        NoTranscription,
        Deleting,
        Deleted,
        ReadyTranscribing,
        GettingAudio,
        GetAudioFailed,
        GetAudioFinished,
        UploadingAudio,
        UploadFailed,
        UploadFinished,
        Transcribing,
        TranscribeCheckFailed,
        TranscribeFailed,
        TranscribeFinished,
        Translating,
        TranslateFailed,
        TranslateFinished
    }

    public enum ViewType
    {
        /// <summary>
        /// None is zero, so a field of this type that is never set reads as None.
        /// </summary>
        None,
        SettingView,
        Translator,
        VoiceInputMothed,
        MessageDialog,
        CustomToast,
        IndividualCenter,
        Translator_Account,
        EvritraIDLgonin,
        Subtitle,
        Feedback,
        StoreProduct,
        CustomDialog,
        MainSetting,
        AssistSetting,
        TVSSetting,
        AccountInfo,
        Menu,
        SourceLibrary,
        ActivationCode,
        SoundSetting,
        RatingPrompt,
        OpenOOBEConfirm,
        SystemNotification,
        TranscribeMain,
        TranslatorConfig,
        TranscribeSubtitle,
        TranscribeEdit,
        OpenMeetingNotify
    }
}
