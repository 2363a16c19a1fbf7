/*
 * Tests UpdaterInfo on its own, with no updater: XML and JSON round trips, the fallbacks used when
 * XML values are missing or unreadable, the Version attribute that XML needs, and when the change
 * event is raised.
 */
using System;
using System.Xml.Linq;
using telmeren.Updater;
using Xunit;
using Version = telmeren.Tools.Diagnostic.Version;

public class UpdaterInfoTests
{
    [Fact]
    public void XmlKeepsTheSavedValues()
    {
        var info = new UpdaterInfo
        {
            Package = "MyApp", CheckDisabled = true, CheckForBeta = true, UpdateInterval = UpdateIntervals.Week,
            SkipVersion = Version.Parse("1.2"), LastCheck = new DateTime(2026, 5, 6, 7, 8, 9), RetryAttempt = 2, RetryTime = 60,
        };

        var loaded = UpdaterInfo.ParseXml(info.SaveXml());

        // The package is expected back in lower case although it was saved as MyApp.
        Assert.Equal("myapp", loaded.Package);
        Assert.True(loaded.CheckDisabled);
        Assert.True(loaded.CheckForBeta);
        Assert.Equal(UpdateIntervals.Week, loaded.UpdateInterval);
        Assert.Equal("1.2.0.0", loaded.SkipVersion.ToString());
        Assert.Equal(info.LastCheck, loaded.LastCheck);
        Assert.Equal(2, loaded.RetryAttempt);
        Assert.Equal(60, loaded.RetryTime);
    }

    [Fact]
    public void XmlFallsBackOnMissingOrUnreadableValues()
    {
        // Unreadable values are expected to fall back: Hourly to Day, 1.x to no skip version and
        // soon to 3600; absent values take defaults, such as DateTime.MaxValue for RemindMeAt.
        var loaded = UpdaterInfo.ParseXml(XElement.Parse(
            "<UpdaterInfo Version='3'><UpdateInterval>Hourly</UpdateInterval><SkipVersion>1.x</SkipVersion><RetryTime>soon</RetryTime></UpdaterInfo>"));

        // The Version attribute is read back as given, even when it is not 1.
        Assert.Equal(3, loaded.Version);
        Assert.Equal(UpdateIntervals.Day, loaded.UpdateInterval);
        Assert.Null(loaded.SkipVersion);
        Assert.Equal(3600, loaded.RetryTime);
        Assert.Equal(DateTime.MaxValue, loaded.RemindMeAt);
        Assert.Equal(string.Empty, loaded.SecurityToken);
        Assert.False(loaded.CheckDisabled);
    }

    [Theory]
    [InlineData("<UpdaterInfo />")]
    [InlineData("<UpdaterInfo Version='one' />")]
    public void XmlRequiresTheVersionAttribute(string xml)
    {
        // Unlike the other values, a missing or non-numeric Version attribute gets no fallback and
        // is expected to throw.
        Assert.ThrowsAny<Exception>(() => UpdaterInfo.ParseXml(XElement.Parse(xml)));
    }

    [Fact]
    public void JsonKeepsTheSavedValues()
    {
        var info = new UpdaterInfo { Package = "MyApp", CheckForBeta = true, SkipVersion = Version.Parse("2.1.3.4"), LastCheck = new DateTime(2026, 1, 2) };

        // SaveToJson is passed the object to write; here that is the instance itself.
        var loaded = UpdaterInfo.ParseFromJson(info.SaveToJson(info));

        Assert.Equal("myapp", loaded.Package);
        Assert.True(loaded.CheckForBeta);
        Assert.Equal("2.1.3.4", loaded.SkipVersion.ToString());
        Assert.Equal(info.LastCheck, loaded.LastCheck);
    }

    [Fact]
    public void ChangeNoticeFollowsItsRules()
    {
        var info = new UpdaterInfo();
        int changes = 0;
        info.UpdaterInfoChanged += () => changes++;

        // These two sets are expected to raise no event.
        info.SkipVersion = null;
        info.RetryAttempt = 0;
        Assert.Equal(0, changes);

        info.SkipVersion = Version.Parse("1.0");
        info.LastCheck = DateTime.MinValue;
        info.LastCheck = DateTime.MinValue;
        info.RetryAttempt = 1;
        // Four changes from four sets means both LastCheck sets count, though the second repeats
        // the first value.
        Assert.Equal(4, changes);
    }
}
