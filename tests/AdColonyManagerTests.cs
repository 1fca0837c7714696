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
        manager.DefineZoneID(AdColonyZoneType.Interstitial, "a");
        manager.DefineZoneID(AdColonyZoneType.Rewarded, "b");
        manager.InformZoneIDsReady();
        RunFrames(2);
        Assert.True(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Interstitial));
        Assert.True(manager.IsPlacementReadyToBeShown(AdColonyZoneType.Rewarded));
    }
}
