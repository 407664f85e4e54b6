// Stand-in for the home server console's LowPerformListView (Microsoft.HomeServer.Controls): a plain list view.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class LowPerformListView : ListView
    {
        public ImageList BitmapList { get; set; }
    }
}
