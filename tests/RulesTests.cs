/*
 * Tests the rule classes on their own: ChatContext's per-player language memory and its DeepL
 * context window, MessageFormatter and Bilingual text shaping, the Localizer's choice of UI
 * language, and storage of settings and API keys. Most test classes call Helpers.Bind in their
 * constructor, so each test starts from freshly bound settings. Time.Skipped moves the mod's clock
 * past its time limits without real waiting.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace SleddingChatTranslator.Tests
{
    public class ChatContextTests
    {
        public ChatContextTests() => Helpers.Bind();

        [Fact]
        public void Hint_FollowsALearnedPlayer_OnlyForShortTextInTheSameScript()
        {
            ChatContext.Learn("ctx-ana", "vamos a la colina otra vez amigo", "es");
            // Short Latin text from a player learned as es gets the hint es.
            Assert.Equal("es", ChatContext.Hint("ctx-ana", "si"));
            // Kana is a different script from the learned Latin text, so no hint is given.
            Assert.Null(ChatContext.Hint("ctx-ana", "はい"));
            // This 26-character text is long enough to be detected on its own, so the hint stops
            // well below that length.
            Assert.Null(ChatContext.Hint("ctx-ana", "vamos a la colina otra vez"));
            Assert.Null(ChatContext.Hint("ctx-ana", "123"));
            Assert.Null(ChatContext.Hint("ctx-nobody", "si"));
            Mod.RememberPlayerLanguage.Value = false;
            // Text with no letters, an unknown player, or RememberPlayerLanguage turned off all
            // give no hint.
            Assert.Null(ChatContext.Hint("ctx-ana", "si"));
        }

        [Fact]
        public void Learn_SkipsShortText_AndDetectionsInAnotherScript_AndNormalizesChinese()
        {
            // "ok" is too short to learn from, and a ja detection for Latin text is rejected
            // because the script disagrees.
            ChatContext.Learn("ctx-ben", "ok", "en");
            ChatContext.Learn("ctx-ben", "this sentence is long enough", "ja");
            Assert.Null(ChatContext.Hint("ctx-ben", "ok"));
            ChatContext.Learn("ctx-ben", "今天我们一起去玩吧", "ZH_Hant");
            // ZH_Hant is stored as zh-TW, which then hints for short Han text.
            Assert.Equal("zh-TW", ChatContext.Hint("ctx-ben", "好的"));
        }

        [Fact]
        public void ScriptSaysLanguage_NeedsKanaForJapanese()
        {
            Assert.True(ChatContext.ScriptSaysLanguage("ありがとう", "ja"));
            Assert.True(ChatContext.ScriptSaysLanguage("日本語です", "ja"));
            // Han characters alone do not prove Japanese; kana is needed.
            Assert.False(ChatContext.ScriptSaysLanguage("日本語", "ja"));
            Assert.True(ChatContext.ScriptSaysLanguage("안녕!", "ko"));
            // Hangul mixed with Latin letters does not prove Korean, and Latin text never proves a
            // language.
            Assert.False(ChatContext.ScriptSaysLanguage("안녕 hi", "ko"));
            Assert.False(ChatContext.ScriptSaysLanguage("hello", "en"));
        }

        [Fact]
        public void Get_SendsOnlyRecentLines_WithinTheLengthCut_AndOnlyForDeepL()
        {
            Mod.Engine.Value = TranslationEngine.DeepL;
            ChatContext.ClearRecent();
            ChatContext.Add("too old");
            // Skipping 121 s puts "too old" outside the recent window.
            Time.Skipped += 121;
            ChatContext.Add("a");
            ChatContext.Add(" b ");
            // Lines are trimmed and joined with newlines.
            Assert.Equal("a\nb", ChatContext.Get());
            ChatContext.Add(new string('y', 500));
            ChatContext.Add(new string('z', 400));
            // The newest lines are taken while they fit: 400 z fit, but adding the 500 y would
            // exceed the length cut.
            Assert.Equal(new string('z', 400), ChatContext.Get());
            ChatContext.Add(new string('x', 801));
            // Once the newest line alone, 801 characters, is over the cut, nothing is sent, not
            // even older lines that would fit.
            Assert.Null(ChatContext.Get());
            ChatContext.Add("c");
            Mod.Engine.Value = TranslationEngine.Google;
            // Context is only given for DeepL.
            Assert.Null(ChatContext.Get());
        }
    }

    public class FormattingTests
    {
        public FormattingTests()
        {
            Helpers.Bind();
            // A fixed marker keeps the expected strings independent of the UI language.
            Mod.MarkerText.Value = "[tr]";
        }

        [Fact]
        public void Compose_PlacesTheOriginal_AsTheModeAndRichTextSay()
        {
            Mod.OriginalMode.Value = OriginalDisplay.Below;
            Assert.Equal("<noparse>hi</noparse> <size=60%><color=#7FA6D6>[tr]</color></size><line-height=70%>\n</line-height>" +
                         "<size=80%><color=#7F7F7F><noparse>안녕</noparse></color></size>", MessageFormatter.Compose("hi", "안녕"));
            Mod.UseRichText.Value = false;
            // Without rich text, the original goes in parentheses on its own line.
            Assert.Equal("hi [tr]\n(안녕)", MessageFormatter.Compose("hi", "안녕"));
            Mod.OriginalMode.Value = OriginalDisplay.Inline;
            Assert.Equal("hi [tr] (안녕)", MessageFormatter.Compose("hi", "안녕"));
            Mod.ShowMarker.Value = false;
            // With the marker off and a blank original, the translation is shown alone.
            Assert.Equal("hi", MessageFormatter.Compose("hi", " "));
        }

        [Fact]
        public void Compose_InHover_KeepsTheOriginalForGetOriginal()
        {
            Mod.OriginalMode.Value = OriginalDisplay.Hover;
            string shown = MessageFormatter.Compose("see you", "またね");
            // Hover mode shows no original in the text, yet GetOriginal still returns it.
            Assert.Equal("<noparse>see you</noparse> <size=60%><color=#7FA6D6>[tr]</color></size>", shown);
            Assert.Equal("またね", MessageFormatter.GetOriginal(shown));
            // An indent tag in front of the text does not stop the lookup.
            Assert.Equal("またね", MessageFormatter.GetOriginal("<indent=12>" + shown));
            Assert.Null(MessageFormatter.GetOriginal(""));
        }

        [Fact]
        public void Plain_BreaksANoparseTagInTheText()
        {
            // The closing noparse tag in the text has its bracket replaced by a look-alike, so the
            // text cannot end the noparse early; without rich text the text is left unchanged.
            Assert.Equal("<noparse>a‹/noparse><b></noparse>", MessageFormatter.Plain("a</noparse><b>"));
            Mod.UseRichText.Value = false;
            Assert.Equal("a</noparse>", MessageFormatter.Plain("a</noparse>"));
        }

        [Fact]
        public void Bilingual_FindsTheWrappedOriginal_AndNothingElse()
        {
            // Wrap trims the original before placing it between zero-width spaces.
            Assert.True(Bilingual.TryExtractOriginal("Hi (" + Bilingual.Wrap(" 안녕 ") + ")", out var original));
            Assert.Equal("안녕", original);
            Assert.False(Bilingual.TryExtractOriginal("\u200b\u200b", out _));
            Assert.False(Bilingual.TryExtractOriginal("\u200b  \u200b", out _));
            // An empty or blank wrap, an unclosed wrap, or plain text yields nothing.
            Assert.False(Bilingual.TryExtractOriginal("\u200bopen", out _));
            Assert.False(Bilingual.TryExtractOriginal("plain", out _));
        }

        static void GameLocale(string code, string name)
        {
            LocalizationSettings.SelectedLocale = new Locale(code, name);
            // Two seconds pass the once-a-second recheck, so the new locale is seen.
            Time.Skipped += 2;   // past the once-a-second recheck
        }

        [Fact]
        public void Localizer_FollowsTheGameLocale_ByCodeBracketOrName()
        {
            // An empty MarkerText makes Marker come from the localizer.
            Mod.MarkerText.Value = "";
            try
            {
                GameLocale("ko-KR", "Korean (South Korea)");
                Assert.Equal("설정됨", Localizer.Translate("key.set"));
                // With no locale code, the code in brackets inside the name is used.
                GameLocale("", "Japanese (ja)");
                Assert.Equal("ja", Localizer.Lang);
                // The name alone also works: Chinese (Traditional) picks the Traditional Chinese
                // marker.
                GameLocale("", "Chinese (Traditional)");
                Assert.Equal("[翻譯]", Localizer.Marker);
                GameLocale("fr", "French");
                // An unsupported language falls back to en.
                Assert.Equal("en", Localizer.Lang);
                Mod.UiLanguage.Value = "JA";
                // UiLanguage overrides the game locale, with case ignored.
                Assert.Equal("ja", Localizer.Lang);
                // An unknown key is returned unchanged.
                Assert.Equal("no.such.key", Localizer.Translate("no.such.key"));
            }
            finally { GameLocale("en", "English (en)"); }
        }
    }

    public class StorageTests
    {
        [Fact]
        public void MelonSettings_ReadsBackWhatWasSaved_InInvariantCulture()
        {
            string file = Path.Combine(Helpers.NewDir(), "s.cfg");
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting would write 2.5 as 2,5, so this culture shows whether saving uses
            // the invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var settings = Helpers.Bind(file);
                Mod.ScrollSpeed.Value = 2.5f;
                Mod.OriginalMode.Value = OriginalDisplay.Hover;
                Mod.RawPrefix.Value = "!";
                Assert.True(settings.Dirty);
                settings.Save();
                // Save clears the Dirty flag that setting values raised.
                Assert.False(settings.Dirty);
                Assert.Contains("# Scroll speed multiplier.\nScrollSpeed = 2.5\n", File.ReadAllText(file));
                // Binding the same file again reads back every value.
                Helpers.Bind(file);
                Assert.Equal(2.5f, Mod.ScrollSpeed.Value);
                Assert.Equal(OriginalDisplay.Hover, Mod.OriginalMode.Value);
                Assert.Equal("!", Mod.RawPrefix.Value);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void MelonSettings_KeepsRangesAndDefaults_ForBadValues()
        {
            string file = Path.Combine(Helpers.NewDir(), "s.cfg");
            File.WriteAllText(file, "[ChatBox]\nWidthPercent = 999\nScrollSpeed = fast\n[Incoming]\nOriginalDisplay = Sideways\n");
            Helpers.Bind(file);
            // 999 is clamped to the maximum of 250.
            Assert.Equal(250, Mod.ChatWidthPercent.Value);
            Assert.Equal(1f, Mod.ScrollSpeed.Value);
            // A number that does not parse and an unknown enum name fall back to their defaults.
            Assert.Equal(OriginalDisplay.Inline, Mod.OriginalMode.Value);
            Mod.ChatWidthPercent.Value = 10;
            // Values set in code are clamped too: 10 is raised to the minimum of 50.
            Assert.Equal(50, Mod.ChatWidthPercent.Value);
        }

        [Fact]
        public void ApiKeys_FallBackToPlainText_WhereDpapiIsMissing()
        {
            Helpers.Bind();
            ApiKeys.Set(Mod.DeepLKey, "  abc:fx ");
            // The key is trimmed, and without DPAPI it is stored as plain text.
            Assert.Equal("abc:fx", Mod.DeepLKey.Value);
            Assert.True(ApiKeys.IsPlain(Mod.DeepLKey));
            Assert.Equal("abc:fx", ApiKeys.Get(Mod.DeepLKey));
            ApiKeys.MigratePlain(Mod.DeepLKey);
            // Migrating a plain key here keeps it readable.
            Assert.Equal("abc:fx", ApiKeys.Get(Mod.DeepLKey));
            Mod.DeepLKey.Value = "dpapi:AAAA";
            Assert.False(ApiKeys.IsPlain(Mod.DeepLKey));
            // A DPAPI-marked value that cannot be decrypted here reads as empty.
            Assert.Equal("", ApiKeys.Get(Mod.DeepLKey));
            ApiKeys.Set(Mod.DeepLKey, " ");
            // Setting a blank key leaves it counted as not set.
            Assert.False(ApiKeys.IsSet(Mod.DeepLKey));
        }
    }
}
