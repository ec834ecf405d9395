// Stand-in for the game's chat: its ChatManager and the Ultimate Chat Box asset it shows the chat in.
// The box keeps its lines, drops the oldest past maxTextInChatBox, and computes plain sizes from its
// own fields (screen pixels, origin bottom left), so a change the mod makes to a field is visible.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppTankAndHealerStudioAssets;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Il2Cpp_Scripts.Systems.Chat
{
    public sealed class ChatManager : Component
    {
        public static ChatManager Instance;

        public UltimateChatBox chatBox;
        public bool IsChatOpen;
        public string localPlayerName = "You";

        /// <summary>Host side: what is handed to the network for the other players.</summary>
        public Action<string> Network;

        /// <summary>The local player pressed Enter.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendChatMessage(string message)
        {
            chatBox?.RegisterChat(localPlayerName, message);
            Network?.Invoke(message);
        }

        /// <summary>A line from another player arrives.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveChatMessage(string playerName, string message)
        {
            chatBox?.RegisterChat(playerName, message);
        }
    }
}

namespace Il2CppTankAndHealerStudioAssets
{
    public sealed class UltimateChatBox : Component
    {
        public sealed class ChatInformation : Component
        {
            public string username = "";
            public string _Message_k__BackingField = "";
            public string DisplayMessage = "";
            public TextMeshProUGUI chatText = new();

            public string Message => _Message_k__BackingField;

            public void UpdateText() =>
                chatText.text = string.IsNullOrEmpty(username) ? DisplayMessage : username + ": " + DisplayMessage;
        }

        public bool useScrollWheel = true, useScrollbar, visibleOnlyOnHover = true, disableRichTextFromPlayers = true;
        public float mouseScrollSpeed = 1f;
        public int maxTextInChatBox = 500;
        public Vector2 chatBoxSizeRatio = new(0.3f, 0.35f);
        public float smartFontSize = 0.5f, inputFieldSmartFontSize = 0.5f;
        public Vector2 inputFieldSize = new(1f, 0.1f), inputFieldPosition = new(0f, -0.12f);
        public float horizontalSpacing = 0.02f, verticalSpacing = 0.01f, scrollbarWidth = 0.02f;
        public float scrollbarInactiveTime = 2f, extraImageHeight = 1f, emojiButtonSize = 0.1f;

        public RectTransform BaseTransform = new(), inputFieldTransform = new(), ChatContentBox = new();
        public RectTransform scrollbarBase = new(), scrollbarHandle = new();
        public CanvasGroup scrollbarCanvasGroup;
        public Image scrollbarHandleImage = new() { color = new Color(1, 1, 1, 0) };
        public Color scrollbarHandleNormalColor = new(1, 1, 1, 0.5f);
        public bool scrollbarToggle;
        public float scrollbarToggleLerpValue, _inactiveTime;
        public Vector2 bottomContentPosition, scrollbarBottomPosition;
        public bool isDirty;

        public readonly List<ChatInformation> ChatInformations = new();

        public UltimateChatBox()
        {
            scrollbarBase.gameObject.AddComponent(new CanvasGroup { alpha = 0f });
            scrollbarBase.gameObject.SetActive(false);
            UpdateChatBoxComponentSizes();
            UpdatePositioning();
        }

        public float CalculatedFontSize => smartFontSize * BaseTransform.rect.height / 10f;

        public bool ScrollbarActive => useScrollbar && scrollbarToggle && scrollbarBase.gameObject.activeSelf;

        /// <summary>The box from its ratio of the screen, the input field from its ratio of the box.</summary>
        public void UpdateChatBoxComponentSizes()
        {
            float w = Screen.width * chatBoxSizeRatio.x, h = Screen.height * chatBoxSizeRatio.y;
            BaseTransform.rect = new Rect(20, 200, w, h);
            inputFieldTransform.rect = new Rect(20, 0, w * inputFieldSize.x, h * inputFieldSize.y);
        }

        public void UpdatePositioning()
        {
            var box = BaseTransform.rect;
            var input = inputFieldTransform.rect;
            inputFieldTransform.rect = new Rect(box.x + inputFieldPosition.x * box.width, box.y + inputFieldPosition.y * box.height, input.width, input.height);
            scrollbarBase.rect = new Rect(box.xMax, box.y, scrollbarWidth * box.width, box.height);
            scrollbarBottomPosition = new Vector2(0, 0);
        }

        /// <summary>Lines stack downwards from the top of the content; y is how far the content is scrolled up.</summary>
        public void RepositionAllChats()
        {
            var box = BaseTransform.rect;
            float font = CalculatedFontSize, gap = verticalSpacing * box.height, left = box.x + horizontalSpacing * box.width;
            float top = box.yMax + ChatContentBox.anchoredPosition.y, total = 0;
            foreach (var ci in ChatInformations)
            {
                ci.chatText.fontSize = font;
                float lineH = (ci.chatText.text.Split('\n').Length) * font * 1.2f;
                ci.chatText.rectTransform.rect = new Rect(left, top - total - lineH, box.width - 2 * horizontalSpacing * box.width, lineH);
                total += lineH + gap;
            }
            bottomContentPosition = new Vector2(0, Math.Max(0, total - box.height));
        }

        public void ConstrainScrollbarHandle()
        {
            var p = scrollbarHandle.anchoredPosition;
            scrollbarHandle.anchoredPosition = new Vector2(p.x, Mathf.Clamp(p.y, scrollbarBottomPosition.y, scrollbarBase.rect.height));
        }

        public void RegisterChat(string username, string message)
        {
            var ci = new ChatInformation { username = username ?? "", _Message_k__BackingField = message, DisplayMessage = message };
            ci.UpdateText();
            ChatInformations.Add(ci);
            while (ChatInformations.Count > Math.Max(1, maxTextInChatBox)) ChatInformations.RemoveAt(0);
            RepositionAllChats();
        }

        /// <summary>The box's own frame: a dirty box lays its lines out again.</summary>
        public void Update()
        {
            if (!isDirty) return;
            isDirty = false;
            RepositionAllChats();
        }
    }
}
