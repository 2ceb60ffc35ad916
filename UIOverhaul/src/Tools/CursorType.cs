/*
 * The cursor kinds: the default pointer and a move cursor.
 */
namespace UIOverhaul.Tools
{
    public enum CursorType
    {
        Default,
        Move,
    }
}
