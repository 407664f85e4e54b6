using System.ComponentModel;
using System.Windows.Forms;

namespace HPControls
{
    /// <summary>
    /// A radio button that carries the colour theme of the pages it sits on.
    /// </summary>
    public class HPRadioButton : RadioButton
    {
        public enum ThemeType
        {
            Blue
        }

        private ThemeType theme = ThemeType.Blue;

        [DefaultValue(ThemeType.Blue)]
        public ThemeType Theme
        {
            get { return this.theme; }
            set { this.theme = value; this.Invalidate(); }
        }
    }
}
