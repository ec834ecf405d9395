using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Builds the chat line shown for a translated message: the translation, an optional marker,
    /// and the original placed according to OriginalMode.
    /// </summary>
    internal static class MessageFormatter
    {
        /// <summary>
        /// Matches both opening and closing noparse tags in any casing.
        /// </summary>
        private static readonly Regex NoParseTag = new(@"</?noparse>", RegexOptions.IgnoreCase);

        private static bool Rich => Mod.UseRichText.Value;

        /// <summary>
        /// Sanitize text for display in rich mode: wrap it in TMP &lt;noparse&gt; tags so any
        /// tags inside it are shown as text. Any noparse tag already in the text is broken
        /// first (its "&lt;" becomes "‹"), hence BreakTag below.
        /// </summary>
        internal static string Plain(string text)
        {
            // Plain mode returns the text untouched, and null or empty text passes through as-is.
            if (!Rich || string.IsNullOrEmpty(text))
                return text;

            // For example, "a</noparse><b>" becomes "<noparse>a‹/noparse><b></noparse>", so an
            // embedded closing tag cannot end the escape early.
            return "<noparse>" + NoParseTag.Replace(text, BreakTag) + "</noparse>";
        }

        private static string BreakTag(Match m) => m.Value.Replace('<', '‹');

        /// <summary>
        /// This equals the tail of the separator Compose writes in rich Below mode. Keep the two in
        /// step.
        /// </summary>
        internal const string BelowTag = "\n</line-height>";

        internal static string Compose(string translated, string original)
        {
            // Only the translation is escaped. The marker tags appended next must stay live rich
            // text.
            var sb = new StringBuilder(Plain(translated));

            if (Mod.ShowMarker.Value && !string.IsNullOrEmpty(Localizer.Marker))
            {
                if (Rich)
                    sb.Append(" <size=60%><color=#7FA6D6>").Append(Localizer.Marker).Append("</color></size>");
                else
                    sb.Append(' ').Append(Localizer.Marker);
            }

            var mode = Mod.OriginalMode.Value;
            // Without an original, nothing is stashed for hover and no original is appended.
            if (string.IsNullOrWhiteSpace(original))
                return sb.ToString();

            if (mode == OriginalDisplay.Hover)
            {
                // resolved later: see the Hover stash below
                var shown = sb.ToString();
                // The stash key is exactly the string returned here, marker included. Later
                // lookups compare against it.
                Remember(shown, original);
                return shown;
            }

            bool below = mode == OriginalDisplay.Below;

            if (Rich)
            {
                // Brightness is scaled to one grey byte, e.g. 0.5 gives 127, "7F" and #7F7F7F.
                // Values outside 0..1 are clamped.
                int gray = (int)(Mod.OriginalBrightness.Value * 255f);
                if (gray < 0) gray = 0; if (gray > 255) gray = 255;
                string hex = gray.ToString("X2");
                // The newline sits inside a line-height tag, so only the gap between the
                // translation and the original follows OriginalLineSpacing.
                if (below)
                    sb.Append("<line-height=").Append(Mod.OriginalLineSpacing.Value).Append("%>\n</line-height>");
                else sb.Append(' ');
                sb.Append("<size=").Append(Mod.OriginalSize.Value).Append("%><color=#")
                  .Append(hex).Append(hex).Append(hex).Append('>')
                  .Append(Plain(original)).Append("</color></size>");
            }
            else
            {
                // Plain mode does no tag parsing, so the original is appended unescaped.
                sb.Append(below ? "\n" : " ").Append('(').Append(original).Append(')');
            }

            return sb.ToString();
        }

        // Hover mode: the original is shown when the cursor is over the line.
        private static readonly Dictionary<string, string> Originals = new();
        private static readonly Queue<string> OriginalsOrder = new();

        internal static string GetOriginal(string shownMessage)
        {
            // Empty input returns null early.
            if (string.IsNullOrEmpty(shownMessage)) return null;
            if (Originals.TryGetValue(shownMessage, out var exact)) return exact;
            // the shown line may carry more than was stored (an indent tag, say), so fall back to
            // the longest non-empty stored line that it contains.
            string found = null;
            int foundLength = 0;
            foreach (var kv in Originals)
                if (kv.Key.Length > foundLength && shownMessage.Contains(kv.Key))
                {
                    found = kv.Value;
                    foundLength = kv.Key.Length;
                }
            return found;
        }

        private static void Remember(string shown, string original)
        {
            // Only new keys are queued, so a repeated line keeps one slot and its original
            // position while its original is updated.
            if (!Originals.ContainsKey(shown)) OriginalsOrder.Enqueue(shown);
            Originals[shown] = original;
            while (OriginalsOrder.Count > 500) Originals.Remove(OriginalsOrder.Dequeue());
        }
    }
}
