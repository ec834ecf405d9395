using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SleddingChatTranslator
{
    /// <summary>
    /// The API keys are secrets, so they aren't written to the config file as plain text.
    /// They are encrypted with DPAPI, which ties them to this Windows user: the ciphertext
    /// is only readable when this same account decrypts it (the mod runs under it).
    /// What's stored instead is "dpapi:" + base64(ciphertext), which is unreadable in a text
    /// editor and useless if the file gets copied onto another PC or account.
    /// </summary>
    internal static partial class ApiKeys
    {
        const string Prefix = "dpapi:";

        /// <summary>
        /// Mirrors the native DATA_BLOB layout, byte count then pointer, so the field order must
        /// stay as it is.
        /// </summary>
        struct DataBlob
        {
            public int cbData;
            public IntPtr pbData;
        }

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptProtectData(ref DataBlob dataIn, string description, ref DataBlob entropy,
            IntPtr reserved, IntPtr prompt, int flags, ref DataBlob dataOut);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CryptUnprotectData(ref DataBlob dataIn, IntPtr description, ref DataBlob entropy,
            IntPtr reserved, IntPtr prompt, int flags, ref DataBlob dataOut);

        [DllImport("kernel32.dll")]
        static extern IntPtr LocalFree(IntPtr mem);

        /// <summary>
        /// Makes DPAPI fail rather than show any prompt.
        /// </summary>
        const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;

        /// <summary>Extra context: an `entropy` salt all our blobs share.</summary>
        static readonly byte[] Entropy = Encoding.UTF8.GetBytes("SleddingChatTranslator.ApiKey");

        /// <summary>The plaintext key, whether or not it's stored encrypted. Blank if unset.</summary>
        internal static string Get(Setting<string> entry)
        {
            string stored = entry.Value?.Trim() ?? "";
            if (stored.Length == 0) return "";
            // A value without the prefix is used as typed, so a key pasted into the config by hand
            // keeps working.
            if (!stored.StartsWith(Prefix, StringComparison.Ordinal)) return stored;   // still plain
            try { return Unprotect(stored.Substring(Prefix.Length)); }
            catch (Exception e)
            {
                // Encrypted on a different PC / account. Treat it as missing rather than sending
                // garbage (or somebody else's key) to the API.
                Mod.Log.LogWarning("API key could not be decrypted (config copied from another PC or user?): " + e.Message);
                return "";
            }
        }

        /// <summary>Stores a key. An empty string clears it.</summary>
        internal static void Set(Setting<string> entry, string plainKey)
        {
            // Whitespace around a pasted key is dropped, and null behaves like an empty string.
            plainKey = plainKey?.Trim() ?? "";
            if (plainKey.Length == 0) { entry.Value = ""; return; }
            try { entry.Value = Prefix + Protect(plainKey); }
            catch (Exception e)
            {
                // Encryption unavailable (should not happen on Windows). Plain text still works.
                Mod.Log.LogWarning($"Could not encrypt {entry.Key} ({e.Message}); it is stored in plain text instead.");
                entry.Value = plainKey;
            }
        }

        /// <summary>
        /// True for plain and encrypted values alike, including one that can no longer be
        /// decrypted.
        /// </summary>
        internal static bool IsSet(Setting<string> entry) => !string.IsNullOrWhiteSpace(entry.Value);

        /// <summary>True when the key is still sitting in the config file as plain text.</summary>
        internal static bool IsPlain(Setting<string> entry)
        {
            string stored = entry.Value?.Trim() ?? "";
            return stored.Length > 0 && !stored.StartsWith(Prefix, StringComparison.Ordinal);
        }

        /// <summary>Encrypts a key that was stored in plain text (e.g. left by an older version).</summary>
        internal static void MigratePlain(Setting<string> entry)
        {
            if (!IsPlain(entry)) return;
            // Set falls back to plain text when encryption fails, so this second check decides
            // whether anything changed.
            Set(entry, entry.Value);
            if (!IsPlain(entry)) Mod.Log.LogInfo($"Encrypted the stored {entry.Key}");
        }

        static string Protect(string plain)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(plain);
            byte[] cipher = Run(bytes, encrypt: true);
            return Convert.ToBase64String(cipher);
        }

        static string Unprotect(string base64)
        {
            // A malformed base64 value throws here, and Get turns that into a missing key.
            byte[] cipher = Convert.FromBase64String(base64);
            byte[] bytes = Run(cipher, encrypt: false);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
