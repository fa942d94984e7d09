/*
 * Drives a three-step wizard form through its buttons on the UI thread. It checks that Next opens
 * only for a valid step, that back navigation can be blocked per step, and that the last step's
 * button finishes the wizard. Buttons and the progress control are found by walking the form's
 * control tree, not through fields of the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telvonex.OptimizerCommon.UI.Controls.Wizard;
using Xunit;
using static Telvonex.Tests.OptimizerCommonUI.WinFormsControlsTests;

namespace Telvonex.Tests.OptimizerCommonUI
{
    public class WizardTests
    {
        /// <summary>
        /// Lists every nested control depth first, each control ahead of its own children, so
        /// controls are found however deeply the form nests them.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        [Fact]
        public void WizardMovesOnOnlyFromValidStepsAndFinishesOnTheLastOne() => UiThread.Run(() =>
        {
            using (var wizard = new WizardFormBase())
            {
                var steps = new List<WizardStep> { new WizardStep(), new WizardStep(), new WizardStep() };
                var completed = 0;
                wizard.OnCompleted += (s, e) => completed++;
                wizard.Init(steps);
                var buttons = Descendants(wizard).OfType<Button>().ToList();
                var back = buttons.Single(b => b.Text == "Back");
                // The form has two buttons; the one not labelled Back is Next, whose label changes
                // on the last step.
                var next = buttons.Single(b => b != back);

                Assert.True(steps[0].IsActive);
                Assert.False(next.Enabled);
                steps[0].IsValid = true;
                Assert.True(next.Enabled);

                Raise(next, "OnClick", EventArgs.Empty);
                Assert.True(steps[1].IsActive);
                Assert.False(steps[0].IsActive);
                Assert.Equal(2, Descendants(wizard).OfType<WizardProgress>().Single().ActiveStepNumber);
                Assert.Equal("Next", next.Text);

                steps[1].PreventBackAction = true;
                Assert.False(back.Enabled);
                steps[1].PreventBackAction = false;
                Assert.True(back.Enabled);

                steps[1].IsValid = true;
                Raise(next, "OnClick", EventArgs.Empty);
                Assert.True(steps[2].IsActive);
                Assert.Equal("Done", next.Text);
                Assert.True(next.Enabled);
                // The last step is enabled without IsValid being set, and reaching it has not
                // raised OnCompleted.
                Assert.Equal(0, completed);

                // Clicking Done raises OnCompleted exactly once, yet IsCompleted stays false
                // afterwards.
                Raise(next, "OnClick", EventArgs.Empty);
                Assert.Equal(1, completed);
                Assert.False(wizard.IsCompleted);
            }
        });
    }
}
