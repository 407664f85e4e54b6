// Stand-in for the home server console's PropertyPageTitleLabel (Microsoft.HomeServer.Controls):
// a plain label holding a page's title.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class PropertyPageTitleLabel : Label
    {
    }
}
