using System.Windows.Forms;

namespace Wortschatz
{
  partial class TrayMenu
  {
    /// <summary>
    /// Shows a new T modally; the tray menu and left clicks on the icon are off meanwhile.
    /// </summary>
    void ShowDialogWindow<T>() where T : Form, new()
    {
      modalWinActivated = true;
      ContextMenuEnabled = false;
      using (var win = new T()) {
        win.ShowDialog();
      }
      ContextMenuEnabled = true;
      modalWinActivated = false;
    }
  }
}
