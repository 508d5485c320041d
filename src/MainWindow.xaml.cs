using System;
using System.Diagnostics;
using System.Windows;

using WELNEVEL.SystemEx;

namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// The report window: the user describes the problem, sends the report or closes it, and may restart the application.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            var options = Singleton<CmdOptions>.Instance;
            Title = string.Format("Bug Report: {0}", options.ApplicationName);
            descriptionTextBox.Text = options.Description;
            restartCheckBox.Content = string.Format("Restart {0}", options.ApplicationName);
            // Collapsed without --execute, so Window_Closed, which checks the visibility, never
            // passes a null Execute to Process.Start.
            restartCheckBox.Visibility = options.Execute != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            var options = Singleton<CmdOptions>.Instance;
            // Send reads the description from the options, so the edited text must replace the one
            // given on the command line first.
            options.Description = descriptionTextBox.Text;
            // If Send throws, Close is not reached and the window stays open.
            ReportSender.Send(options);
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// It starts --execute when the restart box is shown and checked.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (restartCheckBox.Visibility == Visibility.Visible && restartCheckBox.IsChecked == true)
                Process.Start(Singleton<CmdOptions>.Instance.Execute);
        }
    }
}
