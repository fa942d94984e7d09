/*
 * Edits the system settings that the service reads from settings.xml: alarms, the offload of
 * corrupt recordings and, when the service supports it, each category's retention time. Saving
 * writes the file and raises OnSaved.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Service;

namespace Telvonex.BodyWornCameraManager.Settings
{
    /// <summary>
    /// Modal settings editor: the constructor loads the settings once into the controls, only the
    /// Save button writes them back, and Cancel closes without touching the file.
    /// </summary>
    public class SettingsDialog : Form
    {
        /// <summary>
        /// Used for the one Load in the constructor and the one Save in the click handler.
        /// </summary>
        private readonly SystemSettingsService settingsService = new SystemSettingsService();
        /// <summary>
        /// The loaded object is edited in place on Save and then written back whole, so settings
        /// without a control here keep their loaded values.
        /// </summary>
        private readonly SystemSettings settings;
        private readonly CheckBox disableAlarmsCheckBox;
        private readonly CheckBox offloadCorruptRecordingsCheckBox;
        private readonly TextBox offloadFolderTextBox;
        private readonly NumericUpDown offloadRetentionTimeDaysUpDown;
        private readonly DataGridView categoryGridView;
        private readonly Button saveButton;
        private readonly Button cancelButton;

        public SettingsDialog(ServiceCapabilities serviceCapabilities)
        {
            this.settings = this.settingsService.Load();

            this.disableAlarmsCheckBox = new CheckBox();
            this.offloadCorruptRecordingsCheckBox = new CheckBox();
            this.offloadFolderTextBox = new TextBox();
            this.offloadRetentionTimeDaysUpDown = new NumericUpDown();
            this.categoryGridView = new DataGridView();
            this.saveButton = new Button();
            this.cancelButton = new Button();
            var offloadFolderLabel = new Label();
            var offloadRetentionTimeDaysLabel = new Label();
            this.SuspendLayout();

            this.disableAlarmsCheckBox.Location = new Point(12, 12);
            this.disableAlarmsCheckBox.Name = "disableAlarmsCheckBox";
            this.disableAlarmsCheckBox.Size = new Size(376, 20);
            this.disableAlarmsCheckBox.Text = "Disable alarms";
            this.disableAlarmsCheckBox.Checked = this.settings.DisableAlarms;

            this.offloadCorruptRecordingsCheckBox.Location = new Point(12, 38);
            this.offloadCorruptRecordingsCheckBox.Name = "offloadCorruptRecordingsCheckBox";
            this.offloadCorruptRecordingsCheckBox.Size = new Size(376, 20);
            this.offloadCorruptRecordingsCheckBox.Text = "Offload corrupt recordings to a folder";
            this.offloadCorruptRecordingsCheckBox.Checked = this.settings.OffloadCorruptRecordings;

            offloadFolderLabel.Location = new Point(12, 66);
            offloadFolderLabel.Size = new Size(120, 20);
            offloadFolderLabel.Text = "Offload folder:";
            this.offloadFolderTextBox.Location = new Point(138, 64);
            this.offloadFolderTextBox.Name = "offloadFolderTextBox";
            this.offloadFolderTextBox.Size = new Size(250, 20);
            this.offloadFolderTextBox.Text = this.settings.OffloadFolder;

            offloadRetentionTimeDaysLabel.Location = new Point(12, 94);
            offloadRetentionTimeDaysLabel.Size = new Size(120, 20);
            offloadRetentionTimeDaysLabel.Text = "Retention (days):";
            this.offloadRetentionTimeDaysUpDown.Location = new Point(138, 92);
            // NumericUpDown throws on a Value outside Minimum (0 by default) to Maximum, so the
            // stored days are clamped first: 5000 shows as 3650 and -3 as 0, and Save writes the
            // clamped number back.
            this.offloadRetentionTimeDaysUpDown.Maximum = 3650;
            this.offloadRetentionTimeDaysUpDown.Name = "offloadRetentionTimeDaysUpDown";
            this.offloadRetentionTimeDaysUpDown.Size = new Size(80, 20);
            this.offloadRetentionTimeDaysUpDown.Value = Math.Max(0, Math.Min(3650, this.settings.OffloadRetentionTimeDays));

            // Rows can be neither added nor deleted, and the category name is read-only; the save
            // loop pairs rows with category settings by position.
            this.categoryGridView.AllowUserToAddRows = false;
            this.categoryGridView.AllowUserToDeleteRows = false;
            this.categoryGridView.Columns.Add("Category", "Category");
            this.categoryGridView.Columns.Add("RetentionTimeDays", "Retention (days)");
            this.categoryGridView.Columns.Add(new DataGridViewCheckBoxColumn { Name = "TriggerAlarm", HeaderText = "Alarm" });
            this.categoryGridView.Columns[0].ReadOnly = true;
            this.categoryGridView.Location = new Point(12, 122);
            this.categoryGridView.Name = "categoryGridView";
            this.categoryGridView.RowHeadersVisible = false;
            this.categoryGridView.Size = new Size(376, 120);
            // Without the RetentionTimeConfiguration capability the grid is hidden but still
            // filled, and its unchanged values are still written back on Save.
            this.categoryGridView.Visible = serviceCapabilities.HasFlag(ServiceCapabilities.RetentionTimeConfiguration);
            foreach (var categorySetting in this.settings.CategorySettings)
            {
                // Cell values follow the column order: name, retention days, alarm flag.
                this.categoryGridView.Rows.Add(categorySetting.Category.Name, categorySetting.RetentionTimeDays, categorySetting.TriggerAlarm);
            }

            this.saveButton.Location = new Point(232, 252);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(75, 23);
            this.saveButton.Text = "Save";
            // The Save button has no DialogResult, so the dialog stays open until the handler sets
            // one after writing.
            this.saveButton.Click += this.SaveButton_Click;

            // Cancel's DialogResult closes the dialog, discarding the loaded settings object
            // without writing anything.
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(313, 252);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";

            // Enter triggers Save and Escape triggers Cancel.
            this.AcceptButton = this.saveButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(400, 287);
            this.Controls.AddRange(new Control[]
            {
                this.disableAlarmsCheckBox, this.offloadCorruptRecordingsCheckBox, offloadFolderLabel,
                this.offloadFolderTextBox, offloadRetentionTimeDaysLabel, this.offloadRetentionTimeDaysUpDown,
                this.categoryGridView, this.saveButton, this.cancelButton
            });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Settings - " + Constants.ProductName;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Raised after the settings were written to the settings file.
        /// </summary>
        public static event EventHandler OnSaved;

        /// <summary>
        /// Shows the dialog modally and disposes it once it closes; the caller learns of a save
        /// only through OnSaved.
        /// </summary>
        public static void ShowForm(ServiceCapabilities serviceCapabilities)
        {
            using (var dialog = new SettingsDialog(serviceCapabilities))
            {
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Copies every control back into the loaded settings, writes them, closes the dialog and
        /// only then raises OnSaved.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            this.settings.DisableAlarms = this.disableAlarmsCheckBox.Checked;
            this.settings.OffloadCorruptRecordings = this.offloadCorruptRecordingsCheckBox.Checked;
            this.settings.OffloadFolder = this.offloadFolderTextBox.Text;
            this.settings.OffloadRetentionTimeDays = (int)this.offloadRetentionTimeDaysUpDown.Value;
            // Zip pairs settings and rows by position and stops at the shorter sequence; the grid
            // was filled from the same list, so the counts match.
            foreach (var pair in this.settings.CategorySettings.Zip(this.categoryGridView.Rows.Cast<DataGridViewRow>(), (setting, row) => new { setting, row }))
            {
                // Convert.ToInt32 takes the loaded int or the edited entry; an entry that cannot
                // be converted throws here, before Save, so the file stays unwritten.
                pair.setting.RetentionTimeDays = Convert.ToInt32(pair.row.Cells["RetentionTimeDays"].Value);
                pair.setting.TriggerAlarm = Convert.ToBoolean(pair.row.Cells["TriggerAlarm"].Value);
            }

            // If Save throws, the dialog stays open and OnSaved is not raised.
            this.settingsService.Save(this.settings);
            this.DialogResult = DialogResult.OK;
            // OnSaved is static, so subscribers hear of a save from any dialog; the dialog is the
            // sender, and with no subscriber nothing is called.
            OnSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}
