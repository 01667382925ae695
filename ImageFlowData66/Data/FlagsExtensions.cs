/*
 * Adds, clears and tests OutputOption flags. Set and UnSet take the value by ref, so they change
 * the caller's variable.
 */
using IfCommonData;

namespace ImageFlowData66.Data
{
    public static class FlagsExtensions
    {
        /// <summary>
        /// set and unset the option settnings
        /// </summary>
        public static void Set(this ref OutputOption states, OutputOption state)
        {
            if (states == state) return;
            states |= state;
        }

        public static void UnSet(this ref OutputOption states, OutputOption state)
        {
            if (states == 0) return;
            if (states.HasFlag(state))
            states &= ~state;
        }
        public static bool IsSet(this OutputOption states, OutputOption state)
        {
            if (states == state) return true;
            // A zero state gives false here, because anything ANDed with zero is zero. Zero tested
            // against zero already returned true above.
            if (state == 0) return (states & state) != 0;
            return (states & state) == state;
        }
    }
}
