// Stand-in for MelonLoader, the loader that starts the mod inside the game: the mod's base class,
// its logger (to the console), the attribute that names the mod, and the UserData folder.
using System;
using System.IO;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            readonly string _name;

            public Instance(string name) { _name = name; }

            void Write(string level, string text) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] [{_name}]{level} {text}");

            public void Msg(string text) => Write("", text);
            public void Warning(string text) => Write(" [WARN]", text);
            public void Error(string text) => Write(" [ERROR]", text);
        }
    }

    public abstract class MelonMod
    {
        /// <summary>Set by the loader before OnInitializeMelon.</summary>
        public MelonLogger.Instance LoggerInstance { get; set; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnApplicationQuit() { }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        public static string UserDataDirectory => Path.Combine(Directory.GetCurrentDirectory(), "UserData");
    }
}
