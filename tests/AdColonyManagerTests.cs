using System;
using System.IO;
using AdColony;
using Common.Managers;
using UnityEngine;
using Xunit;

// One class, so the tests run one at a time: the stand-ins hold static state.
public class AdColonyManagerTests
{
    private StringWriter log = new StringWriter();

    // Joins the managers as example/ does, on a fresh engine and ad service, and runs the first
    // frame, whose Start calls Init.
    private AdColonyManager StartManagers(string appID)
    {
        Engine.Reset();
        Ads.Reset();
        Console.SetOut(log);
        var gameObject = new GameObject("Managers");
        gameObject.AddComponent<ConnectionInfoManager>().gameName = "MyGame";
        gameObject.AddComponent<StatsManager>();
        var manager = gameObject.AddComponent<AdColonyManager>();
        manager.appIDAndroid = appID;
        Engine.RunFrame(0);
        return manager;
    }

    private static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame(1);
        }
    }

    [Fact]
    public void StartRefusesEmptyAppIDAndDownloadsEveryDefinedZone()
    {
        var e = Assert.Throws<Exception>(() => StartManagers(string.Empty));
        Assert.Equal("No appID configured in AdColonyManager!", e.Message);

        var manager = StartManagers("app");
        manager.appIDiOS = "ios";
        Application.platform = RuntimePlatform.IPhonePlayer;
        manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
        manager.DefineZoneID(AdColonyZoneType.Rewarded, "b");
        manager.InformZoneIDsReady();
        Assert.Contains("configuring app ios ", log.ToString());
        RunFrames(2);
        Assert.True(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Interstitial));
        Assert.True(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Rewarded));
    }

    [Fact]
    public void ZonesAreDefinedOnceUntilCleared()
    {
        var manager = StartManagers("app");
        manager.InformZoneIDsReady();
        Assert.DoesNotContain("configuring", log.ToString());

        manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
        Assert.Throws<ArgumentException>(() => manager.DefineZoneID(AdColonyZoneType.Interstitial, "b"));
        manager.ClearZones();
        manager.DefineZoneID(AdColonyZoneType.Interstitial, "b");
    }

    [Fact]
    public void ConfigureGivesUserIDAndOrientationKeptForLaterConfigurations()
    {
        var expected = new[] { "Landscape", "Portrait", "All" };
        for (int i = 0; i < expected.Length; i++)
        {
            var manager = StartManagers("app");
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = i != 1;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = i != 0;
            manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
            manager.InformZoneIDsReady();
            Screen.autorotateToLandscapeRight = i == 1;
            manager.InformZoneIDsReady();

            var configuring = "user " + Common.Utils.PlayerId.GetId() + "MyGame, orientation AdColonyOrientation" + expected[i] + ",";
            Assert.Equal(2, log.ToString().Split(configuring).Length - 1);
        }
    }

    [Fact]
    public void DeferredActionRunsOnceAfterConfigurationDuration()
    {
        var manager = StartManagers("app");
        manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
        manager.InformZoneIDsReady();
        int replaced = 0, runs = 0;
        manager.DoWhenLastConfigurationDurationHasPassed(() => replaced++);
        manager.DoWhenLastConfigurationDurationHasPassed(() => runs++);

        RunFrames(6);
        Assert.Equal(0, runs);
        RunFrames(3);
        Assert.Equal(1, runs);
        Assert.Equal(0, replaced);
    }

    [Fact]
    public void FailedDownloadsAreRequestedAgainLater()
    {
        var manager = StartManagers("app");
        manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
        manager.InformZoneIDsReady();
        // Defined after configuring, so the ad service fails it; "x" is never defined.
        manager.DefineZoneID(AdColonyZoneType.Rewarded, "b");
        Ads.RequestInterstitialAd("x", null);

        // "x" fails at 1 s, "b" at 2 s.
        RunFrames(7);
        Assert.DoesNotContain("redownload zone: b", log.ToString());
        RunFrames(1);
        Assert.Contains("redownload zone: b", log.ToString());
        RunFrames(7);
        Assert.DoesNotContain("redownload missing zone: b", log.ToString());
        RunFrames(1);
        Assert.Contains("redownload missing zone: b", log.ToString());
        Assert.DoesNotContain("redownload missing zone: a", log.ToString());
    }

    [Fact]
    public void ShowAdCountsAndWaitsForNextDownload()
    {
        var manager = StartManagers("app");
        manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
        manager.InformZoneIDsReady();
        Assert.False(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Interstitial));
        Assert.False(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Rewarded));

        RunFrames(2);
        manager.ShowAd(AdColonyZoneType.Interstitial);
        Assert.Contains("showing an ad of zone a", log.ToString());
        Assert.Contains("Ads shown: 1", log.ToString());
        Assert.Contains("Ads shown successfully on adcolony: 1", log.ToString());
        Assert.False(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Interstitial));
        RunFrames(1);
        Assert.True(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Interstitial));
    }

    [Fact]
    public void ExpiredAdIsCountedAndDownloadedAgain()
    {
        var manager = StartManagers("app");
        manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
        manager.InformZoneIDsReady();

        // Downloaded at 2 s, it expires at 62 s.
        RunFrames(62);
        Assert.False(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Interstitial));
        Assert.Contains("Ads shown successfully on adcolony: 1", log.ToString());
        RunFrames(1);
        Assert.True(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Interstitial));
    }
}
