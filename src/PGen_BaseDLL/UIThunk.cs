/*
 * Builds a new Form, without showing it, that takes a WPF window's title and bounds; the int casts
 * truncate, so a Left of 10.7 becomes 10.
 */
using System.Windows;
using System.Windows.Forms;

namespace Library
{
    public class UIThunk
    {
        public static Form WindowToForm(Window a_window)
        {
            Form TheForm;

            TheForm = new Form();
            TheForm.Text = a_window.Title;
            TheForm.StartPosition = FormStartPosition.Manual;
            TheForm.SetBounds((int)a_window.Left, (int)a_window.Top, (int)a_window.Width, (int)a_window.Height);
            return TheForm;
        }
    }
}
