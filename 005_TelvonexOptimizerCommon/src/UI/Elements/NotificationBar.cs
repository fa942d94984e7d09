/*
 * A themable bar with an icon, a message whose bracketed parts become clickable links, an optional
 * text box and a close button. Setting Info strips the brackets and records, for each link, its
 * position, its order number as link data and its plain text as name. A click stores the number
 * and name in ClickedLinkIndex and ClickedLinkName before raising OnLinkClicked, so handlers read
 * them from the bar. Pressing Enter in the text box acts like a click on the first link, or like
 * the close button when there are no links.
 */
using Telvonex.OptimizerCommon.UI.Util;
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Elements
{
    /// <summary>
    /// NotificationBar is a reusable UI component that can be embedded within a UserControl or Form.
    /// The NotificationBar has an icon, progress ring and information message that can include multiple clickable links.
    /// The messages also support displaying a uri enclosed in [] brackets as a link.
    /// The notification bar can also be closed by a close button.
    /// </summary>
    public partial class NotificationBar : UserControl, ISupportTheme
    {
        /// <summary>
        /// Matches "[" followed by any run of characters other than "]" and then "]"; brackets do
        /// not nest, so in "a [b [c] d]" the match is "[b [c]".
        /// </summary>
        private readonly string linkPattern = @"\[[^\]]*\]";
        /// <summary>
        /// Read by the Icon setter so that changing the icon while progress is shown does not
        /// replace the progress image.
        /// </summary>
        private bool showProgress = false;
        private string infoText = string.Empty;
        /// <summary>
        /// Kept apart from the picture box image so it can be restored when ShowProgress is turned
        /// off.
        /// </summary>
        private Image icon;

        /// <summary>
        /// Triggered when the close button is clicked.
        /// </summary>
        public event EventHandler OnClose;

        /// <summary>
        /// Triggered when a link on the NotificationBar is clicked.
        /// </summary>
        public event EventHandler OnLinkClicked;

        /// <summary>
        /// Returns the index of the link that was clicked as it appears on the description as a string.
        /// </summary>
        public int ClickedLinkIndex { get; private set; }

        /// <summary>
        /// The name of the link that was clicked as it appears on the description as a string.
        /// </summary>
        public string ClickedLinkName { get; private set; }

        /// <summary>
        /// Additional data that is to be associated with this notification bar.
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// Returns the user input from the user input text box.
        /// </summary>
        public string UserInput { get => userInputTextBox.Text; set => userInputTextBox.Text = value; }

        /// <summary>
        /// The notification bar can have multiple link specified as a simple string pattern as [link].
        /// Everything [] enclosed within this string is parsed and set as a link.
        /// </summary>
        public string Info
        {
            get => infoText;

            set
            {
                infoText = value;
                // Parsing runs on every set because it rebuilds both the displayed text and the
                // link list from the new value.
                ParseDescription(value);
            }
        }

        /// <summary>
        /// The icon to be displayed, along with the information ie when the progressbar is hidden.
        /// </summary>
        public Image Icon
        {
            get => icon;

            set
            {
                icon = value;
                if (!showProgress)
                {
                    pictureBox.Image = icon;
                }
            }
        }

        /// <summary>
        /// The icon that is to be displayed as a progress bar.
        /// </summary>
        public Image ProgressIcon { get; set; }

        /// <summary>
        /// Toggles the display to display the icon or the progress icon.
        /// </summary>
        public bool ShowProgress
        {
            get => showProgress;
            set
            {
                showProgress = value;
                // With no ProgressIcon set, turning progress on falls back to the plain icon.
                if (showProgress && ProgressIcon != null)
                {
                    pictureBox.Image = ProgressIcon;
                }
                else
                {
                    pictureBox.Image = icon;
                }
            }
        }

        /// <summary>
        /// Controls only whether the text box is visible; the Enter handling in
        /// UserInputTextBox_KeyUp applies whenever the box has focus.
        /// </summary>
        public bool EnableUserInput { get => userInputTextBox.Visible; set => userInputTextBox.Visible = value; }

        /// <summary>
        /// Creates the NotificationBar with a provided close icon.
        /// The rest of the controls are initialized as part of the NotificationBar.
        /// </summary>
        /// <param name="closeIcon">The icon used for the close button.</param>
        public NotificationBar(Image closeIcon)
        {
            InitializeComponent();
            closeButton.Image = closeIcon;
            infoLabel.LinkBehavior = LinkBehavior.HoverUnderline;
            infoLabel.ForeColor = SystemColors.GrayText;
            infoLabel.LinkColor = TelvonexColors.Blue4;
            infoLabel.ActiveLinkColor = TelvonexColors.Blue5;
        }

        /// <summary>
        /// Set notification colors
        /// </summary>
        /// <param name="theme"></param>
        public void ApplyTheme(Theme theme)
        {
            BackColor = theme.BackColor;
            infoLabel.BackColor = theme.BackColor;
            infoLabel.ForeColor = theme.ForeColor;
            // The text box uses plain white or black chosen by the theme hint, not the theme's own
            // colors.
            userInputTextBox.BackColor = theme.ThemeHint == ThemeHint.Light ? Color.White : Color.Black;
            userInputTextBox.ForeColor = theme.ThemeHint == ThemeHint.Light ? Color.Black : Color.White;

            borderPanel.BackColor = theme.BorderColor;

            // Recolors the current image, so each call recolors the result of the previous call
            // rather than the image passed to the constructor.
            closeButton.Image = ImageManipulator.Colorize(closeButton.Image, theme.ForeColor);

            if (pictureBox.Image != null)
            {
                // Only the image shown right now is recolored; the stored Icon and ProgressIcon
                // are left as they were.
                pictureBox.Image = ImageManipulator.Colorize(pictureBox.Image, theme.ForeColor);
            }
        }

        /// <summary>
        /// Finds all the links present in the description string.
        /// Creates the link and positions it appropriately.
        /// The link is decorated using the settings specified in the constructor.
        /// Assumes that the description will only contain links defined within [].
        /// </summary>
        private void ParseDescription(string description)
        {
            // Clearing first is needed because the label would otherwise keep links from the
            // previous text, with positions that no longer fit it.
            infoLabel.Links.Clear();

            // Get list of all links.
            description = description ?? string.Empty;
            MatchCollection links = Regex.Matches(description, linkPattern, RegexOptions.Multiline);
            // Counts the links seen so far and also serves as each link's data, giving indexes 0,
            // 1, 2 in order of appearance.
            var linkCount = 0;
            foreach (Match link in links)
            {
                // Move each link's occurance to the left by 2 * linkCount to account for the [] removal.
                var linkStart = link.Index - (2 * linkCount);
                // Length without the two brackets, so "[docs]" gives 4.
                var linkLength = link.Value.Length - 2;

                var currentLink = new LinkLabel.Link(linkStart, linkLength, linkCount);
                // [] get removed in the FinalDescription, so remove it from the link name as well.
                currentLink.Name = Regex.Replace(link.Value, @"[\[\]]", string.Empty);
                infoLabel.Links.Add(currentLink);
                linkCount++;
            }

            // Every bracket, matched or not, is removed from the displayed text, so the label can
            // never show a literal bracket.
            infoLabel.Text = Regex.Replace(description, @"[\[\]]", string.Empty);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        private void InfoLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // LinkData holds the int set in ParseDescription, which is what makes this cast hold
            // for links created there.
            ClickedLinkIndex = (int)e.Link.LinkData;
            ClickedLinkName = e.Link.Name;
            OnLinkClicked?.Invoke(this, EventArgs.Empty);
        }

        private void UserInputTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter triggers an action; other keys just edit UserInput.
            if (e.KeyCode == Keys.Return)
            {
                // Take first link as user input
                if (infoLabel.Links.Count > 0)
                {
                    // Handlers receive index 0 and the first link's name, exactly as for a click,
                    // so they cannot tell Enter from a click.
                    ClickedLinkIndex = (int)infoLabel.Links[0].LinkData;
                    ClickedLinkName = infoLabel.Links[0].Name;
                    OnLinkClicked?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // With no links, Enter dismisses the bar the same way the close button does.
                    OnClose?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
