/*
 * Switches a Label between an underlined green look and a regular black look, keeping its font
 * family and point size; the two static methods undo each other.
 */
using System.Windows.Forms;
using System.Drawing;

namespace IxviRio.UpdateBIM.Core
{
    public class LabelUtils
    {
        public static void subrayar(Label label)
        {
            label.Font = new Font(label.Font.Name, label.Font.SizeInPoints, FontStyle.Underline);
            label.ForeColor = Color.FromArgb(0, 178, 0);
        }

        public static void desSubrayar(Label label)
        {
            label.Font = new Font(label.Font.Name, label.Font.SizeInPoints, FontStyle.Regular);
            label.ForeColor = Color.Black;
        }
    }
}
