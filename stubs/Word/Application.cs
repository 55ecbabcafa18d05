// Stand-in for Microsoft Word's interop library: a Word application that opens files as text and exports them as PDF.
namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        bool Visible { get; set; }

        WdAlertLevel DisplayAlerts { get; set; }

        Documents Documents { get; }

        float InchesToPoints(float Inches);

        void Quit();
    }

    public class Application : _Application
    {
        private readonly Documents _documents = new Documents();

        public bool Visible { get; set; }

        public WdAlertLevel DisplayAlerts { get; set; }

        public Documents Documents
        {
            get { return _documents; }
        }

        public float InchesToPoints(float Inches)
        {
            return Inches * 72f;
        }

        /// <summary>
        /// Nothing to end: the stand-in holds no process, and its documents keep no file open.
        /// </summary>
        public void Quit()
        {
        }
    }
}
