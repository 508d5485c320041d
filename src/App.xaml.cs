using System.Windows;

namespace WELNEVEL.NAVIS.BugReporter
{
    /// <summary>
    /// The WPF application which BugReporter.Main runs.
    /// </summary>
    public partial class App : Application
    {
    }
}
