using System;
using Common.Managers;
using UnityEngine;

/// <summary>
/// Plays Unity's part: creates the managers as a scene would, runs their frames, and as the game
/// defines the zones and shows the ads once they are ready.
/// Arguments: app ID, game name, then one zone ID per AdColonyZoneType, in the enum's order.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        var gameObject = new GameObject("Managers");
        gameObject.AddComponent<ConnectionInfoManager>().gameName = args[1];
        gameObject.AddComponent<StatsManager>();
        var adColonyManager = gameObject.AddComponent<AdColonyManager>();
        adColonyManager.appIDAndroid = args[0];

        try
        {
            Engine.RunFrame(1);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return 1;
        }

        var zoneTypes = (AdColonyZoneType[])Enum.GetValues(typeof(AdColonyZoneType));
        for (int i = 0; i < zoneTypes.Length && i + 2 < args.Length; i++)
        {
            adColonyManager.DefineZoneID(zoneTypes[i], args[i + 2]);
        }
        adColonyManager.InformZoneIDsReady();

        adColonyManager.DoWhenLastConfigurationDurationHasPassed(() =>
        {
            foreach (var zoneType in zoneTypes)
            {
                if (adColonyManager.IsPlacementReadyToBeShown(zoneType))
                {
                    adColonyManager.ShowAd(zoneType);
                }
            }
        });

        for (int i = 0; i < 10; i++)
        {
            Engine.RunFrame(1);
        }
        return 0;
    }
}
