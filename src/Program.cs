/*
 * Entry point: enables visual styles and runs the main window until it is closed.
 */
using System;
using System.Windows.Forms;

namespace WelnoRio
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
