// Stand-in for Microsoft Excel's interop library: a workbook holding the text of each sheet of the file opened.
using System;
using System.IO;
using System.Linq;
using PdfWriter;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        private readonly WorkbookCollection _workbooks;
        private readonly Sheets _worksheets;

        internal Workbook(Application application, WorkbookCollection workbooks, string path)
        {
            Application = application;
            _workbooks = workbooks;
            _worksheets = new Sheets(TextExtract.ReadSheets(path).Select(text => new Worksheet(text)));
        }

        public Application Application { get; private set; }

        public Sheets Worksheets
        {
            get { return _worksheets; }
        }

        /// <summary>
        /// Writes one PDF page per sheet, in each sheet's orientation; a sheet's text shrinks to fit
        /// its page.
        /// </summary>
        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename)
        {
            if (Type != XlFixedFormatType.xlTypePDF) {
                throw new NotSupportedException("The Excel stand-in exports PDF only.");
            }
            var pages = _worksheets.OfType<Worksheet>().Select(sheet => TextPdf.Fit(sheet.Text, sheet.Layout())).ToList();
            TextPdf.Write(Path.GetFullPath((string)Filename), pages);
        }

        public void Close()
        {
            _workbooks.Remove(this);
        }
    }
}
