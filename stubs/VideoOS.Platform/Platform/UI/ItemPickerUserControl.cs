// Stand-in for the VMS SDK (VideoOS.Platform), the host that is not served: the client's item
// picker control, a plain check list. It lists the items of ItemsToSelectFrom whose kind is in
// KindFilter and that IsItemVisibleEvent leaves visible; a checked item is kept only when
// ValidateSelectionEvent accepts it, and the checked items are ItemsSelected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VideoOS.Platform.UI
{
    /// <summary>
    /// Fill rebuilds the list whenever ItemsToSelectFrom or ItemsSelected is assigned or Init runs.
    /// It detaches List_ItemCheck while it adds entries, so pre-checking the selected items runs no
    /// validation. Selection is matched by FQID.ObjectId, and a null or empty KindFilter shows
    /// every item.
    /// </summary>
    public class ItemPickerUserControl : UserControl
    {
        private readonly CheckedListBox list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private List<Item> itemsToSelectFrom = new List<Item>();
        private List<Item> itemsSelected = new List<Item>();

        public ItemPickerUserControl()
        {
            Controls.Add(list);
            list.ItemCheck += List_ItemCheck;
        }

        public delegate void IsItemVisibleEventHandler(ItemPickerForm.IsItemVisibleEventArgs e);

        public delegate void ValidateSelectionEventHandler(ItemPickerForm.ValidateEventArgs e);

        public event IsItemVisibleEventHandler IsItemVisibleEvent;

        public event ValidateSelectionEventHandler ValidateSelectionEvent;

        public List<Guid> KindFilter { get; set; } = new List<Guid>();

        public Guid KindSelected { get; set; }

        public bool SingleSelect { get; set; }

        public bool KindUserSelectable { get; set; }

        public bool CategoryUserSelectable { get; set; }

        public bool ServerTabVisible { get; set; }

        public bool GroupTabVisible { get; set; }

        public bool ShowDisabledItems { get; set; }

        public List<Item> ItemsToSelectFrom
        {
            get => itemsToSelectFrom;
            set
            {
                itemsToSelectFrom = value ?? new List<Item>();
                Fill();
            }
        }

        public List<Item> ItemsSelected
        {
            get => itemsSelected;
            set
            {
                itemsSelected = value ?? new List<Item>();
                Fill();
            }
        }

        public void Init()
        {
            Fill();
        }

        private void Fill()
        {
            list.ItemCheck -= List_ItemCheck;
            list.Items.Clear();
            foreach (var item in itemsToSelectFrom.Where(i => KindFilter == null || KindFilter.Count == 0 || KindFilter.Contains(i.FQID.Kind)))
            {
                var visible = new ItemPickerForm.IsItemVisibleEventArgs(item);
                IsItemVisibleEvent?.Invoke(visible);
                if (visible.Visible)
                {
                    list.Items.Add(new Entry(item), itemsSelected.Any(s => s.FQID.ObjectId == item.FQID.ObjectId));
                }
            }

            list.ItemCheck += List_ItemCheck;
        }

        private void List_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            var item = ((Entry)list.Items[e.Index]).Item;
            if (e.NewValue == CheckState.Checked)
            {
                var validate = new ItemPickerForm.ValidateEventArgs(item);
                ValidateSelectionEvent?.Invoke(validate);
                if (!validate.AcceptSelection)
                {
                    e.NewValue = CheckState.Unchecked;
                    return;
                }

                if (SingleSelect)
                {
                    itemsSelected.Clear();
                }

                itemsSelected.Add(item);
            }
            else
            {
                itemsSelected.RemoveAll(s => s.FQID.ObjectId == item.FQID.ObjectId);
            }
        }

        private class Entry
        {
            public Entry(Item item)
            {
                Item = item;
            }

            public Item Item { get; }

            public override string ToString() => Item.Name;
        }
    }
}
