// Stand-in for the home server console's QButton (Microsoft.HomeServer.Controls): a push button that paints
// itself: the face pushed while IsPressed, the text centred within Margins, in DisabledForeColor when
// disabled. IsHovered and IsPressed follow the mouse.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class QButton : Button
    {
        private bool isHovered;
        private bool isPressed;

        public Color DisabledForeColor { get; set; }
        public int Margins { get; set; }

        public bool IsHovered
        {
            get { return isHovered; }
            set { isHovered = value; Invalidate(); }
        }

        public bool IsPressed
        {
            get { return isPressed; }
            set { isPressed = value; Invalidate(); }
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            IsHovered = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            IsHovered = false;
            IsPressed = false;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                IsPressed = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            IsPressed = false;
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            ButtonState state = !Enabled ? ButtonState.Inactive : (isPressed ? ButtonState.Pushed : ButtonState.Normal);
            ControlPaint.DrawButton(e.Graphics, ClientRectangle, state);
            Rectangle textBounds = Rectangle.Inflate(ClientRectangle, -Margins, -Margins);
            if (isPressed)
            {
                textBounds.Offset(1, 1);
            }
            Color textColor = Enabled ? ForeColor : (DisabledForeColor.IsEmpty ? SystemColors.GrayText : DisabledForeColor);
            TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, textColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            if (Focused && ShowFocusCues)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(ClientRectangle, -3, -3));
            }
        }
    }
}
