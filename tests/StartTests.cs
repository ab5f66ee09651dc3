/*
 * Opens the main form and checks its tab captions in order. The assembly attribute turns off
 * parallel test execution, so the form and background-worker tests never overlap.
 */
using System.Linq;
using System.Windows.Forms;
using AdjustorRZ;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void MainFormShowsItsFourTabs()
        {
            using (var form = new AdjustorRZMainForm())
            {
                form.Show();
                // The search includes child controls, so the tab control is found even when it is
                // nested in a container.
                var tabs = (TabControl)form.Controls.Find("mainTabControl", true)[0];
                Assert.Equal(new[] { "Подключение", "Конфигурирование", "Обнаружение", "Восстановление сети" },
                    tabs.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
            }
        }
    }
}
