using System;
using System.IO;
using MelonLoader;
using MelonLoader.Utils;
using SleddingChatTranslator;
using UnityEngine;

[assembly: MelonInfo(typeof(TranslatorMod), Mod.Name, Mod.Version, Mod.Author)]

namespace SleddingChatTranslator
{
    /// <summary>The mod as MelonLoader starts it: settings, the window, hotkeys and the per-frame work.</summary>
    internal sealed class TranslatorMod : MelonMod
    {
        private SettingsWindow _window;
        private IntPtr _welcomedBox;
        private float _nextSave;

        public override void OnInitializeMelon()
        {
            // First: ApiKeys' migration logs while the settings are bound.
            Mod.Log = new MelonLog(LoggerInstance);
            Mod.DefineSettings(new MelonSettings(Path.Combine(MelonEnvironment.UserDataDirectory, "SleddingChatTranslator.cfg")));
            Mod.LogLoaded();
            _window = new SettingsWindow();
        }

        public override void OnUpdate()
        {
            ChatHooks.Update();
            ChatBoxTweaks.Update();
            Hotkeys();
            Welcome();
            // At most about once a second, so a slider drag doesn't write the file every frame.
            if (Mod.Backend.Dirty && Time.realtimeSinceStartup >= _nextSave)
            {
                Mod.Backend.Save();
                _nextSave = Time.realtimeSinceStartup + 1f;
            }
        }

        public override void OnGUI()
        {
            _window.Draw();
            ChatHooks.DrawHover();
        }

        public override void OnApplicationQuit()
        {
            if (Mod.Backend.Dirty) Mod.Backend.Save();
        }

        private void Hotkeys()
        {
            if (_window.TextFieldFocused) return;
            if (Pressed(Mod.OpenSettingsKey)) _window.Toggle();
            if (Pressed(Mod.ToggleIncomingKey))
            {
                Mod.IncomingEnabled.Value = !Mod.IncomingEnabled.Value;
                Notice(Mod.IncomingEnabled.Value ? Localizer.Translate("n.in.on", Mod.IncomingLanguage.Value) : Localizer.Translate("n.in.off"));
            }
            if (Pressed(Mod.ToggleOutgoingKey))
            {
                Mod.OutgoingEnabled.Value = !Mod.OutgoingEnabled.Value;
                Notice(Mod.OutgoingEnabled.Value ? Localizer.Translate("n.out.on", Mod.OutgoingLanguage.Value) : Localizer.Translate("n.out.off"));
            }
            if (Pressed(Mod.CycleOutgoingKey))
            {
                var cycle = SettingsWindow.CycleList();
                if (cycle.Count == 0) return;
                // Not listed (-1) goes to the first; the last wraps round to the first.
                int at = cycle.FindIndex(c => string.Equals(c, Mod.OutgoingLanguage.Value, StringComparison.OrdinalIgnoreCase));
                Mod.OutgoingLanguage.Value = cycle[(at + 1) % cycle.Count];
                string notice = Localizer.Translate("n.cycle", Mod.OutgoingLanguage.Value);
                if (!Mod.OutgoingEnabled.Value) notice += Localizer.Translate("n.cycle.off", Mod.ToggleOutgoingKey.Value);
                Notice(notice);
            }
        }

        private static bool Pressed(Setting<string> key) =>
            Enum.TryParse(key.Value, true, out KeyCode code) && Input.GetKeyDown(code);

        /// <summary>A local line in the chat box; it is never sent to the other players.</summary>
        private static void Notice(string text) => ChatBoxTweaks.CurrentBox?.RegisterChat("", text);

        /// <summary>Once for each chat box that appears, i.e. on entering a game.</summary>
        private void Welcome()
        {
            var box = ChatBoxTweaks.CurrentBox;
            if (box == null || box.Pointer == _welcomedBox) return;
            _welcomedBox = box.Pointer;
            ChatContext.ClearRecent();
            if (Mod.WelcomeMessage.Value) Notice(Localizer.Translate("n.welcome", Mod.OpenSettingsKey.Value));
        }
    }
}
