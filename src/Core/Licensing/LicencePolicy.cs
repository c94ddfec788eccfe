/*
 * Decides from a saved licence record whether the editor may run, and builds the updated record
 * after the store answers an activation or a periodic check. Evaluate takes the record, this
 * machine's string, the current time and the expected store and product ids, and reports Licensed,
 * CheckOverdue or Unlicensed. AfterActivation and AfterValidation only assign fields on a clone
 * and return it, so the caller must keep the returned record for a change to take effect. Both the
 * recheck and the offline-grace periods are measured from the last validation time, or from the
 * activation time when there is none.
 */
using System;
using System.Text;

namespace Eel.Core.Licensing {
  // How long a licence keeps working without the store being reached.
  public static class LicencePolicy {
    // How long a confirmed licence is trusted before a check is asked for.
    public const int RecheckDays = 7;

    // How long the editor keeps working with no answer at all from the store.
    public const int OfflineGraceDays = 30;

    /// <summary>
    /// Lets the anchor time lie up to a day after the current time before Evaluate treats it as
    /// being in the future.
    /// </summary>
    static readonly TimeSpan Slack = TimeSpan.FromDays(1);

    // Whether the editor may be used on this computer, given the saved licence.
    public static LicenceStatus Evaluate(LicenceRecord record, string machine, DateTime nowUtc, long storeId, long productId) {
      // A missing record is evaluated as an empty one, which has no activation and so ends
      // Unlicensed with no note.
      record = record ?? new LicenceRecord();
      var reason = record.Revoked;
      if (record.HasActivation) {
        // The record's ids must equal the expected ids, and its machine string must match exactly
        // (ordinal); either mismatch leaves the editor Unlicensed with that reason.
        if (record.StoreId != storeId || record.ProductId != productId) reason = "The saved licence is for a different product. Activate your Eel key.";
        else if (!string.Equals(record.Machine, machine, StringComparison.Ordinal)) reason = "This licence was activated on a different computer.";
        else {
          // A record with neither a validation nor an activation time falls through to Unlicensed.
          var anchor = record.ValidatedUtc ?? record.ActivatedUtc;
          if (anchor.HasValue) {
            // An anchor more than a day ahead of now (for example two days) is still Licensed but
            // asks for a check at once; within a day ahead, age is negative and the next test
            // gives Licensed with no check.
            if (nowUtc < anchor.Value - Slack) return new LicenceStatus(LicenceKind.Licensed, record.Email, true, null);
            var age = nowUtc - anchor.Value;
            // Example: validated 10 days ago gives Licensed with NeedsCheck (10 ≥ 7); 3 days ago
            // gives Licensed without it; exactly 30 days is still Licensed.
            if (age <= TimeSpan.FromDays(OfflineGraceDays)) return new LicenceStatus(LicenceKind.Licensed, record.Email, age >= TimeSpan.FromDays(RecheckDays), null);
            // At 31 days, the editor stays blocked until a validation moves ValidatedUtc forward.
            return new LicenceStatus(LicenceKind.CheckOverdue, record.Email, true, null);
          }
        }
      }
      // The note here is either a mismatch reason set above or the saved revocation reason.
      return new LicenceStatus(LicenceKind.Unlicensed, null, false, reason);
    }

    // Keys are ASCII letters, digits and dashes, 8 to 128 characters; whitespace and quotes are dropped.
    public static string NormaliseKey(string pasted) {
      if (pasted == null) return null;
      var text = new StringBuilder(pasted.Length);
      foreach (var ch in pasted) {
        // Whitespace and quote marks are dropped anywhere in the paste, not only at its ends.
        if (char.IsWhiteSpace(ch) || ch == '"' || ch == '\'') continue;
        // The ch >= 128 test rejects non-ASCII letters and digits that char.IsLetterOrDigit would
        // accept; any other character except a dash rejects the whole key.
        if (!char.IsLetterOrDigit(ch) || ch >= 128) { if (ch != '-') return null; }
        text.Append(ch);
      }
      // Length is checked after dropping characters: a paste of "ABCD 1234" becomes ABCD1234 (8,
      // accepted), while AB CD becomes ABCD (4, null).
      return text.Length >= 8 && text.Length <= 128 ? text.ToString() : null;
    }

    /// <summary>
    /// Returns the record to save and sets message to the text to show, or to null on success; a
    /// refusal, no answer or a wrong product each return an unchanged copy.
    /// </summary>
    public static LicenceRecord AfterActivation(LicenceRecord record, LicenceReply reply, string key, string machine, DateTime nowUtc, long storeId, long productId, out string message) {
      var next = (record ?? new LicenceRecord()).Clone();
      // A null reply is handled as Unreachable.
      switch (reply?.Kind ?? LicenceReplyKind.Unreachable) {
        case LicenceReplyKind.Accepted: break;
        case LicenceReplyKind.Refused: message = string.IsNullOrEmpty(reply.Error) ? "That key wasn't accepted." : Sentence(reply.Error); return next;
        case LicenceReplyKind.Unreachable: message = "Couldn't reach the licence server. Check your connection and try again."; return next;
      }
      if (!Belongs(reply, storeId, productId)) { message = "That key is for a different product."; return next; }
      // Success overwrites every activation field, binds it to this machine and starts both clocks
      // at now, so the grace periods count from this moment.
      next.Key = key;
      next.InstanceId = reply.InstanceId;
      next.Email = reply.Email;
      next.CustomerName = reply.CustomerName;
      next.StoreId = reply.StoreId;
      next.ProductId = reply.ProductId;
      next.Machine = machine;
      next.ActivatedUtc = nowUtc;
      next.ValidatedUtc = nowUtc;
      // Clears an earlier revocation so Evaluate no longer reports it.
      next.Revoked = null;
      message = null;
      return next;
    }

    public static LicenceRecord AfterValidation(LicenceRecord record, LicenceReply reply, DateTime nowUtc, long storeId, long productId) {
      var next = (record ?? new LicenceRecord()).Clone();
      // A record with no activation, or a null reply, comes back as an unchanged copy.
      if (!next.HasActivation || reply == null) return next;
      switch (reply.Kind) {
        case LicenceReplyKind.Refused:
          // A refusal wipes the activation but keeps the reason, which Evaluate then reports as
          // the note.
          next.ClearActivation(string.IsNullOrEmpty(reply.Error) ? "Your licence is no longer valid." : Sentence(reply.Error));
          return next;
        case LicenceReplyKind.Unreachable:
          // No answer leaves ValidatedUtc where it was, so the offline grace keeps running from
          // the last confirmed check.
          return next;
      }
      if (!Belongs(reply, storeId, productId)) { next.ClearActivation("This licence is for a different product."); return next; }
      // Only the validation time moves; the key, ids, machine and ActivatedUtc stay as activation
      // saved them.
      next.ValidatedUtc = nowUtc;
      // A blank email or name in the reply keeps the saved value instead of erasing it.
      if (!string.IsNullOrEmpty(reply.Email)) next.Email = reply.Email;
      if (!string.IsNullOrEmpty(reply.CustomerName)) next.CustomerName = reply.CustomerName;
      next.Revoked = null;
      return next;
    }

    /// <summary>
    /// An expected id of zero never matches, so every reply then counts as being for a different
    /// product.
    /// </summary>
    static bool Belongs(LicenceReply reply, long storeId, long productId) =>
      storeId != 0 && productId != 0 && reply.StoreId == storeId && reply.ProductId == productId;

    // Turns a server message into a sentence: capitalised and ending in a full stop.
    static string Sentence(string text) {
      // Example: "  key expired " becomes "Key expired."; text already ending in a full stop gets
      // no second one, and whitespace-only text gives an empty string.
      text = text.Trim();
      if (text.Length == 0) return text;
      text = char.ToUpperInvariant(text[0]) + text.Substring(1);
      return text.EndsWith(".") ? text : text + ".";
    }
  }
}
