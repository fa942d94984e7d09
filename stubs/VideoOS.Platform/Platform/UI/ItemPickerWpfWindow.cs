// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the client's WPF item
// picker window, a plain list of the items whose kind is in KindsFilter. OK gives the selected
// items; with AutoAccept a selection closes the window at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VideoOS.Platform.UI
{
    /// <summary>
    /// Items applies KindsFilter only when it is assigned, so changing the filter later does not
    /// re-filter, and a null or empty filter keeps every item. MultiSelect maps to extended list
    /// selection and every other mode to single selection; Dispose only detaches the items.
    /// </summary>
    public class ItemPickerWpfWindow : Window, IDisposable
    {
        private readonly ListBox list = new ListBox { DisplayMemberPath = nameof(Item.Name) };
        private readonly TextBlock header = new TextBlock { Margin = new Thickness(4) };
        private SelectionModeOptions selectionMode;

        public ItemPickerWpfWindow()
        {
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(4) };
            ok.Click += (s, e) => DialogResult = true;
            list.SelectionChanged += (s, e) =>
            {
                if (SelectionMode == SelectionModeOptions.AutoAccept && list.SelectedItem != null)
                {
                    DialogResult = true;
                }
            };
            var panel = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(header);
            panel.Children.Add(ok);
            panel.Children.Add(list);
            Content = panel;
        }

        public List<Guid> KindsFilter { get; set; } = new List<Guid>();

        public bool SearchEnabled { get; set; }

        public SelectionModeOptions SelectionMode
        {
            get => selectionMode;
            set
            {
                selectionMode = value;
                list.SelectionMode = value == SelectionModeOptions.MultiSelect ? System.Windows.Controls.SelectionMode.Extended : System.Windows.Controls.SelectionMode.Single;
            }
        }

        public string Header
        {
            get => header.Text;
            set => header.Text = value;
        }

        public List<Item> Items
        {
            get => list.ItemsSource as List<Item>;
            set => list.ItemsSource = value?.Where(i => KindsFilter == null || KindsFilter.Count == 0 || KindsFilter.Contains(i.FQID.Kind)).ToList();
        }

        public List<Item> SelectedItems => list.SelectedItems.Cast<Item>().ToList();

        public void Dispose()
        {
            list.ItemsSource = null;
        }
    }
}
