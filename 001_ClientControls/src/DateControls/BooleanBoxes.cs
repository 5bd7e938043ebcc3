/*
 * Box returns one of two shared boxed bools, reusing them instead of allocating a box per
 * conversion.
 */
namespace Client.Controls.DateControls
{
    internal static class BooleanBoxes
    {
        internal static object TrueBox = true;
        internal static object FalseBox = false;

        internal static object Box(bool value)
        {
            if (value)
            {
                return BooleanBoxes.TrueBox;
            }
            return BooleanBoxes.FalseBox;
        }
    }
}
