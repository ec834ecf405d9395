using System;

namespace SleddingChatTranslator
{
    /// <summary>
    /// Named setting backed by a getter and a setter. A change bumps Mod.SettingsVersion
    /// and marks the settings backend dirty.
    /// </summary>
    internal sealed class Setting<T>
    {
        private readonly Func<T> _get;
        private readonly Action<T> _set;

        public string Key { get; }

        public Setting(string key, Func<T> get, Action<T> set)
        {
            Key = key;
            _get = get;
            _set = set;
        }

        public T Value
        {
            get { return _get(); }
            set
            {
                // Equals handles null on either side. Setting an equal value skips the setter, the
                // version bump and MarkDirty.
                if (Equals(_get(), value)) return;
                _set(value);
                // The version is bumped after the setter runs, so anything reacting to it reads
                // the new value.
                Mod.SettingsVersion++;
                Mod.Backend?.MarkDirty();
            }
        }
    }
}
