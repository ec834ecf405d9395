namespace SleddingChatTranslator
{
    /// <summary>One answer of TranslationService: the translation, or why there is none.</summary>
    internal sealed class TranslationResult
    {
        public bool Ok;
        public string Text;
        public string Error;
        /// <summary>The engine that answered (Google after a fallback).</summary>
        public TranslationEngine Engine;
        /// <summary>The source language the engine detected, or the one it was given.</summary>
        public string Detected;
    }
}
