using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace SleddingChatTranslator;

// A settings window drawn with IMGUI (works in the IL2CPP build with no uGUI/TextMeshPro
// dependencies). It can be dragged by its title bar.
internal sealed class SettingsWindow
{
    public bool Visible;
    private bool _dragging;
    private Vector2 _dragOffset;
    private Rect _rect = new(0, 0, W, 900);
    private int _tab;
    // At most one dropdown is open, and it is drawn last (on top) and saves its own click
    // first (below), so it always gets the click and can never lose the window underneath.
    private Setting<string>? _dropTarget;
    /// <summary>
    /// _dropItems, _dropAnchor and _dropRect only mean something while _dropTarget is set.
    /// </summary>
    private (string value, string display)[] _dropItems;
    private Rect _dropAnchor;
    private Rect _dropRect;

    // API-key entry
    private Setting<string>? _editingKey;    // entry currently being typed, or null
    private string? _keyBuffer;              // what the user has typed so far
    private Task<TranslationResult>? _test;
    private string? _testStatus;

    private GUIStyle? _footer;
    private GUIStyle? _title, _header, _label, _small, _value, _button, _toggle, _item, _itemSel, _tabOn, _field, _fieldHidden, _status;
    private GUIStyle? _preview;
    private GUIStyle? _previewTip;
    private bool _stylesFailed;
    private bool _placed;

    // Every IMGUI call goes through the UI scale: GUI.matrix scales all coordinates drawn
    // inside DrawScaled.
    private const string TestSentence = "Nice jump! Race you to the bottom of the hill?";
    private const float W = 620;
    private const float Pad = 20;
    private const float RowH = 36;
    private const float LabelW = 190;
    private const float ValueW = 90;
    private const float Gap = 6;       // horizontal space between two buttons
    private const float DropItemH = 32;

    // Language pickers (incoming and outgoing): each language with its code.
    private static readonly (string value, string display)[] LanguageItems = Langs.All.Select(l => (l.Code, l.Name + "  (" + l.Code + ")")).ToArray();
    /// <summary>
    /// Rebuilt on each open so the "auto" entry is worded in the current UI language.
    /// </summary>
    private static (string value, string display)[] UiLanguageChoices()
    {
        // "auto" first, then every UI language.
        return new[] { ("auto", Localizer.Translate("ui.auto.item")) }.Concat(Localizer.UiLanguages.Select(l => (l.Code, l.Label))).ToArray();
    }

    /// <summary>
    /// Values are percent strings, matching the text ScaleText reads and writes.
    /// </summary>
    private static readonly (string value, string display)[] ScaleItems = new[] { 75, 90, 100, 110, 125, 150, 175, 200 }
        .Select(p => (p.ToString(), p + "%")).ToArray();
    /// <summary>
    /// True only while the window is shown and an API-key edit box is open.
    /// </summary>
    public bool TextFieldFocused => Visible && _editingKey != null;

    public void Toggle()
    {
        // Closing or opening the window discards an open list and any typed but unsaved key.
        Visible = !Visible;
        _dropTarget = null;
        _editingKey = null;
        _keyBuffer = null;
    }

    // Held in a field so the setting isn't created again every frame.
    private static Setting<string>? _scaleText;
    /// <summary>
    /// _dropTarget and the "open" checks compare settings by reference, so a new instance each
    /// frame would never match the open picker. Input that isn't a whole number is dropped and
    /// leaves UiScale unchanged.
    /// </summary>
    private static Setting<string> ScaleText => _scaleText ??= new Setting<string>(
        "UiScalePercent", () => Mod.UiScale.Value.ToString(),
        v => { if (int.TryParse(v, out var p)) Mod.UiScale.Value = p; });

    // Current scale as a factor (1.0 = 100%). Clamped to 50-250%, so a misedited config
    // value can't blow the window up.
    private static float Scale => Mathf.Clamp(Mod.UiScale.Value, 50, 250) / 100f;
    // Width/height of the screen in UI units: the window is kept inside this, not the raw
    // resolution, so it can't be dragged (or grow) off-screen at a higher scale.
    private static float ScreenW => Screen.width / Scale;
    private static float ScreenH => Screen.height / Scale;

    public void Draw()
    {
        if (!Visible) return;

        var previousMatrix = GUI.matrix;
        // The previous matrix is restored in finally, so an exception while drawing can't leave
        // the scale on later IMGUI drawing.
        GUI.matrix = Matrix4x4.Scale(new Vector3(Scale, Scale, 1));
        try { DrawScaled(); }
        finally { GUI.matrix = previousMatrix; }
    }

    private void DrawScaled()
    {
        EnsureStyles();

        // Opens in the upper part of the game screen; only set the first time, so a
        // position the player dragged it to is kept across re-opens.
        if (!_placed)
        {
            // For example, at 1920 px and 100%: min(960, 1920 - 620) = 960. At 200%, ScreenW is
            // 960: min(480, 340) = 340.
            _rect.x = Mathf.Min(ScreenW * 0.5f, Mathf.Max(0, ScreenW - _rect.width));
            _rect.y = ScreenH / 8f;
            _placed = true;
        }

        // These clamps run every frame, so a screen resize or scale change pulls the window back
        // on screen. Max(0, …) keeps the range valid when the window is wider than the screen.
        // Keeping y at most ScreenH - 60 leaves the title bar reachable.
        _rect.x = Mathf.Clamp(_rect.x, 0, Mathf.Max(0, ScreenW - _rect.width));
        _rect.y = Mathf.Clamp(_rect.y, 0, Mathf.Max(0, ScreenH - 60));

        var e = Event.current;
        // The open picker is drawn at the end, on top of everything, so a click that lands
        // on it must be saved and used there instead of being mistaken for a click at
        // whatever control is underneath.
        bool overDrop = _dropTarget != null && e != null && IsMouseEvent(e.type) && _dropRect.Contains(e.mousePosition);
        var saved = EventType.Ignore;
        // Hiding the event as Ignore keeps every control drawn by HandleDrag and DrawMain from
        // reacting to a click that lands on the open list. The real type is put back before
        // DrawDropdown, so only the list sees it.
        if (overDrop) { saved = e.type; e.type = EventType.Ignore; }

        HandleDrag();
        DrawMain();

        if (overDrop) e.type = saved;
        if (_dropTarget != null) DrawDropdown();
    }

    private void DrawMain()
    {
        Panel(_rect);

        float x = _rect.x + Pad;
        float y = _rect.y + 14;
        float innerW = _rect.width - 40;   // 40 = padding on both sides

        // Title row: title, version, UI-scale and UI-language pickers, close button. Each
        // fits its own rect and the title gets the space left over, so nothing overlaps.
        float right = _rect.xMax - Pad;
        float closeX = right - 34;
        float langX = closeX - 8 - LabelW;                   // language picker, left of the close button
        float scaleX = langX - Gap - 84;                     // scale picker, left of the language picker
        float titleW = scaleX - x - 4;                       // title gets whatever is left
        Label(new Rect(x, y, titleW, 34), Localizer.Translate("title"), _title);
        // Without styles, 200 is used as the title width to place the version label.
        float titleWidth = _title != null ? _title.CalcSize(new GUIContent(Localizer.Translate("title"))).x : 200;
        Label(new Rect(x + titleWidth + 10, y + 8, ValueW, 24), "v" + Mod.Version, _small);
        var scaleCell = new Rect(scaleX, y + 2, 84, 30);
        bool scaleOpen = _dropTarget == ScaleText;
        if (Button(scaleCell, Mod.UiScale.Value + "%" + (scaleOpen ? " ▲" : " ▼")))
        {
            if (scaleOpen) _dropTarget = null;
            else { _dropTarget = ScaleText; _dropItems = ScaleItems; }
        }
        if (_dropTarget == ScaleText) _dropAnchor = scaleCell;

        var langCell = new Rect(langX, y + 2, LabelW, 30);
        // When the current UI language isn't in the list, the label shows "English".
        int langIndex = Array.FindIndex(Localizer.UiLanguages, l => l.Code == Localizer.Lang);
        string langName = langIndex >= 0 ? Localizer.UiLanguages[langIndex].Label : "English";
        string langLabel = "UI: " + (Localizer.IsAuto ? Localizer.Translate("ui.auto") + " (" + langName + ")" : langName);
        bool langOpen = _dropTarget == Mod.UiLanguage;
        if (Button(langCell, langLabel + (langOpen ? "  ▲" : "  ▼")))
        {
            if (langOpen) _dropTarget = null;
            else { _dropTarget = Mod.UiLanguage; _dropItems = UiLanguageChoices(); }
        }
        if (_dropTarget == Mod.UiLanguage) _dropAnchor = langCell;
        if (Button(new Rect(closeX, y + 2, 34, 30), "X")) Toggle();

        y += 44;

        string[] tabs = { Localizer.Translate("tab.translate"), Localizer.Translate("tab.chat"), Localizer.Translate("tab.engine") };
        float tabW = innerW / tabs.Length;
        for (int i = 0; i < tabs.Length; i++)
            if (Button(new Rect(x + tabW * i, y, tabW - 4, RowH), tabs[i], _tab == i ? _tabOn : _button)) { _tab = i; _dropTarget = null; _editingKey = null; }
        y += 48;

        switch (_tab)
        {
            case 0: DrawTranslateTab(x, ref y, innerW); break;
            case 1: DrawChatTab(x, ref y, innerW); break;
            default: DrawEngineTab(x, ref y, innerW); break;
        }

        y += 8;
        string footer = HotkeyFooter();
        // Height comes from the *actual* font via the style's own wrap measurement - no
        // character-width estimate.
        float footerH = 28;
        if (_footer != null)
        {
            // If measuring throws, the footer keeps 28 units. A measured height is never below 24.
            try { footerH = Mathf.Max(24, _footer.CalcHeight(new GUIContent(footer), innerW)); }
            catch { }
        }
        Label(new Rect(x, y, innerW, footerH), footer, _footer ?? _small);
        y += footerH;

        // The height is recomputed from the layout cursor every frame. The 900 it starts with is
        // only a placeholder until the first draw.
        _rect.height = (y - _rect.y) + 10;
    }

    private void DrawTranslateTab(float x, ref float y, float w)
    {
        Section(ref y, x, w, Localizer.Translate("sec.incoming"));
        Mod.IncomingEnabled.Value = Toggle(x, ref y, w, Mod.IncomingEnabled.Value, Localizer.Translate("auto"));
        Picker(x, ref y, w, Localizer.Translate("target"), Mod.IncomingLanguage, LanguageItems, compact: true);
        {   // appearance: three mutually exclusive modes
            Label(new Rect(x, y, LabelW, RowH), Localizer.Translate("orig.show"), _label);
            var modes = new[] { OriginalDisplay.Below, OriginalDisplay.Inline, OriginalDisplay.Hover };
            string[] modeNames = { Localizer.Translate("orig.below"), Localizer.Translate("orig.inline"), Localizer.Translate("orig.hover") };
            float bw = (w - LabelW) / 3;
            for (int m = 0; m < 3; m++)
            {
                bool on = Mod.OriginalMode.Value == modes[m];
                if (Button(new Rect(x + LabelW + bw * m, y + 2, bw - Gap, DropItemH), modeNames[m], on ? _tabOn : _button))
                    Mod.OriginalMode.Value = modes[m];
            }
            y += RowH;
            if (Mod.OriginalMode.Value == OriginalDisplay.Hover)
            {
                Label(new Rect(x, y, w, 26), Localizer.Translate("orig.hoverhint"), _small);
                y += 30;
            }
            else
            {
                // Size and spacing are hidden in hover mode, and spacing is shown only for Below,
                // matching the preview.
                Mod.OriginalSize.Value = Step(Slider(x, ref y, w, Localizer.Translate("orig.size"), Mod.OriginalSize.Value, 40, 100,
                    Mod.OriginalSize.Value + "%"), 5);
                if (Mod.OriginalMode.Value == OriginalDisplay.Below)
                    Mod.OriginalLineSpacing.Value = Step(Slider(x, ref y, w, Localizer.Translate("orig.spacing"), Mod.OriginalLineSpacing.Value, 40, 100,
                        Mod.OriginalLineSpacing.Value + "%"), 5);
            }
            // Rounded to two decimals so the stored value doesn't carry slider noise. The shown
            // percentage is rounded on its own.
            Mod.OriginalBrightness.Value = (float)Math.Round(Slider(x, ref y, w, Localizer.Translate("orig.bright"), Mod.OriginalBrightness.Value, 0.2f, 1f,
                Mathf.RoundToInt(Mod.OriginalBrightness.Value * 100) + "%"), 2);
        }
        Mod.ShowMarker.Value = Toggle(x, ref y, w, Mod.ShowMarker.Value, Localizer.Translate("marker", Localizer.Marker));
        Mod.UseRichText.Value = Toggle(x, ref y, w, Mod.UseRichText.Value, Localizer.Translate("rich"));
        {   // Shows what the settings above will render, so no restart is needed to see
            // the effect. Drawn from the live values every frame.
            DrawPreview(x, ref y, w);
        }
        Mod.RememberPlayerLanguage.Value = Toggle(x, ref y, w, Mod.RememberPlayerLanguage.Value, Localizer.Translate("playerlang"));
        Mod.TranslateRepeatedSyllables.Value = Toggle(x, ref y, w, Mod.TranslateRepeatedSyllables.Value, Localizer.Translate("repeat"));

        y += 10;
        Section(ref y, x, w, Localizer.Translate("sec.outgoing"));
        Mod.OutgoingEnabled.Value = Toggle(x, ref y, w, Mod.OutgoingEnabled.Value, Localizer.Translate("send.translate"));
        Mod.OutgoingWithOriginal.Value = Toggle(x, ref y, w, Mod.OutgoingWithOriginal.Value, Localizer.Translate("send.withorig"));
        Picker(x, ref y, w, Localizer.Translate("send.lang"), Mod.OutgoingLanguage, LanguageItems, compact: true);
        CyclePicker(x, ref y, w);
        Label(new Rect(x, y, w, 26), Localizer.Translate("send.raw", Mod.RawPrefix.Value), _small);
        y += 30;
    }

    private void CyclePicker(float x, ref float y, float w)
    {
        Label(new Rect(x, y, LabelW, RowH), Localizer.Translate("send.cycle"), _label);
        var cell = new Rect(x + LabelW, y + 2, w - LabelW, DropItemH);
        bool open = _dropTarget == Mod.OutgoingLanguageCycle;
        string summary = string.Join(" → ", CycleList());
        if (Button(cell, summary + (open ? "   ▲" : "   ▼")))
        {
            if (open) _dropTarget = null;
            else { _dropTarget = Mod.OutgoingLanguageCycle; _dropItems = LanguageItems; }
        }
        if (_dropTarget == Mod.OutgoingLanguageCycle) _dropAnchor = cell;   // recorded here; the list is drawn last, on top
        y += RowH;
        Label(new Rect(x, y, w, 26), Localizer.Translate("send.cycle.hint", Mod.CycleOutgoingKey.Value), _small);
        y += 28;
    }

    // "auto,en,ko" -> [auto, en, ko] — the outgoing languages to cycle through, in list order.
    internal static List<string> CycleList() => Mod.OutgoingLanguageCycle.Value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();

    private void DrawChatTab(float x, ref float y, float w)
    {
        Section(ref y, x, w, Localizer.Translate("sec.size"));
        Mod.ChatWidthPercent.Value = Step(Slider(x, ref y, w, Localizer.Translate("width"), Mod.ChatWidthPercent.Value, 50, 250, Mod.ChatWidthPercent.Value + "%"), 5);
        Mod.ChatHeightPercent.Value = Step(Slider(x, ref y, w, Localizer.Translate("height"), Mod.ChatHeightPercent.Value, 50, 400, Mod.ChatHeightPercent.Value + "%"), 5);
        Mod.ChatTextPercent.Value = Step(Slider(x, ref y, w, Localizer.Translate("textsize"), Mod.ChatTextPercent.Value, 50, 200, Mod.ChatTextPercent.Value + "%"), 5);
        if (Button(new Rect(x, y + 4, 200, DropItemH), Localizer.Translate("reset.size")))
        {
            Mod.ChatWidthPercent.Value = Mod.ChatHeightPercent.Value = Mod.ChatTextPercent.Value = 100;
        }
        y += 48;

        Section(ref y, x, w, Localizer.Translate("sec.scroll"));
        Mod.ScrollEnabled.Value = Toggle(x, ref y, w, Mod.ScrollEnabled.Value, Localizer.Translate("scroll.wheel"));
        Mod.ShowScrollbar.Value = Toggle(x, ref y, w, Mod.ShowScrollbar.Value, ChatBoxTweaks.HasScrollbarParts ? Localizer.Translate("scroll.bar") : Localizer.Translate("scroll.bar.na"));
        Mod.AutoScrollToBottom.Value = Toggle(x, ref y, w, Mod.AutoScrollToBottom.Value, Localizer.Translate("scroll.auto"));
        Mod.ScrollSpeed.Value = (float)Math.Round(Slider(x, ref y, w, Localizer.Translate("scroll.speed"), Mod.ScrollSpeed.Value, 0.25f, 4f, Mod.ScrollSpeed.Value.ToString("0.##") + "x"), 2);
        Mod.HistoryLines.Value = Step(Slider(x, ref y, w, Localizer.Translate("history"), Mod.HistoryLines.Value, 50, 1000, Localizer.Translate("count", Mod.HistoryLines.Value)), 50);

        y += 12;
        Section(ref y, x, w, Localizer.Translate("sec.other"));
        Mod.ImeFixEnabled.Value = Toggle(x, ref y, w, Mod.ImeFixEnabled.Value, Localizer.Translate("ime.fix"));
        Mod.WelcomeMessage.Value = Toggle(x, ref y, w, Mod.WelcomeMessage.Value, Localizer.Translate("welcome"));
    }

    private void DrawEngineTab(float x, ref float y, float w)
    {
        Label(new Rect(x, y, LabelW, RowH), Localizer.Translate("engine"), _label);
        y += RowH;
        var engines = new[] { TranslationEngine.Google, TranslationEngine.GoogleCloud, TranslationEngine.DeepL };
        string[] engineNames = { Localizer.Translate("engine.google"), Localizer.Translate("engine.gcloud"), Localizer.Translate("engine.deepl") };
        float ew = w / engines.Length;
        for (int i = 0; i < engines.Length; i++)
        {
            bool on = Mod.Engine.Value == engines[i];
            if (Button(new Rect(x + ew * i, y + 2, ew - Gap, DropItemH), engineNames[i], on ? _tabOn : _button))
            {
                Mod.Engine.Value = engines[i];
                // The cache is cleared whenever the engine, the DeepL tone or a key changes, so
                // answers cached under the old settings aren't shown again.
                _editingKey = null;   // don't leave a paste/edit open for the engine it is no longer for
                _testStatus = null;
                TranslationService.ClearCache();
            }
        }
        y += RowH + 4;

        switch (Mod.Engine.Value)
        {
            case TranslationEngine.DeepL:
                Note(x, ref y, w, Localizer.Translate("engine.deepl.desc"));
                KeyField(x, ref y, w, Mod.DeepLKey);
                DeepLOptions(x, ref y, w);
                break;
            case TranslationEngine.GoogleCloud:
                Note(x, ref y, w, Localizer.Translate("engine.gcloud.desc"));
                KeyField(x, ref y, w, Mod.GoogleCloudKey);
                break;
            default:
                Note(x, ref y, w, Localizer.Translate("engine.google.desc"));
                break;
        }
        // The fallback option is shown only for engines that can fall back to Google.
        if (Mod.Engine.Value != TranslationEngine.Google)
            Mod.FallbackToGoogle.Value = Toggle(x, ref y, w, Mod.FallbackToGoogle.Value, Localizer.Translate("fallback"));

        y += 6;
        bool testing = _test != null && !_test.IsCompleted;
        // The button is still drawn while a test runs, but a press is ignored until that test has
        // completed.
        if (Button(new Rect(x, y, 160, 34), testing ? Localizer.Translate("test.running") : Localizer.Translate("test")) && !testing)
        {
            TranslationService.ClearCache();
            // The test translates into the incoming language, like a received chat line.
            _test = TranslationService.TranslateAsync(TestSentence, Mod.IncomingLanguage.Value);
            _testStatus = null;
        }
        // Result is read only once the task has completed, so the draw never waits on it. Clearing
        // _test makes this happen once per test.
        if (_test != null && _test.IsCompleted)
        {
            var r = _test.Result;
            _testStatus = r.Ok
                ? Localizer.Translate("test.ok", r.Engine) + r.Text
                : Localizer.Translate("test.fail") + (r.Error ?? TranslationService.LastError);
            _test = null;
        }
        y += 38;
        // A test result takes precedence over the service's last error.
        if (!string.IsNullOrEmpty(_testStatus))
        {
            // A few wrapped lines, so the test phrase round-trip isn't clipped to one line.
            Label(new Rect(x, y, w, 46), _testStatus, _small);
            y += 50;
        }
        else if (!string.IsNullOrEmpty(TranslationService.LastError))
        {
            Label(new Rect(x, y, w, 46), Localizer.Translate("lasterror") + TranslationService.LastError, _small);
            y += 50;
        }
    }

    // DeepL's request options: the optional context and the wording's formality.
    private void DeepLOptions(float x, ref float y, float w)
    {
        Mod.DeepLContext.Value = Toggle(x, ref y, w, Mod.DeepLContext.Value, Localizer.Translate("deepl.context"));
        Label(new Rect(x, y, LabelW, RowH), Localizer.Translate("deepl.tone"), _label);
        var tones = new[] { DeepLTone.Default, DeepLTone.Casual, DeepLTone.Formal };
        string[] toneNames = { Localizer.Translate("tone.default"), Localizer.Translate("tone.casual"), Localizer.Translate("tone.formal") };
        float tw = (w - LabelW) / tones.Length;
        for (int i = 0; i < tones.Length; i++)
        {
            bool on = Mod.DeepLFormality.Value == tones[i];
            // Clicking the tone that is already active does nothing, so it doesn't empty the
            // cache.
            if (Button(new Rect(x + LabelW + tw * i, y + 2, tw - Gap, DropItemH), toneNames[i], on ? _tabOn : _button) && !on)
            {
                Mod.DeepLFormality.Value = tones[i];
                TranslationService.ClearCache();
            }
        }
        y += RowH;
        Note(x, ref y, w, Localizer.Translate("deepl.tone.note"));
    }

    // The key is never displayed and is only ever written whole. Editing shows a bare box
    // with dots for the typed length (at most 40); 'Paste' reads the clipboard itself.
    private void KeyField(float x, ref float y, float w, Setting<string> entry)
    {
        Label(new Rect(x, y, LabelW, RowH), Localizer.Translate("apikey"), _label);
        float bx = x + LabelW, bw = w - LabelW;
        if (_editingKey == entry)
        {
            var box = new Rect(bx, y + 2, bw - ValueW, DropItemH);
            // The text field is drawn before the dots label, so it takes keyboard and mouse input
            // while the label only covers it.
            _keyBuffer = _fieldHidden != null ? GUI.TextField(box, _keyBuffer ?? "", _fieldHidden) : GUI.TextField(box, _keyBuffer ?? "");
            Label(new Rect(box.x + 8, box.y, box.width - 16, box.height), new string('•', Math.Min((_keyBuffer ?? "").Length, 40)), _value);
            if (Button(new Rect(bx + bw - 84, y + 2, 84, DropItemH), Localizer.Translate("key.done")))
            {
                // Pressing Done with a blank buffer closes the editor and keeps the stored key
                // unchanged.
                if (!string.IsNullOrWhiteSpace(_keyBuffer))
                {
                    ApiKeys.Set(entry, _keyBuffer);
                    TranslationService.ClearCache();
                }
                _keyBuffer = null;
                _editingKey = null;
            }
            y += RowH;
            Note(x, ref y, w, Localizer.Translate("key.typing"));
            return;
        }
        // The width bw - 300 leaves room for the 294 units of buttons plus a small gap.
        Label(new Rect(bx, y, bw - 300f, RowH), ApiKeys.IsSet(entry) ? Localizer.Translate("key.set") : Localizer.Translate("key.none"), _status);
        // buttons right-aligned in the row
        float bx0 = bx + bw - 294;
        if (Button(new Rect(bx0, y + 2, 110, DropItemH), Localizer.Translate("key.paste")))
        {
            string clip = Clipboard.GetText();
            // A blank or whitespace clipboard leaves the stored key as it is.
            if (!string.IsNullOrWhiteSpace(clip)) { ApiKeys.Set(entry, clip); TranslationService.ClearCache(); }
        }
        if (Button(new Rect(bx0 + 114, y + 2, 100, DropItemH), Localizer.Translate("key.edit"))) { _editingKey = entry; _keyBuffer = ""; }
        // Clear writes the setting directly rather than through ApiKeys.Set.
        if (Button(new Rect(bx0 + 218, y + 2, 76, DropItemH), Localizer.Translate("key.clear"))) entry.Value = "";
        y += RowH;
        Note(x, ref y, w, ApiKeys.IsPlain(entry) ? Localizer.Translate("key.plain") : Localizer.Translate("key.stored"));
    }

    private void Picker(float x, ref float y, float w, string label, Setting<string> entry, (string value, string display)[] items, bool compact)
    {
        Label(new Rect(x, y, LabelW, RowH), label, _label);
        // idx is -1 when the stored value isn't in the list. The comparison ignores case, so "EN"
        // matches "en".
        int idx = Array.FindIndex(items, l => string.Equals(l.value, entry.Value, StringComparison.OrdinalIgnoreCase));
        float sx = x + LabelW;
        float arrow = compact ? 40f : 0;
        // Both a value not in the list (-1) and the first item wrap to the last item.
        if (compact && Button(new Rect(sx, y + 2, arrow, DropItemH), "◀")) entry.Value = items[idx <= 0 ? items.Length - 1 : idx - 1].value;
        float lx = sx + (compact ? arrow + 6 : 0);
        // In compact mode the width loses both arrows and their gaps: 2 × (40 + 6) = 92.
        var sel = new Rect(lx, y + 2, w - LabelW - (compact ? (arrow + 6) * 2 : 0), DropItemH);
        // A value not in the list is shown raw, not replaced.
        string current = idx >= 0 ? items[idx].display : entry.Value;
        bool open = _dropTarget == entry;
        if (Button(sel, current + (open ? "   ▲" : "   ▼")))
        {
            if (open) _dropTarget = null;
            else { _dropTarget = entry; _dropItems = items; }
        }
        if (_dropTarget == entry) _dropAnchor = sel;  // recorded in the main pass; the list is drawn last, on top
        // From a value not in the list, (-1 + 1) % n goes to the first item.
        if (compact && Button(new Rect(x + w - arrow, y + 2, arrow, DropItemH), "▶")) entry.Value = items[(idx + 1) % items.Length].value;
        y += RowH;
    }

    // The list of choices of the open picker: up to two columns, so a long language list
    // stays on screen instead of running off the bottom of the page. Drawn last in
    // DrawScaled, on top of everything, below (or above) the picker whose rect was recorded
    // into _dropAnchor while it was drawn.
    private void DrawDropdown()
    {
        var items = _dropItems;
        int cols = items.Length > 8 ? 2 : 1;   // two columns once the list is long enough to need it
        int rows = Mathf.CeilToInt(items.Length / (float)cols);
        // Each column is at least LabelW wide, even under a narrow picker such as the 84-unit
        // scale button.
        float colW = Mathf.Max(_dropAnchor.width / cols, LabelW);
        float w = colW * cols + 12;
        float h = rows * DropItemH + 12;
        // Centered under the picker, clamped so it stays fully on screen.
        float x = Mathf.Clamp(_dropAnchor.x + _dropAnchor.width / 2 - w / 2, 0, ScreenW - w);
        float y = _dropAnchor.yMax + 2;
        // If there is room neither below nor above, y is held at 0 and the list overlaps the
        // picker.
        if (y + h > ScreenH) y = Mathf.Max(0, _dropAnchor.y - h - 2);   // flip up when it would run off the bottom
        _dropRect = new Rect(x, y, w, h);
        Panel(_dropRect);
        Panel(_dropRect);   // second pass makes the frame a touch more visible
        // The cycle picker is multi-select, so it stays open after a click. Every other picker
        // writes one value, closes and returns, which also skips the outside-click check below.
        bool multi = _dropTarget == Mod.OutgoingLanguageCycle;
        List<string>? cyc = multi ? CycleList() : null;
        for (int i = 0; i < items.Length; i++)
        {
            // Items fill column by column. For example, 13 items make 7 rows: 0-6 go in the left
            // column and 7-12 in the right.
            int col = i / rows, row = i % rows;
            var cell = new Rect(x + 6 + col * colW, y + 6 + row * DropItemH, colW - 4, 30);
            if (multi)
            {
                int at = cyc!.FindIndex(c => string.Equals(c, items[i].value, StringComparison.OrdinalIgnoreCase));
                // The number is the language's position in the cycle, counted from 1.
                string mark = at >= 0 ? $"✓ {at + 1}. " : "     ";
                if (Button(cell, mark + items[i].display, at >= 0 ? _itemSel : _item))
                {
                    // Removing the last remaining language is ignored, so the cycle list never
                    // ends up empty.
                    if (at >= 0) { if (cyc!.Count > 1) cyc.RemoveAt(at); }   // always keep at least one
                    else cyc!.Add(items[i].value);
                    // The list is written back comma-joined in click order, so a language added
                    // later goes to the end of the cycle.
                    Mod.OutgoingLanguageCycle.Value = string.Join(",", cyc!);
                }
            }
            else
            {
                bool selected = string.Equals(items[i].value, _dropTarget!.Value, StringComparison.OrdinalIgnoreCase);
                if (Button(cell, items[i].display, selected ? _itemSel : _item))
                {
                    _dropTarget.Value = items[i].value;
                    _dropTarget = null;
                    return;
                }
            }
        }
        // Clicking anywhere outside the list *and* outside its picker button closes it.
        // (Mouse-down only, without "using" the event: the click still hits whatever is
        // underneath, so closing by clicking elsewhere also picks that control right away.)
        var e = Event.current;
        // The picker's own button is excluded because that button already closes the list on its
        // click. Closing here on mouse-down as well would let the same click reopen it.
        if (e != null && e.type == EventType.MouseDown && !_dropRect.Contains(e.mousePosition) && !_dropAnchor.Contains(e.mousePosition))
            _dropTarget = null;
    }

    // The footer, generated from the actual hotkey settings, ordered by key number, with
    // actions bound to the same key shown next to each other.
    private static string HotkeyFooter()
    {
        var keys = new[]
        {
            (Mod.OpenSettingsKey.Value, Localizer.Translate("hk.settings")),
            (Mod.ToggleOutgoingKey.Value, Localizer.Translate("hk.outgoing")),
            (Mod.ToggleIncomingKey.Value, Localizer.Translate("hk.incoming")),
            (Mod.CycleOutgoingKey.Value, Localizer.Translate("hk.cycle")),
        };
        // Keys are ordered by their F-number first and then by name, so equal keys sit side by
        // side. For example, F2 comes before F10, and non-F keys come last in alphabetical order.
        return string.Join("   ·   ", keys.OrderBy(k => KeyOrder(k.Item1)).ThenBy(k => k.Item1).Select(k => k.Item1 + " " + k.Item2));
    }

    // "F10" -> 10, anything else (blank/unknown name) -> 1000, i.e. sorted last
    private static int KeyOrder(string key)
    {
        // Matches "F" or "f" followed by a number, for example "f7" gives 7. A bare "F" or "F1x"
        // gives 1000.
        if (!string.IsNullOrEmpty(key) && key.Length > 1 && (key[0] == 'F' || key[0] == 'f') && int.TryParse(key[1..], out int n)) return n;
        return 1000;
    }

    // ---------- small IMGUI building blocks ----------

    private void Section(ref float y, float x, float w, string title)
    {
        Label(new Rect(x, y, w, RowH), title, _header);
        y += RowH;
    }

    private bool Toggle(float x, ref float y, float w, bool value, string text)
    {
        var r = new Rect(x, y + 4, w, 30);
        bool v = _toggle != null ? GUI.Toggle(r, value, "  " + text, _toggle) : GUI.Toggle(r, value, "  " + text);
        y += RowH;
        return v;
    }

    private float Slider(float x, ref float y, float w, string label, float value, float min, float max, string shown)
    {
        Label(new Rect(x, y, LabelW, RowH), label, _label);
        const float track = 10;   // Unity's slider thumb height, which the track line runs under
        // (RowH - track) / 2 = 13 centres the 10-unit thumb in the 36-unit row. ValueW + 10 is
        // left at the right for the value label.
        float v = GUI.HorizontalSlider(new Rect(x + LabelW, y + (RowH - track) / 2, w - LabelW - ValueW - 10, RowH), value, min, max);
        Label(new Rect(x + w - ValueW, y, ValueW, RowH), shown, _value);
        y += RowH;
        return v;
    }

    private static bool IsMouseEvent(EventType t) =>
        t == EventType.MouseDown || t == EventType.MouseUp || t == EventType.MouseDrag || t == EventType.ScrollWheel || t == EventType.MouseMove;

    /// <summary>
    /// Rounds to the nearest multiple of step. For example, Step(67.4, 5) gives 65 and Step(274,
    /// 50) gives 250.
    /// </summary>
    private static int Step(float v, int step) => Mathf.RoundToInt(v / step) * step;

    // Every call goes through these (not GUI.* directly) so a missing IMGUI style degrades
    // to the default look.
    private bool Button(Rect r, string text, GUIStyle? style = null)
    {
        style ??= _button;
        return style != null ? GUI.Button(r, text, style) : GUI.Button(r, text);
    }
    private static void Label(Rect r, string text, GUIStyle? style)
    {
        if (style != null) GUI.Label(r, text, style); else GUI.Label(r, text);
    }

    // Each note measures its real (wrapped) height and advances the cursor itself.
    private void Note(float x, ref float y, float w, string text)
    {
        float h = 26;
        if (_small != null)
        {
            // If measuring throws, the note keeps 26 units. A measured height is never below 22.
            try { h = Mathf.Max(22, _small.CalcHeight(new GUIContent(text), w)); }
            catch { }
        }
        Label(new Rect(x, y, w, h), text, _small);
        y += h + 6;
    }

    private static void Panel(Rect r)
    {
        // Drawing the box four times stacks the translucent default background into a darker, more
        // opaque panel.
        for (int i = 0; i < 4; i++) GUI.Box(r, GUIContent.none);
    }

    // A live preview of the chat-style settings above: a sample incoming line with its
    // original in the configured display mode. Refreshes every frame the window is open,
    // so a change shows up immediately.
    private void DrawPreview(float x, ref float y, float w)
    {
        Label(new Rect(x, y, w, 26), Localizer.Translate("preview"), _small);
        y += 26;
        if (_preview == null)
        {
            try
            {
                _preview = new GUIStyle(GUI.skin.label)
                {
                    richText = true, wordWrap = true, alignment = TextAnchor.UpperLeft
                };
            }
            catch { return; }
            _preview.normal.textColor = Color.white;
            _preview.padding = new RectOffset(0, 0, 0, 0);
        }
        // Every incoming language other than "ko" shows the Korean original under an English line.
        // "ko" swaps the pair.
        bool english = !string.Equals(Mod.IncomingLanguage.Value, "ko", StringComparison.OrdinalIgnoreCase);
        string translated = english ? "Nice jump!" : "좋은 점프였어!";
        string orig = english ? "좋은 점프였어!" : "Nice jump!";
        bool rich = Mod.UseRichText.Value;
        // The main text scales from a chat-text size of 18, so the preview follows the
        // box's sizes, colors and line spacing.
        OriginalDisplay mode = Mod.OriginalMode.Value;
        // For example, ChatTextPercent 150 gives round(18 × 1.5) = 27. An original size of 70%
        // then gives round(18.9) = 19, never below 8.
        int mainSize = Mathf.RoundToInt(18f * Mathf.Clamp(Mod.ChatTextPercent.Value, 50, 200) / 100f);
        int originalSize = Mathf.Max(8, Mathf.RoundToInt(mainSize * Mod.OriginalSize.Value / 100f));
        // For example, brightness 0.5 gives 127, which is "7F", so the colour is "#7F7F7F".
        int gray = Mathf.Clamp((int)(Mod.OriginalBrightness.Value * 255), 0, 255);
        string hex = gray.ToString("X2");
        string grayHex = "#" + hex + hex + hex;
        string line = translated;
        if (Mod.ShowMarker.Value && !string.IsNullOrEmpty(Localizer.Marker))
            line += rich ? $" <size={Mathf.Max(8, Mathf.RoundToInt(mainSize * 0.6f))}><color=#7FA6D6>{Localizer.Marker}</color></size>" : " " + Localizer.Marker;
        if (mode == OriginalDisplay.Inline) line += rich ? $" <size={originalSize}><color={grayHex}>{orig}</color></size>" : " (" + orig + ")";
        string? extra = mode == OriginalDisplay.Below
            ? (rich ? $"<size={originalSize}><color={grayHex}>{orig}</color></size>" : "(" + orig + ")") : null;
        // Heights come from the actual wrap layout (so rich tags are measured too), not
        // from character counts.
        float textW = w - Pad;
        _preview.fontSize = mainSize;
        float lineH = _preview.CalcHeight(new GUIContent(line), textW);
        float mainLine = mainSize * 1.25f;
        // A negative value pulls the original line up toward the main line, and only with rich
        // text. For example, mainSize 18 gives mainLine 22.5, and spacing 70% gives -22.5 × 0.3 ×
        // 0.6 = -4.05.
        float spacing = rich ? -mainLine * (1 - Mod.OriginalLineSpacing.Value / 100f) * 0.6f : 0;
        float smallIndent = mainSize * 0.6f;   // indent of the original line
        float extraH = extra != null ? _preview.CalcHeight(new GUIContent(extra), textW - smallIndent) : 0;
        // Hover preview under the line: a tooltip showing the original.
        float tipW = 0, tipH = 0;
        GUIStyle? tipStyle = null;
        if (mode == OriginalDisplay.Hover)
        {
            // The tip style is built once, but its colour is set again each frame from the
            // brightness setting.
            tipStyle = _previewTip ??= new GUIStyle(_preview)
            {
                fontSize = 15,
                richText = false,
                wordWrap = false,
                padding = new RectOffset(8, 8, 4, 4)
            };
            // The tip text is 0.2 brighter than the original, kept between 0.4 and 1 so it stays
            // readable on the box.
            float tb = Mathf.Clamp(Mod.OriginalBrightness.Value + 0.2f, 0.4f, 1f);
            tipStyle.normal.textColor = new Color(tb, tb, tb);
            var m = tipStyle.CalcSize(new GUIContent(orig));
            tipW = m.x + 4;
            tipH = m.y;
        }
        // The dark box keeps some space above and below its text.
        float pvTop = 10, pvBottom = 10;     // padding inside the box
        // Max(0, …) keeps a large negative spacing from shrinking the box below the main line.
        float boxH = pvTop + lineH + (extra != null ? Mathf.Max(0, spacing + extraH) : 0)
                   + (tipStyle != null ? tipH + 6 : 0) + pvBottom;
        var pvRect = new Rect(x, y, w, boxH);
        Color saved = GUI.color;
        GUI.color = new Color(0, 0, 0, 0.55f);
        GUI.DrawTexture(pvRect, Texture2D.whiteTexture);
        GUI.color = saved;
        float t = y + pvTop;
        GUI.Label(new Rect(x + 10, t, textW, lineH), line, _preview);
        t += lineH;
        if (extra != null)
            GUI.Label(new Rect(x + 10 + smallIndent, t + spacing, textW - smallIndent, extraH), extra, _preview);
        if (tipStyle != null)
        {
            // The tip is capped so it never runs past the preview's text width.
            var r = new Rect(x + 10 + 40, t + 4, Mathf.Min(tipW, textW - 40), tipH);
            GUI.Box(r, GUIContent.none);
            GUI.Box(r, GUIContent.none);   // second pass makes the frame a touch more visible
            GUI.Box(r, orig, tipStyle);
        }
        y += boxH + 8;
    }


    // ---------- input & styles ----------

    private void HandleDrag()
    {
        var e = Event.current;
        if (e == null) return;
        // The bar leaves out the right 340 units of the title row. The scale picker starts 342
        // from the right edge, so a press on any picker or on X is never taken as a drag.
        var bar = new Rect(_rect.x, _rect.y, _rect.width - 340, 48);
        if (e.type == EventType.MouseDown && e.button == 0 && bar.Contains(e.mousePosition))
        {
            _dragging = true;
            _dragOffset = e.mousePosition - _rect.position;
            // Using the event keeps the press from also reaching the title label or other controls
            // under the bar.
            e.Use();
        }
        else if (e.type == EventType.MouseUp)
        {
            // Any mouse-up ends a drag, wherever it happens, and is not used, so controls still
            // see it.
            _dragging = false;
        }
        else if (_dragging && e.type == EventType.MouseDrag)
        {
            var p = e.mousePosition - _dragOffset;
            _rect.x = Mathf.Clamp(p.x, 0, ScreenW - _rect.width);
            _rect.y = Mathf.Clamp(p.y, 0, ScreenH - 60);
            e.Use();
        }
    }

    // Built once, on the first draw. If building them fails, every style stays null and the
    // window falls back to the default IMGUI look.
    private void EnsureStyles()
    {
        // _title stands for "styles built". _stylesFailed stops a failing build from being retried
        // every frame.
        if (_title != null || _stylesFailed) return;
        try
        {
            _label = new GUIStyle(GUI.skin.label) { fontSize = 18, alignment = TextAnchor.MiddleLeft };
            _value = new GUIStyle(GUI.skin.label) { fontSize = 17, alignment = TextAnchor.MiddleRight };
            _status = new GUIStyle(GUI.skin.label) { fontSize = 17, alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Overflow };
            _small = new GUIStyle(GUI.skin.label) { fontSize = 15, wordWrap = true };
            _small.normal.textColor = new Color(0.72f, 0.72f, 0.72f);
            _footer = new GUIStyle(GUI.skin.label) { fontSize = 17, wordWrap = true };
            _footer.normal.textColor = new Color(0.93f, 0.93f, 0.93f);
            _header = new GUIStyle(GUI.skin.label) { fontSize = 20, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            _header.normal.textColor = new Color(0.55f, 0.75f, 1f);
            _title = new GUIStyle(GUI.skin.label) { fontSize = 24, fontStyle = FontStyle.Bold };
            _title.normal.textColor = Color.white;
            _button = new GUIStyle(GUI.skin.button) { fontSize = 17 };
            _tabOn = new GUIStyle(_button) { fontStyle = FontStyle.Bold };
            _tabOn.normal.textColor = new Color(0.55f, 0.8f, 1f);
            _tabOn.hover.textColor = new Color(0.65f, 0.85f, 1f);
            _toggle = new GUIStyle(GUI.skin.toggle) { fontSize = 18 };
            _field = new GUIStyle(GUI.skin.textField) { fontSize = 16, alignment = TextAnchor.MiddleLeft };
            _fieldHidden = new GUIStyle(_field);
            // The text is transparent in every state, so the typed key never shows. Only the dots
            // label drawn on top is visible.
            _fieldHidden.normal.textColor = Color.clear;
            _fieldHidden.focused.textColor = Color.clear;
            _fieldHidden.hover.textColor = Color.clear;
            _fieldHidden.active.textColor = Color.clear;
            _item = new GUIStyle(GUI.skin.button) { fontSize = 16, alignment = TextAnchor.MiddleLeft };
            _item.padding = new RectOffset(12, 6, 2, 2);
            _itemSel = new GUIStyle(_item) { fontStyle = FontStyle.Bold };
            _itemSel.normal.textColor = new Color(0.55f, 0.8f, 1f);
            _itemSel.hover.textColor = new Color(0.65f, 0.85f, 1f);
        }
        catch (Exception e)
        {
            _stylesFailed = true;
            // Every style is reset, not just the ones after the failure, so the window never mixes
            // custom and default looks.
            _title = _header = _label = _small = _value = _button = _toggle = _item = _itemSel = _tabOn = _field = _fieldHidden = null;
            _footer = null;   // the footer falls back to the default label look
            _status = null;
            Mod.Log.LogWarning("Settings styles unavailable, using defaults: " + e.Message);
        }
    }
}
