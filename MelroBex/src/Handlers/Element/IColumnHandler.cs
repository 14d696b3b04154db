/*
 * Read-only contract that lists columns and fills a passed ColumnInfo by reference.
 */
using System.Collections.Generic;

namespace MelroBex.Handlers.Element
{
    public interface IColumnHandler
    {
        IEnumerable<string> ListColumns();

        void GetColumnInfo(ref ColumnInfo info);
    }
}
