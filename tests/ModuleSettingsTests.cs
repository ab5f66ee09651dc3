/*
 * Checks the adjustor window's Read and Write against the ModuleStub register table reached
 * through a ModuleLine, in AT or API mode as the flag chooses, and how the window behaves when
 * nothing answers. Click presses a button and returns the resulting status text, where Готово
 * means done.
 */
using System.Windows.Forms;
using Xunit;
using static Tests.ModuleLine;

namespace Tests
{
    public class ModuleSettingsTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadShowsTheModulesSettings(bool api)
        {
            using (var line = new ModuleLine())
            using (var form = line.OpenAdjustor(api))
            {
                // The registers are set after the window opens but before Read, so the shown
                // values can only come from the read.
                line.Module.Registers["BD"] = 5;
                line.Module.Registers["NB"] = 1;
                line.Module.Registers["SB"] = 1;
                line.Module.Registers["IC"] = 8;

                Assert.Equal("Готово", Click(form, "readButton"));

                Assert.Equal("1F2E", Find<TextBox>(form, "nidvTextBox").Text);
                Assert.Equal("7FFF", Find<Label>(form, "nscvLabel").Text);
                Assert.Equal("1F2E", Find<Label>(form, "nopvLabel").Text);
                Assert.Equal("3C4D", Find<Label>(form, "noivLabel").Text);
                // Hex values appear without padding, so CH 0x0F shows as F, while TP 0x1A shows in
                // decimal as 26.
                Assert.Equal("F", Find<Label>(form, "nchvLabel").Text);
                Assert.Equal("21A7", Find<Label>(form, "nvrvLabel").Text);
                // The expected values fit a scale of 1200/1024: %V 0xB00 (2816) × 1200 / 1024 =
                // 3300, and V+ 0x4B0 (1200) × 1024 / 1200 = 1024.
                Assert.Equal("3300", Find<Label>(form, "npvvLabel").Text);
                Assert.Equal("26", Find<Label>(form, "ntpvLabel").Text);
                Assert.Equal("1 - ADC\r\n2 - DIGITAL INPUT", Find<Label>(form, "nd0vLabel").Text);
                Assert.Equal(5, Find<ComboBox>(form, "nbdvComboBox").SelectedIndex);
                Assert.Equal(1, Find<ComboBox>(form, "nnbvComboBox").SelectedIndex);
                Assert.Equal(1, Find<ComboBox>(form, "nsbvComboBox").SelectedIndex);
                Assert.False(Find<CheckBox>(form, "nicvIn1CheckBox").Checked);
                // IC 8 ticks only the second box, and with both boxes ticked Write stores 0xC, so
                // In1 is bit 2 and In2 is bit 3.
                Assert.True(Find<CheckBox>(form, "nicvIn2CheckBox").Checked);
                Assert.Equal("1024", Find<TextBox>(form, "nvpvTextBox").Text);
            }
        }

        [Fact]
        public void WriteStoresTheSettingsOnTheModule()
        {
            using (var line = new ModuleLine())
            using (var form = line.OpenAdjustor(false))
            {
                Find<TextBox>(form, "nidvTextBox").Text = "ABCD";
                Find<ComboBox>(form, "nbdvComboBox").SelectedIndex = 4;
                Find<ComboBox>(form, "nnbvComboBox").SelectedIndex = 2;
                Find<ComboBox>(form, "nsbvComboBox").SelectedIndex = 1;
                Find<CheckBox>(form, "nicvIn1CheckBox").Checked = true;
                Find<CheckBox>(form, "nicvIn2CheckBox").Checked = true;
                Find<TextBox>(form, "nvpvTextBox").Text = "512";
                Find<ComboBox>(form, "stopBitsComboBox").SelectedIndex = 1; // 1,5

                Assert.Equal("Готово", Click(form, "writeButton"));

                var registers = line.Module.Registers;
                // The text 512 goes back through the same scale: 512 × 1200 / 1024 = 600, which is
                // 0x258 in V+.
                Assert.Equal(new ulong[] { 0xABCD, 4, 2, 1, 0xC, 0x258 },
                    new[] { registers["ID"], registers["BD"], registers["NB"], registers["SB"], registers["IC"], registers["V+"] });
                Assert.Contains("WR", line.Module.Received);
            }
        }

        [Fact]
        public void SilentPortShowsTheErrorAndEnablesTheButtons()
        {
            using (var line = new ModuleLine(answer: false))
            using (var form = line.OpenAdjustor(true))
            {
                Assert.Equal("Device does not respond", Click(form, "readButton"));
                // After the failed read, every button must be enabled again, not only Read.
                foreach (var name in new[] { "readButton", "writeButton", "discoverButton", "insertNetworButton", "removeNetworkButton", "restoreNetworkButton" })
                    Assert.True(Find<Button>(form, name).Enabled, name);
            }
        }
    }
}
