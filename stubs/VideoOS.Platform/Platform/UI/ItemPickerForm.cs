// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the client's WinForms
// item picker dialog, a plain list of the items handed to Init whose kind is KindFilter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VideoOS.Platform.UI
{
    /// <summary>
    /// Shows a flat list in which the OK button, or any selection while AutoAccept is set, closes
    /// the dialog with OK. SelectedItem reads the chosen entry back, and a KindFilter of Guid.Empty
    /// lets every item through.
    /// </summary>
    public class ItemPickerForm : Form
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public ItemPickerForm()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(list);
            Controls.Add(ok);
            AcceptButton = ok;
            list.SelectedIndexChanged += (s, e) =>
            {
                if (AutoAccept && list.SelectedItem != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }

        public Guid KindFilter { get; set; }

        public bool AutoAccept { get; set; }

        public Item SelectedItem => (list.SelectedItem as ItemEntry)?.Item;

        public void Init(List<Item> topLevelItems)
        {
            list.Items.Clear();
            foreach (var item in topLevelItems.Where(i => KindFilter == Guid.Empty || i.FQID?.Kind == KindFilter))
            {
                list.Items.Add(new ItemEntry(item));
            }
        }

        public class ValidateEventArgs : EventArgs
        {
            public ValidateEventArgs(Item item)
            {
                Item = item;
                AcceptSelection = true;
            }

            public Item Item { get; }

            public bool AcceptSelection { get; set; }
        }

        public class IsItemVisibleEventArgs : EventArgs
        {
            public IsItemVisibleEventArgs(Item item)
            {
                Item = item;
                Visible = true;
            }

            public Item Item { get; }

            public bool Visible { get; set; }
        }

        private class ItemEntry
        {
            public ItemEntry(Item item)
            {
                Item = item;
            }

            public Item Item { get; }

            public override string ToString() => Item.Name;
        }
    }
}
