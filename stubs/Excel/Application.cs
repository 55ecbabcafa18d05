// Stand-in for Microsoft Excel's interop library: an Excel application that opens workbooks as text and exports them as PDF.
namespace Microsoft.Office.Interop.Excel
{
    public class Application : _Application
    {
        private readonly WorkbookCollection _workbooks;

        public Application()
        {
            _workbooks = new WorkbookCollection(this);
        }

        public Workbooks Workbooks
        {
            get { return _workbooks; }
        }

        public string _Default
        {
            get { return "Microsoft Excel"; }
        }

        public bool DisplayAlerts { get; set; } = true;

        public bool ScreenUpdating { get; set; } = true;

        public bool DisplayDocumentActionTaskPane { get; set; }

        /// <summary>
        /// Closes every workbook still open.
        /// </summary>
        public void Quit()
        {
            _workbooks.CloseAll();
        }
    }
}
