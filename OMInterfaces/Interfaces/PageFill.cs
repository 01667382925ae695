/*
 * Declares page-fill and order-index enums and a rectangle pair for a page and its image.
 */
using System.Windows;

namespace OMInterfaces.Interfaces
{
    public enum PageFill
    {
        None,
        Fit,
        Fill
    }

    public enum OrderIndexEnum
    {
        None = 0,

        FirstId = 1,

        LastId = 2,

        FirstIndex = 3,

        LastIndex =4,

        Conventional,
        No_index,
        PreIncrement,
        /// <summary>
        /// Alias of PreIncrement: counting on from LastIndex = 4 gives Conventional 5, No_index 6,
        /// PreIncrement and Begin 7, End 8.
        /// </summary>
        Begin = PreIncrement,
        End


    }
}

namespace OMInterfaces
{
    public struct PrintPage
    {
        public Int32Rect PageRect;

        public Int32Rect ImageRect;
    }
}
