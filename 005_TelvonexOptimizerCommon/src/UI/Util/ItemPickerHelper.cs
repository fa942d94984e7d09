/*
 * Lets the user pick one or more configuration items whose kind is listed in FilterKinds, choosing
 * between two dialogs based on the running client version. GetItem and GetItems both first collect
 * the top-level items for every filter kind. On clients at or above the 2023 R3 threshold they
 * show the WPF picker in single or multi-select mode. Otherwise they show the WinForms picker,
 * which returns at most one item and filters on only the first kind. The window properties are
 * copied onto the dialog each time it is created, so set them before calling either method.
 */
using Telvonex.OptimizerCommon.Administration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VideoOS.Platform;
using VideoOS.Platform.UI;

namespace Telvonex.OptimizerCommon.UI.Util
{
    public class ItemPickerHelper
    {
        /// <summary>
        /// Computed once when the type is first used. It decides both which dialog is shown and
        /// whether more than one filter kind is allowed.
        /// </summary>
        private static readonly bool IsWpfSupported = XProtectVersionService.IsSameOrNewerClientVersion(XProtectVersions.Version2023R3);
        private List<Guid> filterKinds = new List<Guid>();

        /// <summary>
        /// Multi-select is offered only where the WPF picker is used, because the WinForms fallback
        /// returns a single item.
        /// </summary>
        public static bool IsMultiSelectSupported => IsWpfSupported;

        /// <summary>
        /// The list is stored by reference, not copied. Changes made to it after assignment skip
        /// the checks in the setter.
        /// </summary>
        public List<Guid> FilterKinds
        {
            get => filterKinds;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("List cannot be null");
                }

                // A list with one or zero kinds is always accepted. On older clients, only a
                // second kind is rejected.
                if (value.Count > 1 && (!IsWpfSupported))
                {
                    throw new InvalidOperationException("XProtect versions older than 2023 R3 don't support filtering on multiple kinds.");
                }

                filterKinds = value;
            }
        }

        public string Title { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; } = 1000;
        public int Height { get; set; } = 650;
        public ImageSource WindowIcon { get; set; }

        public WindowStartupLocation WindowsStartupLocation { get; set; } = WindowStartupLocation.CenterScreen;
        public bool SearchEnabled { get; set; } = true;
        public bool AutoAcceptOnSingleSelection { get; set; }
        public string Header { get; set; }

        /// <summary>
        /// Returns null when the dialog is cancelled or nothing is chosen. On the WPF path,
        /// FirstOrDefault turns an empty selection into null.
        /// </summary>
        public Item GetItem()
        {
            var topLevelItems = GetTopLevelItemsByKind();
            if (!IsWpfSupported)
            {
                return GetItemByWinFormsItemPicker(topLevelItems);
            }

            return GetItemByWpfItemPicker(topLevelItems).FirstOrDefault();
        }

        /// <summary>
        /// Never returns null. A cancelled dialog gives an empty list, and on older clients the
        /// list holds at most the one picked item.
        /// </summary>
        public IEnumerable<Item> GetItems()
        {
            var topLevelItems = GetTopLevelItemsByKind();
            if (IsWpfSupported)
            {
                return GetItemsByWpfItemPicker(topLevelItems);
            }

            var item = GetItemByWinFormsItemPicker(topLevelItems);

            if (item == null)
            {
                return new List<Item>();
            }
            else
            {
                return new List<Item>() { item };
            }
        }

        /// <summary>
        /// Items are concatenated kind by kind without removing duplicates. With no kinds set, the
        /// picker receives no top-level items.
        /// </summary>
        private List<Item> GetTopLevelItemsByKind()
        {
            List<Item> result = new List<Item>();
            foreach (Guid kind in filterKinds)
            {
                result.AddRange(Configuration.Instance.GetItemsByKind(kind));
            }

            return result;
        }

        private IEnumerable<Item> GetItemByWpfItemPicker(List<Item> topLevelItems)
        {
            IEnumerable<Item> result;
            using (var itemPicker = CreateWpfItemPickerWindow(topLevelItems))
            {
                // AutoAccept lets a single choice close the dialog without pressing the accept
                // button.
                itemPicker.SelectionMode = AutoAcceptOnSingleSelection ? SelectionModeOptions.AutoAccept : SelectionModeOptions.SingleSelect;

                // A null dialog result is treated like a cancel.
                if (!itemPicker.ShowDialog().GetValueOrDefault())
                {
                    return new List<Item>();
                }

                // The selection is read while the window is still undisposed and returned only
                // after the using block has disposed it.
                result = itemPicker.SelectedItems;
            }

            return result;
        }

        private IEnumerable<Item> GetItemsByWpfItemPicker(List<Item> topLevelItems)
        {
            IEnumerable<Item> result;
            using (var itemPicker = CreateWpfItemPickerWindow(topLevelItems))
            {
                itemPicker.SelectionMode = SelectionModeOptions.MultiSelect;

                if (!itemPicker.ShowDialog().GetValueOrDefault())
                {
                    return new List<Item>();
                }

                result = itemPicker.SelectedItems;
            }

            return result;
        }

        private ItemPickerWpfWindow CreateWpfItemPickerWindow(List<Item> topLevelItems)
        {
            var wpfWindow = new ItemPickerWpfWindow()
            {
                KindsFilter = FilterKinds,
                SearchEnabled = SearchEnabled,
                Items = topLevelItems,
                Width = Width,
                Height = Height,
                WindowStartupLocation = WindowsStartupLocation,
                Left = Left,
                Top = Top
            };

            // An empty Title or Header keeps the window's built-in default. The WinForms path
            // instead assigns Title unconditionally.
            wpfWindow.Title = string.IsNullOrEmpty(Title) ? wpfWindow.Title : Title;
            wpfWindow.Header = string.IsNullOrEmpty(Header) ? wpfWindow.Header : Header;
            if (WindowIcon != null)
            {
                wpfWindow.Icon = WindowIcon;
            }

            return wpfWindow;
        }

        private Item GetItemByWinFormsItemPicker(List<Item> topLevelItems)
        {
            using (var itemPicker = new ItemPickerForm()
            {
                KindFilter = FilterKinds.FirstOrDefault(),
                AutoAccept = AutoAcceptOnSingleSelection,
                Text = Title
            })
            {
                // Init must run after KindFilter is set and before ShowDialog, so that the tree is
                // built from these top-level items.
                itemPicker.Init(topLevelItems);

                return itemPicker.ShowDialog() == System.Windows.Forms.DialogResult.OK ? itemPicker.SelectedItem : null;
            }
        }
    }
}
