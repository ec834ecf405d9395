using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SleddingChatTranslator
{
    internal static partial class ApiKeys
    {
        /// <summary>
        /// Encrypts or decrypts with DPAPI for this Windows user. Throws when the call fails, and
        /// where crypt32 is missing (Linux) the DllImport itself throws; callers fall back to plain
        /// text or a missing key.
        /// </summary>
        static byte[] Run(byte[] data, bool encrypt)
        {
            var input = new DataBlob { cbData = data.Length, pbData = Marshal.AllocHGlobal(data.Length) };
            var entropy = new DataBlob { cbData = Entropy.Length, pbData = Marshal.AllocHGlobal(Entropy.Length) };
            var output = new DataBlob();
            try
            {
                Marshal.Copy(data, 0, input.pbData, data.Length);
                Marshal.Copy(Entropy, 0, entropy.pbData, Entropy.Length);
                bool ok = encrypt
                    ? CryptProtectData(ref input, "SleddingChatTranslator", ref entropy, IntPtr.Zero, IntPtr.Zero, CRYPTPROTECT_UI_FORBIDDEN, ref output)
                    : CryptUnprotectData(ref input, IntPtr.Zero, ref entropy, IntPtr.Zero, IntPtr.Zero, CRYPTPROTECT_UI_FORBIDDEN, ref output);
                if (!ok) throw new Win32Exception(Marshal.GetLastWin32Error());
                var result = new byte[output.cbData];
                Marshal.Copy(output.pbData, result, 0, output.cbData);
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(input.pbData);
                Marshal.FreeHGlobal(entropy.pbData);
                if (output.pbData != IntPtr.Zero) LocalFree(output.pbData);
            }
        }
    }
}
