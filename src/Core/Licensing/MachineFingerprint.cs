using System.Security.Cryptography;
using System.Text;

namespace Eel.Core.Licensing
{
    /// <summary>
    /// A machine fingerprint: the given parts, trimmed and lower-cased, hashed with
    /// SHA-256 and cut to 32 hex characters.
    /// </summary>
    public static class MachineFingerprint
    {
        public static string From(params string[] parts)
        {
            // The fixed prefix and the '|' separators keep ("ab","c") and ("a","bc") apart; a null
            // part hashes like an empty one.
            var joined = new StringBuilder("eel-machine");
            if (parts != null)
                for (int i = 0; i < parts.Length; i++)
                    joined.Append('|').Append((parts[i] ?? string.Empty).Trim().ToLowerInvariant());

            using (var hash = SHA256.Create())
            {
                byte[] bytes = hash.ComputeHash(Encoding.UTF8.GetBytes(joined.ToString()));
                var text = new StringBuilder(32);
                // Only the first 16 of the 32 hash bytes are used, each as two lower-case hex
                // digits, giving 32 characters.
                for (int i = 0; i < 16; i++) text.Append(bytes[i].ToString("x2"));
                return text.ToString();
            }
        }
    }
}
