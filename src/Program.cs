/*
 * Starts the message loop with Form1, whose load runs the export and then closes the window.
 */
using System;
using System.Windows.Forms;

namespace ExportProducts
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
