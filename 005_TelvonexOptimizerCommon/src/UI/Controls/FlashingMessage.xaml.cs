/*
 * Shows a text that fades in over 0.5 s, stays for 3 s and fades out by 4 s. Two XAML storyboards
 * drive it, one on the text block and one on its border. The control is its own DataContext, so
 * the XAML binds straight to Text, the alignments and the brushes. A running flag ignores new
 * starts until the text storyboard completes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Telvonex.OptimizerCommon.Properties;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    public partial class FlashingMessage
    {
        /// <summary>
        /// These must match the x:Key values of the storyboards in the XAML.
        /// </summary>
        [Localizable(false)]
        private const string StartFlashingResourceKey = "startFlashing";
        [Localizable(false)]
        private const string StartFlashingBgResourceKey = "startFlashingBg";

        /// <summary>
        /// Set by StartFlashing and cleared only when the text storyboard completes.
        /// </summary>
        private bool running;
        
        public FlashingMessage()
        {
            InitializeComponent();
            DataContext = this; // Enable binding to the Text property
        }

        /// <summary>
        /// StartFlashing does not read these timing values; the key times are fixed in the XAML.
        /// </summary>
        public Duration FadeDuration { get; set; } = TimeSpan.FromMilliseconds(500);
        public TimeSpan FadeInDelay { get; set; } = new TimeSpan(0);
        public TimeSpan FadeOutDelay { get; set; } = new TimeSpan(0, 0, 3);
        public string Text { get; set; } = Properties.Resources.FlashingMessageSaved;
        public TextAlignment TextAlignment { get; set; } = TextAlignment.Right;
        public HorizontalAlignment HorizontalLabelAlignment { get; set; } = HorizontalAlignment.Right;
        /// <summary>
        /// With the defaults: 500 ms + 500 ms + 3 s = 4 s, the same as the storyboards' last key
        /// frame.
        /// </summary>
        public TimeSpan DelayTime => (FadeDuration + FadeDuration).TimeSpan + FadeOutDelay;

        public Color MainColor { get; set; }
        public Color ActiveColor { get; set; }
        public Color MainBackColor { get; set; }
        public Color ActiveBackColor { get; set; }

        /// <summary>
        /// A new brush is built from the current colour on every read.
        /// </summary>
        public SolidColorBrush MainBrush => new SolidColorBrush(MainColor);
        public SolidColorBrush MainBackgroundBrush => new SolidColorBrush(MainBackColor);
        public SolidColorBrush ActiveBrush => new SolidColorBrush(ActiveColor);
        public SolidColorBrush ActiveBackgroundBrush => new SolidColorBrush(ActiveBackColor);

        /// <summary>
        /// Copies each System.Drawing colour channel by channel into a WPF colour, alpha included.
        /// </summary>
        public void SetColors(System.Drawing.Color foreColor, System.Drawing.Color foreColorActive,
            System.Drawing.Color backColor, System.Drawing.Color backColorActive)
        {
            MainColor = Color.FromArgb(foreColor.A, foreColor.R, foreColor.G, foreColor.B);
            ActiveColor = Color.FromArgb(foreColorActive.A, foreColorActive.R, foreColorActive.G, foreColorActive.B);
            MainBackColor = Color.FromArgb(backColor.A, backColor.R, backColor.G, backColor.B);
            ActiveBackColor = Color.FromArgb(backColorActive.A, backColorActive.R, backColorActive.G, backColorActive.B);
        }

        /// <summary>
        /// A missing resource, or one that is not a Storyboard, turns into null through "as" and is
        /// skipped. running is still set in that case.
        /// </summary>
        public void StartFlashing()
        {
            if (running) return;
            
            running = true;
            (FindResource(StartFlashingResourceKey) as System.Windows.Media.Animation.Storyboard)?.Begin(textBlock);
            (FindResource(StartFlashingBgResourceKey) as System.Windows.Media.Animation.Storyboard)?.Begin(border);
        }

        /// <summary>
        /// Attached only to the text storyboard; both storyboards share the same 4-second timeline.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e) {
            running = false;
        }
    }
}
