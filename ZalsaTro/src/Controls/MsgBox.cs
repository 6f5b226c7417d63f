using System.Windows.Forms;
using ZalsaTro.Controls;

namespace ZalsaTro
{
    /// <summary>
    /// Shows a FormMsgBox and waits until it is closed.
    /// </summary>
    public static class MsgBox
    {
        /// <summary>
        /// The default caption of every FormMsgBox.
        /// </summary>
        public static string Title = Application.ProductName;

        public static void Info(string msg)
        {
            Show(msg, MessageBoxIcon.Information);
        }

        public static void Error(string msg)
        {
            Show(msg, MessageBoxIcon.Error);
        }

        private static void Show(string msg, MessageBoxIcon icon)
        {
            using (FormMsgBox form = new FormMsgBox())
            {
                form.Msg = msg;
                form.MsgIcon = icon;
                form.ShowDialog();
            }
        }
    }
}
