/*
 * Reply outcomes; an unset Kind reads as Accepted, the zero value.
 */
namespace Eel.Core.Licensing
{
    public enum LicenceReplyKind
    {
        Accepted = 0,
        Refused = 1,
        Unreachable = 2
    }
}
