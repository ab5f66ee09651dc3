/*
 * Reads, writes and discovers settings of a radio module on a serial port, and keeps a list of
 * saved network settings that can be written back to a module. A button handler disables the
 * connection-dependent buttons and builds a connection from the connection tab. It then picks an
 * AT or API controller by the API check box, subscribes a completion handler and starts a job. The
 * completion handler checks the controller's lastError and result collection and updates the
 * controls. It then either starts the next step on the same controller or re-enables the buttons.
 * Discovery and restore are step chains that share the restorePhase field, and restore also keeps
 * its chosen entry in curNetworkRestore. Saved entries are loaded in the constructor and written
 * back when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using ZigBeeController;
using PCConnection;

namespace AdjustorRZ
{
    public class AdjustorRZMainForm : Form
    {
        private IContainer components;

        private Label statusLabel;
        private TabPage networkRestoreTabPage;
        private Button removeNetworkButton;
        private Button restoreNetworkButton;
        private Button insertNetworButton;
        /// <summary>
        /// Holds NetworkRestoreListBoxItem objects only; the closing handler casts every item to
        /// that type when it saves the list.
        /// </summary>
        private EditableListBox networkRestoreListBox;
        private TabPage discoverTabPage;
        private Button discoverButton;
        /// <summary>
        /// Columns are physical address, identifier, device type and network address, and both
        /// discovery handlers build their item text arrays in that order.
        /// </summary>
        private ListView deviceListView;
        private ColumnHeader snColumnHeader;
        private ColumnHeader niColumnHeader;
        private ColumnHeader zsColumnHeader;
        private ColumnHeader naColumnHeader;
        private TabPage configurationTabPage;
        private Label nvpdLabel;
        private Label nd0vLabel;
        private Label nd0Label;
        /// <summary>
        /// The items of this box and of the two boxes below are in the order of the module's codes,
        /// because the code is used directly as SelectedIndex.
        /// </summary>
        private ComboBox nnbvComboBox;
        private ComboBox nsbvComboBox;
        private ComboBox nbdvComboBox;
        private Label nbdLabel;
        /// <summary>
        /// Shows the V+ value scaled to millivolts; MaxLength 4 keeps typed input at most 9999.
        /// </summary>
        private TextBox nvpvTextBox;
        private TextBox nidvTextBox;
        private Label ntpvLabel;
        private Label ntpLabel;
        private Label npvvLabel;
        private Label npvLabel;
        private Label nvrvLabel;
        private Label nvrLabel;
        private Label nvpLabel;
        /// <summary>
        /// This box and the next map to bits 3 and 2 of the IC value, in both the read and the
        /// write handlers.
        /// </summary>
        private CheckBox nicvIn2CheckBox;
        private CheckBox nicvIn1CheckBox;
        private Label nicLabel;
        private Button readButton;
        private Label nidLabel;
        private Button writeButton;
        private Label nchvLabel;
        private Label nscLabel;
        private Label noivLabel;
        private Label nopLabel;
        private Label nopvLabel;
        private Label noiLabel;
        private Label nscvLabel;
        private Label nchLabel;
        private TabPage pcSettingsTabPage;
        /// <summary>
        /// Checked selects APIZBController, unchecked selects ATZBController, for every job started
        /// after the change.
        /// </summary>
        private CheckBox apiCheckBox;
        private ComboBox flowControlComboBox;
        private Label flowControlLabel;
        private ComboBox dataBitsComboBox;
        private ComboBox portComboBox;
        private Label baudrateLabel;
        private Label portLabel;
        private ComboBox stopBitsComboBox;
        private ComboBox baudrateComboBox;
        private Label stopBitsLabel;
        private Label dataBitsLabel;
        private ComboBox parityComboBox;
        private Label parityLabel;
        private TabControl mainTabControl;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on the disposing path; the base call then
            // disposes the form and its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusLabel = new System.Windows.Forms.Label();
            this.networkRestoreTabPage = new System.Windows.Forms.TabPage();
            this.removeNetworkButton = new System.Windows.Forms.Button();
            this.restoreNetworkButton = new System.Windows.Forms.Button();
            this.insertNetworButton = new System.Windows.Forms.Button();
            this.discoverTabPage = new System.Windows.Forms.TabPage();
            this.discoverButton = new System.Windows.Forms.Button();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.snColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.niColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.zsColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.naColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.configurationTabPage = new System.Windows.Forms.TabPage();
            this.nvpdLabel = new System.Windows.Forms.Label();
            this.nd0vLabel = new System.Windows.Forms.Label();
            this.nd0Label = new System.Windows.Forms.Label();
            this.nnbvComboBox = new System.Windows.Forms.ComboBox();
            this.nsbvComboBox = new System.Windows.Forms.ComboBox();
            this.nbdvComboBox = new System.Windows.Forms.ComboBox();
            this.nbdLabel = new System.Windows.Forms.Label();
            this.nvpvTextBox = new System.Windows.Forms.TextBox();
            this.nidvTextBox = new System.Windows.Forms.TextBox();
            this.ntpvLabel = new System.Windows.Forms.Label();
            this.ntpLabel = new System.Windows.Forms.Label();
            this.npvvLabel = new System.Windows.Forms.Label();
            this.npvLabel = new System.Windows.Forms.Label();
            this.nvrvLabel = new System.Windows.Forms.Label();
            this.nvrLabel = new System.Windows.Forms.Label();
            this.nvpLabel = new System.Windows.Forms.Label();
            this.nicvIn2CheckBox = new System.Windows.Forms.CheckBox();
            this.nicvIn1CheckBox = new System.Windows.Forms.CheckBox();
            this.nicLabel = new System.Windows.Forms.Label();
            this.readButton = new System.Windows.Forms.Button();
            this.nidLabel = new System.Windows.Forms.Label();
            this.writeButton = new System.Windows.Forms.Button();
            this.nchvLabel = new System.Windows.Forms.Label();
            this.nscLabel = new System.Windows.Forms.Label();
            this.noivLabel = new System.Windows.Forms.Label();
            this.nopLabel = new System.Windows.Forms.Label();
            this.nopvLabel = new System.Windows.Forms.Label();
            this.noiLabel = new System.Windows.Forms.Label();
            this.nscvLabel = new System.Windows.Forms.Label();
            this.nchLabel = new System.Windows.Forms.Label();
            this.pcSettingsTabPage = new System.Windows.Forms.TabPage();
            this.apiCheckBox = new System.Windows.Forms.CheckBox();
            this.flowControlComboBox = new System.Windows.Forms.ComboBox();
            this.flowControlLabel = new System.Windows.Forms.Label();
            this.dataBitsComboBox = new System.Windows.Forms.ComboBox();
            this.portComboBox = new System.Windows.Forms.ComboBox();
            this.baudrateLabel = new System.Windows.Forms.Label();
            this.portLabel = new System.Windows.Forms.Label();
            this.stopBitsComboBox = new System.Windows.Forms.ComboBox();
            this.baudrateComboBox = new System.Windows.Forms.ComboBox();
            this.stopBitsLabel = new System.Windows.Forms.Label();
            this.dataBitsLabel = new System.Windows.Forms.Label();
            this.parityComboBox = new System.Windows.Forms.ComboBox();
            this.parityLabel = new System.Windows.Forms.Label();
            this.mainTabControl = new System.Windows.Forms.TabControl();
            this.networkRestoreListBox = new EditableListBox();
            this.networkRestoreTabPage.SuspendLayout();
            this.discoverTabPage.SuspendLayout();
            this.configurationTabPage.SuspendLayout();
            this.pcSettingsTabPage.SuspendLayout();
            this.mainTabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.statusLabel.Location = new System.Drawing.Point(0, 462);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(420, 17);
            this.statusLabel.TabIndex = 33;
            // 
            // networkRestoreTabPage
            // 
            this.networkRestoreTabPage.Controls.Add(this.removeNetworkButton);
            this.networkRestoreTabPage.Controls.Add(this.restoreNetworkButton);
            this.networkRestoreTabPage.Controls.Add(this.insertNetworButton);
            this.networkRestoreTabPage.Controls.Add(this.networkRestoreListBox);
            this.networkRestoreTabPage.Location = new System.Drawing.Point(4, 25);
            this.networkRestoreTabPage.Name = "networkRestoreTabPage";
            this.networkRestoreTabPage.Padding = new Padding(3);
            this.networkRestoreTabPage.Size = new System.Drawing.Size(412, 425);
            this.networkRestoreTabPage.TabIndex = 3;
            this.networkRestoreTabPage.Text = "Восстановление сети";
            this.networkRestoreTabPage.UseVisualStyleBackColor = true;
            // 
            // removeNetworkButton
            // 
            this.removeNetworkButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.removeNetworkButton.Location = new System.Drawing.Point(112, 394);
            this.removeNetworkButton.Name = "removeNetworkButton";
            this.removeNetworkButton.Size = new System.Drawing.Size(88, 28);
            this.removeNetworkButton.TabIndex = 48;
            this.removeNetworkButton.Text = "Удалить";
            this.removeNetworkButton.UseVisualStyleBackColor = true;
            this.removeNetworkButton.Click += new System.EventHandler(this.removeNetworkButton_Click);
            // 
            // restoreNetworkButton
            // 
            this.restoreNetworkButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.restoreNetworkButton.Location = new System.Drawing.Point(290, 394);
            this.restoreNetworkButton.Name = "restoreNetworkButton";
            this.restoreNetworkButton.Size = new System.Drawing.Size(119, 28);
            this.restoreNetworkButton.TabIndex = 47;
            this.restoreNetworkButton.Text = "Восстановить";
            this.restoreNetworkButton.UseVisualStyleBackColor = true;
            this.restoreNetworkButton.Click += new System.EventHandler(this.restoreNetworkButton_Click);
            // 
            // insertNetworButton
            // 
            this.insertNetworButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.insertNetworButton.Location = new System.Drawing.Point(8, 394);
            this.insertNetworButton.Name = "insertNetworButton";
            this.insertNetworButton.Size = new System.Drawing.Size(98, 28);
            this.insertNetworButton.TabIndex = 46;
            this.insertNetworButton.Text = "Сохранить";
            this.insertNetworButton.UseVisualStyleBackColor = true;
            this.insertNetworButton.Click += new System.EventHandler(this.insertNetworButton_Click);
            // 
            // discoverTabPage
            // 
            this.discoverTabPage.Controls.Add(this.discoverButton);
            this.discoverTabPage.Controls.Add(this.deviceListView);
            this.discoverTabPage.Location = new System.Drawing.Point(4, 25);
            this.discoverTabPage.Name = "discoverTabPage";
            this.discoverTabPage.Size = new System.Drawing.Size(412, 425);
            this.discoverTabPage.TabIndex = 2;
            this.discoverTabPage.Text = "Обнаружение";
            this.discoverTabPage.UseVisualStyleBackColor = true;
            // 
            // discoverButton
            // 
            this.discoverButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.discoverButton.Location = new System.Drawing.Point(314, 394);
            this.discoverButton.Name = "discoverButton";
            this.discoverButton.Size = new System.Drawing.Size(94, 28);
            this.discoverButton.TabIndex = 4;
            this.discoverButton.Text = "Запустить";
            this.discoverButton.UseVisualStyleBackColor = true;
            this.discoverButton.Click += new System.EventHandler(this.descoverButton_Click);
            // 
            // deviceListView
            // 
            this.deviceListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.deviceListView.Columns.AddRange(new ColumnHeader[] {
            this.snColumnHeader,
            this.niColumnHeader,
            this.zsColumnHeader,
            this.naColumnHeader});
            this.deviceListView.GridLines = true;
            this.deviceListView.HideSelection = false;
            this.deviceListView.Location = new System.Drawing.Point(3, 3);
            this.deviceListView.Name = "deviceListView";
            this.deviceListView.Size = new System.Drawing.Size(405, 385);
            this.deviceListView.TabIndex = 3;
            this.deviceListView.UseCompatibleStateImageBehavior = false;
            this.deviceListView.View = System.Windows.Forms.View.Details;
            // 
            // snColumnHeader
            // 
            this.snColumnHeader.Text = "Физический адрес";
            this.snColumnHeader.Width = 166;
            // 
            // niColumnHeader
            // 
            this.niColumnHeader.Text = "Идентификатор";
            this.niColumnHeader.Width = 179;
            // 
            // zsColumnHeader
            // 
            this.zsColumnHeader.Text = "Тип устройства";
            this.zsColumnHeader.Width = 119;
            // 
            // naColumnHeader
            // 
            this.naColumnHeader.Text = "Сетевой адрес";
            this.naColumnHeader.Width = 164;
            // 
            // configurationTabPage
            // 
            this.configurationTabPage.Controls.Add(this.nvpdLabel);
            this.configurationTabPage.Controls.Add(this.nd0vLabel);
            this.configurationTabPage.Controls.Add(this.nd0Label);
            this.configurationTabPage.Controls.Add(this.nnbvComboBox);
            this.configurationTabPage.Controls.Add(this.nsbvComboBox);
            this.configurationTabPage.Controls.Add(this.nbdvComboBox);
            this.configurationTabPage.Controls.Add(this.nbdLabel);
            this.configurationTabPage.Controls.Add(this.nvpvTextBox);
            this.configurationTabPage.Controls.Add(this.nidvTextBox);
            this.configurationTabPage.Controls.Add(this.ntpvLabel);
            this.configurationTabPage.Controls.Add(this.ntpLabel);
            this.configurationTabPage.Controls.Add(this.npvvLabel);
            this.configurationTabPage.Controls.Add(this.npvLabel);
            this.configurationTabPage.Controls.Add(this.nvrvLabel);
            this.configurationTabPage.Controls.Add(this.nvrLabel);
            this.configurationTabPage.Controls.Add(this.nvpLabel);
            this.configurationTabPage.Controls.Add(this.nicvIn2CheckBox);
            this.configurationTabPage.Controls.Add(this.nicvIn1CheckBox);
            this.configurationTabPage.Controls.Add(this.nicLabel);
            this.configurationTabPage.Controls.Add(this.readButton);
            this.configurationTabPage.Controls.Add(this.nidLabel);
            this.configurationTabPage.Controls.Add(this.writeButton);
            this.configurationTabPage.Controls.Add(this.nchvLabel);
            this.configurationTabPage.Controls.Add(this.nscLabel);
            this.configurationTabPage.Controls.Add(this.noivLabel);
            this.configurationTabPage.Controls.Add(this.nopLabel);
            this.configurationTabPage.Controls.Add(this.nopvLabel);
            this.configurationTabPage.Controls.Add(this.noiLabel);
            this.configurationTabPage.Controls.Add(this.nscvLabel);
            this.configurationTabPage.Controls.Add(this.nchLabel);
            this.configurationTabPage.Location = new System.Drawing.Point(4, 25);
            this.configurationTabPage.Name = "configurationTabPage";
            this.configurationTabPage.Padding = new Padding(3);
            this.configurationTabPage.Size = new System.Drawing.Size(412, 425);
            this.configurationTabPage.TabIndex = 1;
            this.configurationTabPage.Text = "Конфигурирование";
            this.configurationTabPage.UseVisualStyleBackColor = true;
            // 
            // nvpdLabel
            // 
            this.nvpdLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nvpdLabel.AutoSize = true;
            this.nvpdLabel.Location = new System.Drawing.Point(343, 270);
            this.nvpdLabel.Name = "nvpdLabel";
            this.nvpdLabel.Size = new System.Drawing.Size(28, 17);
            this.nvpdLabel.TabIndex = 50;
            this.nvpdLabel.Text = "mV";
            // 
            // nd0vLabel
            // 
            this.nd0vLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nd0vLabel.Location = new System.Drawing.Point(234, 204);
            this.nd0vLabel.Name = "nd0vLabel";
            this.nd0vLabel.Size = new System.Drawing.Size(134, 37);
            this.nd0vLabel.TabIndex = 49;
            this.nd0vLabel.Text = "1 - ?\r\n2 - ?";
            // 
            // nd0Label
            // 
            this.nd0Label.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nd0Label.AutoSize = true;
            this.nd0Label.Location = new System.Drawing.Point(24, 205);
            this.nd0Label.Name = "nd0Label";
            this.nd0Label.Size = new System.Drawing.Size(114, 17);
            this.nd0Label.TabIndex = 48;
            this.nd0Label.Text = "I/O Configuration";
            // 
            // nnbvComboBox
            // 
            this.nnbvComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nnbvComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.nnbvComboBox.FormattingEnabled = true;
            this.nnbvComboBox.Items.AddRange(new object[] {
            "NO",
            "EVEN",
            "ODD",
            "MARK"});
            this.nnbvComboBox.Location = new System.Drawing.Point(237, 169);
            this.nnbvComboBox.Name = "nnbvComboBox";
            this.nnbvComboBox.Size = new System.Drawing.Size(68, 24);
            this.nnbvComboBox.TabIndex = 47;
            // 
            // nsbvComboBox
            // 
            this.nsbvComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nsbvComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.nsbvComboBox.FormattingEnabled = true;
            this.nsbvComboBox.Items.AddRange(new object[] {
            "ONE",
            "TWO"});
            this.nsbvComboBox.Location = new System.Drawing.Point(311, 169);
            this.nsbvComboBox.Name = "nsbvComboBox";
            this.nsbvComboBox.Size = new System.Drawing.Size(60, 24);
            this.nsbvComboBox.TabIndex = 46;
            // 
            // nbdvComboBox
            // 
            this.nbdvComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nbdvComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.nbdvComboBox.FormattingEnabled = true;
            this.nbdvComboBox.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.nbdvComboBox.Location = new System.Drawing.Point(237, 139);
            this.nbdvComboBox.Name = "nbdvComboBox";
            this.nbdvComboBox.Size = new System.Drawing.Size(134, 24);
            this.nbdvComboBox.TabIndex = 45;
            // 
            // nbdLabel
            // 
            this.nbdLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nbdLabel.AutoSize = true;
            this.nbdLabel.Location = new System.Drawing.Point(24, 142);
            this.nbdLabel.Name = "nbdLabel";
            this.nbdLabel.Size = new System.Drawing.Size(114, 17);
            this.nbdLabel.TabIndex = 44;
            this.nbdLabel.Text = "Serial Interfacing";
            // 
            // nvpvTextBox
            // 
            this.nvpvTextBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nvpvTextBox.Location = new System.Drawing.Point(237, 267);
            this.nvpvTextBox.MaxLength = 4;
            this.nvpvTextBox.Name = "nvpvTextBox";
            this.nvpvTextBox.Size = new System.Drawing.Size(100, 22);
            this.nvpvTextBox.TabIndex = 43;
            this.nvpvTextBox.Text = "0";
            this.nvpvTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // nidvTextBox
            // 
            this.nidvTextBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nidvTextBox.Location = new System.Drawing.Point(237, 8);
            this.nidvTextBox.MaxLength = 16;
            this.nidvTextBox.Name = "nidvTextBox";
            this.nidvTextBox.ShortcutsEnabled = false;
            this.nidvTextBox.Size = new System.Drawing.Size(131, 22);
            this.nidvTextBox.TabIndex = 21;
            this.nidvTextBox.Text = "0";
            this.nidvTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // ntpvLabel
            // 
            this.ntpvLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.ntpvLabel.AutoSize = true;
            this.ntpvLabel.Location = new System.Drawing.Point(234, 356);
            this.ntpvLabel.Name = "ntpvLabel";
            this.ntpvLabel.Size = new System.Drawing.Size(74, 17);
            this.ntpvLabel.TabIndex = 42;
            this.ntpvLabel.Text = "<tp value>";
            // 
            // ntpLabel
            // 
            this.ntpLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.ntpLabel.AutoSize = true;
            this.ntpLabel.Location = new System.Drawing.Point(24, 356);
            this.ntpLabel.Name = "ntpLabel";
            this.ntpLabel.Size = new System.Drawing.Size(90, 17);
            this.ntpLabel.TabIndex = 41;
            this.ntpLabel.Text = "Temperature";
            // 
            // npvvLabel
            // 
            this.npvvLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.npvvLabel.AutoSize = true;
            this.npvvLabel.Location = new System.Drawing.Point(234, 330);
            this.npvvLabel.Name = "npvvLabel";
            this.npvvLabel.Size = new System.Drawing.Size(81, 17);
            this.npvvLabel.TabIndex = 40;
            this.npvvLabel.Text = "<%v value>";
            // 
            // npvLabel
            // 
            this.npvLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.npvLabel.AutoSize = true;
            this.npvLabel.Location = new System.Drawing.Point(24, 330);
            this.npvLabel.Name = "npvLabel";
            this.npvLabel.Size = new System.Drawing.Size(103, 17);
            this.npvLabel.TabIndex = 39;
            this.npvLabel.Text = "Supply Voltage";
            // 
            // nvrvLabel
            // 
            this.nvrvLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nvrvLabel.AutoSize = true;
            this.nvrvLabel.Location = new System.Drawing.Point(234, 304);
            this.nvrvLabel.Name = "nvrvLabel";
            this.nvrvLabel.Size = new System.Drawing.Size(74, 17);
            this.nvrvLabel.TabIndex = 38;
            this.nvrvLabel.Text = "<vr value>";
            // 
            // nvrLabel
            // 
            this.nvrLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nvrLabel.AutoSize = true;
            this.nvrLabel.Location = new System.Drawing.Point(24, 304);
            this.nvrLabel.Name = "nvrLabel";
            this.nvrLabel.Size = new System.Drawing.Size(108, 17);
            this.nvrLabel.TabIndex = 37;
            this.nvrLabel.Text = "Firmare Version";
            // 
            // nvpLabel
            // 
            this.nvpLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nvpLabel.AutoSize = true;
            this.nvpLabel.Location = new System.Drawing.Point(24, 270);
            this.nvpLabel.Name = "nvpLabel";
            this.nvpLabel.Size = new System.Drawing.Size(204, 17);
            this.nvpLabel.TabIndex = 35;
            this.nvpLabel.Text = "Supply Voltage High Threshold";
            // 
            // nicvIn2CheckBox
            // 
            this.nicvIn2CheckBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nicvIn2CheckBox.AutoSize = true;
            this.nicvIn2CheckBox.Location = new System.Drawing.Point(280, 244);
            this.nicvIn2CheckBox.Name = "nicvIn2CheckBox";
            this.nicvIn2CheckBox.Size = new System.Drawing.Size(35, 21);
            this.nicvIn2CheckBox.TabIndex = 34;
            this.nicvIn2CheckBox.Text = "2";
            this.nicvIn2CheckBox.UseVisualStyleBackColor = true;
            // 
            // nicvIn1CheckBox
            // 
            this.nicvIn1CheckBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nicvIn1CheckBox.AutoSize = true;
            this.nicvIn1CheckBox.Location = new System.Drawing.Point(237, 244);
            this.nicvIn1CheckBox.Name = "nicvIn1CheckBox";
            this.nicvIn1CheckBox.Size = new System.Drawing.Size(35, 21);
            this.nicvIn1CheckBox.TabIndex = 33;
            this.nicvIn1CheckBox.Text = "1";
            this.nicvIn1CheckBox.UseVisualStyleBackColor = true;
            // 
            // nicLabel
            // 
            this.nicLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nicLabel.AutoSize = true;
            this.nicLabel.Location = new System.Drawing.Point(24, 245);
            this.nicLabel.Name = "nicLabel";
            this.nicLabel.Size = new System.Drawing.Size(182, 17);
            this.nicLabel.TabIndex = 32;
            this.nicLabel.Text = "Digital IO Change Detection";
            // 
            // readButton
            // 
            this.readButton.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.readButton.Location = new System.Drawing.Point(180, 381);
            this.readButton.Name = "readButton";
            this.readButton.Size = new System.Drawing.Size(92, 28);
            this.readButton.TabIndex = 31;
            this.readButton.Text = "Прочитать";
            this.readButton.UseVisualStyleBackColor = true;
            this.readButton.Click += new System.EventHandler(this.readButton_Click);
            // 
            // nidLabel
            // 
            this.nidLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nidLabel.AutoSize = true;
            this.nidLabel.Location = new System.Drawing.Point(24, 11);
            this.nidLabel.Name = "nidLabel";
            this.nidLabel.Size = new System.Drawing.Size(98, 17);
            this.nidLabel.TabIndex = 20;
            this.nidLabel.Text = "PAN ID(64 bit)";
            // 
            // writeButton
            // 
            this.writeButton.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.writeButton.Location = new System.Drawing.Point(279, 381);
            this.writeButton.Name = "writeButton";
            this.writeButton.Size = new System.Drawing.Size(92, 28);
            this.writeButton.TabIndex = 22;
            this.writeButton.Text = "Записать";
            this.writeButton.UseVisualStyleBackColor = true;
            this.writeButton.Click += new System.EventHandler(this.writeButton_Click);
            // 
            // nchvLabel
            // 
            this.nchvLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nchvLabel.AutoSize = true;
            this.nchvLabel.Location = new System.Drawing.Point(234, 115);
            this.nchvLabel.Name = "nchvLabel";
            this.nchvLabel.Size = new System.Drawing.Size(77, 17);
            this.nchvLabel.TabIndex = 30;
            this.nchvLabel.Text = "<ch value>";
            // 
            // nscLabel
            // 
            this.nscLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nscLabel.AutoSize = true;
            this.nscLabel.Location = new System.Drawing.Point(24, 37);
            this.nscLabel.Name = "nscLabel";
            this.nscLabel.Size = new System.Drawing.Size(103, 17);
            this.nscLabel.TabIndex = 23;
            this.nscLabel.Text = "Scan Channels";
            // 
            // noivLabel
            // 
            this.noivLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.noivLabel.AutoSize = true;
            this.noivLabel.Location = new System.Drawing.Point(234, 89);
            this.noivLabel.Name = "noivLabel";
            this.noivLabel.Size = new System.Drawing.Size(73, 17);
            this.noivLabel.TabIndex = 29;
            this.noivLabel.Text = "<oi value>";
            // 
            // nopLabel
            // 
            this.nopLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nopLabel.AutoSize = true;
            this.nopLabel.Location = new System.Drawing.Point(24, 63);
            this.nopLabel.Name = "nopLabel";
            this.nopLabel.Size = new System.Drawing.Size(117, 17);
            this.nopLabel.TabIndex = 24;
            this.nopLabel.Text = "Operaiting PANid";
            // 
            // nopvLabel
            // 
            this.nopvLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nopvLabel.AutoSize = true;
            this.nopvLabel.Location = new System.Drawing.Point(234, 63);
            this.nopvLabel.Name = "nopvLabel";
            this.nopvLabel.Size = new System.Drawing.Size(78, 17);
            this.nopvLabel.TabIndex = 28;
            this.nopvLabel.Text = "<op value>";
            // 
            // noiLabel
            // 
            this.noiLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.noiLabel.AutoSize = true;
            this.noiLabel.Location = new System.Drawing.Point(24, 89);
            this.noiLabel.Name = "noiLabel";
            this.noiLabel.Size = new System.Drawing.Size(160, 17);
            this.noiLabel.TabIndex = 25;
            this.noiLabel.Text = "Operating 16-bit PAN ID";
            // 
            // nscvLabel
            // 
            this.nscvLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nscvLabel.AutoSize = true;
            this.nscvLabel.Location = new System.Drawing.Point(234, 37);
            this.nscvLabel.Name = "nscvLabel";
            this.nscvLabel.Size = new System.Drawing.Size(76, 17);
            this.nscvLabel.TabIndex = 27;
            this.nscvLabel.Text = "<sc value>";
            // 
            // nchLabel
            // 
            this.nchLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.nchLabel.AutoSize = true;
            this.nchLabel.Location = new System.Drawing.Point(24, 115);
            this.nchLabel.Name = "nchLabel";
            this.nchLabel.Size = new System.Drawing.Size(127, 17);
            this.nchLabel.TabIndex = 26;
            this.nchLabel.Text = "Operating Channel";
            // 
            // pcSettingsTabPage
            // 
            this.pcSettingsTabPage.Controls.Add(this.apiCheckBox);
            this.pcSettingsTabPage.Controls.Add(this.flowControlComboBox);
            this.pcSettingsTabPage.Controls.Add(this.flowControlLabel);
            this.pcSettingsTabPage.Controls.Add(this.dataBitsComboBox);
            this.pcSettingsTabPage.Controls.Add(this.portComboBox);
            this.pcSettingsTabPage.Controls.Add(this.baudrateLabel);
            this.pcSettingsTabPage.Controls.Add(this.portLabel);
            this.pcSettingsTabPage.Controls.Add(this.stopBitsComboBox);
            this.pcSettingsTabPage.Controls.Add(this.baudrateComboBox);
            this.pcSettingsTabPage.Controls.Add(this.stopBitsLabel);
            this.pcSettingsTabPage.Controls.Add(this.dataBitsLabel);
            this.pcSettingsTabPage.Controls.Add(this.parityComboBox);
            this.pcSettingsTabPage.Controls.Add(this.parityLabel);
            this.pcSettingsTabPage.Location = new System.Drawing.Point(4, 25);
            this.pcSettingsTabPage.Name = "pcSettingsTabPage";
            this.pcSettingsTabPage.Padding = new Padding(3);
            this.pcSettingsTabPage.Size = new System.Drawing.Size(412, 425);
            this.pcSettingsTabPage.TabIndex = 0;
            this.pcSettingsTabPage.Text = "Подключение";
            this.pcSettingsTabPage.UseVisualStyleBackColor = true;
            // 
            // apiCheckBox
            // 
            this.apiCheckBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.apiCheckBox.AutoSize = true;
            this.apiCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.apiCheckBox.Location = new System.Drawing.Point(198, 186);
            this.apiCheckBox.Name = "apiCheckBox";
            this.apiCheckBox.Size = new System.Drawing.Size(48, 21);
            this.apiCheckBox.TabIndex = 39;
            this.apiCheckBox.Text = "API";
            this.apiCheckBox.UseVisualStyleBackColor = true;
            // 
            // flowControlComboBox
            // 
            this.flowControlComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.flowControlComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.flowControlComboBox.FormattingEnabled = true;
            this.flowControlComboBox.Items.AddRange(new object[] {
            "Отключено",
            "Программное",
            "Аппаратное",
            "Аппаратно-программное"});
            this.flowControlComboBox.Location = new System.Drawing.Point(198, 156);
            this.flowControlComboBox.Name = "flowControlComboBox";
            this.flowControlComboBox.Size = new System.Drawing.Size(117, 24);
            this.flowControlComboBox.TabIndex = 38;
            // 
            // flowControlLabel
            // 
            this.flowControlLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.flowControlLabel.AutoSize = true;
            this.flowControlLabel.Location = new System.Drawing.Point(100, 159);
            this.flowControlLabel.Name = "flowControlLabel";
            this.flowControlLabel.Size = new System.Drawing.Size(88, 17);
            this.flowControlLabel.TabIndex = 37;
            this.flowControlLabel.Text = "Управление";
            // 
            // dataBitsComboBox
            // 
            this.dataBitsComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.dataBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dataBitsComboBox.FormattingEnabled = true;
            this.dataBitsComboBox.Items.AddRange(new object[] {
            "5",
            "6",
            "7",
            "8"});
            this.dataBitsComboBox.Location = new System.Drawing.Point(198, 66);
            this.dataBitsComboBox.Name = "dataBitsComboBox";
            this.dataBitsComboBox.Size = new System.Drawing.Size(117, 24);
            this.dataBitsComboBox.TabIndex = 30;
            // 
            // portComboBox
            // 
            this.portComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.portComboBox.FormattingEnabled = true;
            this.portComboBox.Location = new System.Drawing.Point(198, 6);
            this.portComboBox.Name = "portComboBox";
            this.portComboBox.Size = new System.Drawing.Size(117, 24);
            this.portComboBox.TabIndex = 28;
            // 
            // baudrateLabel
            // 
            this.baudrateLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.baudrateLabel.AutoSize = true;
            this.baudrateLabel.Location = new System.Drawing.Point(100, 39);
            this.baudrateLabel.Name = "baudrateLabel";
            this.baudrateLabel.Size = new System.Drawing.Size(69, 17);
            this.baudrateLabel.TabIndex = 27;
            this.baudrateLabel.Text = "Скорость";
            // 
            // portLabel
            // 
            this.portLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(100, 9);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(41, 17);
            this.portLabel.TabIndex = 36;
            this.portLabel.Text = "Порт";
            this.portLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // stopBitsComboBox
            // 
            this.stopBitsComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.stopBitsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.stopBitsComboBox.FormattingEnabled = true;
            this.stopBitsComboBox.Items.AddRange(new object[] {
            "1",
            "1,5",
            "2"});
            this.stopBitsComboBox.Location = new System.Drawing.Point(198, 126);
            this.stopBitsComboBox.Name = "stopBitsComboBox";
            this.stopBitsComboBox.Size = new System.Drawing.Size(117, 24);
            this.stopBitsComboBox.TabIndex = 35;
            // 
            // baudrateComboBox
            // 
            this.baudrateComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.baudrateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.baudrateComboBox.FormattingEnabled = true;
            this.baudrateComboBox.Items.AddRange(new object[] {
            "110",
            "300",
            "600",
            "1200",
            "2400",
            "4800",
            "9600",
            "14400",
            "19200",
            "38400",
            "56000",
            "57600",
            "76800",
            "115200",
            "128000",
            "256000"});
            this.baudrateComboBox.Location = new System.Drawing.Point(198, 36);
            this.baudrateComboBox.Name = "baudrateComboBox";
            this.baudrateComboBox.Size = new System.Drawing.Size(117, 24);
            this.baudrateComboBox.TabIndex = 29;
            // 
            // stopBitsLabel
            // 
            this.stopBitsLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.stopBitsLabel.AutoSize = true;
            this.stopBitsLabel.Location = new System.Drawing.Point(100, 129);
            this.stopBitsLabel.Name = "stopBitsLabel";
            this.stopBitsLabel.Size = new System.Drawing.Size(77, 17);
            this.stopBitsLabel.TabIndex = 34;
            this.stopBitsLabel.Text = "Стоп биты";
            // 
            // dataBitsLabel
            // 
            this.dataBitsLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.dataBitsLabel.AutoSize = true;
            this.dataBitsLabel.Location = new System.Drawing.Point(100, 69);
            this.dataBitsLabel.Name = "dataBitsLabel";
            this.dataBitsLabel.Size = new System.Drawing.Size(61, 17);
            this.dataBitsLabel.TabIndex = 32;
            this.dataBitsLabel.Text = "Данные";
            // 
            // parityComboBox
            // 
            this.parityComboBox.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.parityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.parityComboBox.FormattingEnabled = true;
            this.parityComboBox.Items.AddRange(new object[] {
            "Отсутствует",
            "Нечетный",
            "Четный",
            "1(Mark)",
            "0(Space)"});
            this.parityComboBox.Location = new System.Drawing.Point(198, 96);
            this.parityComboBox.Name = "parityComboBox";
            this.parityComboBox.Size = new System.Drawing.Size(117, 24);
            this.parityComboBox.TabIndex = 31;
            // 
            // parityLabel
            // 
            this.parityLabel.Anchor = ((AnchorStyles)(AnchorStyles.Top));
            this.parityLabel.AutoSize = true;
            this.parityLabel.Location = new System.Drawing.Point(100, 99);
            this.parityLabel.Name = "parityLabel";
            this.parityLabel.Size = new System.Drawing.Size(64, 17);
            this.parityLabel.TabIndex = 33;
            this.parityLabel.Text = "Паритет";
            // 
            // mainTabControl
            // 
            this.mainTabControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.mainTabControl.Controls.Add(this.pcSettingsTabPage);
            this.mainTabControl.Controls.Add(this.configurationTabPage);
            this.mainTabControl.Controls.Add(this.discoverTabPage);
            this.mainTabControl.Controls.Add(this.networkRestoreTabPage);
            this.mainTabControl.Location = new System.Drawing.Point(0, 1);
            this.mainTabControl.Name = "mainTabControl";
            this.mainTabControl.SelectedIndex = 0;
            this.mainTabControl.Size = new System.Drawing.Size(420, 454);
            this.mainTabControl.TabIndex = 32;
            // 
            // networkRestoreListBox
            // 
            this.networkRestoreListBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.networkRestoreListBox.FormattingEnabled = true;
            this.networkRestoreListBox.ItemHeight = 16;
            this.networkRestoreListBox.Location = new System.Drawing.Point(3, 6);
            this.networkRestoreListBox.Name = "networkRestoreListBox";
            this.networkRestoreListBox.Size = new System.Drawing.Size(406, 372);
            this.networkRestoreListBox.TabIndex = 0;
            // 
            // AdjustorRZMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 484);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.mainTabControl);
            this.MinimumSize = new System.Drawing.Size(428, 306);
            this.Name = "AdjustorRZMainForm";
            this.Text = "ValvoRa XBee View v1.02";
            this.FormClosing += new FormClosingEventHandler(this.AdjustorRZMainForm_FormClosing);
            this.networkRestoreTabPage.ResumeLayout(false);
            this.discoverTabPage.ResumeLayout(false);
            this.configurationTabPage.ResumeLayout(false);
            this.configurationTabPage.PerformLayout();
            this.pcSettingsTabPage.ResumeLayout(false);
            this.pcSettingsTabPage.PerformLayout();
            this.mainTabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region AdjustorRZMainForm()
        public AdjustorRZMainForm()
        {
            // Must run first, because every line below fills or selects items in controls that it
            // creates.
            InitializeComponent();

            // The port box is filled from the ports present at startup. It is left editable, so a
            // port name can also be typed in.
            string[] ports = System.IO.Ports.SerialPort.GetPortNames(); // получаем доступные COM-порты
            // GetPortNames can return an empty array, so the box may start with no items.
            this.portComboBox.Items.AddRange(ports); // заполняем список доступными COM-портами
            // Selecting index 0 on an empty list throws, so a port is preselected only when one
            // exists.
            if (ports != null && ports.Length > 0) this.portComboBox.SelectedIndex = 0; // показываем первое значение
            // These indexes choose the default items in each list. Changing the list order changes
            // these defaults.
            this.baudrateComboBox.SelectedIndex = 6; // 9600
            this.dataBitsComboBox.SelectedIndex = 3; // 8
            this.parityComboBox.SelectedIndex = 0; // отсутствует
            this.stopBitsComboBox.SelectedIndex = 0; // 1
            this.flowControlComboBox.SelectedIndex = 0; // отключено
            // This list has its own order, so 9600 is index 3 here but index 6 in
            // baudrateComboBox.
            this.nbdvComboBox.SelectedIndex = 3; // 9600
            this.nnbvComboBox.SelectedIndex = 0; // по умолчанию
            this.nsbvComboBox.SelectedIndex = 0; // 1
            // Saved network entries are loaded into the list here and are written back in
            // AdjustorRZMainForm_FormClosing.
            NetworkRestore[] networkRestores = NetResLoader.ReadNetRes();
            // Each entry is wrapped so the list box can show it; the closing handler unwraps it
            // through the networkRestore field.
            foreach (NetworkRestore networkRestore in networkRestores)
                networkRestoreListBox.Items.Add(new NetworkRestoreListBoxItem(networkRestore));
        }
        #endregion

        #region ZBControllerClass

        #region Fields
        /// <summary>
        /// Step counter for the discovery and restore chains; a handler sets it to the next step
        /// before each Start, and each chain's button sets it to 0 first.
        /// </summary>
        private int restorePhase;
        /// <summary>
        /// The entry written by the restore chain; set by restoreNetworkButton_Click and read in
        /// restore phases 0 and 2.
        /// </summary>
        private NetworkRestore curNetworkRestore;
        /// <summary>
        /// Indexed by device type code: 0 coordinator, 1 router, 2 end device, 3 router or end
        /// device, 4 unknown.
        /// </summary>
        private static readonly string[] deviceTypes = new string[] { "Координатор", "Маршрутизатор",
            "Оконечное устройство", "Маршрутизатор/Оконечное устройство ВВ", "Неизвестный" };
        /// <summary>
        /// Indexed by the D2 or D3 value read from the module, so codes 0 to 5 each have a text.
        /// </summary>
        private static readonly string[] d2d3 = new string[] { "DISABLED", "NA", "ADC", "DIGITAL INPUT", 
            "DIGITAL OUT, LOW", "DIGITAL OUT, HIGH" };
        #endregion

        #region BindingStruct
        /// <summary>
        /// Pairs a display text with a value; both are set only through the constructor and exposed
        /// read-only.
        /// </summary>
        protected struct BindingStruct
        {
            private string _display;
            private string _value;

            public BindingStruct(string display, string value)
            {
                _display = display;
                _value = value;
            }

            public string Display { get { return _display; } }
            
            public string Value { get { return _value; } }
        }
        #endregion

        #region GetConnection
        /// <summary>
        /// The settings tab is read each time a job starts, so a change there takes effect on the
        /// next job without a restart.
        /// </summary>
        private Connection GetConnection()
        {
            // Declared without new, so every field must be assigned below before the value can be
            // passed to ComCon.
            COMConConfig comConConfig;
            comConConfig.port = portComboBox.Text; // порт
            // The baud rate, data bits and stop bits lists are drop-down lists whose items are
            // numbers, so these parses only see listed values; the port box is editable and its
            // text is passed as typed.
            comConConfig.baudrate = int.Parse(baudrateComboBox.Text); // скорость обмена
            comConConfig.dataBits = byte.Parse(dataBitsComboBox.Text); // количество бит данных
            // The list order None, Odd, Even, Mark, Space matches the values of
            // System.IO.Ports.Parity, so the index equals the enum value.
            comConConfig.parity = (byte)parityComboBox.SelectedIndex; // контроль четности
            // "1,5" is no whole number: it is StopBits.OnePointFive; "1" and "2" equal their StopBits values.
            comConConfig.stopBits = stopBitsComboBox.SelectedIndex == 1 ? (byte)System.IO.Ports.StopBits.OnePointFive : byte.Parse(stopBitsComboBox.Text); // количество стоп-битов
            // The list order off, software, hardware, hardware and software matches the
            // System.IO.Ports.Handshake values None, XOnXOff, RequestToSend and
            // RequestToSendXOnXOff.
            comConConfig.handshake = (byte)flowControlComboBox.SelectedIndex; // управление потоком данных
            return new ComCon(comConConfig);
        }

        /// <summary>
        /// A new controller is made for each job, so handlers subscribed for an earlier job are
        /// never attached to it.
        /// </summary>
        private ZBController GetZigBeeController()
        {
            ZBController zbcon;
            if (!apiCheckBox.Checked)
                zbcon = new ATZBController();
            else
                zbcon = new APIZBController();
            return zbcon;
        }
        #endregion

        #region AdjustorRZMainForm_FormClosing
        /// <summary>
        /// The whole list is saved on close in its current order, including entries added or
        /// removed during this session.
        /// </summary>
        private void AdjustorRZMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The array has one slot per list item, so an empty list writes an empty array.
            NetworkRestore[] netRes = new NetworkRestore[networkRestoreListBox.Items.Count];
            for (int i = 0; i < netRes.Length; i++)
                netRes[i] = ((NetworkRestoreListBoxItem)networkRestoreListBox.Items[i]).networkRestore;
            // Written on every close, so removals also reach the saved file.
            NetResLoader.WriteNetRes(netRes);
        }
        #endregion

        #region readButton_Click
        private void readButton_Click(object sender, EventArgs e)
        {
            // The buttons are disabled before the job starts, and the completion handler
            // re-enables them on both its success and error paths.
            DisableConnectionDependentControls();
            Connection comCon = GetConnection();
            ZBController zbcon = GetZigBeeController();
            zbcon.Connection = comCon;
            zbcon.RunWorkerCompleted += zbController_ReadParameters_RunWorkerCompleted;
            // Fifteen keys are read; the completion handler looks each one up by name, so their
            // order here does not matter.
            zbcon._atRead = new string[] { "ID", "SC", "OP", "OI", "CH", "BD", "NB", "SB", "D2", "D3", "IC", "V+", "VR", "%V", "TP" };
            zbcon.Start(ZBController.WorkerAction.ReadParameters);
            statusLabel.Text = "Чтение параметров...";
        }
        #endregion
        #region zbController_ReadParameters_RunWorkerCompleted
        /// <summary>
        /// Выполняется после получения данных с ZigBee модуля
        /// </summary>
        private void zbController_ReadParameters_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The sender is the controller that ran the job, so its results are read here instead
            // of from a field. An empty lastError is the only success test.
            ZBController zbController = (ZBController)sender;
            if (zbController.lastError.Length == 0)
            {
                // The controls and atVariables arrays are matched by index and must stay the same
                // length and order. A missing key shows "ERROR" instead of leaving old text.
                Control[] controls = new Control[] { nidvTextBox, nscvLabel, nopvLabel, noivLabel, nchvLabel, nvrvLabel };
                string[] atVariables = new string[] { "ID", "SC", "OP", "OI", "CH", "VR" };
                // For example, a reply without "OP" makes nopvLabel show "ERROR" while the other
                // labels still get their values.
                for (int i = 0; i < atVariables.Length; i++)
                {
                    if (zbController._atReadCollection.ContainsKey(atVariables[i]))
                        controls[i].Text = zbController._atReadCollection[atVariables[i]];
                    else controls[i].Text = "ERROR";
                }

                // Reused by every parse below; its value is read only after a TryParse has
                // succeeded.
                ushort tmp_int;

                // Built as two lines to match the label's starting text; for example, D2 "2" and
                // D3 "3" give "1 - ADC" and "2 - DIGITAL INPUT".
                string d0v_text;
                // D2 and D3 are parsed as hex and used directly as indexes into d2d3. If a key is
                // missing or does not parse, that line shows "?".
                if (zbController._atReadCollection.ContainsKey("D2") && 
                    ushort.TryParse(zbController._atReadCollection["D2"],
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, out tmp_int))
                    d0v_text = "1 - " + d2d3[tmp_int];
                else d0v_text = "1 - ?";
                if (zbController._atReadCollection.ContainsKey("D3") && 
                    ushort.TryParse(zbController._atReadCollection["D3"],
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, out tmp_int))
                    d0v_text += "\r\n2 - " + d2d3[tmp_int];
                else d0v_text += "\r\n2 - ?";
                nd0vLabel.Text = d0v_text;

                // BD, NB and SB are stored on the module as small codes, and each code is used as
                // a combo box index. The order of items in nbdvComboBox, nnbvComboBox and
                // nsbvComboBox must match the module's codes. writeButton_Click sends
                // SelectedIndex back as the code.
                if (zbController._atReadCollection.ContainsKey("BD") && 
                    ushort.TryParse(zbController._atReadCollection["BD"], 
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, out tmp_int))
                    nbdvComboBox.SelectedIndex = tmp_int;
                // For example, BD "3" has already selected 9600 above, NB "1" selects EVEN here,
                // and SB "0" below selects ONE.
                if (zbController._atReadCollection.ContainsKey("NB") && 
                    ushort.TryParse(zbController._atReadCollection["NB"],
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, out tmp_int))
                    nnbvComboBox.SelectedIndex = tmp_int;
                if (zbController._atReadCollection.ContainsKey("SB") && 
                    ushort.TryParse(zbController._atReadCollection["SB"],
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, out tmp_int))
                    nsbvComboBox.SelectedIndex = tmp_int;
                // %V is hex and is scaled to millivolts by 1200/1024. For example, 0x400 = 1024
                // gives 1200, and 0x200 = 512 gives 600.
                if (zbController._atReadCollection.ContainsKey("%V") && 
                    ushort.TryParse(zbController._atReadCollection["%V"], 
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, 
                    out tmp_int))
                {
                    // The cast truncates, so 0x3FF = 1023 gives 1198.83 and shows 1198.
                    ushort res = (ushort)(tmp_int * 1200f / 1024f);
                    npvvLabel.Text = res.ToString();
                }
                else npvvLabel.Text = "ERROR";
                if (zbController._atReadCollection.ContainsKey("TP") && 
                    ushort.TryParse(zbController._atReadCollection["TP"], 
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, 
                    out tmp_int))
                {
                    // TP is shown as the decimal form of its hex value with no scaling, so "1A"
                    // shows 26.
                    ntpvLabel.Text = tmp_int.ToString();
                }
                else ntpvLabel.Text = "ERROR";
                // Bit 2 of IC maps to input 1 and bit 3 maps to input 2. writeButton_Click builds
                // the value with the same bits.
                if (zbController._atReadCollection.ContainsKey("IC") && 
                    ushort.TryParse(zbController._atReadCollection["IC"], 
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, out tmp_int))
                {
                    nicvIn1CheckBox.Checked = (tmp_int & (1 << 2)) != 0;
                    nicvIn2CheckBox.Checked = (tmp_int & (1 << 3)) != 0;
                }
                else
                {
                    // If IC is not available, both boxes are shown as Indeterminate so an unknown
                    // value is not shown as unchecked.
                    nicvIn2CheckBox.CheckState = nicvIn1CheckBox.CheckState = 
                        CheckState.Indeterminate;
                }
                // V+ is scaled by 1024/1200, the inverse of the factor used when writing. For
                // example, 0x4B0 = 1200 is shown as 1024.
                if (zbController._atReadCollection.ContainsKey("V+") && 
                    ushort.TryParse(zbController._atReadCollection["V+"], 
                    System.Globalization.NumberStyles.AllowHexSpecifier, null, out tmp_int))
                {
                    // The cast truncates, so 0x4B1 = 1201 gives 1024.85 and shows 1024.
                    ushort res = (ushort)(tmp_int * 1024f / 1200f);
                    nvpvTextBox.Text = res.ToString();
                }
                else nvpvTextBox.Text = "ERROR";

                statusLabel.Text = "Готово";
            }
            else
            {
                // The controls keep the values they had before this read.
                statusLabel.Text = zbController.lastError;
            }
            // Runs on both paths, so a failed read still leaves the buttons usable.
            EnableConnectionDependentControls();
        }
        #endregion
        #region writeButton_Click
        private void writeButton_Click(object sender, EventArgs e)
        {
            DisableConnectionDependentControls();
            Connection comCon = GetConnection();
            ZBController zbcon = GetZigBeeController();
            zbcon.Connection = comCon;
            zbcon.RunWorkerCompleted += zbController_WriteParameters_RunWorkerCompleted;
            // WR comes last with an empty value, so it is sent only after all the other settings.
            // atVariables and atValues are paired by index.
            string[] atVariables = new string[] { "ID", "BD", "NB", "SB", "IC", "V+", "WR" };
            // Input 1 sets 0x0004 and input 2 sets 0x0008, so both checked gives "000C".
            ushort ic_value = (ushort)((nicvIn1CheckBox.Checked ? (1 << 2) : 0) | (nicvIn2CheckBox.Checked ? (1 << 3) : 0));
            // A box showing "ERROR" after a failed read also leaves it at 0.
            ushort tmp_int = 0;
            // If the text does not parse, tmp_int stays 0.
            ushort.TryParse(nvpvTextBox.Text, out tmp_int);
            // The box value is scaled by 1200/1024 before it is sent, which reverses the read
            // scaling. For example, 1024 becomes 1200, sent as "04B0".
            tmp_int = (ushort)(tmp_int * 1200 / 1024f);
            // BD, NB and SB are sent as the decimal text of the index, which for indexes 0 to 7 is
            // the same as hex; ID is sent exactly as typed. For example, 600 mV scales to 703.125,
            // truncates to 703 and is sent as "02BF", and the largest input 9999 gives 11717,
            // which fits in a ushort.
            string[] atValues = new string[] { nidvTextBox.Text, nbdvComboBox.SelectedIndex.ToString(), nnbvComboBox.SelectedIndex.ToString(), nsbvComboBox.SelectedIndex.ToString(), ic_value.ToString("X4"), tmp_int.ToString("X4"), "" };
            // atVariables and atValues must keep the same length and order, because values are
            // matched to names by position.
            zbcon.SetWriteCollection(atVariables, atValues);
            zbcon.Start(ZBController.WorkerAction.WriteParameters);
            statusLabel.Text = "Запись параметров...";
        }
        #endregion
        #region zbController_WriteParameters_RunWorkerCompleted
        /// <summary>
        /// Выполняется после записи данных в ZigBee модуль
        /// </summary>
        private void zbController_WriteParameters_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only the status is updated; the shown values are not read back, so Read must be
            // pressed to see what the module now holds.
            ZBController zbController = (ZBController)sender;
            if (zbController.lastError.Length == 0)
                statusLabel.Text = "Готово";
            else
                statusLabel.Text = zbController.lastError;
            EnableConnectionDependentControls();
        }
        #endregion
        #endregion

        #region Discover

        #region descoverButton_Click
        /// <summary>
        /// Discovery is a three-step chain run in the completion handler. First the default read
        /// runs, then the local module's identity is read, then ND is sent.
        /// </summary>
        private void descoverButton_Click(object sender, EventArgs e)
        {
            DisableConnectionDependentControls();
            // Cleared before the job starts, so devices from an earlier discovery do not remain in
            // the list.
            deviceListView.Items.Clear();
            Connection comCon = GetConnection();
            ZBController zbcon = GetZigBeeController();
            zbcon.Connection = comCon;
            zbcon.RunWorkerCompleted += zbController_Descover_RunWorkerCompleted;
            // Replies arrive through this event while ND runs; the completion handler only moves
            // the chain on.
            zbcon.ResponseReceived += zbController_Descover_ResponseReceived;
            // restorePhase is shared with the restore chain. The two chains cannot overlap because
            // both disable the buttons that start them until they finish.
            restorePhase = 0;
            zbcon.Start(ZBController.WorkerAction.ReadParameters);
            statusLabel.Text = "Обнаружение...";
        }
        #endregion
        #region zbController_Descover_ResponseReceived
        private void zbController_Descover_ResponseReceived(object sender, ResponseReceivedEventArgs e)
        {
            // Other replies from the earlier steps are ignored here and handled from the result
            // collection instead.
            if (e.cmd == "ND")
            {
                // An ND reply is split on '\r'. Chunk 0 is shown as the network address, chunks 1
                // and 2 together as the physical address, chunk 3 as the identifier, and chunk 5
                // as an index into deviceTypes.
                string[] responseChunks = e.value.Split('\r');
                // The text array follows the column order, so the physical address comes first and
                // the network address last.
                string[] itemText = new string[] { 
                    responseChunks[1] + responseChunks[2], 
                    responseChunks[3], 
                    deviceTypes[System.Int32.Parse(responseChunks[5])], 
                    responseChunks[0] };
                ListViewItem listViewItem = new ListViewItem(itemText);
                deviceListView.Items.Add(listViewItem);
            }
        }
        #endregion
        #region zbController_Descover_RunWorkerCompleted
        private void zbController_Descover_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ZBController zbController = (ZBController)sender;
            if (zbController.lastError.Length == 0)
            {
                ListViewItem listViewItem;
                // Each call handles one finished step and starts the next one on the same
                // controller, keeping its connection and handlers.
                if (restorePhase == 0)
                {
                    // The wait is 400 for the local identity read, and 10000 is set later for ND,
                    // which gathers replies from the network.
                    zbController._atResTimeWait = 400;
                    // These keys give the local module's physical address, identifier, type and
                    // network address.
                    zbController._atRead = new string[] { "SH", "SL", "NI", "VR", "MY" };
                    restorePhase = 1;
                    // The phase is set before Start, so this handler sees phase 1 when the read
                    // ends.
                    zbController.Start(ZBController.WorkerAction.ReadParameters);
                }
                else if (restorePhase == 1)
                {
                    // SH and SL are joined and padded to 16 hex digits, and MY is padded to 4. The
                    // local module is added in blue so it stands out from the remote devices found
                    // by ND.
                    string[] itemText = new string[] {
                        (zbController._atReadCollection["SH"] + zbController._atReadCollection["SL"]).PadLeft(16, '0'),
                        zbController._atReadCollection["NI"],
                        deviceTypes[ZBController.GetDeviceTypeByVR(ushort.Parse(zbController._atReadCollection["VR"], System.Globalization.NumberStyles.AllowHexSpecifier))],
                        zbController._atReadCollection["MY"].PadLeft(4, '0')};
                    listViewItem = new ListViewItem(itemText);
                    listViewItem.ForeColor = Color.Blue;
                    deviceListView.Items.Add(listViewItem);
                    // ND replies are added to the list by zbController_Descover_ResponseReceived
                    // while this step runs.
                    zbController._atResTimeWait = 10000;
                    zbController._atRead = new string[] { "ND" };
                    restorePhase = 2;
                    zbController.Start(ZBController.WorkerAction.ReadParameters);
                }
                else
                {
                    // The phase is reset so the next discovery or restore starts from phase 0.
                    restorePhase = 0;
                    // By now the local module and every ND reply received are already in the list.
                    statusLabel.Text = "Готово";
                    EnableConnectionDependentControls();
                }
            }
            else
            {
                // An error at any phase stops the chain and re-enables the controls.
                statusLabel.Text = zbController.lastError;
                EnableConnectionDependentControls();
            }
        }
        #endregion

        #endregion
        
        #region Restore network settings

        #region DisableConnectionDependentControls/EnableConnectionDependentControls
        /// <summary>
        /// These buttons are disabled while a controller job runs, so the user cannot start a
        /// second job on the same port. Every completion path must call
        /// EnableConnectionDependentControls, or the buttons stay disabled.
        /// </summary>
        private void DisableConnectionDependentControls()
        {
            // The buttons are listed in one assignment, and the same buttons appear in
            // EnableConnectionDependentControls, so adding a button means adding it to both.
            readButton.Enabled = writeButton.Enabled = discoverButton.Enabled = insertNetworButton.Enabled = removeNetworkButton.Enabled = restoreNetworkButton.Enabled = false;
        }

        private void EnableConnectionDependentControls()
        {
            readButton.Enabled = writeButton.Enabled = discoverButton.Enabled = insertNetworButton.Enabled = removeNetworkButton.Enabled = restoreNetworkButton.Enabled = true;
        }
        #endregion

        #region insertNetworButton_Click
        /// <summary>
        /// Reads the module's current network settings so they can be stored as a new restore
        /// entry.
        /// </summary>
        private void insertNetworButton_Click(object sender, EventArgs e)
        {
            DisableConnectionDependentControls();
            Connection comCon = GetConnection();
            ZBController zbcon = GetZigBeeController();
            zbcon.Connection = comCon;
            zbcon.RunWorkerCompleted += zbController_InsertNetwor_RunWorkerCompleted;
            // Four keys are read here, and the completion handler compares the number of results
            // to this array's length.
            zbcon._atRead = new string[] { "OP", "OI", "CH", "ZS" };
            zbcon.Start(ZBController.WorkerAction.ReadParameters);
            statusLabel.Text = "Чтение параметров...";
        }
        #endregion
        #region zbController_InsertNetwor_RunWorkerCompleted
        private void zbController_InsertNetwor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ZBController zbController = (ZBController)sender;
            if (zbController.lastError.Length == 0)
            {
                // An entry is saved only when all four values (OP, OI, CH and ZS) were returned.
                // Otherwise nothing is added, but the status still shows done.
                if (zbController._atReadCollection.Count == zbController._atRead.Length)
                {
                    // Starts from the default value, so every field not set below stays at its
                    // default.
                    NetworkRestore rstore = default(NetworkRestore);
                    // The label has the form OP.OI.CH.ZS, using the raw hex strings as read.
                    rstore.label = string.Format("{0}.{1}.{2}.{3}",
                        zbController._atReadCollection["OP"],
                        zbController._atReadCollection["OI"],
                        zbController._atReadCollection["CH"],
                        zbController._atReadCollection["ZS"]);
                    // The values are parsed as hex so that the restore chain can format them back
                    // with ToString("X").
                    rstore.set.OP = ulong.Parse(zbController._atReadCollection["OP"], System.Globalization.NumberStyles.AllowHexSpecifier);
                    rstore.set.OI = ushort.Parse(zbController._atReadCollection["OI"], System.Globalization.NumberStyles.AllowHexSpecifier);
                    rstore.set.CH = byte.Parse(zbController._atReadCollection["CH"], System.Globalization.NumberStyles.AllowHexSpecifier);
                    rstore.set.ZS = byte.Parse(zbController._atReadCollection["ZS"], System.Globalization.NumberStyles.AllowHexSpecifier);
                    // Added to the end of the list; it is saved to the file only when the form
                    // closes.
                    networkRestoreListBox.Items.Add(new NetworkRestoreListBoxItem(rstore));
                }
                statusLabel.Text = "Готово";
            }
            else
            {
                statusLabel.Text = zbController.lastError;
            }
            EnableConnectionDependentControls();
        }
        #endregion

        #region removeNetworkButton_Click
        /// <summary>
        /// Needs no module connection, so the buttons are not disabled here; the file changes only
        /// when the form closes.
        /// </summary>
        private void removeNetworkButton_Click(object sender, EventArgs e)
        {
            // If nothing is selected, SelectedItem is null and no item is removed.
            networkRestoreListBox.Items.Remove(networkRestoreListBox.SelectedItem);
        }
        #endregion

        #region restoreNetworkButton_Click
        /// <summary>
        /// The selected entry is copied into curNetworkRestore so that later phases of the chain
        /// use it, even if the list selection changes.
        /// </summary>
        private void restoreNetworkButton_Click(object sender, EventArgs e)
        {
            // The cast of a null selection gives null, and the method returns before any button is
            // disabled.
            NetworkRestoreListBoxItem nrlbItem = (NetworkRestoreListBoxItem)networkRestoreListBox.SelectedItem;
            if (nrlbItem == null) return;
            curNetworkRestore = nrlbItem.networkRestore;
            DisableConnectionDependentControls();
            Connection comCon = GetConnection();
            ZBController zbcon = GetZigBeeController();
            zbcon.Connection = comCon;
            zbcon.RunWorkerCompleted += zbController_RestoreNetwork_RunWorkerCompleted;
            // Reset here because an error in an earlier chain leaves the phase where it stopped.
            restorePhase = 0;
            // Starting with WorkerAction.None only triggers the completion handler, where phase 0
            // begins the real work.
            zbcon.Start(ZBController.WorkerAction.None);
            statusLabel.Text = "Восстановление настроек сети...";
        }
        #endregion
        #region zbController_RestoreNetwork_RunWorkerCompleted
        /// <summary>
        /// Restore is a four-phase chain. Phase 0 writes the network parameters, phase 1 waits for
        /// the module to restart, phase 2 writes II, and phase 3 finishes.
        /// </summary>
        private void zbController_RestoreNetwork_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ZBController zbController = (ZBController)sender;
            if (zbController.lastError.Length == 0)
            {
                string[] atVariables, atValues;
                if (restorePhase == 0)
                {
                    // A short wait between commands for this phase; phase 1 raises it for the
                    // restart.
                    zbController._waitMs = 400;
                    atVariables = new string[] { "ID", "SC", "ZS", "WR", "FR" };
                    // SC is a channel bit mask with bit 0 for channel 11. For example, CH 0x0B
                    // gives 1, and CH 0x0F gives 0x10.
                    atValues = new string[] { curNetworkRestore.set.OP.ToString("X"), (1 << (curNetworkRestore.set.CH - 11)).ToString("X"), curNetworkRestore.set.ZS.ToString("X4") };
                    zbController.SetWriteCollection(atVariables, atValues);
                    // The phase is set before Start, so the completion of this write enters phase
                    // 1.
                    restorePhase = 1;
                    zbController.Start(ZBController.WorkerAction.WriteParameters);
                    // переинициализация модуля требует 2-6 секунд!
                }
                else if (restorePhase == 1)
                {
                    // The 2500 wait gives the module time to reinitialise after the write in phase
                    // 0, before II is sent.
                    zbController._waitMs = 2500;
                    restorePhase = 2;
                    // The Wait action only waits _waitMs, and then raises the completion that
                    // enters phase 2.
                    zbController.Start(ZBController.WorkerAction.Wait);
                }
                else if (restorePhase == 2)
                {
                    // Set back to 400 after the long wait of phase 1.
                    zbController._waitMs = 400;
                    atVariables = new string[] { "II" };
                    // OI is sent in hex with no padding, so 0x1F is sent as "1F".
                    atValues = new string[] { curNetworkRestore.set.OI.ToString("X") };
                    zbController.SetWriteCollection(atVariables, atValues);
                    restorePhase = 3;
                    zbController.Start(ZBController.WorkerAction.WriteParameters);
                }
                else
                {
                    // Reset so the next discovery or restore starts at phase 0.
                    restorePhase = 0;
                    statusLabel.Text = "Готово";
                    EnableConnectionDependentControls();
                }
            }
            else
            {
                // The phase is left where it stopped, so the next discovery or restore must set it
                // to 0 before starting.
                statusLabel.Text = zbController.lastError;
                EnableConnectionDependentControls();
            }
        }
        #endregion
        #endregion
    }
}
