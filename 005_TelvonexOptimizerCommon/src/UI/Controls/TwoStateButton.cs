/*
 * Shows a two-option selector as two coloured halves with rounded outer corners, and each half has
 * an optional icon and a label. The single bool leftSelected is the only selection state. Every
 * property setter and every mouse event ends in UpdateUi, which works out each half's fill, corner
 * tint, icon tint and text colour from that bool and an optional hover side. The constructor must
 * load and rotate the corner image before its first UpdateUi, because UpdateUi tints whatever
 * image each corner box already holds. SelectionChanged is raised only by clicks, never by setting
 * LeftSelected in code.
 */
using Telvonex.OptimizerCommon.UI.Util;
using Telvonex.OptimizerCommon.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    public partial class TwoStateButton : UserControl
    {
        /// <summary>
        /// Shared source for all four corners; each corner box gets its own rotated clone, and when
        /// this is null the corners stay blank and are never tinted.
        /// </summary>
        private Image cornerImage;
        /// <summary>
        /// True means the left half is filled with ColorLeft; false means the right half is filled
        /// with ColorRight.
        /// </summary>
        private bool leftSelected = true;
        private Color colorLeft = TelvonexColors.Blue4;
        private Color colorRight = TelvonexColors.Red;
        private Color colorOff = TelvonexColors.Grey3;
        private Color colorHover = TelvonexColors.Grey4;
        private Color textColor = TelvonexColors.Grey7;
        private Color selectedTextColor = Color.White;

        [Localizable(false)]
        public TwoStateButton()
        {
            InitializeComponent();
            cornerImage = new OptimizerCommonResource("UI.Controls.Icons").GetImage("RoundedCorner");
            // One image serves all four corners: the upper left uses it as it is, and the other
            // three mirror or rotate it into place.
            RotateCorner(cornerLeftUpper, RotateFlipType.RotateNoneFlipNone);
            RotateCorner(cornerLeftLower, RotateFlipType.Rotate180FlipX);
            RotateCorner(cornerRightUpper, RotateFlipType.RotateNoneFlipX);
            RotateCorner(cornerRightLower, RotateFlipType.Rotate180FlipNone);

            // The child controls cover the whole surface and receive the mouse events themselves,
            // so each one is wired separately with the side it belongs to.
            AddListeners(ButtonLeft, true);
            AddListeners(ButtonRight, false);
            AddListeners(contentLeft, true);
            AddListeners(contentRight, false);
            AddListeners(textLeft, true);
            AddListeners(textRight, false);
            AddListeners(iconLeft, true);
            AddListeners(iconRight, false);
            AddListeners(iconContainerLeft, true);
            AddListeners(iconContainerRight, false);

            UpdateUi();
        }

        public event EventHandler SelectionChanged;
        public bool LeftSelected
        {
            get { return leftSelected; }
            // Repaints at once but raises no SelectionChanged.
            set { leftSelected = value; UpdateUi(); }
        }
        public Image IconLeft
        {
            get { return iconLeft.Image; }
            set
            {
                // A null value clears the box.
                iconLeft.Image = value;

                iconContainerLeft.Visible = value != null;
                UpdateUi();
            }
        }
        public Image IconRight
        {
            get { return iconRight.Image; }
            set
            {
                iconRight.Image = value;

                iconContainerRight.Visible = value != null;
                UpdateUi();
            }
        }
        public override Font Font
        {
            get { return textLeft.Font; }
            // Both labels share one font, and the getter reports the left label's.
            set { textLeft.Font = value; textRight.Font = value; }
        }
        public string TextLeft { get { return textLeft.Text; } set { textLeft.Text = value; } }
        public string TextRight { get { return textRight.Text; } set { textRight.Text = value; } }
        public Color ColorLeft { get { return colorLeft; } set { colorLeft = value; UpdateUi(); } }
        public Color ColorRight { get { return colorRight; } set { colorRight = value; UpdateUi(); } }
        public Color ColorOff { get { return colorOff; } set { colorOff = value; UpdateUi(); } }
        public Color ColorHover { get { return colorHover; } set { colorHover = value; UpdateUi(); } }
        public Color TextColor { get { return textColor; } set { textColor = value; UpdateUi(); } }
        public Color SelectedTextColor { get { return selectedTextColor; } set { selectedTextColor = value; UpdateUi(); } }
        public override Color BackColor
        {
            get => base.BackColor;
            set
            {
                // UpdateUi also paints this colour behind the corners, so it must run again to
                // keep the rounded cut-outs matching.
                base.BackColor = value;
                UpdateUi();
            }
        }

        private void RotateCorner(PictureBox pb, RotateFlipType rotateFlipType)
        {
            if (cornerImage == null)
            {
                pb.Image = null;
            }
            else
            {
                // RotateFlip changes an image in place, so it works on a clone; rotating
                // cornerImage itself would leave the next corner starting from an already turned
                // image.
                var rotatedImage = (Image)cornerImage.Clone();
                rotatedImage.RotateFlip(rotateFlipType);
                pb.Image = rotatedImage;
            }
        }

        private void AddListeners(Control control, bool isLeft)
        {
            control.Click += (o, e) =>
            {
                // Clicking the half that is already selected does nothing and raises no event.
                if (isLeft != LeftSelected)
                {
                    LeftSelected = !LeftSelected;
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            };
            // Hover shows only on the unselected half: UpdateUi ignores hoverLeft while the left
            // half is selected.
            control.MouseEnter += (o, e) => UpdateUi(isLeft, !isLeft);
            control.MouseLeave += (o, e) => UpdateUi();
        }

        private void UpdateUi(bool hoverLeft = false, bool hoverRight = false)
        {
            try
            {
                // colorFull is the left half's colour and colorEmpty the right half's. Example:
                // with LeftSelected false and the mouse over the left half, the left gets
                // ColorHover and the right ColorRight; leaving the left half restores ColorOff
                // there.
                var colorFull = LeftSelected
                    ? ColorLeft
                    : hoverLeft
                    ? ColorHover
                    : ColorOff;
                var colorEmpty = !LeftSelected
                    ? ColorRight
                    : hoverRight
                    ? ColorHover
                    : ColorOff;
                // The selected half's text and icon use SelectedTextColor, and the other half uses
                // TextColor.
                var contentLeftColor = !LeftSelected ? TextColor : SelectedTextColor;
                var contentRightColor = LeftSelected ? TextColor : SelectedTextColor;

                // The corner boxes and the outer panel take the control's BackColor, so the area
                // outside each rounded corner blends with the surroundings while the corner shape
                // carries its half's colour.
                cornerLeftLower.BackColor = BackColor;
                cornerLeftUpper.BackColor = BackColor;
                cornerRightLower.BackColor = BackColor;
                cornerRightUpper.BackColor = BackColor;
                tableLayoutPanel2.BackColor = BackColor;

                if (cornerImage != null)
                {
                    // Colorize works on the image the box already holds, so the rotation from the
                    // constructor is kept.
                    cornerLeftLower.Image = ImageManipulator.Colorize(cornerLeftLower.Image, colorFull);
                    cornerLeftUpper.Image = ImageManipulator.Colorize(cornerLeftUpper.Image, colorFull);
                    cornerRightLower.Image = ImageManipulator.Colorize(cornerRightLower.Image, colorEmpty);
                    cornerRightUpper.Image = ImageManipulator.Colorize(cornerRightUpper.Image, colorEmpty);
                }

                if (IconLeft != null)
                {
                    iconLeft.Image = ImageManipulator.Colorize(iconLeft.Image, contentLeftColor);
                }
                if (IconRight != null)
                {
                    iconRight.Image = ImageManipulator.Colorize(iconRight.Image, contentRightColor);
                }
                iconContainerLeft.Visible = IconLeft != null;
                iconContainerRight.Visible = IconRight != null;

                ButtonLeft.BackColor = colorFull;
                ButtonRight.BackColor = colorEmpty;
                textRight.ForeColor = contentRightColor;
                textLeft.ForeColor = contentLeftColor;
            }
            catch (Exception ex)
            {
                // Any failure while repainting is reported and swallowed, which can leave the
                // halves partly updated.
                Tracker.Instance.TrackException(ex);
            }
        }
    }
}
