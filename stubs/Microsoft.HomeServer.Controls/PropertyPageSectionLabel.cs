// Stand-in for the home server console's PropertyPageSectionLabel (Microsoft.HomeServer.Controls):
// a plain label heading a section of a page.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class PropertyPageSectionLabel : Label
    {
    }
}
