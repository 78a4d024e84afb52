// Stands in for the Windows shell's "Open with" dialog, `rundll32.exe shell32.dll,OpenAs_RunDLL "<file>"`,
// which cannot be had here: it hands the file to the desktop's opener, xdg-open.
namespace Nokia.CareSuite
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    internal static class Rundll32
    {
        /// <summary>
        /// The arguments are the entry, shell32.dll,OpenAs_RunDLL, and the file to open.
        /// </summary>
        private static int Main(string[] args)
        {
            try
            {
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + args[1] + "\"") { UseShellExecute = false });
                return 0;
            }
            catch (Win32Exception ex)
            {
                Console.Error.WriteLine("xdg-open cannot be started: " + ex.Message);
                return 1;
            }
        }
    }
}
