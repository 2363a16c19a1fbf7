using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using telmeren.Updater;
using Xunit;
using Version = telmeren.Tools.Diagnostic.Version;

public class AutoUpdaterTests
{
    /// <summary>
    /// Release 1.1.0, Beta 1.10.0 and Alpha 2.0 are all above the version 1.0 that Updater sets,
    /// and Beta 1.10.0 ranks above 1.9.0 because Version compares each part as a number, not as
    /// text.
    /// </summary>
    internal const string Builds = @"{
        ""Release"": { ""Name"": ""MyApp"", ""Version"": ""1.1.0"", ""BuildDate"": ""2026-11-02T09:30:00"", ""ChangeLog"": ""Faster start."" },
        ""Beta"": { ""Name"": ""MyApp"", ""Version"": ""1.10.0"", ""ChangeLog"": ""Dark theme."" },
        ""Alpha"": { ""Name"": ""MyApp"", ""Version"": ""2.0"", ""ChangeLog"": ""Plug-ins."" } }";

    /// <summary>Writes the build list of the package myapp into a new folder and returns its file:// address.</summary>
    internal static string Server(string builds)
    {
        // A random folder per call keeps tests from reading or overwriting one another's build
        // lists.
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        File.WriteAllText(Path.Combine(folder, "myapp.json"), builds);
        // AutoUpdater appends /myapp.json to this address, which names the file written above.
        return new Uri(folder).AbsoluteUri;
    }

    private static AutoUpdater Updater(UpdaterInfo info = null, string builds = Builds)
    {
        // AtStartUp falls to the default case of CheckDue, which counts every check as due once no
        // retry wait applies.
        info ??= new UpdaterInfo { Package = "myapp", UpdateInterval = UpdateIntervals.AtStartUp };
        // Setting CurrentVersion replaces the entry assembly's version, so results do not depend
        // on the test runner.
        return new AutoUpdater(info) { ServerUrl = Server(builds), CurrentVersion = Version.Parse("1.0") };
    }

    private static async Task<List<string>> Check(AutoUpdater updater)
    {
        // Handlers are added on every call, so a second check on one updater also raises the
        // handlers of earlier calls, whose lists are no longer read; each test reads only the list
        // its own call returns.
        var events = new List<string>();
        updater.NewUpdateDetected += (s, e) => events.Add("new " + e.Message);
        updater.UpdateCheckFinished += (s, e) => events.Add(e.Error ? "error " + e.Exception.GetType().Name : "finished " + e.Message);
        await updater.StartAt();
        return events;
    }

    [Fact]
    public async Task CheckReportsANewerRelease()
    {
        var updater = Updater();

        var events = await Check(updater);

        // NewUpdateDetected comes first and UpdateCheckFinished second, both carrying the same
        // message.
        Assert.Equal(2, events.Count);
        Assert.StartsWith("new MyApp 1.1.0", events[0]);
        Assert.Contains("Faster start.", events[0]);
        Assert.StartsWith("finished MyApp 1.1.0", events[1]);
        Assert.True(updater.LastCheckSucces > DateTime.Now.AddMinutes(-1));
    }

    [Fact]
    public async Task CheckTakesTheNewestBuildOfTheChosenChannels()
    {
        // Only Release contains the text 1.1.0, so it becomes 1.9.0; as channels are added, Beta
        // 1.10.0 and then Alpha 2.0 take over as the highest version.
        var updater = Updater(builds: Builds.Replace("1.1.0", "1.9.0"));
        Assert.StartsWith("new MyApp 1.9.0", (await Check(updater))[0]);
        updater.CheckForBeta = true;
        Assert.StartsWith("new MyApp 1.10.0", (await Check(updater))[0]);
        updater.CheckForAlpha = true;
        Assert.StartsWith("new MyApp 2.0", (await Check(updater))[0]);
    }

    [Fact]
    public async Task SkippedVersionIsReportedOnlyWhenForcedOrRolledBack()
    {
        var updater = Updater();
        updater.SkipVersion = Version.Parse("1.1");
        Assert.Equal(new[] { "finished No update available." }, await Check(updater));

        // ForceUpdate lets the skipped build through; Check clears the flag afterwards but leaves
        // SkipVersion unchanged.
        updater.ForceUpdate = true;
        Assert.Equal(2, (await Check(updater)).Count);
        Assert.False(updater.ForceUpdate);
        Assert.Equal("1.1.0.0", updater.SkipVersion.ToString());

        // With checks disabled, only RollbackLatestRelease makes StartAt check; Check clears
        // SkipVersion, so 1.1.0 is found, and once the flag resets the next StartAt does nothing.
        updater.CheckDisabled = true;
        updater.RollbackLatestRelease = true;
        Assert.Equal(2, (await Check(updater)).Count);
        Assert.Null(updater.SkipVersion);
        Assert.False(updater.RollbackLatestRelease);
        Assert.Empty(await Check(updater));
    }

    [Fact]
    public async Task ScheduleDecidesWhetherACheckIsDue()
    {
        // One hour since the last success is under a day, so CheckDue returns false and no event
        // is raised.
        var info = new UpdaterInfo { Package = "myapp", UpdateInterval = UpdateIntervals.Day, LastCheckSucces = DateTime.Now.AddHours(-1) };
        var updater = Updater(info);
        Assert.Empty(await Check(updater));

        // Two days would be due, but CheckDisabled stops StartAt before CheckDue is asked.
        info.LastCheckSucces = DateTime.Now.AddDays(-2);
        info.CheckDisabled = true;
        Assert.Empty(await Check(updater));

        info.CheckDisabled = false;
        Assert.Equal(2, (await Check(updater)).Count);
    }

    [Fact]
    public async Task FailedCheckReportsAnErrorAndWaitsRetryTime()
    {
        // The folder has no unknown.json, so the download throws a WebException, RetryAttempt
        // rises to 1 and LastCheckSucces keeps its default.
        var info = new UpdaterInfo { Package = "unknown", UpdateInterval = UpdateIntervals.AtStartUp };
        var updater = Updater(info);

        Assert.Equal(new[] { "error WebException" }, await Check(updater));
        Assert.Equal(1, info.RetryAttempt);
        Assert.Equal(DateTime.MinValue, info.LastCheckSucces);
        // The failed check set LastCheck to now, so this StartAt falls inside the RetryTime wait.
        Assert.Empty(await Check(updater));

        // LastCheck one second beyond RetryTime ends the wait; the successful check then resets
        // RetryAttempt to 0.
        info.LastCheck = DateTime.Now.AddSeconds(-info.RetryTime - 1);
        info.Package = "myapp";
        Assert.Equal(2, (await Check(updater)).Count);
        Assert.Equal(0, info.RetryAttempt);
    }

    [Fact]
    public async Task CancelCheckStopsTheReadUnderWay()
    {
        // Port 0 takes a free port; the listener accepts nothing and never answers, so the
        // download stays pending until cancelled.
        var silentServer = new TcpListener(IPAddress.Loopback, 0);
        silentServer.Start();
        var updater = Updater();
        updater.ServerUrl = "http://localhost:" + ((IPEndPoint)silentServer.LocalEndpoint).Port;

        WebException error = null;
        updater.UpdateCheckFinished += (s, e) => error = (WebException)e.Exception;

        // StartAt is not awaited; the delay lets Check create its WebClient, since CancelCheck
        // does nothing while client is null.
        var check = updater.StartAt();
        await Task.Delay(200);
        updater.CancelCheck();

        // The ten-second delay bounds the wait: the check itself must end first.
        Assert.Same(check, await Task.WhenAny(check, Task.Delay(10000)));
        Assert.Equal(WebExceptionStatus.RequestCanceled, error.Status);
        silentServer.Stop();
    }
}
