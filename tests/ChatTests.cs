using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SleddingChatTranslator.Tests
{
    public class ChatTests
    {
        [Fact]
        public void ReceivedLine_IsReplacedByTranslationMarkerAndOriginalBelow()
        {
            using var host = Helpers.Host();
            Mod.OriginalMode.Value = OriginalDisplay.Below;
            host.Run("recv Dan hello friend");
            // The raw line shows first and is replaced later, so this check must come before the
            // Until.
            Assert.Equal("Dan: hello friend", host.Lines().Last());
            host.Until(() => host.Lines().Last() != "Dan: hello friend");
            string line = host.Lines().Last();
            Assert.StartsWith("Dan: <indent=", line);
            // In Below mode the translation, the marker and the original share one chat line, with
            // the original on a smaller grey second row; only the start of the indent tag is
            // checked.
            Assert.EndsWith("<noparse>안녕 친구</noparse> <size=60%><color=#7FA6D6>[translated]</color></size>" +
                            "<line-height=70%>\n</line-height>  <size=80%><color=#7F7F7F><noparse>hello friend</noparse></color></size>", line);
        }

        [Fact]
        public void ReceivedLine_StaysForJamo_RepeatedSyllables_AndTheTargetLanguage()
        {
            using var host = Helpers.Host();
            Mod.IncomingLanguage.Value = "en";
            int before = Helpers.Server.Requests.Count;
            host.Run("recv Dan ㅋㅋ");
            host.Run("recv Dan 크크");
            host.Wait(200);
            // Jamo-only laughter and a repeated syllable must not reach the server; the fixed wait
            // gives any stray request time to arrive before counting.
            Assert.Equal(before, Helpers.Server.Requests.Count);
            // This text does reach the server, but it is detected as en, the same as
            // IncomingLanguage, so the line is kept as received.
            host.Run("recv Dan hello friend");
            host.Until(() => Helpers.Server.Requests.Count > before);
            host.Wait(200);
            Assert.Equal(new[] { "Dan: ㅋㅋ", "Dan: 크크", "Dan: hello friend" }, host.Lines()[^3..]);
            Mod.TranslateRepeatedSyllables.Value = true;
            host.Run("recv Dan 크크");
            host.Until(() => Helpers.Server.Requests.Count > before + 1);
            // With TranslateRepeatedSyllables on, the same 크크 now makes the second request.
            Assert.Equal(before + 2, Helpers.Server.Requests.Count);
        }

        [Fact]
        public void SentMessage_GoesOutTranslated_RawWithoutPrefix_AndWithItsOriginal()
        {
            var output = new StringWriter();
            using var host = Helpers.Host(output);
            Mod.OutgoingEnabled.Value = true;
            host.Run("say 안녕 친구");
            host.Until(() => output.ToString().Contains("sent:"));
            // A leading backslash sends the rest untranslated, and the backslash itself is not
            // sent.
            host.Run("say \\안녕");
            Mod.OutgoingWithOriginal.Value = true;
            host.Run("say 고마워");
            host.Until(() => output.ToString().Contains("sent: thanks"));
            // With OutgoingWithOriginal on, the original follows in parentheses between zero-width
            // spaces, the same wrapping that Bilingual.TryExtractOriginal looks for.
            Assert.Equal("sent: hello friend\nsent: 안녕\nsent: thanks (\u200b고마워\u200b)\n", output.ToString());
            Assert.Equal("You: thanks (\u200b고마워\u200b)", host.Lines().Last());
        }

        [Fact]
        public void TextWithoutLetters_IsLeftAsItIs_InBothDirections()
        {
            var output = new StringWriter();
            using var host = Helpers.Host(output);
            Mod.OutgoingEnabled.Value = true;
            int before = Helpers.Server.Requests.Count;
            host.Run("recv Ann 123");
            host.Run("recv Max ");
            host.Run("say :)");
            host.Wait(200);
            // Digits, empty text and an emoticon have no letters, so no request is made and each
            // one is shown and sent unchanged.
            Assert.Equal(before, Helpers.Server.Requests.Count);
            Assert.Equal(new[] { "Ann: 123", "Max: ", "You: :)" }, host.Lines()[^3..]);
            Assert.Equal("sent: :)\n", output.ToString());
        }

        [Fact]
        public void SentMessages_GoOutInTheOrderTyped()
        {
            var output = new StringWriter();
            using var host = Helpers.Host(output);
            Mod.OutgoingEnabled.Value = true;
            host.Run("say 고마워 친구");
            host.Run("say \\안녕");
            // Nothing goes out synchronously: the raw \안녕 waits behind the message still being
            // translated instead of overtaking it.
            Assert.Equal("", output.ToString());
            host.Until(() => output.ToString().Contains("안녕"));
            Assert.Equal("sent: thanks friend\nsent: 안녕\n", output.ToString());
        }

        [Fact]
        public void SentMessage_JoinsTheDeepLContext_OnceItGoesOut()
        {
            using var host = Helpers.Host();
            Mod.Engine.Value = TranslationEngine.DeepL;
            ApiKeys.Set(Mod.DeepLKey, "deepl-key:fx");
            Mod.OutgoingEnabled.Value = true;
            // Clearing the recent lines leaves only this test's chat in the DeepL context.
            ChatContext.ClearRecent();
            int before = Helpers.Server.Requests.Count;
            host.Run("recv Dan hello");
            host.Run("say 고마워 친구");
            host.Until(() => host.Lines().Last() == "You: thanks friend");
            host.Run("recv Dan good game");
            host.Until(() => Helpers.Server.Requests.Skip(before).Any(r => r.Text == "good game"));
            var seen = Helpers.Server.Requests.Skip(before).ToArray();
            Assert.Equal("hello", seen.Single(r => r.Text == "고마워 친구").Context);
            // The sent message joins the context only once its translation goes out: the request
            // for 고마워 친구 carries just "hello", while the later request also carries "thanks
            // friend".
            Assert.Equal("hello\nthanks friend", seen.Single(r => r.Text == "good game").Context);
        }

        [Fact]
        public void SentMessage_GoesOutAsTyped_WhenTheTranslationTimesOut()
        {
            // This listener accepts connections but never answers, so the request hangs until the
            // 0.5 s timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var output = new StringWriter();
            using var host = Helpers.Host(output);
            Mod.Endpoint.Value = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
            Mod.TimeoutSeconds.Value = 0.5f;
            Mod.OutgoingEnabled.Value = true;
            host.Run("say 안녕 친구");
            Assert.Equal("", output.ToString());
            host.Until(() => output.ToString().Length > 0);
            // On timeout the message is sent as typed.
            Assert.Equal("sent: 안녕 친구\n", output.ToString());
            silent.Stop();
        }

        [Fact]
        public void Hover_ShowsTheOriginalBesideTheCursor()
        {
            using var host = Helpers.Host();
            Mod.OriginalMode.Value = OriginalDisplay.Hover;
            host.Run("recv Eve thanks");
            host.Until(() => host.Lines().Last() != "Eve: thanks");
            host.Run("chat open");
            var rect = host.Chat.chatBox.ChatInformations.Last().chatText.rectTransform.rect;
            // The y value is flipped against a 1080-pixel height, which puts the point 5 px inside
            // the left edge and halfway down the newest line.
            host.Run(string.Create(CultureInfo.InvariantCulture, $"mouse {rect.x + 5} {1080 - rect.y - rect.height / 2}"));
            Assert.Contains(UnityEngine.GUI.Drawn, c => c.Kind == "Box" && c.Text == "thanks");
            host.Run("chat close");
            // Closing the chat also removes the hover box.
            Assert.DoesNotContain(UnityEngine.GUI.Drawn, c => c.Kind == "Box");
        }

        [Fact]
        public void Hover_ShowsNoOriginal_ForALineTheModDidNotReplace()
        {
            using var host = Helpers.Host();
            Mod.OriginalMode.Value = OriginalDisplay.Hover;
            host.Run("recv Bob good game friend");
            host.Run("recv Ann 친구");
            host.Until(() => host.Lines()[^2] != "Bob: good game friend");
            host.Run("chat open");
            var rect = host.Chat.chatBox.ChatInformations.Last().chatText.rectTransform.rect;
            host.Run(string.Create(CultureInfo.InvariantCulture, $"mouse {rect.x + 5} {1080 - rect.y - rect.height / 2}"));
            // The newest line, Ann's, was left as received, so hovering it must draw no box;
            // waiting on Bob's line first makes sure translation has already run.
            Assert.DoesNotContain(UnityEngine.GUI.Drawn, c => c.Kind == "Box");
        }

        [Fact]
        public void ImeFix_PutsBackTheCharacterStillInComposition()
        {
            var output = new StringWriter();
            using var host = Helpers.Host(output);
            host.Run("chat open");
            host.Run("compose 요");
            host.Run("say 안녕하세");
            host.Run("compose 요");
            host.Run("say 안녕하세요");
            // The syllable still in composition is added back to the first send, and the second
            // send, which already ends with 요, does not get it twice.
            Assert.Equal("sent: 안녕하세요\nsent: 안녕하세요\n", output.ToString());
        }
    }
}
