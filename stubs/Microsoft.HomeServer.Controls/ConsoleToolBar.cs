// Stand-in for the home server console's ConsoleToolBar (Microsoft.HomeServer.Controls): a plain tool strip.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class ConsoleToolBar : ToolStrip
    {
    }
}
