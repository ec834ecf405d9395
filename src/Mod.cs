/*
 * Keeps every mod setting as a static handle, grouped by config section, plus the shared logger
 * and settings store. DefineSettings binds each handle to its section, key, default and
 * description, then passes both API key settings to ApiKeys.MigratePlain. Until DefineSettings
 * runs, every handle is null, so it has to come before anything reads a setting. Debug and
 * LogLoaded write through Log, which is never assigned here and must be set before either is
 * called.
 */
using System;
using MelonLoader;

namespace SleddingChatTranslator;

/// <summary>Mod metadata, logging and where the settings live.</summary>
internal static class Mod
{
    public const string Name = "Sledding Chat Translator";
    public const string Version = "0.1.0";
    public const string Author = "velrelix";

    /// <summary>
    /// Never assigned in this class. Debug and LogLoaded call it without a null check, so it must
    /// be set before either runs.
    /// </summary>
    internal static MelonLog Log;
    /// <summary>
    /// Keeps the store passed to DefineSettings, so code outside the bind calls can reach the same
    /// settings object.
    /// </summary>
    internal static MelonSettings Backend;

    internal static int SettingsVersion;

    // ---------------------------------------------------------------- [General]
    internal static Setting<string> UiLanguage;
    /// <summary>
    /// Seconds, stored as a float. Per its description, once this time runs out the untranslated
    /// text is used instead.
    /// </summary>
    internal static Setting<float> TimeoutSeconds;
    internal static Setting<bool> DebugLog;
    internal static Setting<bool> WelcomeMessage;
    internal static Setting<int> UiScale;

    // ---------------------------------------------------------------- [Incoming]
    internal static Setting<bool> IncomingEnabled;
    internal static Setting<string> IncomingLanguage;
    internal static Setting<OriginalDisplay> OriginalMode;
    internal static Setting<int> OriginalSize;
    internal static Setting<float> OriginalBrightness;
    internal static Setting<int> OriginalLineSpacing;
    internal static Setting<bool> ShowMarker;
    internal static Setting<string> MarkerText;
    internal static Setting<bool> UseRichText;
    internal static Setting<bool> TranslateRepeatedSyllables;
    internal static Setting<bool> RememberPlayerLanguage;

    // ---------------------------------------------------------------- [Outgoing]
    internal static Setting<bool> OutgoingEnabled;
    internal static Setting<string> OutgoingLanguage;
    internal static Setting<string> OutgoingLanguageCycle;
    internal static Setting<string> RawPrefix;
    internal static Setting<bool> OutgoingWithOriginal;
    internal static Setting<string> OutgoingFormat;

    // ---------------------------------------------------------------- [Engine]
    internal static Setting<TranslationEngine> Engine;
    internal static Setting<string> DeepLKey;       // encrypted (dpapi:...)
    internal static Setting<string> GoogleCloudKey; // encrypted (dpapi:...)
    internal static Setting<bool> FallbackToGoogle;
    internal static Setting<bool> DeepLContext;
    internal static Setting<DeepLTone> DeepLFormality;
    internal static Setting<string> Endpoint;       // config file only, not in the window

    // ---------------------------------------------------------------- [ChatBox]
    internal static Setting<bool> ScrollEnabled;
    internal static Setting<float> ScrollSpeed;
    internal static Setting<int> HistoryLines;
    internal static Setting<bool> ShowScrollbar;
    internal static Setting<bool> AutoScrollToBottom;
    internal static Setting<bool> ImeFixEnabled;
    internal static Setting<int> ChatWidthPercent;
    internal static Setting<int> ChatHeightPercent;
    internal static Setting<int> ChatTextPercent;

    // ---------------------------------------------------------------- [Hotkeys]
    internal static Setting<string> OpenSettingsKey;
    internal static Setting<string> ToggleIncomingKey;
    internal static Setting<string> ToggleOutgoingKey;
    internal static Setting<string> CycleOutgoingKey;

    /// <summary>
    /// The null check makes calls that come before DefineSettings log nothing instead of throwing.
    /// After binding, a message is written only while the setting's Value is true. Log still needs
    /// to be set by then.
    /// </summary>
    internal static void Debug(string message)
    {
        if (DebugLog != null && DebugLog.Value) Log.LogInfo(message);
    }

    /// <summary>
    /// Assigns Backend first, then binds every handle in section order. The section and key strings
    /// are what the config file stores, so they must stay the same for saved values to be found
    /// again.
    /// </summary>
    internal static void DefineSettings(MelonSettings b)
    {
        Backend = b;

        UiLanguage = b.Bind("General", "UiLanguage", "auto",
            "Settings window language: auto (follow the game language) / en / ko / ja / zh-CN / zh-TW.");
        TimeoutSeconds = b.Bind("General", "TimeoutSeconds", 4f,
            "Max seconds to wait for a translation. After that the original is shown/sent.");
        // BindRange takes a default, a minimum and a maximum. Here the default is 100 and the
        // range is 50 to 250.
        UiScale = b.BindRange("General", "UiScalePercent", 100, 50, 250,
            "Settings window size (%).");
        WelcomeMessage = b.Bind("General", "WelcomeMessage", true,
            "Show \"Auto-translation is on. Settings: F7\" in the chat when you enter a game.");
        // DebugLog is assigned only at this point. A Debug call made before this line sees null
        // and writes nothing.
        DebugLog = b.Bind("General", "DebugLog", false,
            "Write diagnostic lines (chat box layout, IME fix) to the log. Chat text itself is never logged.");

        IncomingEnabled = b.Bind("Incoming", "Enabled", true, "Auto-translate received chat.");
        IncomingLanguage = b.Bind("Incoming", "TargetLanguage", "ko",
            "Translate received chat into this language.");
        // The default is the Inline member of OriginalDisplay. Below and Hover are the other modes
        // named in the description.
        OriginalMode = b.Bind("Incoming", "OriginalDisplay", OriginalDisplay.Inline,
            "How the original text is shown: Below / Inline (small and dark) / Hover (tooltip when the cursor is over the line).");
        OriginalSize = b.BindRange("Incoming", "OriginalSizePercent", 80, 40, 100,
            "Original text size (%).");
        // A float range from 0.2 to 1 with a default of 0.5, so the original text starts halfway
        // between black and white.
        OriginalBrightness = b.BindRange("Incoming", "OriginalBrightness", 0.5f, 0.2f, 1f,
            "Original text brightness (0 = black, 1 = white).");
        OriginalLineSpacing = b.BindRange("Incoming", "OriginalLineSpacingPercent", 70, 40, 100,
            "Gap before the original in Below mode (%).");
        ShowMarker = b.Bind("Incoming", "ShowMarker", true, "Append a small marker to translated messages.");
        // The default is the empty string. The description treats an empty value as "use the
        // marker that matches the UI language".
        MarkerText = b.Bind("Incoming", "MarkerText", "",
            "Custom marker text. Empty = follow the UI language ([번역], [translated], [翻訳] ...).");
        // The key applies to both received and sent messages, even though it is bound under the
        // Incoming section.
        TranslateRepeatedSyllables = b.Bind("Incoming", "TranslateRepeatedSyllables", false,
            "Translate messages (received and sent) that repeat one complete Hangul syllable (크크, 흑흑, 엉엉). " +
            "Repeated jamo (ㅋㅋ, ㅏㅏ) are never translated.");
        RememberPlayerLanguage = b.Bind("Incoming", "RememberPlayerLanguage", true,
            "Short messages (ok, si, 了解) are translated from the language that player has been writing in, " +
            "instead of being guessed. Also used for your own messages.");
        UseRichText = b.Bind("Incoming", "UseRichText", true,
            "Use TMP size/color tags. Turn off if raw tags show up (the original is then shown in parentheses).");

        OutgoingEnabled = b.Bind("Outgoing", "Enabled", false, "Translate your messages before sending.");
        OutgoingLanguage = b.Bind("Outgoing", "TargetLanguage", "en",
            "Language your messages are translated into.");
        OutgoingLanguageCycle = b.Bind("Outgoing", "LanguageCycle", "en,ja,ko",
            "Languages the cycle hotkey goes through (comma separated).");
        // The C# literal "\\" is a single backslash, so a message such as \hello would be sent
        // untranslated.
        RawPrefix = b.Bind("Outgoing", "RawPrefix", "\\",
            "Messages starting with this are sent untranslated (prefix removed).");
        OutgoingWithOriginal = b.Bind("Outgoing", "IncludeOriginal", false,
            "Send the original together with the translation, e.g. Hi (안녕).");
        // The default is "{translated} ({original})". Typing 안녕 with an English translation of Hi
        // gives "Hi (안녕)", matching the example in the IncludeOriginal description.
        OutgoingFormat = b.Bind("Outgoing", "IncludeOriginalFormat", "{translated} ({original})",
            "Format used when IncludeOriginal is on. {translated} = translation, {original} = what you typed.");

        // The default engine is Google. FallbackToGoogle, bound below, decides whether a failing
        // engine falls back to it.
        Engine = b.Bind("Engine", "Engine", TranslationEngine.Google,
            "Google (free web endpoint, no key) / GoogleCloud (official Cloud Translation API key) / DeepL (API key).");
        DeepLKey = b.Bind("Engine", "DeepLApiKey", "",
            "DeepL API key, stored encrypted (dpapi:...). A plain key typed here is encrypted on the next start. " +
            "Keys ending in ':fx' use the free endpoint.");
        GoogleCloudKey = b.Bind("Engine", "GoogleCloudApiKey", "",
            "Google Cloud Translation API key, stored encrypted (dpapi:...). A plain key typed here is encrypted on the next start.");
        FallbackToGoogle = b.Bind("Engine", "FallbackToGoogle", true,
            "If the selected engine fails (no key, quota, network), try Google instead.");
        DeepLContext = b.Bind("Engine", "DeepLContext", true,
            "DeepL: send the last few chat lines as context (not translated, not billed) so short replies " +
            "are translated better.");
        DeepLFormality = b.Bind("Engine", "DeepLFormality", DeepLTone.Casual,
            "DeepL: Default / Casual / Formal speech, for languages that have it (Japanese, German, French, Spanish ...).");
        // The default is blank, which the description reads as "each engine uses its own address".
        Endpoint = b.Bind("Engine", "Endpoint", "",
            "Base URL (e.g. http://127.0.0.1:5080) that all three engines send their requests to instead of their own " +
            "addresses, same paths. Blank = each engine's own address.");

        ScrollEnabled = b.Bind("ChatBox", "ScrollEnabled", true,
            "Scroll the chat box with the mouse wheel.");
        ScrollSpeed = b.BindRange("ChatBox", "ScrollSpeed", 1f, 0.25f, 4f, "Scroll speed multiplier.");
        // The config key is MaxMessages even though the field is named HistoryLines. The range is
        // 50 to 1000, with a default of 500.
        HistoryLines = b.BindRange("ChatBox", "MaxMessages", 500, 50, 1000,
            "Messages kept in the chat box (game default 500).");
        ShowScrollbar = b.Bind("ChatBox", "ShowScrollbar", true, "Show the chat box scrollbar.");
        ImeFixEnabled = b.Bind("ChatBox", "ImeFix", true,
            "Fix the last Korean/Japanese/Chinese character being dropped when pressing Enter.");
        AutoScrollToBottom = b.Bind("ChatBox", "AutoScrollToBottom", true,
            "When the chat input is closed, jump to the newest message when one arrives.");
        // All three chat box size settings are percentages with a default of 100. The ranges
        // differ: 50–250 for width, 50–400 for height and 50–200 for text.
        ChatWidthPercent = b.BindRange("ChatBox", "WidthPercent", 100, 50, 250,
            "Chat box width (%, game default = 100).");
        ChatHeightPercent = b.BindRange("ChatBox", "HeightPercent", 100, 50, 400,
            "Chat box height (%, game default = 100).");
        ChatTextPercent = b.BindRange("ChatBox", "TextSizePercent", 100, 50, 200,
            "Chat text size (%, game default = 100).");

        // Hotkeys are stored as plain key name strings, with defaults from F7 to F10 across the
        // four actions.
        OpenSettingsKey = b.Bind("Hotkeys", "OpenSettings", "F7", "Open/close the settings window.");
        ToggleIncomingKey = b.Bind("Hotkeys", "ToggleIncoming", "F8", "Toggle incoming translation.");
        ToggleOutgoingKey = b.Bind("Hotkeys", "ToggleOutgoing", "F9", "Toggle outgoing translation.");
        CycleOutgoingKey = b.Bind("Hotkeys", "CycleOutgoingLanguage", "F10", "Cycle the outgoing language.");

        // Runs after both key settings are bound, because MigratePlain receives the bound Setting
        // objects. The two key descriptions say a plain key is turned into its encrypted dpapi:
        // form.
        ApiKeys.MigratePlain(DeepLKey);
        ApiKeys.MigratePlain(GoogleCloudKey);
    }

    /// <summary>
    /// Reads Engine, IncomingEnabled, IncomingLanguage, OutgoingEnabled and OutgoingLanguage
    /// without null checks, so it requires DefineSettings and Log first. With all defaults it
    /// writes "Sledding Chat Translator 0.1.0 loaded. Engine=Google Incoming=True(ko)
    /// Outgoing=False(en)".
    /// </summary>
    internal static void LogLoaded()
    {
        Log.LogInfo(Name + " " + Version + " loaded. " +
                    "Engine=" + Engine.Value + " " +
                    "Incoming=" + IncomingEnabled.Value + "(" + IncomingLanguage.Value + ") " +
                    "Outgoing=" + OutgoingEnabled.Value + "(" + OutgoingLanguage.Value + ")");
    }
}
