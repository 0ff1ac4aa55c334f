using System.Drawing;
using System.Windows.Forms;

namespace UrbiUpComponent
{
    /// <summary>
    /// Shows a MessageBox owned by a hidden 1x1 topmost form, so the box comes up above other
    /// windows even when this application is not in front.
    /// </summary>
    public static class TopMostMessageBox
    {
        public static DialogResult Show(string message)
        {
            // The shorter overloads use an empty title, the OK button and no icon.
            return Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Form topmostForm = new Form();

            // The form must not be seen: its size is set to 1x1
            // and its location is moved outside of the visible screen area.
            topmostForm.Size = new Size(1, 1);
            topmostForm.StartPosition = FormStartPosition.Manual;
            System.Drawing.Rectangle rect = SystemInformation.VirtualScreen;
            topmostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
            topmostForm.Show();

            // Force the focus on the topmostForm so that the MessageBox
            // is not shown behind the app's main form.
            topmostForm.Focus();

            // Ensure the MessageBox in the front
            topmostForm.BringToFront();

            topmostForm.TopMost = true;

            // Show the MessageBox as the dialog of the topmostForm, so that
            // the MessageBox is displayed on top of all of the windows.
            DialogResult result = MessageBox.Show(topmostForm, message, title, buttons, icon);

            // The owner form is disposed only after the modal call returns, because it has to stay
            // alive while the box is open.
            topmostForm.Dispose();

            return result;
        }
    }
}
