/*
 * Stores the LicenceRecord as a file under the user's local application data, encrypted with
 * Windows DPAPI for the current user plus a fixed entropy. Save serialises the record, protects
 * it, writes a temporary file and then swaps it into place. Load decrypts and parses, and yields a
 * new empty record when the file is missing, fails to decrypt or throws. Dpapi copies managed
 * bytes into unmanaged blobs for the crypt32 calls and frees every buffer afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Eel.Core.Licensing;

namespace Eel.Gh.Licensing
{
  /// <summary>
  /// The licence record, kept encrypted for this Windows user.
  /// </summary>
  /// <remarks>
  /// This is obfuscation against casual copying, not a boundary. The same user's files are
  /// readable in principle, and a determined person with that access can already defeat anything
  /// local.
  /// </remarks>
  internal static class LicenceVault
  {
    /// <summary>
    /// Must match between Save and Load; if it changes, existing files no longer decrypt and Load
    /// returns an empty record.
    /// </summary>
    static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Eel licence record, v1");

    static string Folder =>
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eel");

    static string FilePath => Path.Combine(Folder, "licence.dat");

    /// <summary>
    /// Callers always get a record, never null.
    /// </summary>
    public static LicenceRecord Load() => ReadFile() ?? new LicenceRecord();

    public static void Save(LicenceRecord record)
    {
      if (record == null) return;
      try
      {
        Directory.CreateDirectory(Folder);
        // Writing to a side file first means an interrupted write leaves the previous licence file
        // intact.
        var temporary = FilePath + ".tmp";
        File.WriteAllBytes(temporary, Dpapi.Protect(Encoding.UTF8.GetBytes(record.Write()), Entropy));
        // File.Replace needs an existing destination, so the first save uses Move instead.
        if (File.Exists(FilePath)) File.Replace(temporary, FilePath, null);
        else File.Move(temporary, FilePath);
      }
      catch
      {
        // Unable to keep the licence is never a reason to stop working.
      }
    }

    static LicenceRecord ReadFile()
    {
      try
      {
        if (!File.Exists(FilePath)) return null;
        var plain = Dpapi.Unprotect(File.ReadAllBytes(FilePath), Entropy);
        // A failed decrypt returns null here, and Load then substitutes an empty record.
        return plain == null ? null : LicenceRecord.Parse(Encoding.UTF8.GetString(plain));
      }
      catch
      {
        return null;
      }
    }

    static class Dpapi
    {
      /// <summary>
      /// Flag that makes the API fail rather than show any prompt to the user.
      /// </summary>
      const int UiForbidden = 1;

      [StructLayout(LayoutKind.Sequential)]
      struct Blob
      {
        public int Size;
        public IntPtr Data;
      }

      [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
      static extern bool CryptProtectData(
        ref Blob input, string description, ref Blob entropy, IntPtr reserved, IntPtr prompt, int flags, ref Blob output);

      [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
      static extern bool CryptUnprotectData(
        ref Blob input, IntPtr description, ref Blob entropy, IntPtr reserved, IntPtr prompt, int flags, ref Blob output);

      [DllImport("kernel32.dll")]
      static extern IntPtr LocalFree(IntPtr memory);

      /// <summary>
      /// Protect throws on failure, and Save swallows the exception. Unprotect returns null
      /// instead.
      /// </summary>
      public static byte[] Protect(byte[] plain, byte[] entropy) =>
        Run(plain, entropy, true) ?? throw new InvalidOperationException("Could not protect the licence.");

      public static byte[] Unprotect(byte[] protectedData, byte[] entropy) =>
        Run(protectedData, entropy, false);

      static byte[] Run(byte[] data, byte[] entropy, bool protect)
      {
        var input = Allocate(data);
        var seed = Allocate(entropy);
        var output = default(Blob);
        try
        {
          bool ok = protect
            ? CryptProtectData(ref input, "Eel", ref seed, IntPtr.Zero, IntPtr.Zero, UiForbidden, ref output)
            : CryptUnprotectData(ref input, IntPtr.Zero, ref seed, IntPtr.Zero, IntPtr.Zero, UiForbidden, ref output);
          if (!ok || output.Data == IntPtr.Zero) return null;

          // Copied into managed memory before the finally block frees the unmanaged output.
          var result = new byte[output.Size];
          Marshal.Copy(output.Data, result, 0, output.Size);
          return result;
        }
        finally
        {
          Marshal.FreeHGlobal(input.Data);
          Marshal.FreeHGlobal(seed.Data);
          // The output buffer is allocated by the API and released with LocalFree, while the
          // inputs came from AllocHGlobal.
          if (output.Data != IntPtr.Zero) LocalFree(output.Data);
        }
      }

      static Blob Allocate(byte[] bytes)
      {
        bytes = bytes ?? new byte[0];
        // At least one byte is allocated, so an empty or null array still gets a valid pointer
        // with Size 0.
        var blob = new Blob { Size = bytes.Length, Data = Marshal.AllocHGlobal(Math.Max(1, bytes.Length)) };
        Marshal.Copy(bytes, 0, blob.Data, bytes.Length);
        return blob;
      }
    }
  }
}
