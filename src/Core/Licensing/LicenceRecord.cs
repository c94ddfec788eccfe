/*
 * Holds the saved activation and converts it to and from a small line-based text. Write emits the
 * header and then one name=value line per field that is set, leaving out empty strings, zero ids
 * and missing times; Parse reads that form back, so anything left out returns as null or zero.
 * Values are escaped so that a line break inside a value cannot start a new line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Eel.Core.Licensing {
  // What is known about the activation on this computer, stored as one value per line.
  public sealed class LicenceRecord {
    public string Key;
    public string InstanceId;
    public string Email;
    public string CustomerName;
    public long StoreId;
    public long ProductId;
    public string Machine;
    public DateTime? ActivatedUtc;
    public DateTime? ValidatedUtc;
    public string Revoked;

    /// <summary>
    /// An activation needs both the key and the store's instance id; the other fields alone don't
    /// count.
    /// </summary>
    public bool HasActivation => !string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(InstanceId);

    /// <summary>
    /// A shallow copy suffices: every field is a string, number or nullable time, so assigning on
    /// the copy leaves the original as it was.
    /// </summary>
    public LicenceRecord Clone() => (LicenceRecord)MemberwiseClone();

    /// <summary>
    /// After this, HasActivation is false and only the reason remains, which Evaluate reports as
    /// the note.
    /// </summary>
    public void ClearActivation(string reason) { Key = InstanceId = Email = CustomerName = Machine = null; StoreId = ProductId = 0; ActivatedUtc = ValidatedUtc = null; Revoked = reason; }

    // The first line identifies the file, so a different programme isn't mistaken for a licence.
    public const string Header = "eel-licence/1";

    public string Write() {
      var text = new StringBuilder();
      text.Append(Header).Append('\n');
      Line(text, "key", Key);
      Line(text, "instance", InstanceId);
      Line(text, "email", Email);
      Line(text, "name", CustomerName);
      Line(text, "store", StoreId == 0 ? null : StoreId.ToString(CultureInfo.InvariantCulture));
      Line(text, "product", ProductId == 0 ? null : ProductId.ToString(CultureInfo.InvariantCulture));
      Line(text, "machine", Machine);
      // Times are converted to UTC and written in the round-trip "o" format.
      Line(text, "activated", Stamp(ActivatedUtc));
      Line(text, "validated", Stamp(ValidatedUtc));
      Line(text, "revoked", Revoked);
      return text.ToString();
    }

    public static LicenceRecord Parse(string text) {
      var record = new LicenceRecord();
      if (string.IsNullOrEmpty(text)) return record;
      var lines = text.Replace("\r\n", "\n").Split('\n');
      // Unless the first line is exactly the header, the whole text is ignored and a blank record
      // returned.
      if (lines.Length == 0 || lines[0].Trim() != Header) return record;
      var values = new Dictionary<string, string>(StringComparer.Ordinal);
      for (int i = 1; i < lines.Length; i++) {
        var split = lines[i].IndexOf('=');
        // Splits at the first '=', so values may contain '='; a line with no name before '=' is
        // skipped, and a repeated name keeps its last value.
        if (split > 0) values[lines[i].Substring(0, split)] = Unescape(lines[i].Substring(split + 1));
      }
      record.Key = Get(values, "key");
      record.InstanceId = Get(values, "instance");
      record.Email = Get(values, "email");
      record.CustomerName = Get(values, "name");
      record.StoreId = Number(Get(values, "store"));
      record.ProductId = Number(Get(values, "product"));
      record.Machine = Get(values, "machine");
      record.ActivatedUtc = When(Get(values, "activated"));
      record.ValidatedUtc = When(Get(values, "validated"));
      record.Revoked = Get(values, "revoked");
      return record;
    }

    static void Line(StringBuilder text, string name, string value) { if (!string.IsNullOrEmpty(value)) text.Append(name).Append('=').Append(Escape(value)).Append('\n'); }
    /// <summary>
    /// An empty value reads as null, matching Write, which omits null and empty alike.
    /// </summary>
    static string Get(Dictionary<string, string> values, string name) => values.TryGetValue(name, out var value) && value.Length > 0 ? value : null;
    static string Stamp(DateTime? value) => value == null ? null : value.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
    /// <summary>
    /// Unparseable times become null; a time with no zone is taken as UTC.
    /// </summary>
    static DateTime? When(string value) => value == null ? (DateTime?)null : DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var when) ? when : (DateTime?)null;
    /// <summary>
    /// A missing or unparseable number becomes 0, the same as an omitted id.
    /// </summary>
    static long Number(string value) => long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : 0;
    /// <summary>
    /// Backslashes are doubled before newlines become backslash-n, so a value holding a real
    /// backslash followed by n reads back unchanged; carriage returns are dropped.
    /// </summary>
    static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n");
    static string Unescape(string value) {
      var text = new StringBuilder(value.Length);
      for (int i = 0; i < value.Length; i++) {
        // A backslash makes the next character literal, except that n gives a newline; a lone
        // backslash at the end is kept.
        if (value[i] == '\\' && i + 1 < value.Length) { i++; text.Append(value[i] == 'n' ? '\n' : value[i]); }
        else text.Append(value[i]);
      }
      return text.ToString();
    }
  }
}
