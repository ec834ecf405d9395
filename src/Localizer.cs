/*
 * Picks the interface language for the mod's settings window and notices, then looks up each UI
 * string in that language. The language comes from the mod's UiLanguage setting. When that setting
 * is "auto", GameLanguage reads the game's selected locale, caches it, and maps it through
 * MapGameLocale onto one of the five codes in UiLanguages. Lang then settles on one of those
 * codes, and both Translate and Marker use it to choose a column. Unknown keys and unmatched
 * languages fall back to the key itself and to English.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Interface language: follow the game's Localization language, or "auto" for the
    /// game language, or a code like "ko" / "ja" to force one. Only the UI strings here
    /// change — anything that shows the player back their own written text is untouched.
    /// </summary>
    internal static class Localizer
    {
        /// <summary>
        /// The only language codes the UI supports, each paired with a label written in that
        /// language. Lang returns the code spelled exactly as it appears here, so this casing is
        /// what Translate's switch and the Markers lookup receive.
        /// </summary>
        internal static readonly (string Code, string Label)[] UiLanguages =
        {
            ("en", "English"), ("ko", "한국어"), ("ja", "日本語"), ("zh-CN", "简体中文"), ("zh-TW", "繁體中文"),
        };

        /// <summary>
        /// A non-blank MarkerText setting always overrides the built-in markers. Otherwise the
        /// marker follows Lang, so it changes along with the interface language rather than with
        /// the translation target.
        /// </summary>
        internal static string Marker
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Mod.MarkerText.Value)) return Mod.MarkerText.Value;
                // Lang only ever yields a code from UiLanguages, and each of those codes has a
                // Markers entry, so this lookup succeeds.
                return Markers.TryGetValue(Lang, out var marker) ? marker : Markers["en"];
            }
        }

        /// <summary>
        /// Uses a case-insensitive comparer, so "ZH-cn" would also find the Simplified Chinese
        /// marker.
        /// </summary>
        private static readonly Dictionary<string, string> Markers = new(StringComparer.OrdinalIgnoreCase)
        {
            ["en"] = "[translated]", ["ko"] = "[번역]", ["ja"] = "[翻訳]", ["zh-CN"] = "[翻译]", ["zh-TW"] = "[翻譯]",
        };

        /// <summary>
        /// The sentinel stored in UiLanguage that means "follow the game". IsAuto compares it
        /// without regard to case, so "Auto" and "AUTO" also count.
        /// </summary>
        internal const string Auto = "auto";

        internal static bool IsAuto => string.Equals(Mod.UiLanguage.Value, Auto, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// _gameLang is the mapped code last returned, and it stays null until a locale has been
        /// read successfully. _gameLangRaw holds the "code|name" pair behind that code, so the code
        /// is remapped and logged only when the game's locale actually changes.
        /// </summary>
        private static string _gameLang, _gameLangRaw;
        /// <summary>
        /// Realtime seconds of the last locale check; GameLanguage uses it to throttle rereads.
        /// </summary>
        private static float _gameLangCheckedAt = -10f;

        internal static string Lang
        {
            get
            {
                // In auto mode GameLanguage always yields one of the five codes (or "en"). A
                // forced value is matched case-insensitively: "JA" returns "ja", while an unlisted
                // value such as "fr" falls through to "en".
                string code = IsAuto ? GameLanguage() : Mod.UiLanguage.Value;
                foreach (var (c, _) in UiLanguages)
                    if (string.Equals(c, code, StringComparison.OrdinalIgnoreCase)) return c;
                return "en";
            }
        }

        internal static string GameLanguage()
        {
            // the locale settings object isn't free; recheck about once a second at most
            float now = Time.realtimeSinceStartup;
            // The throttle applies only once a language is known. While _gameLang is still null,
            // every call goes on to query the settings until a locale is read.
            if (_gameLang != null && now - _gameLangCheckedAt < 1f) return _gameLang;
            // The timestamp is taken before the query, so a failed or early read also counts as a
            // check.
            _gameLangCheckedAt = now;

            try
            {
                // Before localization has finished initializing, the last known code (or "en") is
                // returned, and _gameLang is left null so that the next call retries.
                if (!LocalizationSettings.InitializationOperation.IsDone)
                    return _gameLang ?? "en";

                var locale = LocalizationSettings.SelectedLocale;
                if (locale == null) return _gameLang ?? "en";

                // Both parts are turned into non-null strings so they can be concatenated into the
                // change key and passed to MapGameLocale.
                string code = locale.Identifier.Code ?? "";
                string name = locale.LocaleName ?? "";
                string raw = code + "|" + name;
                // For example, if the raw key "ja|Japanese (ja)" is unchanged from the last read,
                // the cached code is reused and no log line is written.
                if (raw != _gameLangRaw)
                {
                    _gameLangRaw = raw;
                    _gameLang = MapGameLocale(code, name);
                    Mod.Log.LogInfo($"Game language: code '{code}', name '{name}' -> settings window '{_gameLang}'");
                }
            }
            catch (Exception e)
            {
                // The warning is logged only until a language has been established. After that,
                // later failures quietly keep the last good code.
                if (_gameLang == null)
                    Mod.Log.LogWarning("Could not read the game language: " + e.Message);
                // This guarantees a non-null return even when the very first read throws.
                _gameLang ??= "en";
            }
            return _gameLang;
        }

        /// <summary>
        /// Converts a game locale into one of the five UI codes, returning "en" when nothing
        /// matches. The result always appears in UiLanguages, which is what Lang depends on.
        /// </summary>
        private static string MapGameLocale(string code, string name)
        {
            // A few short codes are mapped directly before the general checks run: "jp" becomes
            // "ja", "sch" becomes "zh-CN", and "tch" becomes "zh-TW". The comparison is done after
            // trimming and lower-casing.
            string c = (code ?? "").Trim().ToLowerInvariant();
            switch (c)
            {
                case "jp": return "ja";
                case "sch": return "zh-CN";
                case "tch": return "zh-TW";
            }
            // Look at several forms: locale code, the bracketed code in the display name, and
            // the name itself, compared in lower case.
            foreach (var candidate in new[] { code, CodeInBrackets(name), name })
            {
                // Underscores become hyphens so that "zh_TW" and "zh-TW" are tested the same way.
                // Empty or null candidates are skipped.
                string s = (candidate ?? "").Trim().ToLowerInvariant().Replace('_', '-');
                if (s.Length == 0) continue;
                // Candidates are tried in order (code, bracketed part of the name, full name), and
                // the first one that matches any test wins. Within a single candidate, Korean is
                // tested before Japanese, which is tested before Chinese.
                if (s.StartsWith("ko") || s.Contains("korean")) return "ko";
                if (s.StartsWith("ja") || s.Contains("japanese")) return "ja";
                // Any Chinese match defaults to Simplified unless a traditional hint appears. For
                // example, "zh_Hant_TW" normalizes to "zh-hant-tw", which contains "hant", so it
                // maps to "zh-TW". Plain "zh-hans" maps to "zh-CN".
                if (s.StartsWith("zh") || s.Contains("chinese"))
                    return s.Contains("hant") || s.Contains("-tw") || s.Contains("-hk") || s.Contains("traditional")
                        ? "zh-TW" : "zh-CN";
            }
            // Reached when no candidate matches, including the case where the code and name are
            // both empty.
            return "en";
        }

        /// <summary>
        /// Returns the text inside the last parenthesized pair of a locale display name, or null if
        /// there is none. For "Korean (ko)", close is 10 and open is 7, so Substring(8, 2) yields
        /// "ko".
        /// </summary>
        private static string CodeInBrackets(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            int close = name.LastIndexOf(')');
            // The '(' is searched backward from the last ')'. A name with no ')' (close is -1), or
            // one whose ')' is the very first character, produces no bracket text.
            int open = close > 0 ? name.LastIndexOf('(', close) : -1;
            return open < 0 ? null : name.Substring(open + 1, close - open - 1);
        }

        internal static string Translate(string key)
        {
            // An unknown key is returned unchanged, so a missing entry appears on screen as its
            // raw key instead of throwing an exception.
            if (!Strings.TryGetValue(key, out var entry)) return key;
            // Lang is re-evaluated on every call, so switching the UI language (or the game
            // language in auto mode) takes effect on the next lookup without any reload.
            switch (Lang)
            {
                case "ko": return entry.Ko;
                case "ja": return entry.Ja;
                case "zh-CN": return entry.ZhCN;
                case "zh-TW": return entry.ZhTW;
                // Any code not handled above resolves to English. This only happens for "en",
                // since Lang never returns anything outside UiLanguages.
                default: return entry.En;
            }
        }

        /// <summary>Translate a format string and fill in "{0}".</summary>
        internal static string Translate(string key, object arg) => Translate(key).Replace("{0}", arg?.ToString());

        /// <summary>
        /// Constructor arguments go in the order en, ko, ja, zhCN, zhTW, matching the columns of Strings.
        /// Swapping two shows the wrong language.
        /// </summary>
        private readonly struct Entry
        {
            /// <summary>
            /// Each field holds one column of the table; Translate picks the column by name
            /// according to Lang.
            /// </summary>
            public readonly string En, Ko, Ja, ZhCN, ZhTW;
            public Entry(string en, string ko, string ja, string zhCN, string zhTW)
            {
                En = en; Ko = ko; Ja = ja; ZhCN = zhCN; ZhTW = zhTW;
            }
        }

        /// <summary>
        /// Keys are matched case-sensitively with the default comparer, unlike Markers. Entries
        /// containing "{0}" are meant to be read through the two-argument Translate, which replaces
        /// every occurrence of "{0}". A null argument removes the placeholder entirely. Entries
        /// containing only "{0}", such as "count" in English, return the argument itself.
        /// </summary>
        private static readonly Dictionary<string, Entry> Strings = new()
        {
            ["title"] = new Entry("Chat Translator", "채팅 번역 설정", "チャット翻訳", "聊天翻译", "聊天翻譯"),

            ["ui.auto"] = new Entry("Auto", "자동", "自動", "自动", "自動"),
            ["ui.auto.item"] = new Entry("Auto (game language)", "자동 (게임 언어)", "自動（ゲームの言語）", "自动（游戏语言）", "自動（遊戲語言）"),

            ["tab.translate"] = new Entry("Translation", "번역", "翻訳", "翻译", "翻譯"),
            ["tab.chat"] = new Entry("Chat box", "채팅창", "チャット欄", "聊天框", "聊天框"),
            ["tab.engine"] = new Entry("Engine", "번역 엔진", "翻訳エンジン", "翻译引擎", "翻譯引擎"),

            // ---------------- header ----------------
            ["sec.incoming"] = new Entry("Received chat", "받은 채팅", "受信チャット", "收到的消息", "收到的訊息"),
            ["auto"] = new Entry("Translate automatically", "자동 번역", "自動で翻訳", "自动翻译", "自動翻譯"),
            ["target"] = new Entry("Translate into", "번역할 언어", "翻訳先の言語", "翻译成", "翻譯成"),
            ["orig.show"] = new Entry("Original", "원문 표시", "原文の表示", "原文显示", "原文顯示"),
            ["orig.below"] = new Entry("Below", "아래 줄", "下の行", "下一行", "下一行"),
            ["orig.inline"] = new Entry("Same line", "같은 줄", "同じ行", "同一行", "同一行"),
            ["orig.hover"] = new Entry("On hover", "커서 올리기", "カーソルを合わせる", "鼠标悬停", "滑鼠懸停"),
            ["orig.size"] = new Entry("Original size", "원문 크기", "原文のサイズ", "原文大小", "原文大小"),
            ["orig.bright"] = new Entry("Original brightness", "원문 밝기", "原文の明るさ", "原文亮度", "原文亮度"),
            ["orig.spacing"] = new Entry("Line gap", "원문 줄 간격", "行間", "行间距", "行間距"),
            ["orig.hoverhint"] = new Entry("Open the chat and point at a line to see its original.", "채팅을 열고 줄에 커서를 올리면 원문이 보입니다.", "チャットを開いて行にカーソルを合わせると原文が表示されます。", "打开聊天并将鼠标悬停在消息上即可查看原文。", "開啟聊天並將滑鼠移到訊息上即可查看原文。"),
            // ---------------- incoming ----------------
            ["marker"] = new Entry("Add '{0}' marker", "'{0}' 표시 붙이기", "「{0}」マークを付ける", "添加“{0}”标记", "加上「{0}」標記"),
            ["repeat"] = new Entry("Translate repeated syllables (크크, 흑흑) - not ㅋㅋ", "반복 음절도 번역 (크크, 흑흑) - ㅋㅋ 같은 자모는 제외", "繰り返し音節も翻訳（크크、흑흑）- ㅋㅋ などの字母は除く", "翻译重复音节（크크、흑흑）- 不含 ㅋㅋ 等字母", "翻譯重複音節（크크、흑흑）- 不含 ㅋㅋ 等字母"),
            ["playerlang"] = new Entry("Short messages: use the language the player usually writes", "짧은 메시지는 그 플레이어가 쓰던 언어로 번역", "短いメッセージはそのプレイヤーが使っている言語として翻訳", "短消息按该玩家常用的语言翻译", "短訊息按該玩家常用的語言翻譯"),
            ["rich"] = new Entry("Use text size/colour (turn off if tags show up)", "글자 크기·색 사용 (태그가 보이면 끄기)", "文字サイズ・色を使う（タグが表示される場合はオフ）", "使用字号/颜色（若显示标签代码请关闭）", "使用字級/顏色（若顯示標籤代碼請關閉）"),
            ["preview"] = new Entry("Preview", "미리보기", "プレビュー", "预览", "預覽"),
            // ---------------- outgoing ----------------
            ["sec.outgoing"] = new Entry("Your messages", "보내는 채팅", "送信チャット", "发送的消息", "發送的訊息"),
            ["send.translate"] = new Entry("Translate before sending", "번역해서 보내기", "翻訳してから送信", "翻译后发送", "翻譯後發送"),
            ["send.withorig"] = new Entry("Send the original too, e.g. Hi (안녕)", "원문 함께 보내기 (예: Hi (안녕))", "原文も一緒に送信（例: Hi (こんにちは)）", "同时发送原文（例：Hi (你好)）", "同時發送原文（例：Hi (你好)）"),
            ["send.lang"] = new Entry("Send in", "보낼 언어", "送信する言語", "发送语言", "發送語言"),
            ["send.cycle"] = new Entry("Hotkey languages", "단축키 전환 언어", "切り替える言語", "快捷键切换语言", "快捷鍵切換語言"),
            ["send.cycle.hint"] = new Entry("{0} switches through these in order. Click a language to add or remove it.", "{0} 키로 이 언어들을 순서대로 전환합니다. 언어를 눌러 추가하거나 뺄 수 있습니다.", "{0}キーでこれらの言語を順番に切り替えます。言語をクリックして追加・削除できます。", "按 {0} 依次切换这些语言。点击语言即可添加或移除。", "按 {0} 依序切換這些語言。點擊語言即可新增或移除。"),
            ["send.raw"] = new Entry("Messages starting with '{0}' are sent untranslated", "'{0}'로 시작하는 메시지는 번역 없이 보냅니다", "「{0}」で始まるメッセージは翻訳せずに送信します", "以“{0}”开头的消息将不经翻译直接发送", "以「{0}」開頭的訊息將不經翻譯直接發送"),
            // ---------------- chat box ----------------
            ["sec.size"] = new Entry("Size", "크기", "サイズ", "大小", "大小"),
            ["width"] = new Entry("Width", "가로 크기", "横幅", "宽度", "寬度"),
            ["height"] = new Entry("Height", "세로 크기", "高さ", "高度", "高度"),
            ["textsize"] = new Entry("Text size", "글자 크기", "文字サイズ", "字号", "字級"),
            ["reset.size"] = new Entry("Reset size", "크기 초기화", "サイズをリセット", "重置大小", "重設大小"),
            ["sec.scroll"] = new Entry("Scrolling", "스크롤", "スクロール", "滚动", "捲動"),
            ["sec.other"] = new Entry("Other", "기타", "その他", "其他", "其他"),
            ["scroll.wheel"] = new Entry("Scroll with the mouse wheel (while typing)", "마우스 휠로 스크롤 (채팅 입력 중)", "マウスホイールでスクロール（入力中）", "用鼠标滚轮滚动（输入时）", "用滑鼠滾輪捲動（輸入時）"),
            ["scroll.bar"] = new Entry("Show scrollbar", "스크롤바 표시", "スクロールバーを表示", "显示滚动条", "顯示捲軸"),
            ["scroll.bar.na"] = new Entry("Show scrollbar (chat box not found yet)", "스크롤바 표시 (채팅창을 아직 찾지 못함)", "スクロールバーを表示（チャット欄がまだ見つかりません）", "显示滚动条（尚未找到聊天框）", "顯示捲軸（尚未找到聊天框）"),
            ["scroll.auto"] = new Entry("Jump to newest message when chat is closed", "채팅창이 닫혀 있으면 새 메시지로 자동 스크롤", "チャットを閉じている時は最新メッセージへ自動スクロール", "聊天关闭时自动滚动到最新消息", "聊天關閉時自動捲動到最新訊息"),
            ["ime.fix"] = new Entry("Keep the last IME character when pressing Enter (Korean/Japanese/Chinese)", "Enter 시 마지막 글자 누락 방지 (한글·일본어·중국어 입력)", "Enter時に最後の文字が消える問題を修正（IME入力）", "修复按 Enter 时最后一个字丢失（输入法）", "修正按 Enter 時最後一個字遺失（輸入法）"),
            ["scroll.speed"] = new Entry("Scroll speed", "스크롤 속도", "スクロール速度", "滚动速度", "捲動速度"),
            ["history"] = new Entry("Messages kept", "보관할 메시지", "保存するメッセージ数", "保留消息数", "保留訊息數"),
            ["count"] = new Entry("{0}", "{0}개", "{0}件", "{0}条", "{0}則"),
            // ---------------- engine ----------------
            ["engine"] = new Entry("Engine", "번역 엔진", "翻訳エンジン", "翻译引擎", "翻譯引擎"),
            ["engine.google"] = new Entry("Google (free)", "Google (무료)", "Google（無料）", "Google（免费）", "Google（免費）"),
            ["engine.deepl"] = new Entry("DeepL", "DeepL", "DeepL", "DeepL", "DeepL"),
            ["engine.gcloud"] = new Entry("Google API", "Google API", "Google API", "Google API", "Google API"),
            ["engine.google.desc"] = new Entry(
                "Unofficial free web endpoint, no key. May be rate-limited or stop working.",
                "비공식 무료 웹 엔드포인트, 키 불필요. 요청이 많으면 막히거나 갑자기 동작하지 않을 수 있음.",
                "非公式の無料Webエンドポイント。キー不要。制限されたり、使えなくなる場合があります。",
                "非官方免费网页接口，无需密钥。可能被限制或突然失效。",
                "非官方免費網頁介面，無需金鑰。可能被限制或突然失效。"),
            ["engine.gcloud.desc"] = new Entry(
                "Official Google Cloud Translation API. Key from console.cloud.google.com (enable the Cloud Translation API). Paid per character after the free monthly quota.",
                "공식 Google Cloud Translation API. console.cloud.google.com에서 Cloud Translation API를 사용 설정하고 API 키를 발급. 매월 무료 한도를 넘으면 글자 수만큼 과금.",
                "公式のGoogle Cloud Translation API。console.cloud.google.comでCloud Translation APIを有効にしてAPIキーを発行。毎月の無料枠を超えると文字数に応じて課金。",
                "官方 Google Cloud Translation API。在 console.cloud.google.com 启用 Cloud Translation API 并创建 API 密钥。超出每月免费额度后按字符计费。",
                "官方 Google Cloud Translation API。在 console.cloud.google.com 啟用 Cloud Translation API 並建立 API 金鑰。超出每月免費額度後按字元計費。"),
            ["engine.deepl.desc"] = new Entry(
                "DeepL API key from deepl.com (free plan keys end in ':fx').",
                "deepl.com에서 받은 API 키 (무료 플랜 키는 ':fx'로 끝남).",
                "deepl.com で取得したAPIキー（無料プランのキーは「:fx」で終わります）。",
                "在 deepl.com 获取的 API 密钥（免费版密钥以“:fx”结尾）。",
                "在 deepl.com 取得的 API 金鑰（免費版金鑰以「:fx」結尾）。"),
            ["deepl.context"] = new Entry("Send recent chat as context (better short replies, not billed)", "최근 대화를 맥락으로 함께 보내기 (짧은 답 번역 개선, 과금 없음)", "最近の会話を文脈として送る（短い返事の翻訳が向上、課金なし）", "发送最近的聊天作为上下文（改善短回复翻译，不计费）", "傳送最近的聊天作為上下文（改善短回覆翻譯，不計費）"),
            ["deepl.tone"] = new Entry("Speech", "말투", "口調", "语气", "語氣"),
            ["tone.default"] = new Entry("Default", "기본", "標準", "默认", "預設"),
            ["tone.casual"] = new Entry("Casual", "반말", "くだけた", "随意", "隨意"),
            ["tone.formal"] = new Entry("Polite", "존댓말", "丁寧", "礼貌", "禮貌"),
            ["deepl.tone.note"] = new Entry("Only for languages that have it (Japanese, German, French, Spanish, Russian ...).", "말투 구분이 있는 언어에만 적용됩니다 (일본어, 독일어, 프랑스어, 스페인어, 러시아어 등).", "口調の区別がある言語にのみ適用されます（日本語、ドイツ語、フランス語、スペイン語、ロシア語など）。", "仅适用于区分语气的语言（日语、德语、法语、西班牙语、俄语等）。", "僅適用於區分語氣的語言（日語、德語、法語、西班牙語、俄語等）。"),
            ["apikey"] = new Entry("API key", "API 키", "APIキー", "API 密钥", "API 金鑰"),
            ["key.none"] = new Entry("(not set)", "(없음)", "（未設定）", "（未设置）", "（未設定）"),
            ["key.set"] = new Entry("Set", "설정됨", "設定済み", "已设置", "已設定"),
            ["key.paste"] = new Entry("Paste", "붙여넣기", "貼り付け", "粘贴", "貼上"),
            ["key.edit"] = new Entry("Type", "직접 입력", "直接入力", "手动输入", "手動輸入"),
            ["key.done"] = new Entry("Done", "완료", "完了", "完成", "完成"),
            ["key.clear"] = new Entry("Clear", "지우기", "消去", "清除", "清除"),
            ["key.typing"] = new Entry("Keys you type also reach the game. Pasting is easier.", "입력하는 키가 게임에도 전달됩니다. 붙여넣기를 권장합니다.", "入力したキーはゲームにも伝わります。貼り付けがおすすめです。", "输入的按键也会传给游戏，建议直接粘贴。", "輸入的按鍵也會傳給遊戲，建議直接貼上。"),
            ["key.plain"] = new Entry("Encryption is not available here (e.g. Linux/Proton), so this key is stored in plain text in UserData/SleddingChatTranslator.cfg.", "이 환경(예: 리눅스/Proton)에서는 암호화할 수 없어 키를 UserData/SleddingChatTranslator.cfg에 평문으로 저장했습니다.", "この環境（Linux/Protonなど）では暗号化できないため、キーを UserData/SleddingChatTranslator.cfg に平文で保存しました。", "此环境（如 Linux/Proton）无法加密，密钥以明文保存在 UserData/SleddingChatTranslator.cfg 中。", "此環境（如 Linux/Proton）無法加密，金鑰以明文儲存在 UserData/SleddingChatTranslator.cfg 中。"),
            ["key.stored"] = new Entry("Stored encrypted for this Windows account (DPAPI). The key is never shown here.", "이 Windows 계정 전용으로 암호화해 저장합니다(DPAPI). 키는 화면에 표시되지 않습니다.", "このWindowsアカウント専用に暗号化して保存します（DPAPI）。キーは表示されません。", "已针对此 Windows 账户加密保存（DPAPI），不会在此显示。", "已針對此 Windows 帳戶加密儲存（DPAPI），不會在此顯示。"),
            ["fallback"] = new Entry("Use Google if this engine fails", "실패하면 Google로 대체", "失敗したらGoogleで代替", "失败时改用 Google", "失敗時改用 Google"),
            ["test"] = new Entry("Test", "테스트", "テスト", "测试", "測試"),
            ["test.running"] = new Entry("Testing...", "테스트 중...", "テスト中...", "测试中...", "測試中..."),
            ["test.fail"] = new Entry("Failed: ", "실패: ", "失敗: ", "失败：", "失敗："),
            ["test.ok"] = new Entry("OK ({0}): ", "성공 ({0}): ", "成功（{0}）: ", "成功（{0}）：", "成功（{0}）："),
            ["lasterror"] = new Entry("Last error: ", "최근 오류: ", "直近のエラー: ", "最近的错误：", "最近的錯誤："),
            // ---------------- hotkeys ----------------
            ["hk.settings"] = new Entry("Settings", "설정", "設定", "设置", "設定"),
            ["hk.outgoing"] = new Entry("Your messages", "보내는 채팅", "送信チャット", "发送的消息", "發送的訊息"),
            ["hk.incoming"] = new Entry("Received chat", "받은 채팅", "受信チャット", "收到的消息", "收到的訊息"),
            ["hk.cycle"] = new Entry("Send language", "보낼 언어", "送信言語", "发送语言", "發送語言"),
            // ---------------- notices ----------------
            ["n.out.on"] = new Entry("[Chat Translator] Your messages → {0}", "[번역] 보내는 채팅 번역 켜짐 → {0}", "[翻訳] 送信チャットの翻訳 オン → {0}", "[翻译] 发送消息翻译已开启 → {0}", "[翻譯] 發送訊息翻譯已開啟 → {0}"),
            ["n.out.off"] = new Entry("[Chat Translator] Your messages: off", "[번역] 보내는 채팅 번역 꺼짐", "[翻訳] 送信チャットの翻訳 オフ", "[翻译] 发送消息翻译已关闭", "[翻譯] 發送訊息翻譯已關閉"),
            ["n.in.on"] = new Entry("[Chat Translator] Received chat → {0}", "[번역] 받은 채팅 번역 켜짐 → {0}", "[翻訳] 受信チャットの翻訳 オン → {0}", "[翻译] 收到消息翻译已开启 → {0}", "[翻譯] 收到訊息翻譯已開啟 → {0}"),
            ["n.in.off"] = new Entry("[Chat Translator] Received chat: off", "[번역] 받은 채팅 번역 꺼짐", "[翻訳] 受信チャットの翻訳 オフ", "[翻译] 收到消息翻译已关闭", "[翻譯] 收到訊息翻譯已關閉"),
            ["n.cycle"] = new Entry("[Chat Translator] Send language: {0}", "[번역] 보내는 채팅 언어: {0}", "[翻訳] 送信言語: {0}", "[翻译] 发送语言：{0}", "[翻譯] 發送語言：{0}"),
            ["n.cycle.off"] = new Entry(" (off, press {0} to enable)", " (꺼져 있음, {0}로 켜기)", "（オフ、{0}でオン）", "（已关闭，按 {0} 开启）", "（已關閉，按 {0} 開啟）"),
            ["n.welcome"] = new Entry("[Chat Translator] Auto-translation is on. Settings: {0}", "[번역] 자동 번역 모드를 사용 중입니다. 설정: {0}", "[翻訳] 自動翻訳モードを使用中です。設定: {0}", "[翻译] 正在使用自动翻译模式。设置：{0}", "[翻譯] 正在使用自動翻譯模式。設定：{0}"),

            ["welcome"] = new Entry("Show a welcome notice when joining", "입장 시 안내 메시지 표시", "入室時に案内メッセージを表示", "进入时显示提示消息", "進入時顯示提示訊息"),

        };
    }
}
