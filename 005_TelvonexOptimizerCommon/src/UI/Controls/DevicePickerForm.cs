/*
 * Shows a modal, multi-select picker over the platform's configuration items and returns the
 * chosen items, or their FQIDs, to the caller. The constructor fixes the allowed kinds and the
 * optional filters, and hooks the picker's visibility and validation callbacks. When the form
 * loads, the picker is initialised and items are requested asynchronously. LoadItems hands the
 * items to the picker when they arrive, so the tree is empty until then. Both buttons simply close
 * the form, and the DialogResult set on each button tells the caller which one was pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.Administration;
using Telvonex.LoggerRegistryConfig;
using VideoOS.Platform;
using VideoOS.Platform.UI;
using VideoOS.Platform.Util;

namespace Telvonex.OptimizerCommon.UI.Controls
{
    public class DevicePickerForm : OptimizerForm
    {
        /// <summary>
        /// Answers, for each device item, the flag, name and channel that the visibility filter
        /// uses.
        /// </summary>
        private readonly HardwareConfigurationServiceEx hardwareConfigurationServiceEx;
        /// <summary>
        /// The allowed item kinds; when the caller passes null, this holds only Kind.Camera.
        /// </summary>
        private readonly List<Guid> kindFilter;
        private readonly bool allowGroupSelection;
	    private readonly string deviceFilter;
        private readonly bool onlyShowDevice1;
	    private readonly bool onlyShowTelvonexDevices;

        private IContainer components;
        private ItemPickerUserControl itemPickerUserControl;
        private Button AcceptButton;
        private Button CancelButton;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;

		/// <summary>
		/// Visibility filtering is subscribed only when at least one filter is active, so with
		/// onlyShowDevice1 and onlyShowTelvonexDevices false and an empty deviceFilter every item
		/// is shown.
		/// </summary>
		public DevicePickerForm(string title, List<Guid> kindFilter = null,
			bool onlyShowDevice1 = true, bool allowGroupSelection = true, string deviceFilter = "", bool onlyShowTelvonexDevices = true)
        {
            InitializeComponent();

            hardwareConfigurationServiceEx = new HardwareConfigurationServiceEx();

            Text = title;
			this.allowGroupSelection = allowGroupSelection;

            // Use a list of kinds of devices that we want to select.
			this.kindFilter = kindFilter ?? new List<Guid> { Kind.Camera };
            
            // The same list is passed to the picker and also kept for ValidateSelectionEvent.
            itemPickerUserControl.KindFilter = this.kindFilter;

		    this.deviceFilter = deviceFilter;
            this.onlyShowDevice1 = onlyShowDevice1;
		    this.onlyShowTelvonexDevices = onlyShowTelvonexDevices;
            if (onlyShowDevice1 || !string.IsNullOrEmpty(deviceFilter) || onlyShowTelvonexDevices)
            {
                itemPickerUserControl.IsItemVisibleEvent += IsItemVisibleEvent;
            }

            // A general type of multi select device picker
            itemPickerUserControl.SingleSelect = false;
            itemPickerUserControl.KindUserSelectable = false;
            itemPickerUserControl.CategoryUserSelectable = false;
            itemPickerUserControl.ServerTabVisible = false; // ONLY local supported, can't get Import to work with remote server access

            FormClosing += DevicePickerForm_FormClosing;

            itemPickerUserControl.ValidateSelectionEvent += ItemPickerUserControl_ValidateSelectionEvent;
		}

        public List<Item> SelectedItems
	    {
            get { return itemPickerUserControl.ItemsSelected; }
            set { itemPickerUserControl.ItemsSelected = value; }
	    }

	    /// <summary>
	    /// The getter yields null when SelectedItems is null. The setter resolves each FQID through
	    /// Configuration.Instance.GetItem, and a null value clears the selection to null.
	    /// </summary>
	    public List<FQID> SelectedFqids
	    {
		    get { return SelectedItems?.Select(i => i.FQID)?.ToList(); }
			set { SelectedItems = value?.Select(fqid => Configuration.Instance.GetItem(fqid)).ToList(); }
	    }
        
        /// <summary>
        /// Accepts an item only when its kind is in kindFilter and, if group selection is off, it
        /// is not a folder. For example, with allowGroupSelection false a camera group is rejected,
        /// while a single camera is accepted.
        /// </summary>
        private void ItemPickerUserControl_ValidateSelectionEvent(VideoOS.Platform.UI.ItemPickerForm.ValidateEventArgs e)
        {
            e.AcceptSelection = kindFilter.Contains(e.Item.FQID.Kind) && (allowGroupSelection || e.Item.FQID.FolderType == FolderType.No);
		}

        /// <summary>
        /// Applies to non-folder items only. When onlyShowTelvonexDevices is set and
        /// IsTelvonexDevice returns false, the item is hidden. Otherwise a case-insensitive prefix
        /// test on the name runs, then the channel test runs only if the item is still visible. For
        /// example, with deviceFilter "cam", the name "Camera 2" on channel 1 passes the prefix
        /// test but is hidden when onlyShowDevice1 is set. An empty name skips the prefix test. If
        /// the lookup throws, the error is logged and the item keeps its incoming visibility.
        /// </summary>
        private void IsItemVisibleEvent(ItemPickerForm.IsItemVisibleEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(deviceFilter) || onlyShowDevice1 || onlyShowTelvonexDevices)
                {
                    // Only check devices, not folders, group of devices, speakers, events, etc.
                    if (e.Item.FQID.FolderType == FolderType.No)
                    {
                        try
                        {
                            bool isTelvonexDevice = hardwareConfigurationServiceEx.IsTelvonexDevice(e.Item.FQID, out string name, out int channel, out _);
                            if (onlyShowTelvonexDevices && !isTelvonexDevice)
                                e.Visible = false;
                            else
                            {
                                // Filter out some devices if the parameter was setup
                                if (!string.IsNullOrEmpty(deviceFilter) && !string.IsNullOrEmpty(name))
                                {
                                    // This assigns true as well as false, so it replaces whatever
                                    // visibility the item arrived with.
                                    e.Visible = name.ToLowerInvariant().StartsWith(deviceFilter.ToLowerInvariant());
                                }

                                // Filter out non channel one cameras
                                if (e.Visible && onlyShowDevice1)
                                {
                                    // Only channel 0 passes.
                                    e.Visible = channel == 0;
                                }
                            }
                        }
                        catch (Exception ex) { Log.Error(ex.Message); }
                    }
                }
			}
            catch (Exception exc) { Tracker.Instance.TrackException(exc); }
        }

        /// <summary>
        /// Callback for GetItemsAsync in OnLoad; the received list becomes the whole set the user
        /// can choose from.
        /// </summary>
        private void LoadItems(List<Item> list, object callerref)
        {
            try
            {
                itemPickerUserControl.ItemsToSelectFrom = list;
            }
            catch (Exception exc) { Tracker.Instance.TrackException(exc); }
        }

        /// <summary>
        /// Writes the picker's current selection back through SelectedItems just before the form
        /// closes, whichever button was used.
        /// </summary>
        private void DevicePickerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                SelectedItems = itemPickerUserControl.ItemsSelected;
            }
            catch (Exception exc) { Tracker.Instance.TrackException(exc); }
        }

        /// <summary>
        /// Init runs before the asynchronous request, so the picker is ready when LoadItems assigns
        /// the items.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                itemPickerUserControl.Init();
                Configuration.Instance.GetItemsAsync(LoadItems, this, null);
            }
            catch (Exception exc) { Tracker.Instance.TrackException(exc); }
        }

        /// <summary>
        /// Shared by Accept and Cancel; the result comes from each button's DialogResult, not from
        /// this handler.
        /// </summary>
        private void Button_click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception exc) { Tracker.Instance.TrackException(exc); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DevicePickerForm));
            this.itemPickerUserControl = new ItemPickerUserControl();
            this.AcceptButton = new Button();
            this.CancelButton = new Button();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // itemPickerUserControl
            // 
            resources.ApplyResources(this.itemPickerUserControl, "itemPickerUserControl");
            this.itemPickerUserControl.BackColor = System.Drawing.SystemColors.Control;
            this.itemPickerUserControl.CategoryUserSelectable = false;
            this.itemPickerUserControl.GroupTabVisible = true;
            this.itemPickerUserControl.ItemsSelected = (List<Item>)resources.GetObject("itemPickerUserControl.ItemsSelected");
            this.itemPickerUserControl.KindSelected = new Guid("00000000-0000-0000-0000-000000000000");
            this.itemPickerUserControl.KindUserSelectable = false;
            this.itemPickerUserControl.Name = "itemPickerUserControl";
            this.itemPickerUserControl.ServerTabVisible = false;
            this.itemPickerUserControl.ShowDisabledItems = false;
            this.itemPickerUserControl.SingleSelect = false;
            // 
            // AcceptButton
            // 
            resources.ApplyResources(this.AcceptButton, "AcceptButton");
            this.AcceptButton.DialogResult = DialogResult.OK;
            this.AcceptButton.Name = "AcceptButton";
            this.AcceptButton.UseVisualStyleBackColor = true;
            this.AcceptButton.Click += new EventHandler(this.Button_click);
            // 
            // CancelButton
            // 
            resources.ApplyResources(this.CancelButton, "CancelButton");
            this.CancelButton.DialogResult = DialogResult.Cancel;
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new EventHandler(this.Button_click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.itemPickerUserControl, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.AcceptButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.CancelButton, 2, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // DevicePickerForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DevicePickerForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Load += new EventHandler(this.OnLoad);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
