/*
 * Holds one device's settings in DeviceConfigStruct and shows them for editing in
 * DeviceConfigPanel. The panel has a description box, two drop-down lists, a repeat-period spinner
 * and a fixed 32-row routing grid. UpdateByDeviceConfig copies a struct into the controls, and
 * GetCurrentDeviceConfig reads the controls back into a new struct. Along the way the byte fields
 * travel as combo indices and a spinner value, and the routing numbers travel as upper-case hex
 * text. Rows are filled by dropping a found device on them and cleared with Delete. Their last two
 * hex cells are edited in place through one hidden masked box, which a double-click places over
 * the cell and HideTextEditor writes back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MaskedTextBox;

namespace FSXBConf
{
    /// <summary>
    /// A value type, so copies of it still share one routingTable array; the panel always builds
    /// and reads exactly 32 rows.
    /// </summary>
    public struct DeviceConfigStruct
    {
        public string description;
        public byte bd;
        public byte mm;
        public byte rt;
        public byte rn;
        public RoutingRowStruct[] routingTable;

        /// <summary>
        /// rowNumber sets the length of routingTable, whose rows start with null names and zero
        /// numbers; bd and rt match the panel's starting baud index 3 and spinner value 12.
        /// </summary>
        public DeviceConfigStruct(int rowNumber)
        {
            bd = 3; //9600
            mm = 2;
            rt = 12;
            rn = 0;
            description = "";
            routingTable = new RoutingRowStruct[rowNumber];
        }
    }

    /// <summary>
    /// One routing table row: the device's name, its 64-bit serial and the two byte columns.
    /// </summary>
    public struct RoutingRowStruct
    {
        public string ni;
        public ulong c1;
        public byte c2;
        public byte c3;
    }

    public class DeviceConfigPanel : UserControl
    {
        /// <summary>
        /// Sub-item under edit; non-null only from a double-click on an editable cell until the
        /// next HideTextEditor, which writes to it and clears it.
        /// </summary>
        private ListViewItem.ListViewSubItem SelectedLSI;
        /// <summary>
        /// DoubleClick carries no coordinates, so the last MouseUp position, in list client
        /// coordinates, stands in for the click point.
        /// </summary>
        private Point lastMouseUpPoint;
        /// <summary>
        /// Column index of the cell found by the last double-click, counted from 0 for the
        /// row-number column.
        /// </summary>
        private int editedColumnNumber;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox comboBox_Behavior;
        private System.Windows.Forms.Label label_Behavior;
        private ListViewS listView_Routing;
        private System.Windows.Forms.Label label_IORepeatTimeout;
        private System.Windows.Forms.ColumnHeader columnHeader_n;
        private System.Windows.Forms.ColumnHeader columnHeader_NI;
        private System.Windows.Forms.ColumnHeader columnHeader_SN;
        private System.Windows.Forms.ColumnHeader columnHeader_MBUART;
        private System.Windows.Forms.ColumnHeader columnHeader_MBMMS;
        private System.Windows.Forms.Label label_Description;
        private System.Windows.Forms.TextBox textBox_Description;
        private System.Windows.Forms.NumericUpDown numericUpDown_IORepearTimeout;
        private System.Windows.Forms.Label label_boudrate;
        private System.Windows.Forms.ComboBox comboBox_BoudRate;
        /// <summary>
        /// The single in-place editor shared by all routing cells, limited to hex input of at most
        /// two characters.
        /// </summary>
        private MaskedTextBox.MaskedTextBox textBox_EditCell;

        public DeviceConfigPanel()
        {
            InitializeComponent();

            // маска для текст бокса
            textBox_EditCell.Masked = Mask.HEX;
            textBox_EditCell.MaxLength = 2;

            // Index 3 is 9600 in the baud list; index 0 is the first operating mode.
            comboBox_BoudRate.SelectedIndex = 3;
            comboBox_Behavior.SelectedIndex = 0;


            // создание 32 строк таблицы маршрутизации 
            for (int i = 0; i < 32; i++)
            {
                // Each row starts as a two-digit number, an empty name, sixteen zeros and two 00
                // cells, the same text Delete restores and the hex form GetCurrentDeviceConfig
                // parses.
                ListViewItem item = new ListViewItem(new string[]
                        { i.ToString().PadLeft(2,'0'),
                            "","".PadLeft(16,'0'),"00","00"});
                listView_Routing.Items.Add(item);
            }
        }

        /// <summary>
        /// routingTable needs at least 32 rows, and bd must be 0 to 7 and mm 0 to 2, being indices
        /// into the two lists, or the indexer or SelectedIndex throws; rt always fits the spinner's
        /// 0 to 255.
        /// </summary>
        public void UpdateByDeviceConfig(DeviceConfigStruct dcStruct)
        {
            textBox_Description.Text = dcStruct.description;
            comboBox_BoudRate.SelectedIndex = dcStruct.bd;
            comboBox_Behavior.SelectedIndex = dcStruct.mm;
            numericUpDown_IORepearTimeout.Value = dcStruct.rt;

            for (int i = 0; i < 32; i++)
            {
                listView_Routing.Items[i].SubItems[1].Text = dcStruct.routingTable[i].ni;
                // X16 pads to sixteen upper-case hex digits, e.g. 0x1A becomes 000000000000001A,
                // the width the grid keeps.
                listView_Routing.Items[i].SubItems[2].Text = dcStruct.routingTable[i].c1.ToString("X16");
                listView_Routing.Items[i].SubItems[3].Text = dcStruct.routingTable[i].c2.ToString("X2");
                listView_Routing.Items[i].SubItems[4].Text = dcStruct.routingTable[i].c3.ToString("X2");
            }
        }

        public DeviceConfigStruct GetCurrentDeviceConfig()
        {
            DeviceConfigStruct dcStruct = new DeviceConfigStruct(32);
            dcStruct.description = textBox_Description.Text;
            // Casting SelectedIndex stores the list position, not the baud number itself: 9600 is
            // stored as 3.
            dcStruct.bd = (byte)comboBox_BoudRate.SelectedIndex;
            dcStruct.mm = (byte)comboBox_Behavior.SelectedIndex;
            // The spinner's 0 to 255 bounds keep this cast within byte range.
            dcStruct.rt = (byte)numericUpDown_IORepearTimeout.Value;

            for (int i = 0; i < 32; i++)
            {
                dcStruct.routingTable[i].ni = listView_Routing.Items[i].SubItems[1].Text;
                // Columns 2 to 4 are only written as hex digits, by X16 or X2 formatting, the drop
                // handler or the padded editor, so parsing sees text like 0A, giving 10.
                dcStruct.routingTable[i].c1 = UInt64.Parse(listView_Routing.Items[i].SubItems[2].Text, System.Globalization.NumberStyles.AllowHexSpecifier);
                dcStruct.routingTable[i].c2 = byte.Parse(listView_Routing.Items[i].SubItems[3].Text, System.Globalization.NumberStyles.AllowHexSpecifier);
                dcStruct.routingTable[i].c3 = byte.Parse(listView_Routing.Items[i].SubItems[4].Text, System.Globalization.NumberStyles.AllowHexSpecifier);

            }
            return dcStruct;
        }

        #region listView_Routing
        /// <summary>
        /// Accepts whatever effect the source offers (Move or Copy from the discovery list);
        /// DragDrop then checks the payload type.
        /// </summary>
        private void listView_Routing_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
        }

        private void listView_Routing_DragDrop(object sender, DragEventArgs e)
        {
            // Drop coordinates arrive in screen space and must be turned into list client
            // coordinates before hit-testing.
            Point p = listView_Routing.PointToClient(new Point(e.X, e.Y));
            ListViewItem lvi = listView_Routing.GetItemAt(p.X, p.Y);
            DescoveryDeviceListItem dclvi = (DescoveryDeviceListItem)e.Data.GetData(typeof(DescoveryDeviceListItem));
            // A drop where no row is, or of anything but a found device, changes nothing.
            if (lvi == null || dclvi == null) return;

            lvi.SubItems[1].Text = dclvi.deviceInfo[3];

            // The two 32-bit hex halves join into one serial, the high half shifted left 32 and
            // the low half added; e.g. "1" and "2" give 0000000100000002. A non-hex half makes
            // Parse throw.
            ulong sn = (ulong)UInt32.Parse(dclvi.deviceInfo[1], System.Globalization.NumberStyles.HexNumber) << 32;
            sn += UInt32.Parse(dclvi.deviceInfo[2], System.Globalization.NumberStyles.HexNumber);
            lvi.SubItems[2].Text = sn.ToString("X16");

            // A dropped device resets both byte columns to 00.
            lvi.SubItems[3].Text = 0x0.ToString("X2");
            lvi.SubItems[4].Text = 0x0.ToString("X2");
        }

        private void listView_Routing_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete returns every selected row to its initial empty text, so a multi-row
            // selection clears several rows at once.
            if (e.KeyCode == Keys.Delete)
            {
                foreach (ListViewItem lvi in listView_Routing.SelectedItems)
                {
                    lvi.SubItems[1].Text = "";
                    lvi.SubItems[2].Text = (0x0).ToString("X16");
                    lvi.SubItems[3].Text = (0x0).ToString("X2");
                    lvi.SubItems[4].Text = (0x0).ToString("X2");
                }
            }
        }

        private void listView_Routing_DoubleClick(object sender, EventArgs e)
        {
            ListViewHitTestInfo hi = listView_Routing.HitTest(lastMouseUpPoint.X, lastMouseUpPoint.Y);
            if (hi.SubItem == null) return;

            // SubItem.Bounds is relative to the list's client area while the editor sits beside
            // the list on the panel, so the list's position and border thickness are added to
            // place the box over the cell.
            int borderWidth = 0;
            switch (listView_Routing.BorderStyle)
            {
                case BorderStyle.FixedSingle: borderWidth = 1; break;
                case BorderStyle.Fixed3D: borderWidth = 2; break;
            }
            int width = hi.SubItem.Bounds.Width, height = hi.SubItem.Bounds.Height;
            int marginLeft = borderWidth + listView_Routing.Left + hi.SubItem.Bounds.Left;
            int marginTop = borderWidth + listView_Routing.Top + hi.SubItem.Bounds.Top;

            // Finds the hit sub-item's position in its row by comparing references from column 0
            // upward.
            this.editedColumnNumber = 0;
            while (this.editedColumnNumber < hi.Item.SubItems.Count)
            {
                if (hi.SubItem == hi.Item.SubItems[this.editedColumnNumber])
                    break;

                this.editedColumnNumber++;
            }

            // Columns 0 to 2 (number, name, serial) are not editable here; only columns 3 and 4
            // open the editor.
            if (editedColumnNumber >= 0 && editedColumnNumber <= 2) return;
            SelectedLSI = hi.SubItem;

            textBox_EditCell.Location = new Point(marginLeft, marginTop);
            textBox_EditCell.Size = new Size(width, height);
            textBox_EditCell.Visible = true;
            textBox_EditCell.BringToFront();
            textBox_EditCell.Text = hi.SubItem.Text;
            textBox_EditCell.Select();
            // Selecting all lets typing replace the current two digits.
            textBox_EditCell.SelectAll();
        }

        private void listView_Routing_MouseUp(object sender, MouseEventArgs e)
        {
            lastMouseUpPoint = new Point(e.X, e.Y);
        }

        private void listView_Routing_Resize(object sender, EventArgs e)
        {
            // Resize, scroll and mouse-down all commit and hide the editor, since its fixed
            // position would no longer match the cell.
            HideTextEditor();
        }

        private void listView_Routing_Scroll(object sender, ScrollEventArgs e)
        {
            HideTextEditor();
        }

        private void listView_Routing_MouseDown(object sender, MouseEventArgs e)
        {
            HideTextEditor();
        }
        #endregion

        #region TextBox_EditCell
        private void textBox_EditCell_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return commits from the keyboard; leaving the box commits too.
            if (e.KeyCode == Keys.Return)
                HideTextEditor();
        }

        private void textBox_EditCell_Leave(object sender, EventArgs e)
        {
            HideTextEditor();
        }

        /// <summary>
        /// Hides the editor and copies its text to the edited cell, left-padded with zeros to
        /// MaxLength 2, so "A" becomes "0A" and an empty box becomes "00". With no cell under edit
        /// it only hides the box, so repeated calls change nothing.
        /// </summary>
        private void HideTextEditor()
        {
            textBox_EditCell.Visible = false;
            if (SelectedLSI != null)
            {
                SelectedLSI.Text = textBox_EditCell.Text.PadLeft(textBox_EditCell.MaxLength, '0');
                SelectedLSI = null;
            }
        } 
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.comboBox_Behavior = new System.Windows.Forms.ComboBox();
            this.label_Behavior = new System.Windows.Forms.Label();
            this.label_IORepeatTimeout = new System.Windows.Forms.Label();
            this.label_Description = new System.Windows.Forms.Label();
            this.textBox_Description = new System.Windows.Forms.TextBox();
            this.numericUpDown_IORepearTimeout = new System.Windows.Forms.NumericUpDown();
            this.label_boudrate = new System.Windows.Forms.Label();
            this.comboBox_BoudRate = new System.Windows.Forms.ComboBox();
            this.textBox_EditCell = new MaskedTextBox.MaskedTextBox();
            this.listView_Routing = new ListViewS();
            this.columnHeader_n = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_NI = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_SN = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_MBUART = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_MBMMS = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_IORepearTimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox_Behavior
            // 
            this.comboBox_Behavior.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_Behavior.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Behavior.FormattingEnabled = true;
            this.comboBox_Behavior.Items.AddRange(new object[] {
            "Повторитель состояния контактов + АД(M)",
            "Адресный доступ (Modbus RTU) – Master",
            "Адресный доступ (Modbus RTU) – Slave "});
            this.comboBox_Behavior.Location = new System.Drawing.Point(128, 29);
            this.comboBox_Behavior.Name = "comboBox_Behavior";
            this.comboBox_Behavior.Size = new System.Drawing.Size(189, 24);
            this.comboBox_Behavior.TabIndex = 3;
            // 
            // label_Behavior
            // 
            this.label_Behavior.AutoSize = true;
            this.label_Behavior.Location = new System.Drawing.Point(3, 34);
            this.label_Behavior.Name = "label_Behavior";
            this.label_Behavior.Size = new System.Drawing.Size(104, 17);
            this.label_Behavior.TabIndex = 0;
            this.label_Behavior.Text = "Режим работы";
            // 
            // label_IORepeatTimeout
            // 
            this.label_IORepeatTimeout.AutoSize = true;
            this.label_IORepeatTimeout.Location = new System.Drawing.Point(3, 89);
            this.label_IORepeatTimeout.Name = "label_IORepeatTimeout";
            this.label_IORepeatTimeout.Size = new System.Drawing.Size(146, 17);
            this.label_IORepeatTimeout.TabIndex = 0;
            this.label_IORepeatTimeout.Text = "Период повтора, сек";
            // 
            // label_Description
            // 
            this.label_Description.AutoSize = true;
            this.label_Description.Location = new System.Drawing.Point(3, 6);
            this.label_Description.Name = "label_Description";
            this.label_Description.Size = new System.Drawing.Size(74, 17);
            this.label_Description.TabIndex = 0;
            this.label_Description.Text = "Описание";
            // 
            // textBox_Description
            // 
            this.textBox_Description.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Description.Location = new System.Drawing.Point(128, 3);
            this.textBox_Description.Name = "textBox_Description";
            this.textBox_Description.Size = new System.Drawing.Size(189, 22);
            this.textBox_Description.TabIndex = 1;
            // 
            // numericUpDown_IORepearTimeout
            // 
            this.numericUpDown_IORepearTimeout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericUpDown_IORepearTimeout.Location = new System.Drawing.Point(233, 85);
            this.numericUpDown_IORepearTimeout.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDown_IORepearTimeout.Name = "numericUpDown_IORepearTimeout";
            this.numericUpDown_IORepearTimeout.Size = new System.Drawing.Size(84, 22);
            this.numericUpDown_IORepearTimeout.TabIndex = 4;
            this.numericUpDown_IORepearTimeout.Value = new decimal(new int[] {
            12,
            0,
            0,
            0});
            // 
            // label_boudrate
            // 
            this.label_boudrate.AutoSize = true;
            this.label_boudrate.Location = new System.Drawing.Point(3, 64);
            this.label_boudrate.Name = "label_boudrate";
            this.label_boudrate.Size = new System.Drawing.Size(73, 17);
            this.label_boudrate.TabIndex = 0;
            this.label_boudrate.Text = "Скорость ";
            // 
            // comboBox_BoudRate
            // 
            this.comboBox_BoudRate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_BoudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_BoudRate.FormattingEnabled = true;
            this.comboBox_BoudRate.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.comboBox_BoudRate.Location = new System.Drawing.Point(233, 57);
            this.comboBox_BoudRate.Name = "comboBox_BoudRate";
            this.comboBox_BoudRate.Size = new System.Drawing.Size(84, 24);
            this.comboBox_BoudRate.TabIndex = 2;
            // 
            // textBox_EditCell
            // 
            this.textBox_EditCell.BackColor = System.Drawing.Color.LightGray;
            this.textBox_EditCell.Fractional = ((uint)(0u));
            this.textBox_EditCell.Integral = ((uint)(2u));
            this.textBox_EditCell.Location = new System.Drawing.Point(128, 168);
            this.textBox_EditCell.Masked = Mask.HEX;
            this.textBox_EditCell.Max = 255F;
            this.textBox_EditCell.Min = 0F;
            this.textBox_EditCell.Name = "textBox_EditCell";
            this.textBox_EditCell.Negative = false;
            this.textBox_EditCell.Size = new System.Drawing.Size(101, 22);
            this.textBox_EditCell.TabIndex = 0;
            this.textBox_EditCell.Visible = false;
            this.textBox_EditCell.Leave += new System.EventHandler(this.textBox_EditCell_Leave);
            this.textBox_EditCell.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBox_EditCell_KeyUp);
            // 
            // listView_Routing
            // 
            this.listView_Routing.AllowDrop = true;
            this.listView_Routing.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Routing.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_n,
            this.columnHeader_NI,
            this.columnHeader_SN,
            this.columnHeader_MBUART,
            this.columnHeader_MBMMS});
            this.listView_Routing.FullRowSelect = true;
            this.listView_Routing.GridLines = true;
            this.listView_Routing.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView_Routing.Location = new System.Drawing.Point(3, 112);
            this.listView_Routing.Name = "listView_Routing";
            this.listView_Routing.ShowGroups = false;
            this.listView_Routing.Size = new System.Drawing.Size(314, 145);
            this.listView_Routing.TabIndex = 5;
            this.listView_Routing.UseCompatibleStateImageBehavior = false;
            this.listView_Routing.View = System.Windows.Forms.View.Details;
            this.listView_Routing.Resize += new System.EventHandler(this.listView_Routing_Resize);
            this.listView_Routing.Scroll += new System.Windows.Forms.ScrollEventHandler(this.listView_Routing_Scroll);
            this.listView_Routing.DoubleClick += new System.EventHandler(this.listView_Routing_DoubleClick);
            this.listView_Routing.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView_Routing_MouseUp);
            this.listView_Routing.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView_Routing_DragDrop);
            this.listView_Routing.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listView_Routing_MouseDown);
            this.listView_Routing.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView_Routing_DragEnter);
            this.listView_Routing.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_Routing_KeyDown);
            // 
            // columnHeader_n
            // 
            this.columnHeader_n.Text = "";
            this.columnHeader_n.Width = 24;
            // 
            // columnHeader_NI
            // 
            this.columnHeader_NI.Text = "Идентификатор";
            this.columnHeader_NI.Width = 100;
            // 
            // columnHeader_SN
            // 
            this.columnHeader_SN.Text = "Физический номер";
            this.columnHeader_SN.Width = 100;
            // 
            // columnHeader_MBUART
            // 
            this.columnHeader_MBUART.Text = "UART";
            this.columnHeader_MBUART.Width = 50;
            // 
            // columnHeader_MBMMS
            // 
            this.columnHeader_MBMMS.Text = "СИУ";
            this.columnHeader_MBMMS.Width = 44;
            // 
            // DeviceConfigPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBox_EditCell);
            this.Controls.Add(this.comboBox_BoudRate);
            this.Controls.Add(this.label_boudrate);
            this.Controls.Add(this.numericUpDown_IORepearTimeout);
            this.Controls.Add(this.textBox_Description);
            this.Controls.Add(this.label_Description);
            this.Controls.Add(this.label_IORepeatTimeout);
            this.Controls.Add(this.listView_Routing);
            this.Controls.Add(this.label_Behavior);
            this.Controls.Add(this.comboBox_Behavior);
            this.Name = "DeviceConfigPanel";
            this.Size = new System.Drawing.Size(320, 260);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_IORepearTimeout)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
