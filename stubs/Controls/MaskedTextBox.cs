// Stand-in for an outside masked text box that no package registry serves, with only the members
// FSXBConf uses: with Masked = Mask.HEX it takes only hex digits and editing keys.
using System;
using System.Windows.Forms;

namespace MaskedTextBox
{
    public enum Mask { None, HEX }

    public class MaskedTextBox : TextBox
    {
        public Mask Masked { get; set; }
        public uint Fractional { get; set; }
        public uint Integral { get; set; }
        public float Max { get; set; }
        public float Min { get; set; }
        public bool Negative { get; set; }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (Masked == Mask.HEX && !char.IsControl(e.KeyChar) && !Uri.IsHexDigit(e.KeyChar))
                e.Handled = true;
            base.OnKeyPress(e);
        }
    }
}
