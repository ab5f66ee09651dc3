/*
 * Drives the device configuration window through its controls, which it finds by name. It covers a
 * save-and-open round trip, loading that stops at a bad value, discovery against the ModuleStub
 * module behind a ModuleLine, dropping a discovered device onto the routing table, and editing
 * cells in place. Events are raised by calling the controls' handlers directly, and PumpUntil
 * keeps messages flowing while a background exchange finishes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FSXBConf;
using ModuleStub;
using Xunit;
using static Tests.ModuleLine;

namespace Tests
{
    public class DeviceConfigTests
    {
        /// <summary>
        /// The form is shown so its controls get handles and real bounds, which the drop and click
        /// tests depend on. The port is set through Text because the box is editable, and this
        /// replaces whatever was picked at startup.
        /// </summary>
        private static Form_Main OpenMain(string port)
        {
            UseFormsContext();
            var form = new Form_Main();
            form.Show();
            Find<ComboBox>(form, "comboBox_Port").Text = port;
            return form;
        }

        private static string[] Row(ListView list, int index)
        {
            return list.Items[index].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        private static Point Centre(Rectangle r)
        {
            // It takes integer halves: a rectangle at (10, 20) sized 31 by 15 gives (25, 27).
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        [Fact]
        public void SavedConfigurationOpensAsItWas()
        {
            string path = Path.GetTempFileName();
            using (var form = OpenMain(""))
            using (var other = OpenMain(""))
            {
                // Two windows are used so the checked values can only have come through the file,
                // not from state left in the first panel.
                var panel = Find<DeviceConfigPanel>(form, "deviceConfigPanel");
                Find<TextBox>(panel, "textBox_Description").Text = "Насосная";
                Find<ComboBox>(panel, "comboBox_BoudRate").SelectedIndex = 5;
                Find<ComboBox>(panel, "comboBox_Behavior").SelectedIndex = 1;
                Find<NumericUpDown>(panel, "numericUpDown_IORepearTimeout").Value = 30;
                var rows = Find<ListView>(panel, "listView_Routing");
                rows.Items[3].SubItems[1].Text = "ROUTER1";
                rows.Items[3].SubItems[2].Text = "0013A20040A1B2C4";
                rows.Items[3].SubItems[3].Text = "1F";
                rows.Items[3].SubItems[4].Text = "0A";

                ConfigSL.SaveAs(path, new[] { panel.GetCurrentDeviceConfig() });
                var reopened = Find<DeviceConfigPanel>(other, "deviceConfigPanel");
                reopened.UpdateByDeviceConfig(ConfigSL.Load(path));

                Assert.Equal("Насосная", Find<TextBox>(reopened, "textBox_Description").Text);
                Assert.Equal(5, Find<ComboBox>(reopened, "comboBox_BoudRate").SelectedIndex);
                Assert.Equal(1, Find<ComboBox>(reopened, "comboBox_Behavior").SelectedIndex);
                Assert.Equal(30, Find<NumericUpDown>(reopened, "numericUpDown_IORepearTimeout").Value);
                var reopenedRows = Find<ListView>(reopened, "listView_Routing");
                // All 32 routing rows are compared, so rows that were never touched must also come
                // back unchanged.
                for (int i = 0; i < 32; i++)
                    Assert.Equal(Row(rows, i), Row(reopenedRows, i));

                // A file of two devices opens as the last one, its rows included.
                ConfigSL.SaveAs(path, new[] { new DeviceConfigStruct(32), panel.GetCurrentDeviceConfig() });
                // The address text saved in row 3 comes back as the number 0x0013A20040A1B2C4 in
                // c1 of the fourth routing entry.
                Assert.Equal(0x0013A20040A1B2C4UL, ConfigSL.Load(path).routingTable[3].c1);
            }
        }

        [Fact]
        public void LoadKeepsWhatWasReadBeforeABadValue()
        {
            string path = Path.GetTempFileName();
            // The attribute is spelled desctiption, which is the spelling Load reads. mm's ZZ is
            // not hex, so reading stops there: rt's 1E (30) is never taken, and mm and rt keep 2
            // and 12, the values a config holds when they are not read.
            File.WriteAllText(path, "<config><device desctiption=\"Цех\"><bd>05</bd><mm>ZZ</mm><rt>1E</rt></device></config>");
            var config = ConfigSL.Load(path);
            Assert.Equal("Цех", config.description);
            Assert.Equal(5, config.bd);
            Assert.Equal(2, config.mm);
            Assert.Equal(12, config.rt);
        }

        [Fact]
        public void DiscoveryListsEachNeighbourOnce()
        {
            using (var line = new ModuleLine())
            using (var form = OpenMain(line.Port))
            {
                var module = line.Module;
                // One neighbour is now listed twice, and one entry carries the module's own SH, SL
                // and NI. Discovery must drop both, leaving only ROUTER1 and END1.
                module.Neighbours.Add(module.Neighbours[0]);
                module.Neighbours.Add(new Neighbour(0, (uint)module.Registers["SH"], (uint)module.Registers["SL"], module.NI, 0xFFFE, 0));

                Find<Button>(form, "button_Discovery").PerformClick();
                var discovery = (Form_Discovery)form.OwnedForms.Single();
                var label = Find<Label>(discovery, "label_Notification");
                // The Russian text asks for a power reset of the modem, and it is what the label
                // shows once discovery has finished.
                PumpUntil(() => label.Text == "Необходимо выполнить сброс модема по питанию");

                Assert.Equal("Необходимо выполнить сброс модема по питанию", label.Text);
                // BP and CN come first, then SH, SL and ND, each recorded exactly once by the
                // stub.
                Assert.Equal(new[] { "BP", "CN", "SH", "SL", "ND" }, module.Received);
                var items = Find<ListView>(discovery, "listView_Device").Items.Cast<ListViewItem>().ToArray();
                Assert.Equal(new[] { "ROUTER1", "END1" }, items.Select(i => i.Text).ToArray());
                // The tooltip names the nine ND fields of the first neighbour, with hex in lower
                // case and each line ending in CR LF.
                Assert.Equal("MY: 1a2b\r\nSH: 0013a200\r\nSL: 40a1b2c4\r\nNI: ROUTER1\r\nPARENT_NETWORK ADDRESS: fffe\r\n" +
                    "DEVICE_TYPE: 01\r\nSTATUS: 00\r\nPROFILE_ID: c105\r\nMANUFACTURER_ID: 101e\r\n", items[0].ToolTipText);

                // A window closed while the modem enters command mode goes no further.
                module.Received.Clear();
                Find<Button>(form, "button_Discovery").PerformClick();
                form.OwnedForms.Last().Close();
                // This waits at most five seconds or until a third command arrives, so a passing
                // run always spends the whole wait.
                DateTime end = DateTime.Now.AddSeconds(5);
                PumpUntil(() => DateTime.Now > end || module.Received.Count > 2);
                Assert.Equal(new[] { "BP", "CN" }, module.Received);
            }
        }

        [Fact]
        public void DiscoveryWithNothingAnsweringShowsTheError()
        {
            using (var line = new ModuleLine(answer: false))
            using (var form = OpenMain(line.Port))
            {
                Find<Button>(form, "button_Discovery").PerformClick();
                var discovery = form.OwnedForms.Single();
                var progress = Find<OptProgressControl.CircularProgressControl>(discovery, "circularProgressControl_process");
                Assert.True(progress.Visible);
                PumpUntil(() => !progress.Visible);
                Assert.Equal("Failed to enter the command mode", Find<Label>(discovery, "label_Notification").Text);
            }
        }

        [Fact]
        public void DroppedDeviceFillsTheRoutingRow()
        {
            using (var form = OpenMain(""))
            {
                var rows = Find<ListView>(form, "listView_Routing");
                // The nine fields are in ND order: MY, SH, SL, NI, parent, type, status, profile
                // and manufacturer.
                var device = new DescoveryDeviceListItem("1a2b\r0013a200\r40a1b2c4\rROUTER1\rfffe\r01\r00\rc105\r101e".Split('\r'));
                rows.Items[2].SubItems[3].Text = "7F";
                // DragEventArgs carries screen coordinates, so the row's centre is converted from
                // the list's client area.
                Point drop = rows.PointToScreen(Centre(rows.Items[2].Bounds));
                Raise(rows, "OnDragDrop", new DragEventArgs(new DataObject(device), 0, drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.Move));
                // The drop writes NI and the upper-case SH+SL address and resets both hex columns
                // to 00, wiping the 7F set above. The row number stays.
                Assert.Equal(new[] { "02", "ROUTER1", "0013A20040A1B2C4", "00", "00" }, Row(rows, 2));

                // Other data, or a drop where no row is, changes nothing.
                Raise(rows, "OnDragDrop", new DragEventArgs(new DataObject("END1"), 0, drop.X, drop.Y, DragDropEffects.Copy, DragDropEffects.Copy));
                Point noRow = rows.PointToScreen(new Point(2, 2));
                Raise(rows, "OnDragDrop", new DragEventArgs(new DataObject(device), 0, noRow.X, noRow.Y, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal(new[] { "02", "ROUTER1", "0013A20040A1B2C4", "00", "00" }, Row(rows, 2));
            }
        }

        [Fact]
        public void RoutingCellsAreEditedInPlace()
        {
            using (var form = OpenMain(""))
            {
                var rows = Find<ListView>(form, "listView_Routing");
                var editor = Find<TextBox>(form, "textBox_EditCell");
                // A mouse-up at the cell's centre comes before each double-click, which gives the
                // list the cell to edit.
                Action<int, int> doubleClick = (row, column) =>
                {
                    Point p = Centre(rows.Items[row].SubItems[column].Bounds);
                    Raise(rows, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
                    Raise(rows, "OnDoubleClick", EventArgs.Empty);
                };

                doubleClick(1, 3);
                Assert.True(editor.Visible);
                editor.Text = "1F";
                // Return commits the text and hides the editor, and leaving the editor, as below,
                // also commits.
                Raise(editor, "OnKeyUp", new KeyEventArgs(Keys.Return));
                Assert.False(editor.Visible);
                doubleClick(1, 4);
                editor.Text = "A";
                Raise(editor, "OnLeave", EventArgs.Empty);
                // A single digit is padded, so A is stored as 0A.
                Assert.Equal(new[] { "01", "", "0000000000000000", "1F", "0A" }, Row(rows, 1));

                foreach (int column in new[] { 0, 1, 2 })
                {
                    doubleClick(1, column);
                    Assert.False(editor.Visible);
                }

                rows.Items[1].Selected = true;
                // Delete resets the selected row's two hex columns to 00, while the name and
                // address were already blank and zero.
                Raise(rows, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Assert.Equal(new[] { "01", "", "0000000000000000", "00", "00" }, Row(rows, 1));
            }
        }
    }
}
