// A stand-in for the AdColony SDK's Unity plug-in, an ad service that can't be reached here: only
// the members this project calls. It serves blank ads from memory, and like the SDK it answers
// on a later frame, never inside the call that caused the answer.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdColony
{
    public enum AdOrientationType
    {
        AdColonyOrientationPortrait,
        AdColonyOrientationLandscape,
        AdColonyOrientationAll
    }

    public class AppOptions
    {
        public string UserId;
        public AdOrientationType AdOrientation;
        public bool DisableLogging;
        public bool MultiWindowEnabled;
    }

    public class AdOptions
    {
    }

    public class Zone
    {
        public bool Enabled;
        public string Identifier;
        public string Type;
    }

    public class InterstitialAd
    {
        public string ZoneId;
        internal float expiresAt;
    }

    public static class Ads
    {
        // An ad not shown within this many realtime seconds expires.
        private const float AD_LIFETIME = 60;

        public static event Action<List<Zone>> OnConfigurationCompleted;
        public static event Action<InterstitialAd> OnRequestInterstitial;
        public static event Action<string> OnRequestInterstitialFailedWithZone;
        public static event Action<InterstitialAd> OnExpiring;

        private static bool logging = true;
        private static bool configured;
        private static string[] configuredZoneIds = new string[0];
        private static List<InterstitialAd> unshownAds = new List<InterstitialAd>();
        private static List<KeyValuePair<int, Action>> frameToAnswer = new List<KeyValuePair<int, Action>>();
        private static Answerer answerer;

        public static void Configure(string appId, AppOptions options, params string[] zoneIds)
        {
            logging = !options.DisableLogging;
            configuredZoneIds = zoneIds;
            Log("configuring app " + appId + " for user " + options.UserId + ", orientation " + options.AdOrientation + ", zones " + string.Join(", ", zoneIds));

            AnswerLater(() =>
            {
                configured = true;
                var zones = new List<Zone>();
                foreach (var zoneId in zoneIds)
                {
                    var zone = new Zone();
                    zone.Enabled = true;
                    zone.Identifier = zoneId;
                    zone.Type = "Interstitial";
                    zones.Add(zone);
                }
                if (OnConfigurationCompleted != null)
                {
                    OnConfigurationCompleted(zones);
                }
            });
        }

        public static void RequestInterstitialAd(string zoneId, AdOptions adOptions)
        {
            AnswerLater(() =>
            {
                if (!configured || Array.IndexOf(configuredZoneIds, zoneId) < 0)
                {
                    Log("failed to fill zone " + zoneId);
                    if (OnRequestInterstitialFailedWithZone != null)
                    {
                        OnRequestInterstitialFailedWithZone(zoneId);
                    }
                    return;
                }

                var ad = new InterstitialAd();
                ad.ZoneId = zoneId;
                ad.expiresAt = Time.realtimeSinceStartup + AD_LIFETIME;
                unshownAds.Add(ad);
                Log("filled zone " + zoneId);
                if (OnRequestInterstitial != null)
                {
                    OnRequestInterstitial(ad);
                }
            });
        }

        public static void ShowAd(InterstitialAd ad)
        {
            unshownAds.Remove(ad);
            Log("showing an ad of zone " + ad.ZoneId);
        }

        /// <summary>
        /// Returns the ad service to its start state, for the tests.
        /// </summary>
        public static void Reset()
        {
            OnConfigurationCompleted = null;
            OnRequestInterstitial = null;
            OnRequestInterstitialFailedWithZone = null;
            OnExpiring = null;
            logging = true;
            configured = false;
            configuredZoneIds = new string[0];
            unshownAds.Clear();
            frameToAnswer.Clear();
            answerer = null;
        }

        private static void Log(string message)
        {
            if (logging)
            {
                Debug.Log("AdColony stand-in " + message);
            }
        }

        private static void AnswerLater(Action answer)
        {
            if (answerer == null)
            {
                answerer = new GameObject("AdColony").AddComponent<Answerer>();
            }
            frameToAnswer.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
        }

        /// <summary>
        /// Gives the answers of earlier frames, and expires the ads not shown in time.
        /// </summary>
        private class Answerer : MonoBehaviour
        {
            void Update()
            {
                var due = frameToAnswer.FindAll(pair => pair.Key < Time.frameCount);
                frameToAnswer.RemoveAll(pair => pair.Key < Time.frameCount);
                foreach (var pair in due)
                {
                    pair.Value();
                }

                foreach (var ad in unshownAds.ToArray())
                {
                    if (ad.expiresAt <= Time.realtimeSinceStartup)
                    {
                        unshownAds.Remove(ad);
                        Log("expired an ad of zone " + ad.ZoneId);
                        if (OnExpiring != null)
                        {
                            OnExpiring(ad);
                        }
                    }
                }
            }
        }
    }
}
