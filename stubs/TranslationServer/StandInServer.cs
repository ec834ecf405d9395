// Stand-in for the three translation web APIs (Google web, Google Cloud v2, DeepL v2), for runs and
// tests on this machine. It detects the source language from the script, or from glossary hits for
// Latin text, and translates by longest match against glossary.tsv, leaving unknown words as they are.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace TranslationServer
{
    public sealed class StandInServer : IDisposable
    {
        /// <summary>One request as the server understood it.</summary>
        public sealed record Seen(string Engine, string Source, string Target, string Key, string Formality, string Context, string Text);

        public readonly ConcurrentQueue<Seen> Requests = new();
        public Action<string> Print = Console.WriteLine;
        public string Url { get; }

        readonly HttpListener _listener = new();
        readonly string[] _languages;
        readonly List<string[]> _rows = new();

        public StandInServer(int port, string glossaryPath = null)
        {
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            var lines = File.ReadAllLines(glossaryPath ?? Path.Combine(AppContext.BaseDirectory, "glossary.tsv"));
            _languages = lines[0].Split('\t');
            foreach (var line in lines.Skip(1).Where(l => l.Trim().Length > 0)) _rows.Add(line.Split('\t'));
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose() => _listener.Close();

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            var form = new NameValueCollection();
            if (request.HasEntityBody)
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            int status = 200;
            object answer;
            switch (request.Url.AbsolutePath)
            {
                case "/translate_a/single":
                {
                    string sl = query["sl"] == "auto" ? null : query["sl"];
                    var (source, text) = Translate("google", query["q"], sl, query["tl"], null, null, null);
                    answer = new object[] { new object[] { new object[] { text, query["q"], null, null } }, null, source };
                    break;
                }
                case "/language/translate/v2":
                {
                    // Only the key's presence is checked, so any non-empty value passes; the real
                    // Cloud Translation service rejects a key it does not recognize.
                    string key = query["key"];
                    if (string.IsNullOrEmpty(key))
                    {
                        status = 400;
                        answer = new { error = new { code = 400, message = "The request is missing a valid API key." } };
                        Print("cloud: rejected, no key");
                        break;
                    }
                    var (source, text) = Translate("cloud", form["q"], form["source"], form["target"], key, null, null);
                    var t = new Dictionary<string, string> { ["translatedText"] = text };
                    if (string.IsNullOrEmpty(form["source"])) t["detectedSourceLanguage"] = source;
                    answer = new { data = new { translations = new[] { t } } };
                    break;
                }
                case "/v2/translate":
                {
                    string auth = request.Headers["Authorization"] ?? "";
                    // As on the Cloud path, any non-empty DeepL-Auth-Key value is accepted here,
                    // while real DeepL answers 403 for a key it does not recognize.
                    string key = auth.StartsWith("DeepL-Auth-Key ") ? auth.Substring(15).Trim() : "";
                    if (key.Length == 0)
                    {
                        status = 403;
                        answer = new { message = "Authorization failure, check auth_key" };
                        Print("deepl: rejected, no key");
                        break;
                    }
                    // Real DeepL takes several text fields in one request and returns one
                    // translation for each; here the form collection joins repeated fields into
                    // one comma-separated string, which is translated as a single text.
                    var (source, text) = Translate("deepl", form["text"], form["source_lang"], form["target_lang"], key, form["formality"], form["context"]);
                    answer = new { translations = new[] { new { detected_source_language = source.Split('-')[0].ToUpperInvariant(), text } } };
                    break;
                }
                default:
                    status = 404;
                    answer = new { message = "Not found" };
                    break;
            }
            var body = JsonSerializer.SerializeToUtf8Bytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        (string source, string text) Translate(string engine, string text, string source, string target, string key, string formality, string context)
        {
            text ??= "";
            string from = string.IsNullOrEmpty(source) ? Detect(text) : Code(source);
            string to = Code(target);
            Requests.Enqueue(new Seen(engine, from, target, key, formality, context, text));
            Print($"{engine}: {(string.IsNullOrEmpty(source) ? "auto(" + from + ")" : source)} -> {target}" +
                  (formality != null ? " formality=" + formality : "") +
                  (context != null ? $" context={context.Split('\n').Length} line(s)" : ""));
            return (from, Replace(text, from, to));
        }

        /// <summary>The glossary's code for an API's: EN-US is en, ZH-HANT zh-TW, ZH or zh-Hans zh-CN.</summary>
        static string Code(string code)
        {
            code = (code ?? "").Trim().ToLowerInvariant();
            if (code.StartsWith("zh")) return code.Contains("hant") || code.Contains("tw") ? "zh-TW" : "zh-CN";
            return code.Split('-')[0];
        }

        int Column(string language) => Array.FindIndex(_languages, l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));

        static bool Spaced(string language) => language != "ja" && !language.StartsWith("zh");

        string Detect(string text)
        {
            foreach (char c in text)
            {
                if (c >= 0xAC00 && c <= 0xD7A3 || c >= 0x1100 && c <= 0x11FF || c >= 0x3130 && c <= 0x318F) return "ko";
                if (c >= 0x3040 && c <= 0x30FF) return "ja";
            }
            if (text.Any(c => c >= 0x4E00 && c <= 0x9FFF)) return "zh-CN";
            if (text.Any(c => c >= 0x0400 && c <= 0x04FF)) return "ru";
            var words = text.ToLowerInvariant().Split(' ', ',', '.', '!', '?', ';', ':');
            string best = "en";
            int most = 0;
            foreach (var language in new[] { "en", "es", "fr", "de" })
            {
                int col = Column(language);
                int hits = words.Count(w => w.Length > 0 && _rows.Any(r => col < r.Length && string.Equals(r[col], w, StringComparison.OrdinalIgnoreCase)));
                if (hits > most) { most = hits; best = language; }
            }
            return best;
        }

        /// <summary>Longest glossary phrase first at each place; whole words only in spaced scripts.</summary>
        string Replace(string text, string from, string to)
        {
            int src = Column(from), dst = Column(to);
            if (src < 0 || dst < 0 || src == dst) return text;
            var phrases = _rows.Where(r => src < r.Length && dst < r.Length && r[src].Length > 0 && r[dst].Length > 0)
                .Select(r => (find: r[src], put: r[dst])).OrderByDescending(p => p.find.Length).ToList();
            bool wordsOnly = Spaced(from);
            var sb = new StringBuilder();
            bool lastTranslated = false;
            for (int i = 0; i < text.Length;)
            {
                bool atStart = !wordsOnly || i == 0 || !char.IsLetter(text[i - 1]);
                var hit = atStart
                    ? phrases.FirstOrDefault(p => string.Compare(text, i, p.find, 0, p.find.Length, StringComparison.OrdinalIgnoreCase) == 0
                        && (!wordsOnly || i + p.find.Length >= text.Length || !char.IsLetter(text[i + p.find.Length])))
                    : default;
                string piece = hit.find != null ? hit.put : text[i].ToString();
                if ((hit.find != null || lastTranslated) && Spaced(to) && sb.Length > 0 && char.IsLetterOrDigit(sb[^1]) && char.IsLetterOrDigit(piece[0]))
                    sb.Append(' ');
                sb.Append(piece);
                lastTranslated = hit.find != null;
                i += hit.find != null ? hit.find.Length : 1;
            }
            return sb.ToString();
        }
    }
}
