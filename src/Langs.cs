/*
 * Holds the fixed table of languages the pickers offer, each as a code plus the language's name
 * written in that language.
 */
namespace SleddingChatTranslator
{
    /// <summary>The languages the pickers offer: code and name.</summary>
    internal static class Langs
    {
        /// <summary>
        /// The codes are sent as translation targets; DeepLTarget maps en, pt, zh-CN and zh-TW to
        /// DeepL's variant names.
        /// </summary>
        internal static readonly (string Code, string Name)[] All =
        {
            ("en", "English"), ("ko", "한국어"), ("ja", "日本語"), ("zh-CN", "简体中文"), ("zh-TW", "繁體中文"),
            ("es", "Español"), ("fr", "Français"), ("de", "Deutsch"), ("pt", "Português"), ("ru", "Русский"),
            ("it", "Italiano"), ("nl", "Nederlands"), ("pl", "Polski"), ("tr", "Türkçe"), ("uk", "Українська"),
            ("id", "Bahasa Indonesia"), ("sv", "Svenska"), ("da", "Dansk"), ("fi", "Suomi"), ("cs", "Čeština"),
        };
    }
}
