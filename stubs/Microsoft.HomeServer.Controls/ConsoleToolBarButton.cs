// Stand-in for the home server console's ConsoleToolBarButton (Microsoft.HomeServer.Controls):
// a plain tool strip button.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class ConsoleToolBarButton : ToolStripButton
    {
    }
}
