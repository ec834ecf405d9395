namespace SleddingChatTranslator
{
    internal static class Bilingual
    {
        /// <summary>
        /// A zero-width space draws nothing, so wrapped text looks unchanged in the chat.
        /// </summary>
        const char Mark = '\u200b';

        /// <summary>Wraps a message in zero-width markers so its original text can be found again later.</summary>
        internal static string Wrap(string original) => Mark + original + Mark;

        /// <summary>The untranslated text of a wrapped message, or false if it isn't one.</summary>
        internal static bool TryExtractOriginal(string text, out string original)
        {
            original = null;
            if (string.IsNullOrEmpty(text)) return false;
            int start = text.IndexOf(Mark);
            if (start < 0) return false;
            int end = text.IndexOf(Mark, start + 1);
            // Also rejects an empty pair and a missing closing mark. Content that is only
            // whitespace fails below after trimming.
            if (end <= start + 1) return false;
            original = text.Substring(start + 1, end - start - 1).Trim();
            return original.Length > 0;
        }
    }
}
