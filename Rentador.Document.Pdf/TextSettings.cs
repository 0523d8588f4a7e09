using iTextSharp.text.pdf;

namespace Rentador.Document.Pdf
{
    /// <summary>
    /// Text attributes as gd:set-text and the text elements set them; copied by value, so a
    /// child's attributes don't reach its parent.
    /// </summary>
    public struct TextSettings
    {
        public BaseFont BaseFont;
        public float Size;
        public float CharacterSpacing;
        public float WordSpacing;
        public float LineSpacing;
        public float firstLineIndent;
        public float Rotation;
        public bool Bold;
        public bool Italic;
        public string fontColorName;
        public int Alignment;

        public TextSettings(TextSettings textSettings)
        {
            this = textSettings;
        }
    }

    public struct OtherSettings
    {
        public bool ZeroOmission;
    }
}
