/*
 * Turns a chat text into a TranslationResult. TranslateAsync builds a cache key from the current
 * settings and returns a cached success at once; otherwise it copies everything it needs from the
 * settings into a Request and hands that to Ask under one timeout. Ask sends the request to the
 * engine-specific method, which calls over one shared HttpClient and reads the JSON answer into
 * text and a detected language. Every failure except the timeout comes back as a result built by
 * Fail, and TranslateAsync may retry once with Google. Only successes are cached; the newest
 * failure message is kept in LastError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Translates through the engine the settings select: Google's free web endpoint, Google Cloud
    /// Translation (key) or DeepL (key), falling back to Google when allowed. Answers are cached by
    /// engine, source, target, tone and text. Settings are read on the calling (main) thread.
    /// </summary>
    internal static class TranslationService
    {
        /// <summary>
        /// One client serves every request for the life of the process; the token from
        /// TranslateAsync, not a client setting, is what ends a slow call.
        /// </summary>
        private static readonly HttpClient Http = new();
        /// <summary>
        /// Continuations after ConfigureAwait(false) run on pool threads and write here, while
        /// lookups happen on the calling thread; entries are never removed except by ClearCache.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TranslationResult> Cache = new();

        /// <summary>The message of the newest failure.</summary>
        internal static string LastError { get; private set; }

        /// <summary>
        /// After this, every text goes to the network again on its next request.
        /// </summary>
        internal static void ClearCache() => Cache.Clear();

        internal static async Task<TranslationResult> TranslateAsync(string text, string targetLanguage, string sourceLanguage = null)
        {
            var engine = Mod.Engine.Value;
            var tone = Mod.DeepLFormality.Value;
            // string.Join turns a null source into an empty field, so Google, auto-detect, target
            // en, tone Default and text hola give "Google||en|Default|hola"; the tone is part of
            // the key for every engine.
            string cacheKey = string.Join("|", engine, sourceLanguage, targetLanguage, tone, text);
            // A hit returns without any network call and leaves LastError untouched.
            if (Cache.TryGetValue(cacheKey, out var cached)) return cached;

            // Every setting is read here, before the first await, because the code after it may
            // run off the main thread; only the selected engine's key is fetched, and the other
            // stays empty.
            var request = new Request
            {
                Text = text, Target = targetLanguage, Source = sourceLanguage, Tone = tone, Context = ChatContext.Get(),
                Endpoint = Mod.Endpoint.Value?.Trim().TrimEnd('/'),
                DeepLKey = engine == TranslationEngine.DeepL ? ApiKeys.Get(Mod.DeepLKey) : "",
                CloudKey = engine == TranslationEngine.GoogleCloud ? ApiKeys.Get(Mod.GoogleCloudKey) : "",
            };
            bool fallback = Mod.FallbackToGoogle.Value;
            // A zero or negative setting still gives 0.1 s. One token covers both the first engine
            // and the fallback, so if DeepL fails after 4 of 5 s, Google gets the remaining 1 s.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(Math.Max(0.1f, Mod.TimeoutSeconds.Value)));
            TranslationResult result;
            try
            {
                result = await Ask(engine, request, timeout.Token).ConfigureAwait(false);
                // Falls back only on a failed result, only when the chosen engine is not Google
                // already, and with the same Request.
                if (!result.Ok && engine != TranslationEngine.Google && fallback)
                {
                    // The first engine's error is recorded before the retry, so it stays in
                    // LastError even when Google then succeeds.
                    LastError = result.Error;
                    result = await Ask(TranslationEngine.Google, request, timeout.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                result = Fail(engine, $"No answer within {Mod.TimeoutSeconds.Value:0.#} s");
            }
            // Failures are not cached, so the same text is tried again on its next request.
            if (result.Ok) Cache[cacheKey] = result;
            else LastError = result.Error;
            return result;
        }

        private sealed class Request
        {
            public string Text, Target, Source, Context, Endpoint, DeepLKey, CloudKey;
            public DeepLTone Tone;
        }

        /// <summary>
        /// Prefixes the engine name, for example "DeepL: no API key".
        /// </summary>
        private static TranslationResult Fail(TranslationEngine engine, string error) =>
            new() { Ok = false, Engine = engine, Error = engine + ": " + error };

        /// <summary>One engine's answer. Only the timeout escapes; every other failure is a result.</summary>
        private static async Task<TranslationResult> Ask(TranslationEngine engine, Request r, CancellationToken token)
        {
            // The filter lets an OperationCanceledException through only when this token was
            // cancelled; any other exception, including bad JSON or a cancellation from elsewhere,
            // becomes Fail with its message.
            try
            {
                switch (engine)
                {
                    case TranslationEngine.DeepL: return await DeepL(r, token).ConfigureAwait(false);
                    case TranslationEngine.GoogleCloud: return await GoogleCloud(r, token).ConfigureAwait(false);
                    // Any engine value other than DeepL and GoogleCloud, Google included, uses the
                    // free endpoint.
                    default: return await Google(r, token).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException) || !token.IsCancellationRequested)
            {
                return Fail(engine, e.Message);
            }
        }

        private static string Url(Request r, string host, string pathAndQuery) =>
            (string.IsNullOrEmpty(r.Endpoint) ? host : r.Endpoint) + pathAndQuery;

        private static async Task<TranslationResult> Google(Request r, CancellationToken token)
        {
            // A null or empty source becomes sl=auto, and every value is escaped because the text
            // travels in the query string of a GET.
            string url = Url(r, "https://translate.googleapis.com", "/translate_a/single?client=gtx&sl=" +
                Uri.EscapeDataString(string.IsNullOrEmpty(r.Source) ? "auto" : r.Source) + "&tl=" +
                Uri.EscapeDataString(r.Target) + "&dt=t&q=" + Uri.EscapeDataString(r.Text));
            using var response = await Http.GetAsync(url, token).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode) return Fail(TranslationEngine.Google, "HTTP " + (int)response.StatusCode);
            using var json = JsonDocument.Parse(body);
            var root = json.RootElement;
            var sb = new StringBuilder();
            // root[0] is an array of segments whose first item is a translated piece, and the
            // pieces are joined in order: [[["Hello ",…],["world",…]],null,"es"] gives "Hello
            // world", detected es; items of another shape are skipped.
            foreach (var part in root[0].EnumerateArray())
                if (part.ValueKind == JsonValueKind.Array && part[0].ValueKind == JsonValueKind.String) sb.Append(part[0].GetString());
            // Without a language string at root[2], the requested source is reported, which may be
            // null.
            string detected = root.GetArrayLength() > 2 && root[2].ValueKind == JsonValueKind.String ? root[2].GetString() : r.Source;
            return new TranslationResult { Ok = true, Text = sb.ToString(), Engine = TranslationEngine.Google, Detected = detected };
        }

        private static async Task<TranslationResult> GoogleCloud(Request r, CancellationToken token)
        {
            // Without a key it fails before any request is sent; the same holds for DeepL below.
            if (string.IsNullOrEmpty(r.CloudKey)) return Fail(TranslationEngine.GoogleCloud, "no API key");
            var form = new List<KeyValuePair<string, string>> { new("q", r.Text), new("target", r.Target), new("format", "text") };
            if (!string.IsNullOrEmpty(r.Source)) form.Add(new("source", r.Source));
            string url = Url(r, "https://translation.googleapis.com", "/language/translate/v2?key=" + Uri.EscapeDataString(r.CloudKey));
            using var response = await Http.PostAsync(url, new FormUrlEncodedContent(form), token).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
            // The body is parsed before the status is checked, so a non-JSON error body throws,
            // and Ask reports the parser's message.
            using var json = JsonDocument.Parse(body);
            var root = json.RootElement;
            if (!response.IsSuccessStatusCode)
            {
                // Uses error.message from the JSON when present, otherwise the whole body.
                string message = root.TryGetProperty("error", out var error) && error.TryGetProperty("message", out var m) ? m.GetString() : body;
                return Fail(TranslationEngine.GoogleCloud, "HTTP " + (int)response.StatusCode + ": " + message);
            }
            // Only one q is sent, so the first translation is the answer.
            var t = root.GetProperty("data").GetProperty("translations")[0];
            string detected = t.TryGetProperty("detectedSourceLanguage", out var d) ? d.GetString() : r.Source;
            return new TranslationResult { Ok = true, Text = t.GetProperty("translatedText").GetString(), Engine = TranslationEngine.GoogleCloud, Detected = detected };
        }

        private static async Task<TranslationResult> DeepL(Request r, CancellationToken token)
        {
            if (string.IsNullOrEmpty(r.DeepLKey)) return Fail(TranslationEngine.DeepL, "no API key");
            var form = new List<KeyValuePair<string, string>> { new("text", r.Text), new("target_lang", DeepLTarget(r.Target)) };
            // The region is dropped and the rest upper-cased: zh-CN becomes ZH and pt becomes PT.
            if (!string.IsNullOrEmpty(r.Source)) form.Add(new("source_lang", r.Source.Split('-')[0].ToUpperInvariant()));
            if (!string.IsNullOrEmpty(r.Context)) form.Add(new("context", r.Context));
            // Casual maps to prefer_less, and any other tone except Default maps to prefer_more.
            if (r.Tone != DeepLTone.Default) form.Add(new("formality", r.Tone == DeepLTone.Casual ? "prefer_less" : "prefer_more"));
            // Keys ending in :fx go to the free API host; a configured Endpoint overrides either
            // host.
            string host = r.DeepLKey.EndsWith(":fx", StringComparison.Ordinal) ? "https://api-free.deepl.com" : "https://api.deepl.com";
            using var message = new HttpRequestMessage(HttpMethod.Post, Url(r, host, "/v2/translate")) { Content = new FormUrlEncodedContent(form) };
            message.Headers.Authorization = new AuthenticationHeaderValue("DeepL-Auth-Key", r.DeepLKey);
            using var response = await Http.SendAsync(message, token).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
            // Checked before the general status test, so an exhausted quota gets its own message.
            if ((int)response.StatusCode == 456) return Fail(TranslationEngine.DeepL, "quota used up (HTTP 456)");
            if (!response.IsSuccessStatusCode) return Fail(TranslationEngine.DeepL, "HTTP " + (int)response.StatusCode);
            using var json = JsonDocument.Parse(body);
            var t = json.RootElement.GetProperty("translations")[0];
            // DeepL reports codes such as EN, which are lower-cased to en to match the codes used
            // elsewhere.
            string detected = t.TryGetProperty("detected_source_language", out var d) ? d.GetString()?.ToLowerInvariant() : r.Source;
            return new TranslationResult { Ok = true, Text = t.GetProperty("text").GetString(), Engine = TranslationEngine.DeepL, Detected = detected };
        }

        /// <summary>DeepL names a few targets by variant: EN-US, PT-BR, ZH-HANS, ZH-HANT.</summary>
        private static string DeepLTarget(string code)
        {
            // Matching ignores case, so ZH and zh-cn both give ZH-HANS; any other code is only
            // upper-cased, so de gives DE.
            switch (code.ToLowerInvariant())
            {
                case "en": return "EN-US";
                case "pt": return "PT-BR";
                case "zh-cn": case "zh": return "ZH-HANS";
                case "zh-tw": return "ZH-HANT";
                default: return code.ToUpperInvariant();
            }
        }
    }
}
