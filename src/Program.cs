/*
 * Starts the Windows Forms message loop with the setup window as the main form.
 */
using System;
using System.Windows.Forms;

namespace UniversalTranslatorSetup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SetupForm());
        }
    }
}
