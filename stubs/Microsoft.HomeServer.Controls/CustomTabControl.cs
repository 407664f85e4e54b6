// Stand-in for the home server console's CustomTabControl (Microsoft.HomeServer.Controls): a tab control
// whose owner-drawn headers take the header colours and font that the tabs set.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class CustomTabControl : TabControl
    {
        public Color HeaderColor { get; set; }
        public Font HeaderFont { get; set; }
        public Color HeaderForeColor { get; set; }
        public Color TabHeaderColor { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Color back = e.Index == SelectedIndex ? HeaderColor : TabHeaderColor;
            using (Brush brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, HeaderFont ?? Font, e.Bounds, HeaderForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            base.OnDrawItem(e);
        }
    }
}
