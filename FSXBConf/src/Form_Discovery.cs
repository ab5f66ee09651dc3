/*
 * Runs a three-step discovery of devices and lists each one once so it can be dragged onto a
 * routing row. Discover resets the state and calls RunNext, which advances the step counter next.
 * Step 1 reads BP through an AT-mode controller, step 2 opens a new 9600-baud connection and reads
 * SH and SL through an API controller, and step 3 stops. Each controller's completion handler
 * decides whether to go on, and the API handler reuses its own worker for the ND scan, tracking
 * which read is running through discoveryState. Any non-empty lastError stops the run and stays
 * shown, and closing the form stops it too.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZigBeeController;
using PCConnection;

namespace FSXBConf
{
    public class Form_Discovery : Form
    {
        /// <summary>
        /// Multiplier for the controllers' response waits: 1*sec for the AT step and 4*sec for the
        /// API step.
        /// </summary>
        private const UInt16 sec = 1000;

        /// <summary>
        /// Current step, 1 to 3; 0 means no run is active, which the completion handlers check so
        /// callbacks arriving after StopDiscovery do nothing.
        /// </summary>
        private int next;
        /// <summary>
        /// Within step 2: 0 while SH and SL are read, 1 once the ND scan has started.
        /// </summary>
        private int discoveryState;
        /// <summary>
        /// Serials already shown, seeded with the serial read over the connection itself so that
        /// device never joins the list.
        /// </summary>
        private List<UInt64> foundSN;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listView_Device;
        private System.Windows.Forms.ImageList xbeeImageList;
        private OptProgressControl.CircularProgressControl circularProgressControl_process;
        private System.Windows.Forms.Label label_Notification;

        public Form_Discovery()
        {
            InitializeComponent();
        }

        private void Form_Discovery_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopDiscovery();
        }

		/// <summary>
		/// Resets both counters so a repeated call starts over at step 1; foundSN is replaced once
		/// SH and SL arrive.
		/// </summary>
		public void Discover(ComCon con)
        {
            next = 0;
            discoveryState = 0;
            circularProgressControl_process.Visible = true;
            circularProgressControl_process.Start();
            RunNext(con);
        }

        private void StopDiscovery()
        {
            // Nothing to stop when no run is active, so closing the form after a finished run
            // leaves the label alone.
            if (next == 0) return;

            circularProgressControl_process.Stop();
            circularProgressControl_process.Visible = false;
            // next above 1 with an empty label is the normal finish, because the API completion
            // clears the label with an empty lastError just before step 3 calls here; an error
            // keeps its own text instead of this notice.
            if (next > 1 && label_Notification.Text.Length == 0)
            {
                label_Notification.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F,
                System.Drawing.FontStyle.Bold);
                label_Notification.ForeColor = System.Drawing.Color.Blue;
                label_Notification.Text = "Необходимо выполнить сброс модема по питанию";
            }
            next = 0;
            discoveryState = 0;
        }

		private void RunNext(ComCon con)
        {
            next += 1;

            switch (next)
            {
                case 1:
                    { // Enter AT mode
                        ATZBController atController =
                            new ATZBController();
                        atController.RunWorkerCompleted +=
                            new EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs>
							(atController_RunWorkerCompleted);
                        atController._atResTimeWait = 1 * sec;
						atController.Connection = con;

                        label_Notification.Text = "Переход в командный режим";
						atController._atRead = new string[] { "BP" };
						atController.Start(ZBController.WorkerAction.ReadParameters);
                    } break;
                case 2:
                    { // Read SN
						// Step 2 builds a new connection from the same port settings with the baud
						// forced to 9600; later steps receive it back through
						// workerSender.Connection.
						COMConConfig newConf = con.PortConfig;
						newConf.baudrate = 9600;
						con = new ComCon(newConf);

						APIZBController apiController = new APIZBController();
						apiController.ResponseReceived +=
							new EventHandler<ResponseReceivedEventArgs>
							(apiController_ResponseReceived);
						apiController.RunWorkerCompleted +=
							new EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs>
							(apiController_RunWorkerCompleted);
						apiController._atResTimeWait = 4 * sec;
						apiController.Connection = con;

						label_Notification.Text = "Чтение параметров модема";
						apiController._atRead = new string[] { "SH", "SL" };
						apiController.Start(ZBController.WorkerAction.ReadParameters);
					} break;
                case 3:
                    StopDiscovery();
                    break;
            }
        }

        private void atController_RunWorkerCompleted(object sender,
			System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A run stopped by closing the form ends here, not in a new step.
            if (next == 0) return;
            ATZBController workerSender = (ATZBController)sender;
            // An empty lastError means success; any text stops the run and stays on screen.
            label_Notification.Text = workerSender.lastError;
            if (label_Notification.Text.Length != 0)
            {
                StopDiscovery();
                return;
            }

			// Only a BP reply of exactly OK advances; a missing key or any other reply starts no
			// further step from here.
			Dictionary<string, string> atReadCollection = workerSender._atReadCollection;
            if (atReadCollection.ContainsKey("BP"))
                if (atReadCollection["BP"] == "OK")
				{
					// Waits 800 ms on the calling thread before the next step opens its
					// connection.
					System.Threading.Thread.Sleep(800);
					// Next
					RunNext((ComCon)workerSender.Connection);
				}
        }

        private void apiController_ResponseReceived(object sender,
            ResponseReceivedEventArgs arg)
        {
			// Each ND response describes one device: its value splits on carriage returns, and
			// items 1 and 2 are the hex high and low halves of its serial, joined as in step 2.
			if (arg.cmd.ToUpper() == "ND")
            {
                string value = arg.value;
                string[] di = value.Split('\r');
                ulong sn = (ulong)UInt32.Parse(di[1],
                    System.Globalization.NumberStyles.HexNumber) << 32;
                sn += UInt32.Parse(di[2],
                    System.Globalization.NumberStyles.HexNumber);

                // Duplicate serials, including the seeded one, are dropped, so each device appears
                // once however many replies repeat it.
                if (!foundSN.Contains(sn))
                {
                    DescoveryDeviceListItem ddlvi = new DescoveryDeviceListItem(di);
                    foundSN.Add(sn);
                    listView_Device.Items.Add(ddlvi);
                }
            }
        }

        private void apiController_RunWorkerCompleted(object sender,
            System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
			if (next == 0) return;
			APIZBController workerSender = (APIZBController)sender;
			label_Notification.Text = workerSender.lastError;
			if (label_Notification.Text.Length != 0)
			{
				StopDiscovery();
				return;
			}
			switch (discoveryState)
			{
				case 0: // read serial number
					{
						Dictionary<string, string> atReadCollection = workerSender._atReadCollection;
						// Same high and low join as for ND replies; a missing SH or SL key throws.
						ulong sn = (ulong)UInt32.Parse(atReadCollection["SH"],
							System.Globalization.NumberStyles.HexNumber) << 32;
						sn += UInt32.Parse(atReadCollection["SL"],
							System.Globalization.NumberStyles.HexNumber);
						foundSN = new List<UInt64>(new ulong[] { sn });

						// Discovery
						label_Notification.Text = "Обнаружение";
						// The same worker is restarted for ND, so its completion comes back here
						// with discoveryState 1 and moves to step 3.
						workerSender._atRead = new string[] { "ND" };

						workerSender.Start(ZBController.WorkerAction.ReadParameters);
						discoveryState = 1;
					}break;
				case 1: // discovery completed
					// Next
					RunNext((ComCon)workerSender.Connection);
					break;
			}
        }

        private void deviceListView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A left-button drag offers Move and a right-button drag offers Copy; the payload
                // is the dragged item, which the routing panel reads as a DescoveryDeviceListItem.
                this.DoDragDrop(e.Item, DragDropEffects.Move);
            }
            else if (e.Button == MouseButtons.Right)
            {
                this.DoDragDrop(e.Item, DragDropEffects.Copy);
            }
        }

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_Discovery));
            this.listView_Device = new System.Windows.Forms.ListView();
            this.xbeeImageList = new System.Windows.Forms.ImageList(this.components);
            this.label_Notification = new System.Windows.Forms.Label();
            this.circularProgressControl_process = new OptProgressControl.CircularProgressControl();
            this.SuspendLayout();
            // 
            // listView_Device
            // 
            this.listView_Device.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Device.LargeImageList = this.xbeeImageList;
            this.listView_Device.Location = new System.Drawing.Point(12, 12);
            this.listView_Device.Name = "listView_Device";
            this.listView_Device.ShowItemToolTips = true;
            this.listView_Device.Size = new System.Drawing.Size(373, 315);
            this.listView_Device.TabIndex = 1;
            this.listView_Device.UseCompatibleStateImageBehavior = false;
            this.listView_Device.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.deviceListView_ItemDrag);
            // 
            // xbeeImageList
            // 
            this.xbeeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("xbeeImageList.ImageStream")));
            this.xbeeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.xbeeImageList.Images.SetKeyName(0, "xbee_s2b_72x72.png");
            // 
            // label_Notification
            // 
            this.label_Notification.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label_Notification.AutoSize = true;
            this.label_Notification.Location = new System.Drawing.Point(46, 334);
            this.label_Notification.Name = "label_Notification";
            this.label_Notification.Size = new System.Drawing.Size(76, 17);
            this.label_Notification.TabIndex = 3;
            this.label_Notification.Text = "notification";
            // 
            // circularProgressControl_process
            // 
            this.circularProgressControl_process.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.circularProgressControl_process.BackColor = System.Drawing.Color.Transparent;
            this.circularProgressControl_process.Interval = 60;
            this.circularProgressControl_process.Location = new System.Drawing.Point(11, 328);
            this.circularProgressControl_process.MinimumSize = new System.Drawing.Size(28, 28);
            this.circularProgressControl_process.Name = "circularProgressControl_process";
            this.circularProgressControl_process.Size = new System.Drawing.Size(31, 28);
            this.circularProgressControl_process.StartAngle = 270;
            this.circularProgressControl_process.TabIndex = 2;
            this.circularProgressControl_process.Visible = false;
            // 
            // Form_Discovery
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(399, 355);
            this.Controls.Add(this.label_Notification);
            this.Controls.Add(this.circularProgressControl_process);
            this.Controls.Add(this.listView_Device);
            this.Name = "Form_Discovery";
            this.Text = "Discovery";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Discovery_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
