using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Il2Cpp_Scripts.Systems.Chat;
using UnityEngine;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Hooks the game's chat. A received line shows at once and is replaced by its translation when
    /// that comes back; a sent message waits for its translation and is then sent in its place.
    /// Translations come back off the main thread, so they are queued and applied by Update.
    /// </summary>
    internal static class ChatHooks
    {
        /// <summary>Languages whose script alone says which language a text is in.</summary>
        static readonly string[] ScriptLanguages = { "ko", "ja", "th", "el", "he" };

        static readonly ConcurrentQueue<Action> Pending = new();
        /// <summary>Sent messages in the order typed; a null value is still being translated.</summary>
        static readonly Queue<StrongBox<string>> Outbox = new();
        /// <summary>The lines that show a translation in place of what was received.</summary>
        static readonly HashSet<IntPtr> Replaced = new();
        static bool _resending;
        /// <summary>What the IME was still composing in the last frame while the chat was open.</summary>
        static string _composition = "";
        static GUIStyle _tip;

        [HarmonyPatch(typeof(ChatManager), nameof(ChatManager.ReceiveChatMessage))]
        static class ReceivePatch
        {
            static void Postfix(string playerName, string message) => OnReceived(playerName, message);
        }

        [HarmonyPatch(typeof(ChatManager), nameof(ChatManager.SendChatMessage))]
        static class SendPatch
        {
            static bool Prefix(ref string message) => OnSend(ref message);
        }

        /// <summary>Main thread, once a frame: applies the translations that came back and watches the IME.</summary>
        internal static void Update()
        {
            while (Pending.TryDequeue(out var apply)) apply();
            _composition = ChatBoxTweaks.ChatOpen ? Input.compositionString ?? "" : "";
        }

        static void OnReceived(string player, string message)
        {
            if (Mod.IncomingEnabled.Value) TranslateReceived(player, message);
            // Added after the translation took its context, which is the lines before this one.
            ChatContext.Add(message);
        }

        static void TranslateReceived(string player, string message)
        {
            var infos = ChatBoxTweaks.CurrentBox?.ChatInformations;
            if (infos == null || infos.Count == 0) return;
            var line = infos[infos.Count - 1];
            // Another player's IncludeOriginal message is translated from what they typed.
            string text = Bilingual.TryExtractOriginal(message, out var original) ? original : message;
            string target = Mod.IncomingLanguage.Value;
            Translate(player, text, target, r =>
            {
                if (!r.Ok || Same(r.Detected, target)) return;
                string shown = MessageFormatter.Compose(r.Text, text);
                line._Message_k__BackingField = shown;
                line.DisplayMessage = shown;
                line.UpdateText();
                Replaced.Add(line.Pointer);
                var box = ChatBoxTweaks.CurrentBox;
                if (box == null) return;
                box.isDirty = true;
                box.RepositionAllChats();
            });
        }

        /// <summary>Returns false to hold the game's send until the translation is back.</summary>
        static bool OnSend(ref string message)
        {
            // The mod's own resend of a translation goes through unchanged.
            if (_resending)
            {
                ChatContext.Add(message);
                return true;
            }
            ChatBoxTweaks.OnLocalSend();
            if (Mod.ImeFixEnabled.Value && _composition.Length > 0 && !(message ?? "").EndsWith(_composition, StringComparison.Ordinal))
            {
                message += _composition;
                Mod.Debug("IME fix: put back the character that was still being composed");
            }
            _composition = "";
            if (!Mod.OutgoingEnabled.Value || string.IsNullOrEmpty(message)) return Release(message);
            string prefix = Mod.RawPrefix.Value;
            if (!string.IsNullOrEmpty(prefix) && message.StartsWith(prefix, StringComparison.Ordinal))
            {
                message = message.Substring(prefix.Length);
                return Release(message);
            }
            string typed = message, target = Mod.OutgoingLanguage.Value;
            var slot = new StrongBox<string>();
            if (!Translate(ChatContext.Self, typed, target, r =>
            {
                slot.Value = !r.Ok || Same(r.Detected, target) ? typed
                    : Mod.OutgoingWithOriginal.Value
                        ? Mod.OutgoingFormat.Value.Replace("{translated}", r.Text).Replace("{original}", Bilingual.Wrap(typed))
                        : r.Text;
                while (Outbox.Count > 0 && Outbox.Peek().Value != null) Resend(Outbox.Dequeue().Value);
            })) return Release(typed);
            Outbox.Enqueue(slot);
            return false;
        }

        /// <summary>Lets a message go out now (true), or queues it behind the earlier ones still being translated.</summary>
        static bool Release(string text)
        {
            if (Outbox.Count == 0 || text == null)
            {
                ChatContext.Add(text);
                return true;
            }
            Outbox.Enqueue(new StrongBox<string>(text));
            return false;
        }

        static void Resend(string text)
        {
            var cm = ChatManager.Instance;
            if (cm == null) return;
            _resending = true;
            try { cm.SendChatMessage(text); }
            finally { _resending = false; }
        }

        /// <summary>
        /// Starts the translation unless the text is left as it is (false). done runs on the main
        /// thread, after a reliable detection has been learned for the player.
        /// </summary>
        static bool Translate(string player, string text, string target, Action<TranslationResult> done)
        {
            if (!text.Any(char.IsLetter) || OnlyJamo(text) || RepeatedSyllable(text) && !Mod.TranslateRepeatedSyllables.Value) return false;
            string hint = ChatContext.Hint(player, text) ?? Array.Find(ScriptLanguages, l => ChatContext.ScriptSaysLanguage(text, l));
            if (Same(hint, target)) return false;
            TranslationService.TranslateAsync(text, target, hint).ContinueWith(t =>
            {
                var r = t.Result;
                Pending.Enqueue(() =>
                {
                    if (r.Ok) ChatContext.Learn(player, text, r.Detected);
                    done(r);
                });
            });
            return true;
        }

        static bool Same(string language, string target) =>
            !string.IsNullOrEmpty(language) && string.Equals(language, target, StringComparison.OrdinalIgnoreCase);

        /// <summary>ㅋㅋ, ㅏㅏ: letters that are all Hangul jamo.</summary>
        static bool OnlyJamo(string text)
        {
            bool any = false;
            foreach (char c in text)
            {
                if (!char.IsLetter(c)) continue;
                if (!(c >= 0x1100 && c <= 0x11FF || c >= 0x3131 && c <= 0x318E)) return false;
                any = true;
            }
            return any;
        }

        /// <summary>크크, 흑흑: one complete Hangul syllable, at least twice.</summary>
        static bool RepeatedSyllable(string text)
        {
            char first = '\0';
            int count = 0;
            foreach (char c in text)
            {
                if (!char.IsLetter(c)) continue;
                if (c < 0xAC00 || c > 0xD7A3 || count > 0 && c != first) return false;
                first = c;
                count++;
            }
            return count >= 2;
        }

        /// <summary>OnGUI: in Hover mode, while the chat is open, the original of the line under the mouse.</summary>
        internal static void DrawHover()
        {
            if (Mod.OriginalMode.Value != OriginalDisplay.Hover || !ChatBoxTweaks.ChatOpen) return;
            var box = ChatBoxTweaks.CurrentBox;
            if (box == null) return;
            Vector2 mouse = Input.mousePosition;
            string original = null;
            foreach (var ci in box.ChatInformations)
            {
                if (ci?.chatText == null || !RectTransformUtility.RectangleContainsScreenPoint(ci.chatText.rectTransform, mouse)) continue;
                original = Replaced.Contains(ci.Pointer) ? MessageFormatter.GetOriginal(ci.DisplayMessage) : null;
                break;
            }
            if (string.IsNullOrEmpty(original)) return;
            _tip ??= new GUIStyle(GUI.skin.label) { fontSize = 15, richText = false, wordWrap = false, padding = new RectOffset(8, 8, 4, 4) };
            // As in the settings preview: 0.2 brighter than the original, between 0.4 and 1.
            float tb = Mathf.Clamp(Mod.OriginalBrightness.Value + 0.2f, 0.4f, 1f);
            _tip.normal.textColor = new Color(tb, tb, tb);
            var size = _tip.CalcSize(new GUIContent(original));
            // Screen y runs up, GUI y runs down.
            var r = new Rect(Mathf.Min(mouse.x + 16, Screen.width - size.x - 4), Screen.height - mouse.y + 16, size.x + 4, size.y);
            GUI.Box(r, GUIContent.none);
            GUI.Box(r, original, _tip);
        }
    }
}
