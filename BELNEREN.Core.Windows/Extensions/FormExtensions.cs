using BELNEREN.Core.Enums;
using BELNEREN.Core.Helpers;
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

        /// <summary>
        /// Lays the form out in the current language's direction and translates the texts of the
        /// form and all its controls.
        /// </summary>
        public static void TranslateForm(this Form frm)
        {
            if (frm == null) return;
            bool rightToLeft = LocalizerHelper.CurrentLanguage.Direction == LanguageDirection.RightToLeft;
            frm.RightToLeft = rightToLeft ? RightToLeft.Yes : RightToLeft.No;
            frm.RightToLeftLayout = rightToLeft;
            frm.T();
        }
    }
}
