/*
 * Configures log4net and keeps to one running instance. A named mutex decides whether this process
 * is the first. If it is not, it kills an older process with the same name and starts its own UI
 * anyway.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace EDOC.CA.Plugin
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            log4net.Config.XmlConfigurator.Configure();
            // With initiallyOwned true, the mutex is owned only when this call created it, which
            // createdNew reports.
            using (Mutex mutex = new Mutex(true, "EDOC.CA.Plugin", out var createdNew))
            {

                if (createdNew)
                {
                    RunApplication();
                }
                else
                {
                    Process current = Process.GetCurrentProcess();
                    foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                    {
                        if (process.Id != current.Id)
                        {
                            // Only the first other matching process is killed. If none is found,
                            // no UI starts and Main returns.
                            process.Kill();
                            RunApplication();
                            break;
                        }
                    }
                }
            }

        }
        private static void RunApplication()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new EdocCaPluginApplicationContext());
        }
    }
}
