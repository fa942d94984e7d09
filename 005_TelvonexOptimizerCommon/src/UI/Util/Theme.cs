/*
 * Holds the shared look of the plug-in's Windows Forms and WPF UI. It defines a fixed palette of
 * RGB colours and a converter to WPF colours. A helper applies one flat style to a DataGridView
 * from a Theme. Bitmap routines brighten or recolour icons pixel by pixel. A link styler and a
 * ToolStrip renderer follow the client's current theme. The renderer and its colour table query
 * ClientControl.Instance.Theme every time they are asked for a colour, so menus pick up theme
 * changes without being rebuilt.
 */
using System;
using System.Drawing;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace Telvonex.OptimizerCommon.UI.Util
{
    /// <summary>
    /// Blue, Grey and Yellow run from lightest (lowest number) to darkest (highest number).
    /// </summary>
    public static class TelvonexColors
    {
        public static readonly Color Blue0 = Color.FromArgb(239, 249, 255);
        public static readonly Color Blue1 = Color.FromArgb(176, 233, 255);
        public static readonly Color Blue2 = Color.FromArgb(120, 217, 255);
        public static readonly Color Blue3 = Color.FromArgb(61, 200, 255);
        public static readonly Color Blue4 = Color.FromArgb(0, 157, 220);
        public static readonly Color Blue5 = Color.FromArgb(0, 130, 181);
        public static readonly Color Green = Color.FromArgb(141, 198, 63);
        public static readonly Color Grey1 = Color.FromArgb(250, 250, 250);
        public static readonly Color Grey2 = Color.FromArgb(244, 244, 244);
        public static readonly Color Grey3 = Color.FromArgb(230, 230, 230);
        public static readonly Color Grey4 = Color.FromArgb(205, 205, 205);
        public static readonly Color Grey5 = Color.FromArgb(178, 178, 178);
        public static readonly Color Grey6 = Color.FromArgb(140, 140, 140);
        public static readonly Color Grey7 = Color.FromArgb(102, 102, 102);
        public static readonly Color Grey8 = Color.FromArgb(77, 77, 77);
        public static readonly Color Grey9 = Color.FromArgb(55, 55, 55);
        public static readonly Color Grey10 = Color.FromArgb(43, 43, 43);
        public static readonly Color Grey11 = Color.FromArgb(31, 31, 31);
        public static readonly Color Red = Color.FromArgb(237, 26, 59);
        public static readonly Color Yellow1 = Color.FromArgb(255, 248, 227);
        public static readonly Color Yellow2 = Color.FromArgb(255, 233, 169);
        public static readonly Color Yellow3 = Color.FromArgb(255, 219, 110);
        public static readonly Color Yellow4 = Color.FromArgb(255, 204, 51);
        public static readonly Color Yellow5 = Color.FromArgb(240, 180, 0);
    }

    public static class ColorExtension
    {
        /// <summary>
        /// Alpha is carried over along with the colour channels, so transparency survives the
        /// conversion.
        /// </summary>
        public static System.Windows.Media.Color ToMediaColor(this Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }

    public class DataGridViewHelper
    {
        /// <summary>
        /// Replaces the grid's header and row default styles with new objects, so any styles set
        /// earlier are lost. Fonts are derived from dgv.Font, which must already be final when this
        /// is called.
        /// </summary>
        public void ApplyStyles(ref System.Windows.Forms.DataGridView dgv, Theme theme, bool alternatingRows = false)
        {
            var dataGridViewCellStylesColumnHeaders = new System.Windows.Forms.DataGridViewCellStyle();
            var dataGridViewCellStylesRows = new System.Windows.Forms.DataGridViewCellStyle();

            // AllCells sizes every column to fit its header and all cell contents.
            dgv.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            dgv.BackgroundColor = theme.BackColor;
            dgv.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dgv.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            dgv.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStylesColumnHeaders.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStylesColumnHeaders.BackColor = theme.BackColor;
            dataGridViewCellStylesColumnHeaders.Font = new System.Drawing.Font(dgv.Font, System.Drawing.FontStyle.Bold);
            dataGridViewCellStylesColumnHeaders.ForeColor = theme.ForeColor;
            dataGridViewCellStylesColumnHeaders.SelectionBackColor = theme.BackColor;
            dataGridViewCellStylesColumnHeaders.SelectionForeColor = theme.ForeColor;
            dataGridViewCellStylesColumnHeaders.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            dgv.ColumnHeadersDefaultCellStyle = dataGridViewCellStylesColumnHeaders;
            // The fixed 30-pixel header height holds only because DisableResizing stops the grid
            // from auto-sizing it.
            dgv.ColumnHeadersHeight = 30;
            dgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;

            dataGridViewCellStylesRows.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStylesRows.BackColor = theme.BackColor;
            dataGridViewCellStylesRows.Font = dgv.Font;
            dataGridViewCellStylesRows.ForeColor = theme.ForeColor;
            dataGridViewCellStylesRows.SelectionBackColor = theme.SelectedBackColor;
            dataGridViewCellStylesRows.SelectionForeColor = theme.SelectedForeColor;
            dataGridViewCellStylesRows.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            dgv.DefaultCellStyle = dataGridViewCellStylesRows;
            // With alternating rows, odd rows take the border colour as their background and even
            // rows keep the theme background.
            if (alternatingRows)
            {
                dgv.RowsDefaultCellStyle.BackColor = theme.BorderColor;
                dgv.AlternatingRowsDefaultCellStyle.BackColor = theme.BackColor;
            }

            // This later assignment replaces the None set above, so only horizontal lines between
            // rows are drawn, in GridColor.
            dgv.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            dgv.AdvancedColumnHeadersBorderStyle.Right = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.None;
            dgv.AdvancedColumnHeadersBorderStyle.Left = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.None;
            dgv.AdvancedColumnHeadersBorderStyle.Top = System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.None;
            // The line under the header is dropped when rows alternate, since the row shading
            // already separates them.
            dgv.AdvancedColumnHeadersBorderStyle.Bottom = alternatingRows ? System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.None : System.Windows.Forms.DataGridViewAdvancedCellBorderStyle.Single;

            // Without this, Windows visual styles would draw the headers and ignore the header
            // colours set above.
            dgv.EnableHeadersVisualStyles = false;
            dgv.GridColor = theme.BorderColor;
            dgv.Margin = new System.Windows.Forms.Padding(0);
            dgv.RowHeadersVisible = false;
            // Matches the 30-pixel header so that the header and data rows line up at equal
            // heights.
            dgv.RowTemplate.Height = 30;
            dgv.ColumnHeadersDefaultCellStyle.Padding = new System.Windows.Forms.Padding(0);
            dgv.RowsDefaultCellStyle.Padding = new System.Windows.Forms.Padding(2);
            dgv.AlternatingRowsDefaultCellStyle.Padding = new System.Windows.Forms.Padding(2);
        }
    }

    public static class ImageManipulator
    {
        /// <summary>
        /// Scales each colour channel by factor. A factor below 1 darkens and above 1 brightens.
        /// For example, with factor 1.5 the value 200 becomes 300, which is clamped to 255, while
        /// 100 becomes 150.
        /// </summary>
        public static Image AdjustBrightness(this Image image, double factor)
        {
            // Works on a copy, so the caller's image is left unchanged.
            Bitmap bmp = new Bitmap(image);

            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color color = bmp.GetPixel(x, y);

                    // Fully transparent pixels are skipped, which keeps the background of icons
                    // untouched.
                    if (color.A > 0)
                    {
                        // The cast truncates toward zero. Only the upper bound is clamped, so
                        // factor must not be negative, because Color.FromArgb rejects channel
                        // values below 0.
                        var r = (int) (factor * color.R);
                        var g = (int) (factor * color.G);
                        var b = (int) (factor * color.B);

                        if (r > 255)
                        {
                            r = 255;
                        }

                        if (g > 255)
                        {
                            g = 255;
                        }

                        if (b > 255)
                        {
                            b = 255;
                        }

                        var newColor = Color.FromArgb(color.A, r, g, b);
                        bmp.SetPixel(x, y, newColor);
                    }
                }
            }

            return bmp;
        }

        /// <summary>
        /// Paints every visible pixel in one colour while keeping each pixel's alpha, which
        /// preserves anti-aliased edges. The image must be a Bitmap, or the cast throws. It is
        /// changed in place and returned as the same object.
        /// </summary>
        public static Image Colorize(this Image image, Color color)
        {
            Bitmap bmp = (Bitmap) image;
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color pixel = bmp.GetPixel(x, y);

                    if (pixel.A > 0)
                    {
                        var colored = Color.FromArgb(pixel.A, color.R, color.G, color.B);
                        bmp.SetPixel(x, y, colored);
                    }
                }
            }

            return bmp;
        }

        /// <summary>
        /// Recolours only pixels close to srcColor, again in place on a Bitmap. Closeness is the
        /// sum of the absolute channel differences divided by 765, giving a value from 0 to 1.
        /// </summary>
        public static Image Colorize(this Image image, Color srcColor, Color destColor, float treshold)
        {
            Bitmap bmp = (Bitmap) image;
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color pixel = bmp.GetPixel(x, y);

                    // Example: a pixel of (100,100,100) against a source of (110,90,100) differs
                    // by 20. Dividing 20 by 765 gives about 0.026, which is recoloured at
                    // threshold 0.05. A threshold of 0 matches nothing because the comparison is
                    // strict.
                    if (pixel.A > 0 && (Math.Abs(pixel.R - srcColor.R) + Math.Abs(pixel.G - srcColor.G) + Math.Abs(pixel.B - srcColor.B)) / (3 * 255f) < treshold)
                    {
                        var colored = Color.FromArgb(pixel.A, destColor.R, destColor.G, destColor.B);
                        bmp.SetPixel(x, y, colored);
                    }
                }
            }

            return bmp;
        }
    }

    internal class Styler
    {
        /// <summary>
        /// Theme types other than Dark and Light leave the link's colours as they are.
        /// </summary>
        public static void Style(ref System.Windows.Forms.LinkLabel linklabel)
        {
            // Light blues are used on the dark background and dark greys on the light background,
            // so that links keep their contrast.
            if (ClientControl.Instance.Theme.ThemeType == ThemeType.Dark)
            {
                linklabel.LinkColor = TelvonexColors.Blue4;
                linklabel.ActiveLinkColor = TelvonexColors.Blue5;
            }
            else if (ClientControl.Instance.Theme.ThemeType == ThemeType.Light)
            {
                linklabel.LinkColor = TelvonexColors.Grey8;
                linklabel.ActiveLinkColor = TelvonexColors.Grey11;
            }
        }
    }

    public class ThemeToolStripRenderer : System.Windows.Forms.ToolStripProfessionalRenderer
    {
        /// <summary>
        /// The constructor is private, so instances come only from Create. Each instance always
        /// uses the theme-reading colour table.
        /// </summary>
        private ThemeToolStripRenderer() : base(new ThemeColorTable())
        {
        }

        public static System.Windows.Forms.ToolStripRenderer Create()
        {
            return new ThemeToolStripRenderer();
        }

        /// <summary>
        /// Only menu item arrows are recoloured. Other items keep whatever colour the base renderer
        /// gives them.
        /// </summary>
        protected override void OnRenderArrow(System.Windows.Forms.ToolStripArrowRenderEventArgs e)
        {
            if (e.Item is System.Windows.Forms.ToolStripMenuItem)
            {
                e.ArrowColor = ClientControl.Instance.Theme.TextColor;
            }

            base.OnRenderArrow(e);
        }

        /// <summary>
        /// All item text uses the client theme's text colour, overriding any ForeColor set on
        /// individual items.
        /// </summary>
        protected override void OnRenderItemText(System.Windows.Forms.ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = ClientControl.Instance.Theme.TextColor;
            base.OnRenderItemText(e);
        }

        /// <summary>
        /// Only the colours overridden here follow the client theme. Every other table colour keeps
        /// the ProfessionalColorTable default.
        /// </summary>
        public class ThemeColorTable : System.Windows.Forms.ProfessionalColorTable
        {
            public override System.Drawing.Color MenuBorder
            {
                get
                {
                    return ClientControl.Instance.Theme.SeparatorLinesColor;
                }
            }

            /// <summary>
            /// Any theme type that is not Dark falls through to the light value.
            /// </summary>
            public override System.Drawing.Color MenuItemBorder
            {
                get
                {
                    // These fixed RGB values are used instead of a theme colour so the border can
                    // differ between dark and light themes.
                    if (ClientControl.Instance.Theme.ThemeType == ThemeType.Dark)
                    {
                        return Color.FromArgb(75, 125, 146);
                    }
                    else
                    {
                        return Color.FromArgb(178, 225, 245);
                    }
                }
            }

            public override System.Drawing.Color ToolStripDropDownBackground
            {
                get
                {
                    return ClientControl.Instance.Theme.BackgroundColor;
                }
            }

            public override System.Drawing.Color ImageMarginGradientBegin
            {
                get
                {
                    return ClientControl.Instance.Theme.BackgroundColor;
                }
            }

            public override System.Drawing.Color ImageMarginGradientMiddle
            {
                get
                {
                    return ClientControl.Instance.Theme.BackgroundColor;
                }
            }

            public override System.Drawing.Color ImageMarginGradientEnd
            {
                get
                {
                    return ClientControl.Instance.Theme.BackgroundColor;
                }
            }

            public override System.Drawing.Color ButtonCheckedGradientBegin
            {
                get
                {
                    return ClientControl.Instance.Theme.BackgroundColor;
                }
            }

            public override System.Drawing.Color ButtonCheckedGradientMiddle
            {
                get
                {
                    return ClientControl.Instance.Theme.BackgroundColor;
                }
            }

            public override System.Drawing.Color ButtonCheckedGradientEnd
            {
                get
                {
                    return ClientControl.Instance.Theme.BackgroundColor;
                }
            }

            /// <summary>
            /// Any theme type other than Dark uses the light highlight.
            /// </summary>
            public override System.Drawing.Color MenuItemSelected
            {
                get
                {
                    if (ClientControl.Instance.Theme.ThemeType == ThemeType.Dark)
                    {
                        return System.Drawing.Color.FromArgb(44, 60, 68);
                    }
                    else
                    {
                        return System.Drawing.Color.FromArgb(228, 242, 248);
                    }
                }
            }
        }
    }
}
