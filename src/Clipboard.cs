using UnityEngine;

namespace SleddingChatTranslator
{
    internal static class Clipboard
    {
        /// <summary>The system clipboard's text, blank when it holds none.</summary>
        internal static string GetText() => GUIUtility.systemCopyBuffer ?? "";
    }
}
