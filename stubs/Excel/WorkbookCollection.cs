// Stand-in for Microsoft Excel's interop library: the open workbooks of one Excel application.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    internal class WorkbookCollection : Workbooks
    {
        private readonly Application _application;
        private readonly List<Workbook> _open = new List<Workbook>();

        internal WorkbookCollection(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Reads the file's sheets at once (see Workbook); a missing file throws FileNotFoundException.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
            object AddToMru, object Local, object CorruptLoad)
        {
            var workbook = new Workbook(_application, this, Filename);
            _open.Add(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator()
        {
            return _open.GetEnumerator();
        }

        internal void Remove(Workbook workbook)
        {
            _open.Remove(workbook);
        }

        internal void CloseAll()
        {
            _open.Clear();
        }
    }
}
