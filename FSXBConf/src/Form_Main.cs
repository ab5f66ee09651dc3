/*
 * Lets a user edit one device's configuration, keep it in an XML file and look for devices on a
 * serial port. Open and Save move the panel's data through ConfigSL. Discovery builds a fixed
 * serial setting from the port box and gives a new ComCon to a Form_Discovery window that this
 * form owns.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using PCConnection;

namespace FSXBConf
{
    /// <summary>
    /// Main window: one device's config panel, the modem's port, and opening, saving and discovery.
    /// </summary>
    public class Form_Main : Form
    {
        private System.ComponentModel.IContainer components = null;
        private DeviceConfigPanel deviceConfigPanel;
        private System.Windows.Forms.Label label_Port;
        private System.Windows.Forms.ComboBox comboBox_Port;
        private System.Windows.Forms.Button button_Open;
        private System.Windows.Forms.Button button_Save;
        private System.Windows.Forms.Button button_Discovery;

        public Form_Main()
        {
            // This must come first, because the port box filled below is created here and is null
            // before this call.
            InitializeComponent();

            // The port box is filled from the ports present at startup and left editable.
            string[] ports = SerialPort.GetPortNames();
            comboBox_Port.Items.AddRange(ports);
            // With no ports found, nothing is selected and the box text stays empty, and Discovery
            // then passes that empty text on as the port name.
            if (ports.Length > 0) comboBox_Port.SelectedIndex = 0;
        }

        #region Buttons
        private void button_Open_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "XML (*.xml)|*.xml";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    deviceConfigPanel.UpdateByDeviceConfig(ConfigSL.Load(dialog.FileName));
            }
        }

        private void button_Save_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "XML (*.xml)|*.xml";
                // SaveAs takes an array of devices, but here it only ever gets the panel's current
                // one.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    ConfigSL.SaveAs(dialog.FileName, new DeviceConfigStruct[] { deviceConfigPanel.GetCurrentDeviceConfig() });
            }
        }

        private void button_Discovery_Click(object sender, EventArgs e)
        {
            // COMConConfig is filled field by field without a constructor, so every field must be
            // set before it is passed on. The port is whatever text is in the box, typed or
            // picked.
            COMConConfig config;
            config.port = comboBox_Port.Text;
            config.baudrate = 9600;
            config.dataBits = 8;
            config.parity = (byte)Parity.None;
            config.stopBits = (byte)StopBits.One;
            config.handshake = (byte)Handshake.None;

            // Shown beside the main window and not modal, so its devices can be dragged into the
            // routing table.
            Form_Discovery discovery = new Form_Discovery();
            discovery.StartPosition = FormStartPosition.Manual;
            discovery.Location = new System.Drawing.Point(Right, Top);
            // Show(this) puts the window in this form's OwnedForms, and Discover runs only after
            // the window is on screen.
            discovery.Show(this);
            discovery.Discover(new ComCon(config));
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

        /// <summary>
        /// The anchors let the panel stretch with the window, while the port row and the Open and
        /// Save buttons stay at bottom left and Discovery stays at bottom right.
        /// </summary>
        private void InitializeComponent()
        {
            this.deviceConfigPanel = new DeviceConfigPanel();
            this.label_Port = new System.Windows.Forms.Label();
            this.comboBox_Port = new System.Windows.Forms.ComboBox();
            this.button_Open = new System.Windows.Forms.Button();
            this.button_Save = new System.Windows.Forms.Button();
            this.button_Discovery = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // deviceConfigPanel
            // 
            this.deviceConfigPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.deviceConfigPanel.Location = new System.Drawing.Point(12, 12);
            this.deviceConfigPanel.Name = "deviceConfigPanel";
            this.deviceConfigPanel.Size = new System.Drawing.Size(320, 260);
            this.deviceConfigPanel.TabIndex = 0;
            // 
            // label_Port
            // 
            this.label_Port.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_Port.AutoSize = true;
            this.label_Port.Location = new System.Drawing.Point(12, 284);
            this.label_Port.Name = "label_Port";
            this.label_Port.Size = new System.Drawing.Size(41, 17);
            this.label_Port.TabIndex = 1;
            this.label_Port.Text = "Порт";
            // 
            // comboBox_Port
            // 
            this.comboBox_Port.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.comboBox_Port.FormattingEnabled = true;
            this.comboBox_Port.Location = new System.Drawing.Point(59, 281);
            this.comboBox_Port.Name = "comboBox_Port";
            this.comboBox_Port.Size = new System.Drawing.Size(117, 24);
            this.comboBox_Port.TabIndex = 2;
            // 
            // button_Open
            // 
            this.button_Open.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Open.Location = new System.Drawing.Point(12, 314);
            this.button_Open.Name = "button_Open";
            this.button_Open.Size = new System.Drawing.Size(98, 28);
            this.button_Open.TabIndex = 3;
            this.button_Open.Text = "Открыть";
            this.button_Open.UseVisualStyleBackColor = true;
            this.button_Open.Click += new System.EventHandler(this.button_Open_Click);
            // 
            // button_Save
            // 
            this.button_Save.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Save.Location = new System.Drawing.Point(116, 314);
            this.button_Save.Name = "button_Save";
            this.button_Save.Size = new System.Drawing.Size(98, 28);
            this.button_Save.TabIndex = 4;
            this.button_Save.Text = "Сохранить";
            this.button_Save.UseVisualStyleBackColor = true;
            this.button_Save.Click += new System.EventHandler(this.button_Save_Click);
            // 
            // button_Discovery
            // 
            this.button_Discovery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Discovery.Location = new System.Drawing.Point(220, 314);
            this.button_Discovery.Name = "button_Discovery";
            this.button_Discovery.Size = new System.Drawing.Size(112, 28);
            this.button_Discovery.TabIndex = 5;
            this.button_Discovery.Text = "Обнаружение";
            this.button_Discovery.UseVisualStyleBackColor = true;
            this.button_Discovery.Click += new System.EventHandler(this.button_Discovery_Click);
            // 
            // Form_Main
            // 
            this.ClientSize = new System.Drawing.Size(344, 354);
            this.Controls.Add(this.deviceConfigPanel);
            this.Controls.Add(this.label_Port);
            this.Controls.Add(this.comboBox_Port);
            this.Controls.Add(this.button_Open);
            this.Controls.Add(this.button_Save);
            this.Controls.Add(this.button_Discovery);
            this.Name = "Form_Main";
            this.Text = "Конфигурирование устройства";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
