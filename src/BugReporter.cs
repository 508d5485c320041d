/*
 * Entry point that parses the command line into the CmdOptions instance from
 * Singleton<CmdOptions>.Instance. It then waits for the target process, matched by both name and
 * id, to end: it asks the process to close once a second and kills it after ten tries. Finally it
 * starts the WPF App. Parse errors and any exception are reported in message boxes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.BugReporter
{
    class BugReporter
    {
        /// <summary>
        /// WPF needs the main thread to run in a single-threaded apartment.
        /// </summary>
        [STAThreadAttribute]
        public static void Main(string[] args)
        {
            try
            {
                var optionList = Singleton<CmdOptions>.Instance;
                var sw = new StringWriter();
                var parser = new CommandLine.CommandLineParser();

                // On a parse failure the raw arguments and the parser's messages are shown, and
                // the App is never started.
                if (!parser.ParseArguments(args, optionList, sw))
                {
                    System.Windows.MessageBox.Show(string.Format("Params:\n{0}\n\n{1}", string.Join(", ", args), sw.ToString()), "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                int counter = 0;
                System.Diagnostics.Process process = GetProcessByNameAndId(optionList.ProcessName, optionList.ProcessId);

                while (process != null)
                {
                    // CloseMainWindow is sent ten times, one second apart; if the process is still
                    // found on the eleventh lookup it is killed.
                    if (counter == 10)
                    {
                        process.Kill();
                        break;
                    }

                    process.CloseMainWindow();
                    counter++;
                    
                    Thread.Sleep(1000);
                    process = GetProcessByNameAndId(optionList.ProcessName, optionList.ProcessId);
                }

                var app = new App();
                app.InitializeComponent();
                app.Run();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("Exception: {0}", ex),"Fatal Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                System.Environment.Exit(1);
            }
        }

        private static System.Diagnostics.Process GetProcessByNameAndId(string processName, int processId)
        {
            return System.Diagnostics.Process.GetProcessesByName(processName)
                .Where(p => p.Id == processId)
                .FirstOrDefault();
        }
    }
}
