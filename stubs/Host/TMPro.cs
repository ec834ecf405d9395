// Stand-in for TextMeshPro as the game's IL2CPP build exposes it. ForceMeshUpdate lays the text out
// on one baseline per line: rich-text tags are invisible, and every visible character advances by
// a width taken from the font size, starting at the left edge of the rect.
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Il2CppTMPro
{
    public struct TMP_CharacterInfo
    {
        public int index;
        public bool isVisible;
        public float origin;
    }

    public sealed class TMP_TextInfo
    {
        public int characterCount;
        public Il2CppStructArray<TMP_CharacterInfo> characterInfo = new(new TMP_CharacterInfo[0]);
    }

    public sealed class TextMeshProUGUI : Component
    {
        public string text = "";
        public float fontSize = 18f;
        public RectTransform rectTransform { get; } = new();
        public TMP_TextInfo textInfo { get; } = new();

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            var chars = new TMP_CharacterInfo[text.Length];
            float x = rectTransform.rect.xMin;
            bool inTag = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '<') inTag = true;
                bool visible = !inTag && c != '\n' && !char.IsWhiteSpace(c);
                chars[i] = new TMP_CharacterInfo { index = i, isVisible = visible, origin = x };
                if (c == '>') inTag = false;
                else if (c == '\n') x = rectTransform.rect.xMin;
                else if (!inTag) x += fontSize * 0.5f;
            }
            textInfo.characterCount = chars.Length;
            textInfo.characterInfo = new Il2CppStructArray<TMP_CharacterInfo>(chars);
        }
    }
}
