/*
 * Licence states with fixed values; Unlicensed is the zero default.
 */
namespace Eel.Core.Licensing
{
    public enum LicenceKind
    {
        Unlicensed = 0,
        Licensed = 1,
        CheckOverdue = 2
    }
}
