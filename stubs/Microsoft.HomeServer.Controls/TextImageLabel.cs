// Stand-in for the home server console's TextImageLabel (Microsoft.HomeServer.Controls): a label that shows
// an image beside its text, made of a flat button (FlatStyle.Flat, so that the FlatAppearance the
// designer code sets applies) as the designer code's FlatAppearance suggests.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class TextImageLabel : Button
    {
        public TextImageLabel()
        {
            FlatStyle = FlatStyle.Flat;
        }
    }
}
