/*
 * Wraps one discovered device's info strings in a list-view entry labelled by its fourth value,
 * with a tooltip pairing each value with a field name.
 */
using System.Text;
using System.Windows.Forms;

namespace FSXBConf
{
    public class DescoveryDeviceListItem : ListViewItem
    { 
        public readonly string[] deviceInfo;
        private static string[]  infoNames = { "MY","SH","SL","NI","PARENT_NETWORK ADDRESS","DEVICE_TYPE","STATUS","PROFILE_ID","MANUFACTURER_ID" };

        public DescoveryDeviceListItem(string[] descoveryDeviceInfo)
        {
            deviceInfo = descoveryDeviceInfo;
            this.Text = deviceInfo[3];
            this.ImageIndex = 0;

            //Formatting tooltip 
            if (infoNames.Length == deviceInfo.Length)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < infoNames.Length;i++ )
                {
                    sb.AppendFormat("{0}: {1}\r\n", infoNames[i], deviceInfo[i]);
                }
                ToolTipText=sb.ToString();
            }
        }
    }
}
