using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Example;
using MelonLoader;
using SleddingChatTranslator;
using TranslationServer;
using UnityEngine;
using Xunit;

// The mod keeps its state in statics, as a mod does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SleddingChatTranslator.Tests
{
    static class Helpers
    {
        static StandInServer _server;

        /// <summary>The stand-in translation server, on a free loopback port.</summary>
        public static StandInServer Server
        {
            get
            {
                if (_server != null) return _server;
                _server = new StandInServer(FreePort()) { Print = _ => { } };
                _server.Start();
                return _server;
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "sct-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Every setting bound afresh, at its default, in a new file.</summary>
        public static MelonSettings Bind(string file = null)
        {
            Mod.Log ??= new MelonLog(new MelonLogger.Instance("test"));
            var settings = new MelonSettings(file ?? Path.Combine(NewDir(), "SleddingChatTranslator.cfg"));
            Mod.DefineSettings(settings);
            Mod.Endpoint.Value = Server.Url;
            TranslationService.ClearCache();
            return settings;
        }

        /// <summary>The example's host in a new working folder, its engines pointed at the stand-in server.</summary>
        public static GameHost Host(TextWriter output = null)
        {
            Directory.SetCurrentDirectory(NewDir());
            var host = new GameHost(output ?? TextWriter.Null);
            Mod.Endpoint.Value = Server.Url;
            TranslationService.ClearCache();
            return host;
        }

        /// <summary>Runs frames until done holds, five seconds at most.</summary>
        public static void Until(this GameHost host, Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 5000) host.Wait(20);
        }

        /// <summary>A click in the middle of the last drawn control whose text contains this.</summary>
        public static void Click(this GameHost host, string text, string kind = null)
        {
            var c = GUI.Drawn.Last(c => c.Kind != "Label" && (kind == null || c.Kind == kind) && (c.Text ?? "").Contains(text));
            host.Run(string.Create(CultureInfo.InvariantCulture, $"click {c.Rect.x + c.Rect.width / 2} {c.Rect.y + c.Rect.height / 2}"));
        }

        public static string[] Lines(this GameHost host) => host.Chat.chatBox.ChatInformations.Select(c => c.chatText.text).ToArray();
    }
}
