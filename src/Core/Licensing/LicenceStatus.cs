/*
 * Read-only result of Evaluate: the licence kind, the licensed email, whether a check should be
 * made, and the reason for having no licence.
 */
namespace Eel.Core.Licensing {
  // Where the licence stands.
  public sealed class LicenceStatus {
    public LicenceStatus(LicenceKind kind, string email, bool needsCheck, string note) {
      Kind = kind;
      Email = email;
      NeedsCheck = needsCheck;
      Note = note;
    }

    public LicenceKind Kind { get; }

    public string Email { get; }

    public bool NeedsCheck { get; }

    // Why there is no licence, when the cause is known.
    public string Note { get; }

    /// <summary>
    /// Only Licensed lets the editor be used; CheckOverdue does not.
    /// </summary>
    public bool Allows => Kind == LicenceKind.Licensed;

    /// <summary>
    /// Any kind other than Licensed or CheckOverdue shows the activation prompt.
    /// </summary>
    public string Summary => Kind switch {
      LicenceKind.Licensed => string.IsNullOrEmpty(Email) ? "Licensed" : $"Licensed to {Email}",
      LicenceKind.CheckOverdue => "Go online to confirm your licence",
      _ => "Not activated · click to activate",
    };
  }
}
