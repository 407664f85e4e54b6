// Stand-in for the home server console's QMessageBox (Microsoft.HomeServer.Controls): shows a message box.
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public static class QMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
