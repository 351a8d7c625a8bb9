// Stands in for Infragistics' WinForms controls: UltraButton, UltraLabel, UltraZoomPanel (Win.Misc),
// UltraPictureBox (Win.UltraWinEditors), UltraProgressBar (Win.UltraWinProgressBar), the tool tips
// (Win.UltraWinToolTip) and ScrollBarLook (Win.UltraWinScrollBar), each on a WinForms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.Misc
{
    /// <summary>
    /// Button, label and zoom panel recopy their Appearance onto the base control whenever it
    /// raises Cambio, the picture box paints its own image and border, and the tool-tip manager
    /// hands text to one shared ToolTip. UseOsThemes, UseFlatMode, ShowOutline, BorderShadowColor
    /// and DrawBorderShadow are only stored, and nothing in this stub reads them.
    /// </summary>
    public class UltraButton : Button
    {
        Appearance appearance;
        Size imageSize;
        Font fuenteBase;

        public UltraButton()
        {
            ShowFocusRect = true;
            ShowOutline = true;
        }

        /// <summary>Colours, font, image and alignment of the button.</summary>
        public Appearance Appearance
        {
            get { return appearance ?? (Appearance = new Appearance()); }
            set { Appearance.Enlazar(ref appearance, value, Aplicar); }
        }

        /// <summary>The size the appearance's image is drawn at.</summary>
        public Size ImageSize { get { return imageSize; } set { imageSize = value; Aplicar(); } }
        public bool ShowFocusRect { get; set; }
        public bool ShowOutline { get; set; }
        public DefaultableBoolean UseOsThemes { get; set; }

        protected override bool ShowFocusCues => ShowFocusRect && base.ShowFocusCues;

        void Aplicar()
        {
            if (appearance == null) return;
            fuenteBase = fuenteBase ?? Font;
            appearance.AplicarA(this, fuenteBase);
            Image img = appearance.Image as Image;
            Image = img != null && !imageSize.IsEmpty ? new Bitmap(img, imageSize) : img;
            ImageAlign = ContentAlignment.MiddleCenter;
            TextAlign = appearance.Alineacion(ContentAlignment.MiddleCenter);
        }
    }

    public class UltraLabel : Label
    {
        Appearance appearance;
        Font fuenteBase;

        public Appearance Appearance
        {
            get { return appearance ?? (Appearance = new Appearance()); }
            set { Appearance.Enlazar(ref appearance, value, Aplicar); }
        }

        void Aplicar()
        {
            if (appearance == null) return;
            fuenteBase = fuenteBase ?? Font;
            appearance.AplicarA(this, fuenteBase);
            Image = appearance.Image as Image;
            TextAlign = appearance.Alineacion(ContentAlignment.TopLeft);
        }
    }

    /// <summary>A panel whose ClientArea holds the child controls and scrolls them.</summary>
    public class UltraZoomPanel : Panel, ISupportInitialize
    {
        Appearance appearance;

        public UltraZoomPanel()
        {
            ClientArea = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Transparent };
            Controls.Add(ClientArea);
        }

        public Panel ClientArea { get; }
        public DefaultableBoolean UseFlatMode { get; set; }
        public DefaultableBoolean UseOsThemes { get; set; }

        public Appearance Appearance
        {
            get { return appearance ?? (Appearance = new Appearance()); }
            set { Appearance.Enlazar(ref appearance, value, Aplicar); }
        }

        public new Size AutoScrollMinSize
        {
            get { return ClientArea.AutoScrollMinSize; }
            set { ClientArea.AutoScrollMinSize = value; }
        }

        void Aplicar()
        {
            if (appearance == null) return;
            appearance.AplicarA(this, Font);
            BackgroundImage = appearance.Image as Image;
        }

        public void BeginInit() { SuspendLayout(); }
        public void EndInit() { ResumeLayout(true); }
    }
}

namespace Infragistics.Win.UltraWinEditors
{
    /// <summary>Draws its image inside the padding, scaled as ScaleImage says, with an optional border.</summary>
    public class UltraPictureBox : Control, ISupportInitialize
    {
        Appearance appearance;
        object image;
        Size padding;
        ScaleImage scaleImage;
        UIElementBorderStyle borderStyle;

        public UltraPictureBox()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Appearance Appearance
        {
            get { return appearance ?? (Appearance = new Appearance()); }
            set { Appearance.Enlazar(ref appearance, value, Aplicar); }
        }

        void Aplicar()
        {
            if (appearance != null && !appearance.BackColor.IsEmpty) BackColor = appearance.BackColor;
            Invalidate();
        }

        public object Image { get { return image; } set { image = value; Invalidate(); } }
        public new Size Padding { get { return padding; } set { padding = value; Invalidate(); } }
        public ScaleImage ScaleImage { get { return scaleImage; } set { scaleImage = value; Invalidate(); } }
        public UIElementBorderStyle BorderStyle { get { return borderStyle; } set { borderStyle = value; Invalidate(); } }
        public Color BorderShadowColor { get; set; }
        public bool DrawBorderShadow { get; set; }

        /// <summary>Where the image goes: centred in the area left by the padding, scaled as ScaleImage says.</summary>
        internal Rectangle AreaImagen(Size tamano)
        {
            Rectangle area = new Rectangle(padding.Width, padding.Height, Math.Max(0, Width - 2 * padding.Width), Math.Max(0, Height - 2 * padding.Height));
            bool escalar = scaleImage == ScaleImage.Always ||
                (scaleImage == ScaleImage.OnlyWhenNeeded && (tamano.Width > area.Width || tamano.Height > area.Height));
            if (escalar && tamano.Width > 0 && tamano.Height > 0)
            {
                float f = Math.Min((float)area.Width / tamano.Width, (float)area.Height / tamano.Height);
                tamano = new Size((int)(tamano.Width * f), (int)(tamano.Height * f));
            }
            return new Rectangle(area.X + (area.Width - tamano.Width) / 2, area.Y + (area.Height - tamano.Height) / 2, tamano.Width, tamano.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image is Image img) e.Graphics.DrawImage(img, AreaImagen(img.Size));
            if (borderStyle == UIElementBorderStyle.Solid || borderStyle == UIElementBorderStyle.Raised || borderStyle == UIElementBorderStyle.SolidWithDashedLine)
            {
                Color color = appearance != null && !appearance.BorderColor.IsEmpty ? appearance.BorderColor : SystemColors.ControlDark;
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, color,
                    borderStyle == UIElementBorderStyle.SolidWithDashedLine ? ButtonBorderStyle.Dashed
                    : borderStyle == UIElementBorderStyle.Raised ? ButtonBorderStyle.Outset : ButtonBorderStyle.Solid);
            }
        }

        public void BeginInit() { }
        public void EndInit() { Invalidate(); }
    }
}

namespace Infragistics.Win.UltraWinProgressBar
{
    public class UltraProgressBar : ProgressBar { }
}

namespace Infragistics.Win.UltraWinScrollBar
{
    /// <summary>How the grid's scroll bars look (kept; the grid's scroll bars are the system ones).</summary>
    public class ScrollBarLook
    {
        public Appearance Appearance { get; set; }
        public Appearance ThumbAppearance { get; set; }
        public Appearance TrackAppearance { get; set; }
    }
}

namespace Infragistics.Win.UltraWinToolTip
{
    public class UltraToolTipInfo
    {
        public UltraToolTipInfo(string toolTipText, ToolTipImage toolTipImage, string toolTipTitle, DefaultableBoolean enabled)
        {
            ToolTipText = toolTipText;
            ToolTipImage = toolTipImage;
            ToolTipTitle = toolTipTitle;
            Enabled = enabled;
        }

        public string ToolTipText { get; set; }
        public ToolTipImage ToolTipImage { get; set; }
        public string ToolTipTitle { get; set; }
        public DefaultableBoolean Enabled { get; set; }
    }

    /// <summary>Shows each control's tool tip through a WinForms ToolTip.</summary>
    public class UltraToolTipManager : Component
    {
        readonly ToolTip toolTip = new ToolTip();

        public UltraToolTipManager(IContainer container)
        {
            container?.Add(this);
        }

        public Control ContainingControl { get; set; }

        public void SetUltraToolTip(Control control, UltraToolTipInfo info)
        {
            bool activo = info != null && info.Enabled != DefaultableBoolean.False;
            toolTip.SetToolTip(control, activo ? info.ToolTipText : null);
            // One ToolTip serves every control, so the title set last shows for all of them, and
            // an empty title leaves the earlier one in place; Infragistics keeps a title per
            // control. The ToolTipImage of the info is ignored here.
            if (activo && !string.IsNullOrEmpty(info.ToolTipTitle)) toolTip.ToolTipTitle = info.ToolTipTitle;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
