/*
 * One page of a WizardFormBase. The wizard shows the step whose IsActive is set; the step tells
 * the wizard through ValidChanged when its input becomes valid or invalid, and through
 * PreventBackActionChanged when going back is no longer allowed.
 */
using System;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls.Wizard
{
    public class WizardStep : UserControl
    {
        private bool isValid;
        private bool isActive;
        private bool preventBackAction;

        public WizardStep()
        {
            Visible = false;
        }

        public event EventHandler ValidChanged;

        public event EventHandler PreventBackActionChanged;

        public bool IsValid
        {
            get => isValid;
            set
            {
                if (isValid != value)
                {
                    isValid = value;
                    ValidChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                Visible = value;
            }
        }

        public bool PreventBackAction
        {
            get => preventBackAction;
            set
            {
                if (preventBackAction != value)
                {
                    preventBackAction = value;
                    PreventBackActionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
