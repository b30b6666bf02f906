/*
 * Starts the Windows Forms updater dialog and decides which installed printer names that dialog
 * may list.
 */
using System;
using System.Windows.Forms;

namespace ColumbiaFirmwareUpdater
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new UpdaterDialog());
        }

        /// <summary>
        /// Matches case-sensitively by prefix against four fixed names, so any name beginning with
        /// one of them counts as supported, whatever follows.
        /// </summary>
        public static bool IsSupportedPrinter(string printer)
        {
            if (printer.StartsWith(@"RenreVo Columbia") ||
                printer.StartsWith(@"RenreVo Delta") ||
                printer.StartsWith(@"Valrorel AT Braille") ||
                printer.StartsWith(@"LANVOFEN PixBlaster"))
            {
                return true;
            }
            return false;
        }
    }
}
