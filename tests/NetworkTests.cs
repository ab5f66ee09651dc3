/*
 * Checks network discovery, the list of saved network entries, writing an entry back to the
 * module, and the controller alone over TCP. The constructor moves the current directory to a new
 * temporary folder, so the NetworkRestore.xml that these tests write and read there starts out
 * absent each time. Dispose moves back to the original directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AdjustorRZ;
using PCConnection;
using ZigBeeController;
using Xunit;
using static Tests.ModuleLine;

namespace Tests
{
    public class NetworkTests : IDisposable
    {
        private readonly string workFolder = Environment.CurrentDirectory;

        public NetworkTests()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "netres-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = workFolder;
        }

        private static EditableListBox Entries(Form form)
        {
            return Find<EditableListBox>(form, "networkRestoreListBox");
        }

        private static NetworkRestore Entry(string label, ulong op, ushort oi, byte ch, byte zs)
        {
            NetworkRestore entry = new NetworkRestore { label = label };
            entry.set.OP = op; entry.set.OI = oi; entry.set.CH = ch; entry.set.ZS = zs;
            return entry;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DiscoveryListsTheModuleThenItsNeighbours(bool api)
        {
            using (var line = new ModuleLine())
            using (var form = line.OpenAdjustor(api))
            {
                Assert.Equal("Готово", Click(form, "discoverButton"));
                var rows = Find<ListView>(form, "deviceListView").Items.Cast<ListViewItem>().ToArray();
                // The first row is the module itself, built from its own SH, SL and NI, typed as
                // coordinator with address 0000, and drawn in blue.
                Assert.Equal(new[] { "0013A20040A1B2C3", "COORD", "Координатор", "0000" },
                    rows[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());
                Assert.Equal(System.Drawing.Color.Blue, rows[0].ForeColor);
                // Neighbours follow in ND order, with their type shown as a name: 1 is router and
                // 2 is end device.
                Assert.Equal(new[] { "ROUTER1:Маршрутизатор", "END1:Оконечное устройство" },
                    rows.Skip(1).Select(r => r.SubItems[1].Text + ":" + r.SubItems[2].Text).ToArray());
                // Only these two cells are compared in upper case, so their case is left open.
                Assert.Equal("0013A20040A1B2C4", rows[1].SubItems[0].Text.ToUpper());
                Assert.Equal("3C4D", rows[2].SubItems[3].Text.ToUpper());
            }
        }

        [Fact]
        public void SaveRenameAndRemoveEntries()
        {
            using (var line = new ModuleLine())
            using (var form = line.OpenAdjustor(true))
            {
                var list = Entries(form);
                Assert.Equal("Готово", Click(form, "insertNetworButton"));
                var saved = ((NetworkRestoreListBoxItem)list.Items[0]).networkRestore;
                // The new entry's label joins the module's OP, OI, CH and ZS in hex without
                // padding, giving 1F2E.3C4D.F.0.
                Assert.Equal("1F2E.3C4D.F.0", saved.label);
                Assert.Equal(Entry("1F2E.3C4D.F.0", 0x1F2E, 0x3C4D, 0xF, 0).set, saved.set);

                list.SelectedIndex = 0;
                Raise(list, "OnDoubleClick", EventArgs.Empty);
                // A double-click opens a TextBox, the list's first child control, holding the
                // current label. Pressing Enter and losing focus both commit the new text.
                var editor = (TextBox)list.Controls[0];
                Assert.True(editor.Visible);
                Assert.Equal("1F2E.3C4D.F.0", editor.Text);
                editor.Text = "Склад";
                Raise(editor, "OnKeyPress", new KeyPressEventArgs('\r'));
                Assert.Equal("Склад", list.Items[0].ToString());
                Raise(list, "OnDoubleClick", EventArgs.Empty);
                editor.Text = "Цех";
                Raise(editor, "OnLostFocus", EventArgs.Empty);
                Assert.Equal("Цех", list.Items[0].ToString());

                // With nothing selected, Remove does nothing, and only the selected entry is ever
                // taken away.
                list.ClearSelected();
                Click(form, "removeNetworkButton");
                Assert.Equal(1, list.Items.Count);
                list.SelectedIndex = 0;
                Click(form, "removeNetworkButton");
                Assert.Equal(0, list.Items.Count);
            }
        }

        [Fact]
        public void EntriesAreKeptAcrossStarts()
        {
            var entries = new[] { Entry("Первая", 0x1234, 0xABCD, 0x0B, 2), Entry("Вторая", 0x5678, 0x1, 0x1A, 0) };
            var form = new AdjustorRZMainForm();
            form.Show();
            // Closing the first form must store the entries, because the second form starts with
            // only what it reads back.
            foreach (var entry in entries) Entries(form).Items.Add(new NetworkRestoreListBoxItem(entry));
            form.Close();

            using (var next = new AdjustorRZMainForm())
                Assert.Equal(entries, Entries(next).Items.Cast<NetworkRestoreListBoxItem>().Select(i => i.networkRestore).ToArray());
        }

        [Fact]
        public void ReadingStopsAtTheFirstBadEntry()
        {
            // Entry b's OP XY is not hex, so reading stops there and c is lost even though it is
            // valid. The entries read before b are kept.
            File.WriteAllText("NetworkRestore.xml", "<NetworkRestoreCollection>" +
                "<NetworkRestore name=\"a\" OP=\"1F\" OI=\"2\" CH=\"B\" ZS=\"0\" />" +
                "<NetworkRestore name=\"b\" OP=\"XY\" OI=\"2\" CH=\"B\" ZS=\"0\" />" +
                "<NetworkRestore name=\"c\" OP=\"1\" OI=\"2\" CH=\"B\" ZS=\"0\" /></NetworkRestoreCollection>");
            Assert.Equal(new[] { Entry("a", 0x1F, 2, 0xB, 0) }, NetResLoader.ReadNetRes());
            // A missing OI stops reading in the same way.
            File.WriteAllText("NetworkRestore.xml", "<NetworkRestoreCollection>" +
                "<NetworkRestore name=\"a\" OP=\"1F\" OI=\"2\" CH=\"B\" ZS=\"0\" />" +
                "<NetworkRestore name=\"b\" OP=\"1\" CH=\"B\" ZS=\"0\" /></NetworkRestoreCollection>");
            Assert.Equal(new[] { Entry("a", 0x1F, 2, 0xB, 0) }, NetResLoader.ReadNetRes());
        }

        [Fact]
        public void RestoreWritesTheEntryToTheModule()
        {
            using (var line = new ModuleLine())
            using (var form = line.OpenAdjustor(false))
            {
                var list = Entries(form);
                list.Items.Add(new NetworkRestoreListBoxItem(Entry("Цех", 0x1234, 0xABCD, 0x0D, 2)));
                // With no entry selected, Restore shows an empty status and writes nothing.
                Assert.Equal("", Click(form, "restoreNetworkButton"));
                Assert.DoesNotContain("WR", line.Module.Received);

                list.SelectedIndex = 0;
                Assert.Equal("Готово", Click(form, "restoreNetworkButton"));
                var registers = line.Module.Registers;
                // OP goes to ID, OI to II and ZS to ZS, while channel 0x0D becomes a single SC
                // bit, 1 << 2 = 4.
                Assert.Equal(new ulong[] { 0x1234, 1 << 2, 2, 0xABCD },
                    new[] { registers["ID"], registers["SC"], registers["ZS"], registers["II"] });
                // The values are stored with WR, and FR is sent as well.
                Assert.Contains("WR", line.Module.Received);
                Assert.Contains("FR", line.Module.Received);
            }
        }

        [Fact]
        public void ControllerReadsOverTcp()
        {
            // Listen(0) takes a free loopback port and serves it on a background thread, so no pty
            // is needed.
            int port = new ModuleStub.Module().Listen(0);
            var controller = new APIZBController { Connection = new TcpCon(port, new byte[] { 127, 0, 0, 1 }) };
            // _atRead names the parameters to fetch, and the results land in _atReadCollection
            // under the same names.
            controller._atRead = new[] { "NI" };
            var done = new ManualResetEvent(false);
            controller.RunWorkerCompleted += (s, e) => done.Set();
            controller.Start(ZBController.WorkerAction.ReadParameters);
            // The worker finishes on another thread, and the ten-second limit keeps a silent
            // failure from hanging the test.
            Assert.True(done.WaitOne(10000));
            Assert.Equal("COORD", controller._atReadCollection["NI"]);
        }
    }
}
