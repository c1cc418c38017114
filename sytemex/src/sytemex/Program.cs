/*
 * Sets the culture, shows the login dialog modally, and runs the main window only when the login
 * ends with OK.
 */
using System;
using System.Windows.Forms;

namespace sytemex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            threadt.tasklisten.set_culture();
            Application.EnableVisualStyles();
            Login_Form login = new Login_Form();
            if (login.ShowDialog() == DialogResult.OK)
                Application.Run(new Main_Form());
        }
    }
}
