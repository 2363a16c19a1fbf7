/*
 * Drives the updater's Windows Forms UI on the shared AutoUpdater.Settings, in the settings
 * collection so it uses the fixture's file and shares the cached updater with SettingsTests.
 * Controls are found by name, and each test pumps messages itself until the awaited check has
 * completed.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using telmeren.Updater;
using Xunit;
using Version = telmeren.Tools.Diagnostic.Version;

[Collection("Settings")]
public class UpdaterFormTests
{
    private static T Find<T>(Control parent, string name) where T : Control
    {
        // Find searches nested children too; a missing name throws when [0] is read.
        return (T)parent.Controls.Find(name, true)[0];
    }

    /// <summary>Pumps the window's messages, where the check's results arrive, until done says so.</summary>
    private static void PumpUntil(Func<bool> done)
    {
        for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(10))
            Application.DoEvents();
    }

    [Fact]
    public void PanelEditsTheUpdaterAndShowsEachCheck()
    {
        // The Windows Forms context makes the awaited check resume through this thread's messages,
        // which PumpUntil runs with DoEvents.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        var updater = AutoUpdater.Settings;
        updater.ServerUrl = AutoUpdaterTests.Server(AutoUpdaterTests.Builds);
        updater.CurrentVersion = Version.Parse("1.0");
        using var form = new UpdaterForm(updater);
        form.Show();
        var message = Find<Label>(form, "labelCheckMessage");

        Find<CheckBox>(form, "checkForBeta").Checked = true;
        Find<ComboBox>(form, "ComboIntervals").SelectedItem = "Week";
        Find<TextBox>(form, "textBoxPackageName").Text = "myapp";
        Find<Button>(form, "buttonForceUpdate").PerformClick();
        // The label starts empty here, so any text means the check has finished.
        PumpUntil(() => message.Text != "");

        Assert.True(updater.CheckForBeta);
        Assert.Equal(UpdateIntervals.Week, updater.UpdateInterval);
        // With beta on, Beta 1.10.0 is the highest build above 1.0.
        Assert.StartsWith("MyApp 1.10.0", message.Text);
        Assert.Equal(Color.Black, message.ForeColor);
        Assert.Equal("Last check successful: " + updater.LastCheckSucces, Find<Label>(form, "labelLastCheck").Text);

        Find<TextBox>(form, "textBoxPackageName").Text = "unknown";
        Find<Button>(form, "buttonForceUpdate").PerformClick();
        // The package unknown has no build list, so the check fails and the test expects the label
        // in red.
        PumpUntil(() => message.ForeColor == Color.Red);

        Assert.Equal(Color.Red, message.ForeColor);
        Assert.Equal("unknown", updater.PackageName);
    }

    [Fact]
    public void ShowPopupShowsThePanelInADialogAndReleasesItWhenClosed()
    {
        using var parent = new Form();
        parent.Show();
        Control shown = null;
        Label message = null;
        // Idle is raised while the popup's modal loop waits; the handler keeps the dialog's first
        // control and closes the dialog, so ShowPopup returns.
        EventHandler closeDialog = (s, e) =>
        {
            var dialog = Application.OpenForms[Application.OpenForms.Count - 1];
            if (dialog.Modal)
            {
                shown = dialog.Controls[0];
                message = Find<Label>(shown, "labelCheckMessage");
                dialog.Close();
            }
        };
        Application.Idle += closeDialog;

        UpdaterInfoControl.ShowPopup(parent);

        Application.Idle -= closeDialog;
        Assert.IsType<UpdaterInfoControl>(shown);

        // A check after the dialog closed no longer reaches its panel.
        AutoUpdater.Settings.ForceUpdate = true;
        // ForceUpdate makes StartAt check even when checks are disabled or none is due.
        var check = AutoUpdater.Settings.StartAt();
        PumpUntil(() => check.IsCompleted);
        Assert.Equal("", message.Text);
    }
}
