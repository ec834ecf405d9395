namespace SleddingChatTranslator
{
    /// <summary>Where the original of a translated line is shown.</summary>
    internal enum OriginalDisplay { Below, Inline, Hover }

    internal enum TranslationEngine { Google, GoogleCloud, DeepL }

    /// <summary>DeepL's formality: left to DeepL, less formal, or more formal.</summary>
    internal enum DeepLTone { Default, Casual, Formal }
}
