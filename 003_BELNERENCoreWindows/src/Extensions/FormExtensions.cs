using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Extensions
{
    public static class FormExtensions
    {
        /// <summary>
        /// Off the UI thread the close is queued and this returns before the form has closed.
        /// </summary>
        public static void CloseFormAction(this Form frm)
        {
            if (frm == null) return;
            if (frm.InvokeRequired)
            {
                frm.BeginInvoke((MethodInvoker)(() =>
                {
                    frm.Close();
                }));
            }
            else
            {
                frm.Close();
            }
        }
    }
}
