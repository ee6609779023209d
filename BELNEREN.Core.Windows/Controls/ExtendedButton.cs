using BELNEREN.Core.Windows.Helpers;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Controls
{
    /// <summary>
    /// A flat button in the interface colours; a green button uses the green pair instead.
    /// </summary>
    public class ExtendedButton : Button
    {
        private bool isGreenButton;

        /// <summary>
        /// Switches between the green colours and the normal button colours.
        /// </summary>
        [DefaultValue(false)]
        public bool IsGreenButton
        {
            get => isGreenButton;
            set
            {
                isGreenButton = value;
                ForeColor = isGreenButton ? ColorHelper.GreenButtonForeColor : ColorHelper.ButtonForeColor;
                SetBackColor(isGreenButton ? ColorHelper.GreenButtonBackColor : ColorHelper.ButtonBackColor);
            }
        }

        public ExtendedButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            UseVisualStyleBackColor = false;
            IsGreenButton = false;
        }

        /// <summary>
        /// Sets the back colour the button keeps, with the hover and pressed shades following it.
        /// </summary>
        public void SetBackColor(Color color)
        {
            BackColor = color;
            FlatAppearance.MouseOverBackColor = ControlPaint.Light(color);
            FlatAppearance.MouseDownBackColor = ControlPaint.Dark(color);
        }
    }
}
