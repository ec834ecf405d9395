using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Il2Cpp_Scripts.Systems.Chat;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppTankAndHealerStudioAssets;
using Il2CppTMPro;
using UnityEngine;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Reads and adjusts Ultimate Chat Box's own settings.
    /// ChatManager.Instance.chatBox is an UltimateChatBox instance.
    /// Its public API is smartFontSize, UpdateChatBoxComponentSizes()/UpdatePositioning()/RepositionAllChats() and maxTextInChatBox.
    /// </summary>
    internal static class ChatBoxTweaks
    {
        /// <summary>
        /// Native pointer of the box whose original values are held below. OnNewBox replaces it and
        /// all the originals together.
        /// </summary>
        static IntPtr _boxPtr;
        static string _appliedLayoutKey;

        // The UCB author's values as found when a new instance appears. Settings are applied relative to these
        // (percent), which keeps them portable and saves us from reading the current (already-scaled) values back.
        static bool  _origScrollWheel, _origScrollbar, _origNoRich;
        static bool  _origOnlyOnHover;
        static float _origScrollSpeed, _origFontSize, _origInputFont, _origHSpacing, _origVSpacing, _origScrollbarWidth, _origInactiveTime, _origExtraImageHeight, _origEmojiSize;
        static int   _origMaxText;
        static Vector2 _origRatio, _origInputSize, _origInputPos;
        static bool _hasScrollbarParts;
        static int  _scrollbarFixLogs;

        // Auto-scroll: the content position is clamped to the bottom only while dirty, so an edited list
        // (a translated line replacing an original) shows up below the view. Re-pinning it every few frames
        // right after a send catches that without fighting the player while they read the history.
        static IntPtr _lastChatPtr;
        static string _lastText;
        static int    _snapFrames;
        static int    _snapLogs;

        static bool  _logPending;
        static float _nextLog;
        static int   _indentLogs;
        static int   _lastCount = -1;
        static float _forceSnapUntil = -10f;

        internal static void OnLocalSend()
        {
            if (!Mod.AutoScrollToBottom.Value) return;
            // A translation that takes a couple of seconds lands after this call, so keep the bottom pinned for a few seconds.
            _forceSnapUntil = Now + 3f;
            _snapFrames = 3;
        }

        internal static bool HasScrollbarParts => _hasScrollbarParts;

        /// <summary>ChatManager.Instance.chatBox. May be null (lobby/loading); the instance can be replaced at any time.</summary>
        internal static UltimateChatBox CurrentBox
        {
            get
            {
                try
                {
                    var cm = ChatManager.Instance;
                    return cm == null ? null : cm.chatBox;
                }
                catch { return null; }
            }
        }

        /// <summary>Whether the chat input is open; false while there is no ChatManager.</summary>
        internal static bool ChatOpen
        {
            get
            {
                try { return ChatManager.Instance != null && ChatManager.Instance.IsChatOpen; }
                catch { return false; }
            }
        }

        static float Now => Time.realtimeSinceStartup;

        /// <summary>
        /// Joins every layout setting with '|', so a change to any one gives a different key. A
        /// setting left out here goes unnoticed until something else changes.
        /// </summary>
        static string LayoutKey => $"{Mod.ChatWidthPercent.Value}|{Mod.ChatHeightPercent.Value}|{Mod.ChatTextPercent.Value}|{Mod.ScrollEnabled.Value}|{Mod.ScrollSpeed.Value}|{Mod.HistoryLines.Value}|{Mod.ShowScrollbar.Value}|{Mod.UseRichText.Value}";

        /// <summary>Runs once a frame: takes up a new box, applies a changed layout, keeps the
        /// scrollbar and the indents right, and pins the newest line to the bottom.</summary>
        internal static void Update()
        {
            var box = CurrentBox;
            if (box == null) return;
            if (box.Pointer != _boxPtr) OnNewBox(box);
            string key = LayoutKey;
            if (key != _appliedLayoutKey)
            {
                Apply(box);
                _appliedLayoutKey = key;
                _nextLog = Now + 0.5f;
            }
            KeepScrollbarVisible(box);
            IndentOriginals(box);

            var infos = box.ChatInformations;
            int count = infos?.Count ?? 0;
            var newest = count > 0 ? infos[count - 1] : null;
            IntPtr last = newest != null ? newest.Pointer : IntPtr.Zero;
            // A translation replacing the newest line counts as a new line.
            string lastText = newest?.DisplayMessage;
            bool newLine = count != _lastCount || last != _lastChatPtr || lastText != _lastText;
            _lastCount = count;
            _lastChatPtr = last;
            _lastText = lastText;
            if (newLine && Mod.AutoScrollToBottom.Value && !ChatOpen || Now < _forceSnapUntil) _snapFrames = Math.Max(_snapFrames, 3);
            if (_snapFrames > 0)
            {
                _snapFrames--;
                SnapToBottom(box);
            }

            if (_logPending && Now >= _nextLog)
            {
                _logPending = false;
                Mod.Debug($"Chat box layout applied: rect={RectSize(box.BaseTransform)} input rect={RectSize(box.inputFieldTransform)} " +
                    $"calcFont={box.CalculatedFontSize}");
            }
        }

        static void OnNewBox(UltimateChatBox box)
        {
            _boxPtr = box.Pointer;
            _origScrollWheel = box.useScrollWheel;
            _origScrollbar = box.useScrollbar;
            _origOnlyOnHover = box.visibleOnlyOnHover;
            _origNoRich = box.disableRichTextFromPlayers;
            _origScrollSpeed = box.mouseScrollSpeed;
            _origMaxText = box.maxTextInChatBox;
            _origRatio = box.chatBoxSizeRatio;
            _origFontSize = box.smartFontSize;
            _origInputFont = box.inputFieldSmartFontSize;
            _origInputSize = box.inputFieldSize;
            _origInputPos = box.inputFieldPosition;
            _origHSpacing = box.horizontalSpacing;
            _origVSpacing = box.verticalSpacing;
            _origScrollbarWidth = box.scrollbarWidth;
            _origInactiveTime = box.scrollbarInactiveTime;
            _origExtraImageHeight = box.extraImageHeight;
            _origEmojiSize = box.emojiButtonSize;
            // Without both pieces the scrollbar settings are skipped entirely and the box keeps
            // its own behaviour.
            _hasScrollbarParts = box.scrollbarBase != null && box.scrollbarHandle != null;
            // Forces the layout to be applied afresh to the new box.
            _appliedLayoutKey = null;
            _lastCount = -1;
            Mod.Debug($"Chat box found: ratio={_origRatio} font={_origFontSize} calcFont={box.CalculatedFontSize} " +
                $"rect={RectSize(box.BaseTransform)} input size={_origInputSize} pos={_origInputPos} font={_origInputFont} " +
                $"rect={RectSize(box.inputFieldTransform)} spacing=({_origHSpacing},{_origVSpacing}) " +
                $"scrollbarWidth={_origScrollbarWidth} inactive={_origInactiveTime} extraImg={_origExtraImageHeight} " +
                $"emoji={_origEmojiSize} scrollbar={_origScrollbar} parts={_hasScrollbarParts} maxText={_origMaxText}");
        }

        // -------------------------------------------------------------------- apply

        static void Apply(UltimateChatBox box)
        {
            // Rich Text in the display: UCB author's switch (per-player allow/deny)
            box.disableRichTextFromPlayers = !Mod.UseRichText.Value && _origNoRich;

            bool wheel = Mod.ScrollEnabled.Value;
            // Turning the scroll setting off puts back whatever the chat box had at startup.
            box.useScrollWheel = wheel || _origScrollWheel;
            // A zero original speed would make the multiplier useless, so 1 is used instead. For
            // example, original 0 with ScrollSpeed 2 gives 2.
            float baseSpeed = _origScrollSpeed > 0 ? _origScrollSpeed : 1f;
            box.mouseScrollSpeed = wheel ? baseSpeed * Mod.ScrollSpeed.Value : _origScrollSpeed;

            // Visible line count: a plain int.
            box.maxTextInChatBox = Mod.HistoryLines.Value;

            // Width and height: the ratio the box allots per line, font: the renderer's scale factor
            float wScale = Mod.ChatWidthPercent.Value / 100f;
            float hScale = Mod.ChatHeightPercent.Value / 100f;
            float tScale = Mod.ChatTextPercent.Value / 100f;
            // Example: original ratio (1.0, 0.5) with width 150% and height 200% gives (1.5, 1.0).
            box.chatBoxSizeRatio = new Vector2(_origRatio.x * wScale, _origRatio.y * hScale);
            // Divided by the height factor so that changing only the height leaves the text size
            // alone. For example, 0.5 at height 200% and text 100% becomes 0.25.
            box.smartFontSize = _origFontSize * tScale / hScale;   // chat text size is controlled by chatTextPercent

            // The input field's height and position follow the box's height.
            box.inputFieldSize = new Vector2(_origInputSize.x, _origInputSize.y / hScale);
            box.inputFieldPosition = new Vector2(_origInputPos.x, _origInputPos.y / hScale);
            box.inputFieldSmartFontSize = _origInputFont;    // the input field keeps its original text size

            // Images and emoji buttons keep their original sizes.
            box.extraImageHeight = _origExtraImageHeight;
            box.emojiButtonSize = _origEmojiSize;

            // The spacing scales inversely with the box's size.
            box.horizontalSpacing = _origHSpacing / wScale;
            // Example: vertical spacing 0.02 at height 200% becomes 0.01.
            box.verticalSpacing = _origVSpacing / hScale;

            // The scrollbar's width scales inversely with the box's width.
            box.scrollbarWidth = _origScrollbarWidth / wScale;
            ApplyScrollbarSettings(box);

            // Marks the box for a refresh, then recomputes sizes, positioning and line placement
            // in that order. Each call is wrapped so one failure does not skip the rest.
            box.isDirty = true;
            TryCall(box.UpdateChatBoxComponentSizes, nameof(box.UpdateChatBoxComponentSizes));
            TryCall(box.UpdatePositioning, nameof(box.UpdatePositioning));
            TryCall(box.RepositionAllChats, nameof(box.RepositionAllChats));
            // Positioning re-measured every line: forget the indent marks so the lines below recompute theirs.
            _indented.Clear();
            // A resize can move the content off the bottom, so snapping resumes.
            if (Mod.AutoScrollToBottom.Value) _snapFrames = 3;
            _logPending = true;
        }

        /// <summary>Whether the game's scrollbar should be on screen under the current settings.</summary>
        static bool WantScrollbar => _hasScrollbarParts && Mod.ScrollEnabled.Value && Mod.ShowScrollbar.Value;

        /// <summary>Puts the scrollbar's behaviour where "Show Scrollbar" says it should be.</summary>
        static void ApplyScrollbarSettings(UltimateChatBox box)
        {
            if (!_hasScrollbarParts) return;
            bool want = WantScrollbar;
            // Turning the setting off restores the originals rather than forcing the scrollbar
            // off.
            box.useScrollbar = want || _origScrollbar;
            box.visibleOnlyOnHover = !want && _origOnlyOnHover;
            // A million seconds of inactivity before fading keeps the scrollbar up for the whole
            // session in practice.
            box.scrollbarInactiveTime = want ? 1000000f : _origInactiveTime;
            // When the scrollbar is not wanted, its objects and colours are left as the box has
            // them.
            if (!want) return;

            if (!box.scrollbarBase.gameObject.activeSelf) box.scrollbarBase.gameObject.SetActive(true);
            if (!box.scrollbarHandle.gameObject.activeSelf) box.scrollbarHandle.gameObject.SetActive(true);
            // Uses the base's CanvasGroup when the box has none, so the alpha handling has
            // something to work on.
            if (box.scrollbarCanvasGroup == null)
            {
                var cg = box.scrollbarBase.GetComponent<CanvasGroup>();
                if (cg != null) box.scrollbarCanvasGroup = cg;
            }
            var img = box.scrollbarHandleImage;
            // A nearly transparent handle gets its normal colour, or 60% white when that colour is
            // transparent too.
            if (img != null && img.color.a < 0.05f)
            {
                var c = box.scrollbarHandleNormalColor;
                img.color = c.a < 0.05f ? new Color(1f, 1f, 1f, 0.6f) : c;
            }
        }

        /// <summary>Forces the scrollbar visible while "Show Scrollbar" is on and the chat is open,
        /// and hides it while the chat is closed.</summary>
        static void KeepScrollbarVisible(UltimateChatBox box)
        {
            if (!WantScrollbar) return;
            // While the chat is closed, the scrollbar is hidden through its alpha and toggle, not
            // by deactivating objects.
            if (!ChatOpen)
            {
                var cgClosed = box.scrollbarCanvasGroup;
                if (cgClosed != null && cgClosed.alpha > 0f) cgClosed.alpha = 0f;
                box.scrollbarToggle = false;
                box.scrollbarToggleLerpValue = 0f;
                return;
            }
            var log = "";
            if (!box.useScrollbar) { box.useScrollbar = true; log += " useScrollbar"; }
            if (box.visibleOnlyOnHover) { box.visibleOnlyOnHover = false; log += " onlyOnHover"; }
            if (!box.scrollbarToggle) { box.scrollbarToggle = true; log += " toggle"; }
            // Reset on every call so the fade never starts and the inactivity timer never runs
            // out.
            box.scrollbarToggleLerpValue = 1f;
            box._inactiveTime = 0f;
            var cg = box.scrollbarCanvasGroup;
            if (cg != null && cg.alpha < 0.99f) { cg.alpha = 1f; log += " alpha"; }
            var baseObj = box.scrollbarBase.gameObject;
            if (!baseObj.activeSelf) { baseObj.SetActive(true); log += " baseActive"; }
            // At most five debug lines in total.
            if (log.Length > 0 && _scrollbarFixLogs < 5)
            {
                _scrollbarFixLogs++;
                Mod.Debug($"Scrollbar kept visible:{log} (active={box.ScrollbarActive})");
            }
        }

        /// <summary>Pins the chat content, and the scrollbar handle with it, to the bottom.</summary>
        static void SnapToBottom(UltimateChatBox box)
        {
            var content = box.ChatContentBox;
            if (content == null) { _snapFrames = 0; return; }
            Vector2 pos = content.anchoredPosition;
            float bottom = box.bottomContentPosition.y;
            // Being within half a unit already counts as the bottom and ends the snapping.
            if (Mathf.Abs(pos.y - bottom) < 0.5f) { _snapFrames = 0; return; }
            content.anchoredPosition = new Vector2(pos.x, bottom);
            var handle = box.scrollbarHandle;
            if (handle != null && _hasScrollbarParts)
                handle.anchoredPosition = box.scrollbarBottomPosition;
            TryCall(box.ConstrainScrollbarHandle, nameof(box.ConstrainScrollbarHandle));
            box.isDirty = true;
            if (_snapLogs < 4) { _snapLogs++; Mod.Debug($"Auto-scroll: content y {pos.y:0.#} -> {bottom:0.#}"); }
        }

        /// <summary>
        /// Maps a ChatInformation's native pointer to the font size it was indented at. A new font
        /// size means the indent must be measured again.
        /// </summary>
        static readonly Dictionary<IntPtr, float> _indented = new Dictionary<IntPtr, float>();

        /// <summary>Indents the continuation lines of the newest multi-line messages to where the message body starts.</summary>
        static void IndentOriginals(UltimateChatBox box)
        {
            // Only rich-text messages carry the line-height markup.
            if (!Mod.UseRichText.Value) return;
            var infos = box.ChatInformations;
            if (infos == null) return;
            float fontSize = box.CalculatedFontSize;
            // Only the newest eight messages are checked each time.
            for (int i = Math.Max(0, infos.Count - 8); i < infos.Count; i++)
            {
                var ci = infos[i];
                if (ci == null) continue;
                string display = ci.DisplayMessage;
                if (display == null || !display.Contains(LineHeightNewline)) continue;   // one line of text

                if (_indented.TryGetValue(ci.Pointer, out float done) && Mathf.Abs(done - fontSize) < 0.01f) continue;
                _indented[ci.Pointer] = fontSize;
                // Past 1000 entries the whole map is dropped, and the newest messages are simply
                // measured again on the next pass.
                if (_indented.Count > 1000) _indented.Clear();

                try { Indent(box, ci); }
                catch (Exception e) { if (_indentLogs++ < 3) Mod.Log.LogWarning("Indent failed: " + e.Message); }
            }
        }

        const string LeadSpaces = "  ";   // put in front of the message body
        const string LineHeightNewline = MessageFormatter.BelowTag;

        static void Indent(UltimateChatBox box, UltimateChatBox.ChatInformation ci)
        {
            var tmp = ci.chatText;
            if (tmp == null) return;

            // Old indent tags are stripped and the leading spaces normalised first, so repeated
            // passes never stack tags.
            string spaced = WithSpace(Clean(ci.DisplayMessage));
            string bare = WithSpace(Clean(ci.Message ?? ""));
            ci._Message_k__BackingField = bare;
            ci.DisplayMessage = spaced;
            ci.UpdateText();
            tmp.ForceMeshUpdate(true, true);   // also fills the character info read below
            // Finds where the message starts in the rendered text. If UpdateText did not put it
            // there verbatim, nothing is changed.
            int messageAt = (tmp.text ?? "").IndexOf(spaced, StringComparison.Ordinal);
            if (messageAt < 0) return;

            var info = tmp.textInfo;
            var chars = info.characterInfo;
            float indentX = float.NaN;
            // The x origin of the first visible character at or after that position sets the
            // indent.
            for (int k = 0; k < info.characterCount && k < chars.Length; k++)
            {
                var c = chars[k];
                if (c.index < messageAt || !c.isVisible) continue;
                indentX = c.origin;
                break;
            }
            if (float.IsNaN(indentX)) return;
            // Measured from the left edge of the text rect. Half a unit or less is not worth a
            // tag.
            float delta = indentX - tmp.rectTransform.rect.xMin;
            if (delta <= 0.5f) return;

            // Invariant culture keeps a dot as the decimal sign. For example, 23.46 becomes
            // "<indent=23.5>", which IndentTag can strip again.
            string tag = "<indent=" + delta.ToString("0.#", CultureInfo.InvariantCulture) + ">";
            ci._Message_k__BackingField = tag + bare;
            ci.DisplayMessage = tag + spaced;
            ci.UpdateText();
            box.isDirty = true;
            TryCall(box.RepositionAllChats, nameof(box.RepositionAllChats));
            if (_indentLogs++ < 3) Mod.Debug($"Indented original by {delta:0.#} (font {box.CalculatedFontSize:0.#})");
        }

        /// <summary>
        /// Matches the tags written by Indent, with or without an em unit.
        /// </summary>
        static readonly Regex IndentTag = new Regex("<indent=[0-9.]+(em)?>");

        static string Clean(string s) => IndentTag.Replace(s ?? "", "");

        /// <summary>Puts exactly two spaces at the start of the body that follows the line-height block's closing tag.</summary>
        static string WithSpace(string s)
        {
            // Example: "…\n</line-height>    Hi" becomes "…\n</line-height>  Hi". Without the
            // marker the text is returned unchanged.
            int mark = s.IndexOf(LineHeightNewline, StringComparison.Ordinal);
            if (mark < 0) return s;
            int spaceAt = mark + LineHeightNewline.Length;
            int bodyAt = spaceAt;
            while (bodyAt < s.Length && s[bodyAt] == ' ') bodyAt++;
            return s.Substring(0, spaceAt) + LeadSpaces + s.Substring(bodyAt);
        }

        static void TryCall(Action action, string name)
        {
            try { action(); }
            catch (Exception e) { Mod.Log.LogWarning(name + " failed: " + e.Message); }
        }

        static string RectSize(RectTransform rt)
        {
            if (rt == null) return "null";
            Rect r = rt.rect;
            return $"{r.width:0}x{r.height:0}";
        }
    }
}
