using System.Windows.Forms;
using TransferUtility.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TransferUtility.Tests
{
    public class WizardTests
    {
        [Fact]
        public void OpensOnDirectionPageAndAChoiceEnablesNext()
        {
            using (WizardFrame wizard = new WizardFrame(null, "unused", "2025"))
            {
                wizard.Show();
                BaseStep options = wizard.GetStep("Step1");
                Assert.True(options.Visible);
                Assert.False(wizard.btnNext.Enabled);

                ((RadioButton)options.Controls["rdoDC2RC"]).Checked = true;
                Assert.True(wizard.btnNext.Enabled);

                wizard.btnNext.PerformClick();
                Assert.False(wizard.TransferToDC);
                Assert.Equal(TransferTo.eRC, wizard.TransferOption);
                Assert.True(wizard.GetStep("Step2").Visible);
            }
        }
    }
}
