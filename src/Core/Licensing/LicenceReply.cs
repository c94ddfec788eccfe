/*
 * Holds one answer from the licence store; Unreachable() builds the reply used when no answer
 * arrived.
 */
namespace Eel.Core.Licensing {
  public sealed class LicenceReply {
    public LicenceReplyKind Kind;
    public string Error;
    public string Status;
    public string InstanceId;
    public long StoreId, ProductId;
    public string Email, CustomerName;
    public int? ActivationLimit, ActivationUsage;

    public static LicenceReply Unreachable() => new LicenceReply { Kind = LicenceReplyKind.Unreachable };
  }
}
