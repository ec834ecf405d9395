// The host: starts the game's side (a ChatManager with its chat box), loads the mod as MelonLoader
// does (the MelonMod that MelonInfo names, its logger, the assembly's Harmony patches,
// OnInitializeMelon) and runs frames: OnUpdate, the box's own update, OnGUI for each input event
// and a repaint, OnLateUpdate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using HarmonyLib;
using Il2Cpp_Scripts.Systems.Chat;
using Il2CppTankAndHealerStudioAssets;
using MelonLoader;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Example
{
    /// <summary>
    /// Owns the Harmony instance used for patching and the queue of input events that Run fills and
    /// Frame empties; Dispose runs OnApplicationQuit once and removes only this instance's patches.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        readonly TextWriter _out;
        readonly Harmony _harmony;
        /// <summary>
        /// Input events queued by Run for the next frame; Frame hands each one to its own OnGUI
        /// call, in order, and then clears the list.
        /// </summary>
        readonly List<Event> _events = new();
        /// <summary>
        /// The last mouse point a command gave; typed key events and each frame's repaint event
        /// reuse it, so the GUI keeps seeing the pointer where the last click, drag or move left
        /// it.
        /// </summary>
        Vector2 _mouse;
        /// <summary>
        /// Set by the first Dispose, so a second call does nothing.
        /// </summary>
        bool _quit;

        public readonly MelonMod Mod;
        public ChatManager Chat { get; } = new();

        public GameHost(TextWriter output)
        {
            // The chat side is set up before the mod is loaded, so OnInitializeMelon and the
            // patched code already find ChatManager.Instance and its box.
            _out = output;
            Chat.chatBox = new UltimateChatBox();
            // Outgoing chat is echoed to the output, so a say command shows what would be sent.
            Chat.Network = message => _out.WriteLine("sent: " + message);
            ChatManager.Instance = Chat;

            var assembly = Assembly.Load("SleddingChatTranslator");
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            // Passing true lets Activator use a non-public parameterless constructor; the type
            // comes from MelonInfo rather than from a search of the assembly.
            Mod = (MelonMod)Activator.CreateInstance(info.SystemType, true);
            Mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            _harmony = new Harmony(assembly.GetName().Name);
            // The patches go on before OnInitializeMelon, so the methods the mod patches are
            // already patched when its init runs.
            _harmony.PatchAll(assembly);
            Mod.OnInitializeMelon();
            // Runs one frame at once, so a repaint has happened and show gui has something to list
            // before any command arrives.
            Frame();
        }

        public void Frame()
        {
            // Order in each frame: OnUpdate, the chat box's own update (skipped when there is no
            // box), one OnGUI per queued event, one repaint OnGUI, then OnLateUpdate.
            Mod.OnUpdate();
            Chat.chatBox?.Update();
            foreach (var e in _events)
            {
                // Each queued event gets its own OnGUI pass, so a click's MouseDown and MouseUp
                // reach the GUI in separate passes.
                Event.current = e;
                Mod.OnGUI();
            }
            _events.Clear();
            // Cleared after the input passes, so GUI.Drawn then holds only what the repaint pass
            // records, which is what show gui prints.
            GUI.Drawn.Clear();
            Event.current = new Event { type = EventType.Repaint, mousePosition = _mouse };
            Mod.OnGUI();
            Event.current = null;
            Mod.OnLateUpdate();
            // Cleared last, so a key from a key command reads as pressed for exactly this frame,
            // in OnUpdate, OnGUI and OnLateUpdate alike.
            Input.KeysDown.Clear();
        }

        /// <summary>Keeps running frames for this long.</summary>
        public void Wait(int milliseconds)
        {
            // Because this is a do-while, it runs at least one frame even for zero; with the 10 ms
            // sleep, wait 100 gives at most about ten frames.
            var clock = Stopwatch.StartNew();
            do
            {
                Frame();
                Thread.Sleep(10);
            } while (clock.ElapsedMilliseconds < milliseconds);
        }

        void Mouse(EventType type, float x, float y)
        {
            _mouse = new Vector2(x, y);
            _events.Add(new Event { type = type, mousePosition = _mouse });
        }

        /// <summary>One command (see README), then a frame.</summary>
        public void Run(string line)
        {
            // Splits the command word from the rest at the first space; the rest is also read as
            // numbers, and a word that is not a number counts as 0, so drag 10 20 x 40 gives n =
            // [10, 20, 0, 40].
            var words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : "";
            float[] n = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0).ToArray();
            switch (words[0])
            {
                // Blank lines and a lone # return without running a frame.
                case "": case "#": return;
                case "recv":
                    // The first word after recv is the sender and the remainder is the message,
                    // which may be empty.
                    var parts = rest.Split(' ', 2);
                    Chat.ReceiveChatMessage(parts[0], parts.Length > 1 ? parts[1] : "");
                    break;
                case "say":
                    Chat.SendChatMessage(rest);
                    Input.compositionString = "";
                    break;
                case "compose": Input.compositionString = rest; break;
                case "chat": Chat.IsChatOpen = rest == "open"; break;
                case "key":
                    // Key names match KeyCode names regardless of case; an unknown name is
                    // reported but still runs a frame.
                    if (Enum.TryParse(rest, true, out KeyCode key)) Input.KeysDown.Add(key);
                    else _out.WriteLine("no such key: " + rest);
                    break;
                case "click":
                    // Press and release at one point are both queued, so the next frame delivers
                    // them in two OnGUI passes.
                    Mouse(EventType.MouseDown, n[0], n[1]);
                    Mouse(EventType.MouseUp, n[0], n[1]);
                    break;
                case "drag":
                    Mouse(EventType.MouseDown, n[0], n[1]);
                    Mouse(EventType.MouseDrag, n[2], n[3]);
                    Mouse(EventType.MouseUp, n[2], n[3]);
                    break;
                case "mouse":
                    Mouse(EventType.MouseMove, n[0], n[1]);
                    // Input.mousePosition has a bottom-left origin, so y is flipped against the
                    // 1080-pixel screen height: mouse 100 200 sets (100, 880).
                    Input.mousePosition = new Vector3(n[0], Screen.height - n[1], 0);
                    break;
                case "type":
                    foreach (char c in rest) _events.Add(new Event { type = EventType.KeyDown, character = c, mousePosition = _mouse });
                    break;
                case "clipboard": GUIUtility.systemCopyBuffer = rest; break;
                case "locale":
                    var locale = rest.Split(' ', 2);
                    // With one word, the code doubles as the name: locale de gives Locale("de",
                    // "de").
                    LocalizationSettings.SelectedLocale = new Locale(locale[0], locale.Length > 1 ? locale[1] : locale[0]);
                    break;
                // Wait runs its own frames, so this returns without the extra frame; no number
                // means 0, which still runs one frame, and a fraction is cut off.
                case "wait": Wait((int)n.FirstOrDefault()); return;
                case "show": Show(rest); break;
                default: _out.WriteLine("unknown command: " + line); return;
            }
            Frame();
        }

        void Show(string what)
        {
            var box = Chat.chatBox;
            switch (what)
            {
                case "chat":
                    // The lines of a multi-line chat entry are indented under the entry's leading
                    // bar.
                    foreach (var ci in box.ChatInformations) _out.WriteLine("| " + ci.chatText.text.Replace("\n", "\n|   "));
                    break;
                case "gui":
                    // Controls with neither text nor value are left out; toggles, sliders and text
                    // fields always carry a value, so they always appear.
                    foreach (var c in GUI.Drawn.Where(c => !string.IsNullOrEmpty(c.Text) || c.Value != null))
                        _out.WriteLine($"{c.Kind,-9} {c.Rect} \"{c.Text}\"{(c.Value != null ? " = " + c.Value : "")}");
                    break;
                case "box":
                    _out.WriteLine($"chatBoxSizeRatio={box.chatBoxSizeRatio} rect={box.BaseTransform.rect} smartFontSize={box.smartFontSize:0.###} " +
                        $"CalculatedFontSize={box.CalculatedFontSize:0.#} maxTextInChatBox={box.maxTextInChatBox}");
                    _out.WriteLine($"input rect={box.inputFieldTransform.rect} useScrollWheel={box.useScrollWheel} mouseScrollSpeed={box.mouseScrollSpeed} " +
                        $"useScrollbar={box.useScrollbar} scrollbarActive={box.ScrollbarActive}");
                    _out.WriteLine($"content y={box.ChatContentBox.anchoredPosition.y:0.#} bottom={box.bottomContentPosition.y:0.#} lines={box.ChatInformations.Count}");
                    break;
                default: _out.WriteLine("show chat | gui | box"); break;
            }
        }

        /// <summary>The end of input: OnApplicationQuit, and the patches are taken off again.</summary>
        public void Dispose()
        {
            if (_quit) return;
            _quit = true;
            Mod.OnApplicationQuit();
            _harmony.UnpatchAll(_harmony.Id);
        }
    }
}
