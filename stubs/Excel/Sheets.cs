// Stand-in for Microsoft Excel's interop library: the worksheets of a workbook.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> _sheets;

        internal Sheets(IEnumerable<Worksheet> sheets)
        {
            _sheets = new List<Worksheet>(sheets);
        }

        public IEnumerator GetEnumerator()
        {
            return _sheets.GetEnumerator();
        }
    }
}
