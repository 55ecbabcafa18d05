using System.Drawing;

namespace AEPShared
{
    /// <summary>
    /// Font name, size and style, e.g. for printing plain text.
    /// </summary>
    public class BasicFontSettings
    {
        public string Name { get; set; }
        public float Size { get; set; }
        public FontStyle Style { get; set; }

        public BasicFontSettings()
        {
            Name = "Arial";
            Size = 10f;
            Style = FontStyle.Regular;
        }
    }
}
