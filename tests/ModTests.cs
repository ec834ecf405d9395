/*
 * Exercises the settings window, the hotkeys, the welcome line and the chat box layout through
 * host commands. Each test checks GUI.Drawn for what was painted, and Mod settings or the saved
 * config file for what changed. Time.Skipped moves the clock forward so that earlier pinning does
 * not affect the scroll checks.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Il2CppTankAndHealerStudioAssets;
using UnityEngine;
using Xunit;

namespace SleddingChatTranslator.Tests
{
    public class ModTests
    {
        [Fact]
        public void F7_OpensTheWindow_AndAToggleClickIsSaved()
        {
            using var host = Helpers.Host();
            host.Run("key F7");
            Assert.Contains(GUI.Drawn, c => c.Text == "Chat Translator");
            host.Click("Translate automatically");
            Assert.False(Mod.IncomingEnabled.Value);
            string cfg = Path.Combine("UserData", "SleddingChatTranslator.cfg");
            // The config is written after the click rather than during it, so the test waits for
            // the Incoming section to show Enabled = False.
            host.Until(() => File.ReadAllText(cfg).Contains("[Incoming]\n# Auto-translate received chat.\nEnabled = False\n"));
            Assert.Contains("[Incoming]\n# Auto-translate received chat.\nEnabled = False\n", File.ReadAllText(cfg));
        }

        [Fact]
        public void EngineTab_StoresAPastedDeepLKey_AndTestAnswersFromDeepL()
        {
            using var host = Helpers.Host();
            host.Run("key F7");
            host.Click("Engine");
            host.Click("DeepL");
            host.Run("clipboard pasted-key:fx");
            host.Click("Paste");
            Assert.Equal("pasted-key:fx", ApiKeys.Get(Mod.DeepLKey));
            host.Click("Test");
            host.Until(() => GUI.Drawn.Any(c => (c.Text ?? "").StartsWith("OK (DeepL): ")));
            Assert.Contains(GUI.Drawn, c => c.Text == "OK (DeepL): 좋은 점프! 경주 너 바닥까지 언덕의?");
            // While the key field takes typing, hotkeys stay off.
            host.Click("Type");
            host.Run("key F8");
            // F8 would normally turn received translation off, as the next test shows; here it
            // stays on.
            Assert.True(Mod.IncomingEnabled.Value);
        }

        [Fact]
        public void Hotkeys_ShowNotices_AndCycleTheOutgoingLanguage()
        {
            using var host = Helpers.Host();
            host.Run("key F8");
            // F8 turns received translation off and posts a notice line instead of changing only
            // the setting.
            Assert.Equal(("[Chat Translator] Received chat: off", false), (host.Lines().Last(), Mod.IncomingEnabled.Value));
            host.Run("key F9");
            Assert.Equal("[Chat Translator] Your messages → en", host.Lines().Last());
            // The second F9 turns outgoing translation off again, which the F10 notice reports.
            host.Run("key F9");
            Mod.OutgoingLanguage.Value = "fr";
            host.Run("key F10");
            Assert.Equal("[Chat Translator] Send language: en (off, press F9 to enable)", host.Lines().Last());
            host.Run("key F10");
            host.Run("key F10");
            // From fr, the first F10 lands on en, and two more presses reach ko.
            Assert.Equal("ko", Mod.OutgoingLanguage.Value);
            host.Run("key F10");
            Assert.Equal("en", Mod.OutgoingLanguage.Value);
            // Notices are posted only as local lines, never sent as your chat.
            Assert.DoesNotContain(host.Lines(), l => l.StartsWith("You:"));
        }

        [Fact]
        public void Welcome_ShowsOncePerChatBox()
        {
            using var host = Helpers.Host();
            host.Wait(50);
            Assert.Single(host.Lines(), l => l == "[Chat Translator] Auto-translation is on. Settings: F7");
            host.Chat.chatBox = new UltimateChatBox();
            host.Wait(50);
            // A new chat box gets its own single welcome line, and the old lines are not carried
            // over.
            Assert.Equal(new[] { "[Chat Translator] Auto-translation is on. Settings: F7" }, host.Lines());
            Mod.WelcomeMessage.Value = false;
            host.Chat.chatBox = new UltimateChatBox();
            host.Frame();
            // With WelcomeMessage off, a new box gets no line at all.
            Assert.Empty(host.Lines());
        }

        [Fact]
        public void WidthSlider_ReachesTheChatBoxRatio()
        {
            using var host = Helpers.Host();
            host.Run("key F7");
            host.Click("Chat box");
            var width = GUI.Drawn.First(c => c.Kind == "Slider").Rect;
            host.Run(string.Create(CultureInfo.InvariantCulture, $"click {width.x + width.width / 2} {width.y + 5}"));
            // A click at the slider's middle gives 150, halfway through the 50–250 range that
            // StorageTests checks.
            Assert.Equal(150, Mod.ChatWidthPercent.Value);
            host.Frame();
            // The new width reaches the chat box on the next frame, as a ratio of 0.45.
            Assert.Equal(0.45f, host.Chat.chatBox.chatBoxSizeRatio.x, 3);
        }

        [Fact]
        public void NewLine_MovesTheContentToTheBottom_OnlyWhileTheChatIsClosed()
        {
            using var host = Helpers.Host();
            Mod.IncomingEnabled.Value = false;
            for (int i = 0; i < 30; i++) host.Run("recv Cat line " + i);
            var box = host.Chat.chatBox;
            Assert.True(box.bottomContentPosition.y > 0);
            // While the chat is closed, each new line scrolls the content to
            // bottomContentPosition.
            Assert.Equal(box.bottomContentPosition.y, box.ChatContentBox.anchoredPosition.y);
            Time.Skipped += 5;   // past any send's pinning
            host.Run("chat open");
            box.ChatContentBox.anchoredPosition = new Vector2(0, 0);
            host.Run("recv Cat one more");
            host.Wait(50);
            // Once the chat is open, a new line leaves a position the player scrolled to alone.
            Assert.Equal(0, box.ChatContentBox.anchoredPosition.y);
        }

        [Fact]
        public void TranslationReplacingTheNewestLine_IsPinnedToTheBottom()
        {
            using var host = Helpers.Host();
            Mod.OriginalMode.Value = OriginalDisplay.Below;
            Mod.IncomingEnabled.Value = false;
            for (int i = 0; i < 20; i++) host.Run("recv Cat line " + i);
            Mod.IncomingEnabled.Value = true;
            Time.Skipped += 5;   // past any send's pinning
            host.Run("recv Bob good game friend");
            host.Until(() => host.Lines().Last() != "Bob: good game friend");
            host.Wait(100);
            var box = host.Chat.chatBox;
            // A translation replacing the newest line keeps the content pinned to the bottom, even
            // with the chat closed and the send pin expired.
            Assert.Equal(box.bottomContentPosition.y, box.ChatContentBox.anchoredPosition.y);
        }
    }
}
