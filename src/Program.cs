/*
 * Entry point: enables visual styles, then runs Master as the main window.
 */
using System;
using System.Windows.Forms;

namespace IxdeRia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Master());
        }
    }
}
