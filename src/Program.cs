/*
 * Entry point: runs the fix on every start, then opens MainForm unless "fixstudio" was passed, in
 * which case the process ends after the fix.
 */
using System;
using System.Windows.Forms;


namespace Zaldaren.IEUpdater
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool fixstudio = false;

            // check command line args
            foreach (string arg in args)
            {
                // Exact, case-sensitive match; other arguments are ignored.
                if (arg == "fixstudio")
                {
                    fixstudio = true;
                }
            }

            ZaldarenAppFixer fixer = new ZaldarenAppFixer();
            fixer.FixStudio();

            if (!fixstudio)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }
   }
}
