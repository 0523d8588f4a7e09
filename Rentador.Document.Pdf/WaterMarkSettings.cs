namespace Rentador.Document.Pdf
{
    public enum WaterMarkLayout
    {
        Behind,
        Top
    }

    /// <summary>
    /// The gd:watermark settings; the text is drawn numHorizontal x numVertical times a page.
    /// </summary>
    public class WaterMarkSettings
    {
        public string text;
        public string fontName;
        public float fontSize;
        public bool Bold;
        public bool Italic;
        public string fontColorName = "Black";
        public int numHorizontal = 1;
        public int numVertical = 1;
        public int Alignment;
        public WaterMarkLayout Layout;
    }
}
