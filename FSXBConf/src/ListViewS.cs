/*
 * Raises Scroll after each horizontal, vertical or wheel scroll message. The wheel counts as
 * vertical, and the event always carries EndScroll and position 0.
 */
using System.Windows.Forms;

namespace FSXBConf
{
    /// <summary>
    /// A ListView that raises Scroll when the list is scrolled.
    /// </summary>
    public class ListViewS : ListView
    {
        private const int WM_HSCROLL = 0x114, WM_VSCROLL = 0x115, WM_MOUSEWHEEL = 0x20A;

        public event ScrollEventHandler Scroll;

        protected override void WndProc(ref Message m)
        {
            // The base handles the message first, so the list has already moved when Scroll fires.
            base.WndProc(ref m);
            if (Scroll != null && (m.Msg == WM_HSCROLL || m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL))
                Scroll(this, new ScrollEventArgs(ScrollEventType.EndScroll, 0,
                    m.Msg == WM_HSCROLL ? ScrollOrientation.HorizontalScroll : ScrollOrientation.VerticalScroll));
        }
    }
}
