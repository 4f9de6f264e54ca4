/*
 * Entry point: enables visual styles, then runs the main form over a new Model on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace PhotoCopyShrink
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(new Model()));
        }
    }
}
