/*
 * Wraps a WPF ComboBox in a UserControl and exposes it through Windows Forms-style members such as
 * DataSource, DisplayMember, Enabled and the two Changed events, so form code can use it in the
 * same way. Every member forwards to the inner WpfComboBox. The DataSource and SelectedItem
 * setters marshal onto the control's dispatcher thread.
 */
using System.Windows.Controls;

namespace Telvonex.OptimizerCommon.UI.Wpf
{
    /// <summary>
    /// Interaction logic for XProtectComboBox.xaml
    /// </summary>
    public partial class XProtectComboBox : UserControl
    {
        public XProtectComboBox()
        {
            InitializeComponent();
            // Subscribes in the constructor, after InitializeComponent has created WpfComboBox, so
            // both changed events are available for the control's whole lifetime.
            WpfComboBox.SelectionChanged += WpfComboBox_SelectionChanged;
        }

        public event System.EventHandler SelectedValueChanged;
        public event System.EventHandler SelectedIndexChanged;

        public ItemCollection Items
        {
            get
            {
                return WpfComboBox.Items;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return WpfComboBox.SelectedIndex;
            }
            set
            {
                WpfComboBox.SelectedIndex = value;
            }
        }

        public System.Collections.IEnumerable DataSource
        {
            get
            {
                return WpfComboBox.ItemsSource;
            }
            set
            {
                // Invoke blocks until the assignment has run on the control's thread, so it can be
                // called from a worker thread. Other setters lack this and need the UI thread.
                this.Dispatcher?.Invoke(new System.Action(() =>
                {
                    WpfComboBox.ItemsSource = value;
                }));
            }
        }

        public object SelectedItem
        {
            get
            {
                return WpfComboBox.SelectedItem;
            }
            set
            {
                // Synchronous, like the DataSource setter, so SelectionChanged and the forwarded
                // events fire before the setter returns.
                this.Dispatcher?.Invoke(new System.Action(() =>
                {
                    WpfComboBox.SelectedItem = value;
                }));
            }
        }

        public string DisplayMember
        {
            get
            {
                return WpfComboBox.DisplayMemberPath;
            }
            set
            {
                WpfComboBox.DisplayMemberPath = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return WpfComboBox.IsEnabled;
            }
            set
            {
                WpfComboBox.IsEnabled = value;
            }
        }

        public void DropDownComboBox()
        {
            WpfComboBox.IsDropDownOpen = true;
        }

        /// <summary>
        /// Both events fire together on every selection change. The sender passed on is the inner
        /// ComboBox, not this control.
        /// </summary>
        private void WpfComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes that occur while the list is empty, such as after the source has been
            // cleared, raise no events.
            if (((ComboBox)sender).Items.Count > 0)
            {
                SelectedValueChanged?.Invoke(sender, e);
                SelectedIndexChanged?.Invoke(sender, e);
            }
        }
    }
}
