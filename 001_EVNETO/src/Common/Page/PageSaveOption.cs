/*
 * Integer bit flags choosing which pages to save; values combine with bitwise OR.
 */
namespace EVNETO.Common.Page
{
    public struct PageSaveOption
    {
        public const int None = 0;
        public const int SaveFilePage = 0x1;
        public const int SaveOpenedPage = 0x2;
        public const int SaveCurrentPage = 0x4;

        /// <summary>
        /// SaveAll is 1 | 2 | 4 = 7.
        /// </summary>
        public const int SaveAll = SaveFilePage | SaveOpenedPage | SaveCurrentPage;
    }
}
