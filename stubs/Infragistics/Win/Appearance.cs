// Stands in for Infragistics' WinForms controls (Infragistics.Win): the appearance object that the
// designers give the Ultra* controls, its font data and the enums they set.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
    /// <summary>
    /// Keeps the look that the stub controls read: each settable property, and the font's bold or
    /// size, raises Cambio on change, and Enlazar moves an owner's repaint handler from the old
    /// appearance to the new one and repaints at once. AplicarA puts only back colour, fore colour,
    /// cursor and font on a control, and Alineacion gives the text alignment; the other colours,
    /// gradient, alpha and image alignment are stored, but nothing in this stub draws them, while
    /// Infragistics paints them.
    /// </summary>
    public enum DefaultableBoolean { Default, True, False }

    public enum Alpha { Default, Opaque, Transparent }

    public enum GradientStyle { Default, None, VerticalBump }

    public enum HAlign { Default, Left, Center, Right }

    public enum VAlign { Default, Top, Middle, Bottom }

    public enum HeaderStyle { Default, Standard, WindowsXPCommand }

    public enum ScaleImage { Never, OnlyWhenNeeded, Always }

    public enum ToolTipImage { None, Default }

    public enum UIElementBorderStyle { Default, None, Solid, Raised, SolidWithDashedLine }

    /// <summary>
    /// Only bold and point size are kept here, while Infragistics' FontData also carries the font
    /// name, italic, underline and strikeout.
    /// </summary>
    public class FontData
    {
        internal event Action Cambio;
        DefaultableBoolean bold;
        float sizeInPoints;

        public DefaultableBoolean Bold { get { return bold; } set { bold = value; Cambio?.Invoke(); } }

        public string BoldAsString
        {
            get { return bold.ToString(); }
            set { Bold = (DefaultableBoolean)Enum.Parse(typeof(DefaultableBoolean), value, true); }
        }

        public float SizeInPoints { get { return sizeInPoints; } set { sizeInPoints = value; Cambio?.Invoke(); } }

        /// <summary>The font that results from applying this data to a base font.</summary>
        internal Font Aplicar(Font baseFont)
        {
            if (bold == DefaultableBoolean.Default && sizeInPoints <= 0) return baseFont;
            FontStyle estilo = bold == DefaultableBoolean.True ? baseFont.Style | FontStyle.Bold
                : bold == DefaultableBoolean.False ? baseFont.Style & ~FontStyle.Bold : baseFont.Style;
            return new Font(baseFont.FontFamily, sizeInPoints > 0 ? sizeInPoints : baseFont.SizeInPoints, estilo, GraphicsUnit.Point);
        }
    }

    /// <summary>Colours, font, image and alignment; an owner repaints when one changes.</summary>
    public class Appearance
    {
        internal event Action Cambio;
        Color backColor, backColor2, backColorDisabled, backColorDisabled2, borderColor, borderColor2, borderColor3DBase, foreColor, foreColorDisabled;
        Alpha backColorAlpha;
        GradientStyle backGradientStyle;
        Cursor cursor;
        object image;
        HAlign imageHAlign, textHAlign;
        VAlign imageVAlign, textVAlign;

        public Appearance()
        {
            FontData = new FontData();
            FontData.Cambio += () => Cambio?.Invoke();
        }

        void Set<T>(ref T campo, T valor) { campo = valor; Cambio?.Invoke(); }

        public Color BackColor { get { return backColor; } set { Set(ref backColor, value); } }
        public Color BackColor2 { get { return backColor2; } set { Set(ref backColor2, value); } }
        public Alpha BackColorAlpha { get { return backColorAlpha; } set { Set(ref backColorAlpha, value); } }
        public Color BackColorDisabled { get { return backColorDisabled; } set { Set(ref backColorDisabled, value); } }
        public Color BackColorDisabled2 { get { return backColorDisabled2; } set { Set(ref backColorDisabled2, value); } }
        public GradientStyle BackGradientStyle { get { return backGradientStyle; } set { Set(ref backGradientStyle, value); } }
        public Color BorderColor { get { return borderColor; } set { Set(ref borderColor, value); } }
        public Color BorderColor2 { get { return borderColor2; } set { Set(ref borderColor2, value); } }
        public Color BorderColor3DBase { get { return borderColor3DBase; } set { Set(ref borderColor3DBase, value); } }
        public Cursor Cursor { get { return cursor; } set { Set(ref cursor, value); } }
        public Color ForeColor { get { return foreColor; } set { Set(ref foreColor, value); } }
        public Color ForeColorDisabled { get { return foreColorDisabled; } set { Set(ref foreColorDisabled, value); } }
        public FontData FontData { get; }
        public object Image { get { return image; } set { Set(ref image, value); } }
        public HAlign ImageHAlign { get { return imageHAlign; } set { Set(ref imageHAlign, value); } }
        public VAlign ImageVAlign { get { return imageVAlign; } set { Set(ref imageVAlign, value); } }
        public HAlign TextHAlign { get { return textHAlign; } set { Set(ref textHAlign, value); } }
        public VAlign TextVAlign { get { return textVAlign; } set { Set(ref textVAlign, value); } }

        public string TextHAlignAsString
        {
            get { return textHAlign.ToString(); }
            set { TextHAlign = (HAlign)Enum.Parse(typeof(HAlign), value, true); }
        }

        public string TextVAlignAsString
        {
            get { return textVAlign.ToString(); }
            set { TextVAlign = (VAlign)Enum.Parse(typeof(VAlign), value, true); }
        }

        /// <summary>Gives an owner a new appearance, moving its repaint from the old one, and repaints.</summary>
        internal static void Enlazar(ref Appearance campo, Appearance nueva, Action repintar)
        {
            if (campo != null) campo.Cambio -= repintar;
            campo = nueva;
            if (campo != null) campo.Cambio += repintar;
            repintar();
        }

        /// <summary>Back to no settings at all.</summary>
        public void Reset()
        {
            backColor = backColor2 = backColorDisabled = backColorDisabled2 = Color.Empty;
            borderColor = borderColor2 = borderColor3DBase = foreColor = foreColorDisabled = Color.Empty;
            backColorAlpha = Alpha.Default;
            backGradientStyle = GradientStyle.Default;
            cursor = null;
            image = null;
            imageHAlign = textHAlign = HAlign.Default;
            imageVAlign = textVAlign = VAlign.Default;
            FontData.Bold = DefaultableBoolean.Default;
            FontData.SizeInPoints = 0;
            Cambio?.Invoke();
        }

        /// <summary>The content alignment from TextHAlign / TextVAlign (or the given default).</summary>
        internal ContentAlignment Alineacion(ContentAlignment porDefecto)
        {
            int col = textHAlign == HAlign.Left ? 0 : textHAlign == HAlign.Center ? 1 : textHAlign == HAlign.Right ? 2 : -1;
            int fila = textVAlign == VAlign.Top ? 0 : textVAlign == VAlign.Middle ? 1 : textVAlign == VAlign.Bottom ? 2 : -1;
            int d = (int)Math.Log((int)porDefecto, 2);
            if (col < 0) col = d % 4;
            if (fila < 0) fila = d / 4;
            return (ContentAlignment)(1 << (fila * 4 + col));
        }

        /// <summary>Applies the colours, font and cursor to a control (the settings left empty keep the control's own).</summary>
        internal void AplicarA(Control control, Font fuenteBase)
        {
            if (!backColor.IsEmpty) control.BackColor = backColor;
            if (!foreColor.IsEmpty) control.ForeColor = foreColor;
            if (cursor != null) control.Cursor = cursor;
            control.Font = FontData.Aplicar(fuenteBase);
        }
    }
}
