namespace telmeren.Updater.Example
{
    using System;
    using System.Windows.Forms;

    /// <summary>Example program: checks the update server and package given on its command line.</summary>
    internal static class Program
    {
        /// <summary>Arguments: the server's address and the package name, e.g. http://127.0.0.1:8765 myapp.</summary>
        [STAThread]
        private static void Main(string[] args)
        {
            AutoUpdater.Settings.ServerUrl = args[0];
            AutoUpdater.Settings.PackageName = args[1];
            var form = new UpdaterForm(AutoUpdater.Settings);
            form.Shown += async (sender, e) => await AutoUpdater.Settings.StartAt();
            Application.Run(form);
        }
    }
}
