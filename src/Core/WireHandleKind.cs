/*
 * Two handle kinds; Move is zero and so the default.
 */
namespace Eel.Core
{
    public enum WireHandleKind
    {
        Move = 0,
        Insert = 1
    }
}
