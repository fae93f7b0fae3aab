/*
 * Starts a companion executable from this program's own directory with the argument
 * "after_install" and exits without waiting for it; any launch failure is silently ignored.
 */
using System;
using System.Diagnostics;

namespace ServerAfterInstall
{
    internal class AfterInstall
    {
        private static void Main(string[] args)
        {
            try
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Process.Start(baseDirectory + "\\DravonixServerAP.exe", "after_install");
            }
            catch (Exception)
            {
            }
        }
    }
}
