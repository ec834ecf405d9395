using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace SleddingChatTranslator.Tests
{
    public class EngineTests
    {
        public EngineTests() => Helpers.Bind();

        /// <summary>
        /// The queue keeps arrival order, so Last is the request made by the call just awaited.
        /// </summary>
        static TranslationServer.StandInServer.Seen LastSeen => Helpers.Server.Requests.Last();

        [Fact]
        public async Task Google_ReturnsTheTranslationAndTheDetectedLanguage()
        {
            var r = await TranslationService.TranslateAsync("hola amigo", "en");
            Assert.True(r.Ok, r.Error);
            Assert.Equal("hello friend", r.Text);
            // No source is given, so the server detects es from glossary hits.
            Assert.Equal("es", r.Detected);
            Assert.Equal(TranslationEngine.Google, r.Engine);
        }

        [Fact]
        public async Task GoogleCloud_SendsTheKey()
        {
            Mod.Engine.Value = TranslationEngine.GoogleCloud;
            ApiKeys.Set(Mod.GoogleCloudKey, "cloud-key");
            var r = await TranslationService.TranslateAsync("thanks", "ja", "en");
            // With en given as the source, the detected language comes back as en.
            Assert.Equal(("ありがとう", TranslationEngine.GoogleCloud, "en"), (r.Text, r.Engine, r.Detected));
            Assert.Equal(("cloud", "cloud-key"), (LastSeen.Engine, LastSeen.Key));
        }

        [Fact]
        public async Task DeepL_SendsFormalityContextAndTheMappedTarget()
        {
            Mod.Engine.Value = TranslationEngine.DeepL;
            ApiKeys.Set(Mod.DeepLKey, "deepl-key:fx");
            ChatContext.ClearRecent();
            ChatContext.Add("hi");
            ChatContext.Add("how are you");
            var r = await TranslationService.TranslateAsync("good game", "zh-TW");
            Assert.Equal(("打得好", TranslationEngine.DeepL, "en"), (r.Text, r.Engine, r.Detected));
            // The target zh-TW is mapped to DeepL's ZH-HANT, and the default tone sends
            // prefer_less.
            Assert.Equal(("deepl", "ZH-HANT", "prefer_less", "hi\nhow are you"), (LastSeen.Engine, LastSeen.Target, LastSeen.Formality, LastSeen.Context));
            Mod.DeepLFormality.Value = DeepLTone.Formal;
            await TranslationService.TranslateAsync("good game", "en", "ko");
            // Formal tone sends prefer_more, en goes out as EN-US, and the given source ko is
            // passed through.
            Assert.Equal(("EN-US", "prefer_more", "ko"), (LastSeen.Target, LastSeen.Formality, LastSeen.Source));
            Mod.DeepLFormality.Value = DeepLTone.Default;
            await TranslationService.TranslateAsync("good game", "pt");
            // The Default tone sends no formality at all, and pt goes out as PT-BR.
            Assert.Equal(("PT-BR", null), (LastSeen.Target, LastSeen.Formality));
        }

        [Fact]
        public async Task MissingDeepLKey_FallsBackToGoogle_OrFailsWithoutARequest()
        {
            Mod.Engine.Value = TranslationEngine.DeepL;
            var r = await TranslationService.TranslateAsync("thanks", "ko");
            // With no DeepL key set, the call falls back to Google and still succeeds.
            Assert.Equal((true, "고마워", TranslationEngine.Google), (r.Ok, r.Text, r.Engine));
            Mod.FallbackToGoogle.Value = false;
            int before = Helpers.Server.Requests.Count;
            r = await TranslationService.TranslateAsync("thanks", "ja");
            Assert.False(r.Ok);
            // With fallback off, the call fails before any request is made, and LastError names
            // DeepL.
            Assert.Equal(before, Helpers.Server.Requests.Count);
            Assert.Contains("DeepL", TranslationService.LastError);
        }

        [Fact]
        public async Task Timeout_EndsTheTranslationAsAFailure()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                Mod.Endpoint.Value = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
                Mod.TimeoutSeconds.Value = 0.5f;
                var clock = Stopwatch.StartNew();
                var r = await TranslationService.TranslateAsync("hello", "ko");
                Assert.False(r.Ok);
                // The 400–3000 ms range proves the call ended near the 0.5 s timeout and neither
                // failed at once nor hung.
                Assert.InRange(clock.ElapsedMilliseconds, 400, 3000);
                Assert.Equal(r.Error, TranslationService.LastError);
            }
            finally { silent.Stop(); }
        }

        [Fact]
        public async Task Cache_AnswersARepeat_UntilCleared()
        {
            int before = Helpers.Server.Requests.Count;
            await TranslationService.TranslateAsync("see you", "fr");
            await TranslationService.TranslateAsync("see you", "fr");
            // The second identical call is answered from the cache and makes no request.
            Assert.Equal(before + 1, Helpers.Server.Requests.Count);
            TranslationService.ClearCache();
            var r = await TranslationService.TranslateAsync("see you", "fr");
            Assert.Equal(before + 2, Helpers.Server.Requests.Count);
            Assert.Equal("à plus", r.Text);
        }
    }
}
