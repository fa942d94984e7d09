/*
 * Holds a sequence of step controls stacked in one container and shows one at a time through each
 * step's IsActive flag. It drives the back, next and finish buttons and a progress strip. Init
 * must be called with the steps before any navigation: it registers each step, sets up the
 * progress display and activates the first step. All navigation goes through SetNewActiveStep,
 * which swaps the active flags and rebuilds the footer from the new step's PreventBackAction and
 * IsValid. Pressing Next on the last step calls RunFinishAction instead of moving.
 */
using Telvonex.OptimizerCommon.UI.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telvonex.OptimizerCommon.UI.Controls.Wizard
{
    public partial class WizardFormBase : UserControl
    {
        /// <summary>
        /// True only when every step reports valid; with no steps, All returns true.
        /// </summary>
        public bool IsCompleted { get { return steps.All((s) => s.IsValid); } }
        private readonly List<WizardStep> steps = new List<WizardStep>();
        /// <summary>
        /// This is -1 until the first step is added; AddStep sets it to 0 so SetNewActiveStep can
        /// read the previously active step.
        /// </summary>
        private int currentStepIndex = -1;

        public event EventHandler OnCompleted;

        public WizardFormBase()
        {
            InitializeComponent();
        }

        public void Init(List<WizardStep> incomingSteps)
        {
            // A null list leaves the wizard untouched; an empty list adds nothing, and the final
            // SetNewActiveStep(0) returns at its range check.
            if (incomingSteps != null)
            {
                InitUI();

                foreach (WizardStep wizardItem in incomingSteps)
                {
                    AddStep(wizardItem);
                }

                wizardProgress.Init(incomingSteps);
                // currentStepIndex is already 0 here, so step 0 is both the old and the new step:
                // it is set inactive and then active again.
                SetNewActiveStep(0);
            }
        }

        [Localizable(false)]
        public void GoToStep(Type type)
        {
            // Matches the exact runtime type only, so a subclass of the requested type is not
            // found.
            var step = steps.FirstOrDefault((s) => s.GetType() == type);
            if (step == null)
            {
                throw new Exception(string.Format("Wizard step of type {0} not found", type));
            }
            int index = steps.IndexOf(step, 0);
            if (index < 0)
            {
                throw new Exception("Wizard step not found");
            }
            SetNewActiveStep(index);
        }

        /// <summary>
        /// Runs when Next is pressed on the last step; an override replaces raising OnCompleted
        /// unless it calls the base.
        /// </summary>
        protected virtual void RunFinishAction()
        {
            OnCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void InitUI()
        {
            // Next button
            nextBtn.ForeColor = Color.White;
            nextBtn.BackColor = TelvonexColors.Blue4;
            nextBtn.FlatAppearance.BorderSize = 0;

            // Back button
            backBtn.ForeColor = TelvonexColors.Grey8;
            backBtn.BackColor = TelvonexColors.Grey2;
            backBtn.FlatAppearance.BorderColor = TelvonexColors.Grey2;
        }

        private void AddStep(WizardStep newWizardStep)
        {
            if (newWizardStep != null)
            {
                newWizardStep.ValidChanged += NewWizardStep_ValidChanged;
                newWizardStep.PreventBackActionChanged += NewWizardStep_BackEnabledChanged;
                newWizardStep.Dock = DockStyle.Fill;

                steps.Add(newWizardStep);
                StepContainer.Controls.Add(newWizardStep);

                if (currentStepIndex == -1)
                {
                    currentStepIndex = 0;
                }
            }
        }

        private void SetNewActiveStep(int newStepIndex)
        {
            // Out-of-range indexes are ignored rather than thrown, which also covers a wizard with
            // no steps.
            if (newStepIndex < 0 || newStepIndex >= steps.Count)
            {
                return;
            }

            var activeStep = steps[currentStepIndex];
            var selectedStep = steps[newStepIndex];
            currentStepIndex = newStepIndex;

            // Update step visuals
            activeStep.IsActive = false;
            selectedStep.IsActive = true;

            // Update footer
            backBtn.Enabled = !selectedStep.PreventBackAction;
            backBtn.BackColor = selectedStep.PreventBackAction ? TelvonexColors.Grey2 : TelvonexColors.Grey3;
            backBtn.FlatAppearance.BorderColor = selectedStep.PreventBackAction ? TelvonexColors.Grey1 : TelvonexColors.Grey3;

            // When a step becomes active, the last step always gets an enabled button. Example:
            // with 3 steps, index 2 gets the yellow button labelled Done, while index 1 gets the
            // blue Next button, enabled only if step 1 is valid.
            nextBtn.Enabled = selectedStep.IsValid || currentStepIndex == steps.Count - 1;
            nextBtn.BackColor = currentStepIndex == steps.Count - 1 ? TelvonexColors.Yellow4 : TelvonexColors.Blue4;
            nextBtn.Text = currentStepIndex == steps.Count - 1
                ? Properties.Resources.DoneLabel
                : Properties.Resources.NextLabel;

            // Update wizard progress
            wizardProgress.SetProgress();
        }

        private void NextBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Past the last step there is nowhere to move, so the click becomes the finish
                // action.
                if (currentStepIndex + 1 < steps.Count)
                {
                    SetNewActiveStep(currentStepIndex + 1);
                }
                else
                {
                    RunFinishAction();
                }
            }
            catch (Exception ex)
            {
                // Failures during navigation or in finish handlers are reported and swallowed.
                Tracker.Instance.TrackException(ex);
            }
        }

        private void BackBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (currentStepIndex - 1 >= 0)
                {
                    SetNewActiveStep(currentStepIndex - 1);
                }
            }
            catch (Exception ex)
            {
                Tracker.Instance.TrackException(ex);
            }
        }

        private void NewWizardStep_ValidChanged(object sender, EventArgs e)
        {
            // Reads the current step's validity, whichever step raised the event.
            nextBtn.Enabled = steps[currentStepIndex].IsValid;
        }

        private void NewWizardStep_BackEnabledChanged(object sender, EventArgs e)
        {
            backBtn.Enabled = !steps[currentStepIndex].PreventBackAction;
        }
    }
}
