using BELNEREN.Core.Windows.Helpers;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Forms
{
    /// <summary>
    /// A borderless form in the interface colours and font; the form that derives from it draws
    /// its own title bar.
    /// </summary>
    public class Base : Form
    {
        public Base()
        {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = ColorHelper.FormBackColor;
            ForeColor = ColorHelper.FormForeColor;
            Font = FontHelper.DefaultFont;
        }
    }
}
