using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Three ways to help the detection when the message itself says nothing about its language:
    ///  - the sender's last reliable detection (remember player language),
    ///  - the script steering: kana/hangul and a few other scripts imply the language outright,
    ///  - DeepL's context parameter: the preceding lines of the chat.
    /// </summary>
    internal static class ChatContext
    {
        /// <summary>The key for the local player's own messages.</summary>
        internal const string Self = "\x01self";

        // A detection counts as reliable only for sentences with this much script evidence;
        // kana/hangul/han letters count double.
        const int ReliableWeight = 12;
        /// <summary>
        /// Cap on remembered senders. The sender learned first is dropped first.
        /// </summary>
        const int MaxPlayers = 200;

        const int ContextLines = 5;
        const float ContextSeconds = 120f;
        const int ContextChars = 800;

        static readonly Dictionary<string, string> PlayerLang = new Dictionary<string, string>();
        static readonly Queue<string> PlayerOrder = new Queue<string>();
        /// <summary>
        /// Newest line at the end, so Get walks the list backwards.
        /// </summary>
        static readonly LinkedList<(float time, string text)> Recent = new LinkedList<(float, string)>();

        enum Script { None, Latin, Hangul, Kana, Han, Cyrillic, Greek, Hebrew, Arabic, Thai, Other }

        static Script Of(char c)
        {
            // Below 0x0250 covers ASCII, Latin-1 and Latin Extended-A/B. The other two ranges are
            // Latin Extended Additional and full-width Latin letters. && binds tighter than ||, so
            // each pair forms one range.
            if (c < 0x0250 || c >= 0x1E00 && c <= 0x1EFF || c >= 0xFF21 && c <= 0xFF5A) return Script.Latin;
            if (c >= 0xAC00 && c <= 0xD7A3 || c >= 0x1100 && c <= 0x11FF || c >= 0x3130 && c <= 0x318F) return Script.Hangul;
            if (c >= 0x3040 && c <= 0x309F || c >= 0x30A0 && c <= 0x30FF || c >= 0x31F0 && c <= 0x31FF
                || c >= 0xFF66 && c <= 0xFF9F) return Script.Kana;
            if (c >= 0x4E00 && c <= 0x9FFF || c >= 0x3400 && c <= 0x4DBF) return Script.Han;
            if (c >= 0x0400 && c <= 0x04FF) return Script.Cyrillic;
            if (c >= 0x0370 && c <= 0x03FF) return Script.Greek;
            if (c >= 0x0590 && c <= 0x05FF) return Script.Hebrew;
            if (c >= 0x0600 && c <= 0x06FF) return Script.Arabic;
            if (c >= 0x0E00 && c <= 0x0E7F) return Script.Thai;
            return Script.Other;
        }

        /// <summary>True when text in this script is what the language's everyday writing looks like.</summary>
        static bool LangUses(string lang, Script s)
        {
            // Only the primary subtag counts, so "zh-TW" and "pt-BR" are matched as "zh" and "pt".
            switch (lang.ToLowerInvariant().Split('-')[0])
            {
                case "ko": return s == Script.Hangul;
                case "ja": return s == Script.Kana || s == Script.Han;
                case "zh": return s == Script.Han;
                case "ru": case "uk": case "bg": case "be": case "sr": case "mk": case "kk": case "mn": return s == Script.Cyrillic;
                case "el": return s == Script.Greek;
                case "he": case "iw": case "yi": return s == Script.Hebrew;
                case "ur": case "ar": case "fa": return s == Script.Arabic;
                case "th": return s == Script.Thai;
                // recognizable scripts no chat language of interest uses:
                case "hy": case "ka": case "am": case "gu": case "pa": case "bn": case "hi": case "ne": case "mr":
                case "ta": case "te": case "kn": case "ml": case "si": case "km": case "lo": case "my":
                    return false;
                // Any code not listed, known or not, is treated as a Latin-script language.
                default: return s == Script.Latin;   // western languages live in the Latin script
            }
        }

        static bool ScriptFits(string text, string lang)
        {
            bool any = false;
            foreach (char ch in text)
            {
                if (!char.IsLetter(ch)) continue;
                any = true;
                if (!LangUses(lang, Of(ch))) return false;
            }
            // Text without letters fits no language.
            return any;
        }

        static int Weight(string text)
        {
            int w = 0;
            foreach (char ch in text)
            {
                if (!char.IsLetter(ch)) continue;
                var s = Of(ch);
                // Example: six hangul syllables weigh 12, as much as twelve Latin letters.
                w += s == Script.Hangul || s == Script.Kana || s == Script.Han ? 2 : 1;
            }
            return w;
        }

        /// <summary>
        /// A low-confidence or undetectable message inherits the sender's last reliable detection,
        /// but only when its own script agrees - symbols and numbers say nothing.
        /// </summary>
        internal static string Hint(string player, string text)
        {
            if (!Mod.RememberPlayerLanguage.Value || string.IsNullOrEmpty(player)) return null;
            if (!PlayerLang.TryGetValue(player, out var lang)) return null;
            // No letters means no evidence. At ReliableWeight or above, the message stands on its
            // own detection.
            if (Weight(text) == 0 || Weight(text) >= ReliableWeight) return null;
            return ScriptFits(text, lang) ? lang : null;
        }

        /// <summary>Remembers the sender's language when this detection is reliable enough.</summary>
        internal static void Learn(string player, string text, string detected)
        {
            if (string.IsNullOrEmpty(player) || string.IsNullOrEmpty(detected)) return;
            if (Weight(text) < ReliableWeight) return;
            var lang = Normalize(detected);
            // Example: "ja" detected for a Latin-only sentence is not remembered.
            if (!ScriptFits(text, lang)) return;   // a misdetection on another script is not the sender's language
            // Only a sender's first appearance is queued, so a relearned sender keeps its place.
            // Eviction follows first learning, not recency.
            if (!PlayerLang.ContainsKey(player)) PlayerOrder.Enqueue(player);
            PlayerLang[player] = lang;
            while (PlayerOrder.Count > MaxPlayers) PlayerLang.Remove(PlayerOrder.Dequeue());
        }

        static string Normalize(string code)
        {
            // Examples: "ZH_Hant" gives "zh-TW", "zh" gives "zh-CN", and "pt-BR" gives "pt".
            code = code.Trim().Replace('_', '-').ToLowerInvariant();
            // Chinese is kept as zh-CN or zh-TW.
            if (code.StartsWith("zh"))
                return code.Contains("tw") || code.Contains("hk") || code.Contains("hant") ? "zh-TW" : "zh-CN";
            int dash = code.IndexOf('-');
            return dash > 0 ? code.Substring(0, dash) : code;
        }

        /// <summary>
        /// True when the text's letters are all in the script that implies this language outright
        /// (hangul, kana, Thai, Greek, Hebrew).
        /// </summary>
        internal static bool ScriptSaysLanguage(string text, string lang)
        {
            if (string.IsNullOrEmpty(lang)) return false;
            Script wanted;
            switch (lang.ToLowerInvariant().Split('-')[0])
            {
                case "ko": wanted = Script.Hangul; break;
                // Japanese needs at least one kana below, since text that is only Han could be
                // Chinese.
                case "ja": wanted = Script.Kana; break;
                case "th": wanted = Script.Thai; break;
                case "el": wanted = Script.Greek; break;
                case "he": case "iw": wanted = Script.Hebrew; break;
                default: return false;
            }
            bool any = false, kana = false;
            foreach (char ch in text)
            {
                if (!char.IsLetter(ch)) continue;
                any = true;
                var s = Of(ch);
                if (s == Script.Kana) kana = true;
                if (s != wanted)
                {
                    // Han characters are part of Japanese writing; any other mismatch overrules
                    if (wanted == Script.Kana && s == Script.Han) continue;
                    return false;
                }
            }
            return any && (wanted != Script.Kana || kana);
        }

        internal static void ClearRecent() => Recent.Clear();

        /// <summary>Adds a chat line to the context for the next message.</summary>
        internal static void Add(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            Recent.AddLast((Time.realtimeSinceStartup, text.Trim()));
            while (Recent.Count > ContextLines) Recent.RemoveFirst();
        }

        /// <summary>up to 5 recent lines (2 min old, 800 chars) for DeepL's context parameter, oldest first</summary>
        internal static string Get()
        {
            if (!Mod.DeepLContext.Value || Mod.Engine.Value != TranslationEngine.DeepL || Recent.Count == 0) return null;
            float cutoff = Time.realtimeSinceStartup - ContextSeconds;
            var sb = new StringBuilder();
            // Walks back from the newest line and stops at the first one that is too old or would
            // pass 800 characters, so only an unbroken run of the newest lines is sent. Inserting
            // at the front restores oldest-first order.
            for (var node = Recent.Last; node != null; node = node.Previous)
            {
                var (time, line) = node.Value;
                // If the newest line alone is over 800 characters, nothing is collected and the
                // result is null.
                if (time < cutoff || sb.Length + line.Length > ContextChars) break;
                sb.Insert(0, line + "\n");
            }
            return sb.Length == 0 ? null : sb.ToString().TrimEnd();
        }
    }
}
