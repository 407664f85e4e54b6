// Stand-in for the home server console's QPanel (Microsoft.HomeServer.Controls): a plain panel.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class QPanel : Panel
    {
    }
}
