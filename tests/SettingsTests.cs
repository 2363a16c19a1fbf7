using System.IO;
using System.Xml.Linq;
using telmeren.Updater;
using Xunit;
using Version = telmeren.Tools.Diagnostic.Version;

/// <summary>Points AutoUpdater.SettingsFile at a file of its own before any test of the collection touches AutoUpdater.Settings.</summary>
public class SettingsFile
{
    public SettingsFile()
    {
        AutoUpdater.SettingsFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "UpdaterInfo.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(AutoUpdater.SettingsFile));
        File.WriteAllText(AutoUpdater.SettingsFile, "<UpdaterInfo Version='1'><SkipVersion>1.0.0.5</SkipVersion></UpdaterInfo>");
    }
}

[CollectionDefinition("Settings")]
public class SettingsCollection : ICollectionFixture<SettingsFile>
{
}

[Collection("Settings")]
public class SettingsTests
{
    [Fact]
    public void SettingsAreLoadedFromAndSavedToTheSettingsFile()
    {
        Assert.Equal("1.0.0.5", AutoUpdater.Settings.SkipVersion.ToString());

        AutoUpdater.Settings.SkipVersion = Version.Parse("1.0.0.6");
        AutoUpdater.SaveSettings();

        // Parsing the file anew shows SaveSettings wrote the changed value, not only the cached
        // instance.
        Assert.Equal("1.0.0.6", UpdaterInfo.ParseXml(XElement.Load(AutoUpdater.SettingsFile)).SkipVersion.ToString());
    }
}
