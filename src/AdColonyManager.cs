/*
 * Loads and shows AdColony interstitial ads, keyed by zone type. Init subscribes to the SDK's
 * events. Callers then define zone IDs and call InformZoneIDsReady, which configures the SDK; when
 * configuration completes, an ad is requested for every defined zone. Downloaded ads are cached
 * per zone type: IsPlacementReadyToBeShown checks that cache, and ShowAd plays the cached ad,
 * empties its slot and requests a replacement. Failed downloads are retried after a real-time
 * delay, either for one zone or as a sweep over all zones without an ad.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AdColony;
using Common.Utils;
using UnityEngine;

namespace Common.Managers
{
    public class AdColonyManager : Manager
    {
        /// <summary>
        /// One-shot callback that OnGUI runs once CONFIGURATION_DURATION seconds have passed since
        /// the last Configure call.
        /// </summary>
        private System.Action actionWhenConfigureDurationPass;

        /// <summary>
        /// All three durations are in real-time seconds, so they are not affected by
        /// Time.timeScale.
        /// </summary>
        private const float CONFIGURATION_DURATION = 6;
        private const float WAIT_BETWEEN_DOWNLOAD_ATTEMPTS = 6;
        private const float WAIT_BETWEEN_REDOWNLOAD_ALL_ATTEMPTS = 15;

        /// <summary>
        /// Pending retry coroutines, keyed by zone ID string. A second failure for the same zone
        /// replaces the earlier entry.
        /// </summary>
        private Dictionary<string, Coroutine> adZoneToLateDownloadCoroutine;
        private Coroutine redownloadAllMissingCoroutine;
        /// <summary>
        /// Kept so the previous completion handler can be unsubscribed before a new one is added.
        /// Without this, repeated Configure calls would stack handlers, and each completion would
        /// request every zone several times.
        /// </summary>
        private System.Action<List<Zone>> onConfigurationCompleted;

        /// <summary>
        /// Computed on the first Configure and reused afterwards, so later changes to screen
        /// autorotation are not picked up.
        /// </summary>
        private AdOrientationType? adOrientationType;
        public string appIDAndroid = string.Empty;
        public string appIDiOS = string.Empty;

        private Dictionary<AdColonyZoneType, string> zoneTypeToZoneID = new Dictionary<AdColonyZoneType, string>();

        private Dictionary<AdColonyZoneType, InterstitialAd> zoneTypeToDownloadedAds =
            new Dictionary<AdColonyZoneType, InterstitialAd>();

        /// <summary>
        /// While this is float.MinValue, adding 6 leaves it at about float.MinValue. Any pending
        /// action therefore fires on the next OnGUI, even if Configure was never called.
        /// </summary>
        private float lastConfigurationDurationStart = float.MinValue;

        private string appID
        {
            // Any platform other than iPhone, including the editor, uses the Android ID.
            get { return Application.platform == RuntimePlatform.IPhonePlayer ? appIDiOS : appIDAndroid; }
        }

        public override void Init()
        {
            if (string.IsNullOrEmpty(appID))
            {
                throw new System.Exception("No appID configured in AdColonyManager!");
            }

            // Init must run before any download failure arrives, because RedownloadSpecific reads
            // this dictionary.
            adZoneToLateDownloadCoroutine = new Dictionary<string, Coroutine>();
            redownloadAllMissingCoroutine = null;

            Ads.OnRequestInterstitial += OnAdDownloadSuccess;
            Ads.OnRequestInterstitialFailedWithZone += OnAdDownloadFailWithZone;
            Ads.OnExpiring += OnAdEndedShowing;
        }

        public void ClearZones()
        {
            zoneTypeToZoneID.Clear();
            zoneTypeToDownloadedAds.Clear();
        }

        public void DefineZoneID(AdColonyZoneType zoneType, string id)
        {
            // Dictionary.Add throws on a duplicate zone type, so call ClearZones before defining
            // the zones again.
            zoneTypeToZoneID.Add(zoneType, id);
        }

        public void InformZoneIDsReady()
        {
            // With no zones defined, nothing is configured and the configuration timer is not
            // restarted.
            if (zoneTypeToZoneID.Count > 0)
            {
                Configure();
            }
        }

        public void DoWhenLastConfigurationDurationHasPassed(System.Action action)
        {
            // Replaces any action still pending, so only the latest one runs.
            this.actionWhenConfigureDurationPass = action;
        }

        void OnGUI()
        {
            // OnGUI is used as a per-frame poll. Clearing the field afterwards makes the action
            // run once. Example: Configure at 10.0s means the action runs on the first OnGUI after
            // 16.0s.
            if (Time.realtimeSinceStartup > lastConfigurationDurationStart + CONFIGURATION_DURATION &&
                actionWhenConfigureDurationPass != null)
            {
                actionWhenConfigureDurationPass.Invoke();
                actionWhenConfigureDurationPass = null;
            }
        }

        private void Configure()
        {
            var options = new AppOptions();
            // Player ID and game name are joined with no separator.
            options.UserId = PlayerId.GetId() + Manager.Get<ConnectionInfoManager>().gameName;

            if (adOrientationType == null)
            {
                adOrientationType = GetAdOrientationType();
            }

            options.AdOrientation = adOrientationType.Value;
            options.DisableLogging = false;
            options.MultiWindowEnabled = true;

            string[] zoneIds = new List<string>(zoneTypeToZoneID.Values).ToArray();
            Ads.Configure(appID, options, zoneIds);

            // Removing a handler that is null or was never added has no effect.
            Ads.OnConfigurationCompleted -= onConfigurationCompleted;
            onConfigurationCompleted = (List<Zone> obj) =>
           {
               Debug.Log("AdColony configuration completed with zones:");

               StringBuilder logBuilder = new StringBuilder();
               foreach (var zone in obj)
               {
                   logBuilder.Append(zone.Enabled);
                   logBuilder.Append(": ");
                   logBuilder.Append(zone.Identifier);
                   logBuilder.Append(" ");
                   logBuilder.AppendLine(zone.Type.ToString());
               }
               Debug.Log(logBuilder.ToString());

               // The lambda reads the field when the callback runs. Zones defined after Configure
               // but before completion are therefore also requested.
               foreach (var zoneIDPair in zoneTypeToZoneID)
               {
                   Ads.RequestInterstitialAd(zoneIDPair.Value, null);
                   Debug.Log("AdColony starting to download zone: " + zoneIDPair.Value);
               }
           };
            Ads.OnConfigurationCompleted += onConfigurationCompleted;

            Debug.Log("AdColony trying to configure with appID: " + appID + " and zones: " + zoneIds.ToStringPretty());

            lastConfigurationDurationStart = Time.realtimeSinceStartup;
        }

        private AdOrientationType GetAdOrientationType()
        {
            bool landscape = Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight;
            bool portrait = Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown;

            // Both orientation groups give All, only landscape gives Landscape, and portrait-only
            // or no autorotation gives Portrait.
            if (landscape && portrait)
            {
                return AdOrientationType.AdColonyOrientationAll;
            }
            else if (landscape)
            {
                return AdOrientationType.AdColonyOrientationLandscape;
            }

            return AdOrientationType.AdColonyOrientationPortrait;
        }

        private void OnAdDownloadSuccess(InterstitialAd ad)
        {
            var zoneType = FindZoneTypeForZoneID(ad.ZoneId);
            // Ads for zone IDs that were never defined are logged and not cached.
            if (zoneType == null)
            {
                Debug.Log("AdColony downloaded zone: " + ad.ZoneId + " BUT it wasn't defined in AdColonyManager!");
                return;
            }

            Debug.Log("AdColony downloaded zone: " + ad.ZoneId);
            // Overwrites any ad already cached for this zone type.
            zoneTypeToDownloadedAds[zoneType.Value] = ad;
        }

        private void OnAdDownloadFailWithZone(string zoneID)
        {
            var zoneType = FindZoneTypeForZoneID(zoneID);
            // An unknown zone cannot be retried by type, so a sweep over all missing zones is
            // scheduled instead.
            if (zoneType == null)
            {
                Debug.Log("AdColony Failed to download zone: " + zoneID + " BUT it wasn't defined in AdColonyManager! Starting redownload all not-downloaded after " + WAIT_BETWEEN_REDOWNLOAD_ALL_ATTEMPTS + " seconds.");
                RedownloadAllMissing();
                return;
            }

            Debug.Log("AdColony Failed to download zone: " + zoneID + ". Trying again in " + WAIT_BETWEEN_DOWNLOAD_ATTEMPTS + " seconds.");
            RedownloadSpecific(zoneID);
        }

        private void RedownloadAllMissing()
        {
            // Restarting the sweep means failures that keep arriving within 15 seconds push it
            // back until they stop.
            if (redownloadAllMissingCoroutine != null)
            {
                StopCoroutine(redownloadAllMissingCoroutine);
            }

            redownloadAllMissingCoroutine = StartCoroutine(WaitAndRequestAllMissing());
        }

        private void RedownloadSpecific(string zoneID)
        {
            // Same per-zone restart: a second failure within 6 seconds cancels the pending retry
            // and starts a fresh 6-second wait.
            if (adZoneToLateDownloadCoroutine.ContainsKey(zoneID))
            {
                StopCoroutine(adZoneToLateDownloadCoroutine[zoneID]);
                adZoneToLateDownloadCoroutine.Remove(zoneID);
            }

            adZoneToLateDownloadCoroutine.Add(zoneID, StartCoroutine(WaitAndRequest(zoneID)));
        }

        private IEnumerator WaitAndRequest(string zoneID)
        {
            yield return new WaitForSecondsRealtime(WAIT_BETWEEN_DOWNLOAD_ATTEMPTS);

            Ads.RequestInterstitialAd(zoneID, null);
            Debug.Log("AdColony starting to redownload zone: " + zoneID);
        }

        private IEnumerator WaitAndRequestAllMissing()
        {
            yield return new WaitForSecondsRealtime(WAIT_BETWEEN_REDOWNLOAD_ALL_ATTEMPTS);

            bool found = false;
            foreach (var type in zoneTypeToZoneID.Keys)
            {
                // A zone counts as missing if it has no entry or its entry was set to null after
                // being shown.
                if (!zoneTypeToDownloadedAds.ContainsKey(type) || zoneTypeToDownloadedAds[type] == null)
                {
                    Ads.RequestInterstitialAd(zoneTypeToZoneID[type], null);
                    Debug.Log("AdColony starting to redownload missing zone: " + zoneTypeToZoneID[type]);
                    found = true;
                }
            }

            if (!found)
            {
                Debug.Log("AdColony tried to redownload all missing zones, but couldn't find any.");
            }
        }

        /// <summary>
        /// Handles the SDK's expiring event. It empties the slot, requests a replacement and
        /// records a success stat, like the tail of ShowAd.
        /// </summary>
        void OnAdEndedShowing(InterstitialAd ad)
        {
            var zoneType = FindZoneTypeForZoneID(ad.ZoneId);
            if (zoneType == null)
            {
                Debug.Log("AdColony shown zone: " + ad.ZoneId + " BUT it wasn't degined in AdColonyManager!");
                return;
            }

            zoneTypeToDownloadedAds[zoneType.Value] = null;
            Ads.RequestInterstitialAd(ad.ZoneId, null);

            Debug.Log("AdColony shown zone: " + ad.ZoneId);

            TrackAdShownSuccess();
        }

        /// <summary>
        /// Linear search. If several zone types share one ID, the first one in enumeration order is
        /// returned.
        /// </summary>
        private AdColonyZoneType? FindZoneTypeForZoneID(string zoneID)
        {
            foreach (var pair in zoneTypeToZoneID)
            {
                if (pair.Value == zoneID)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the zone type is defined and holds a non-null downloaded ad.
        /// </summary>
        public bool IsPlacementReadyToBeShown(AdColonyZoneType zoneType)
        {
            bool contains = zoneTypeToZoneID.ContainsKey(zoneType);

            if (!contains)
            {
                Debug.Log("AdColony: ZoneType " + zoneType + " isn't even defined!");
                return false;
            }

            contains = zoneTypeToDownloadedAds.ContainsKey(zoneType) && zoneTypeToDownloadedAds[zoneType] != null;
            if (!contains)
            {
                Debug.Log("AdColony: ZoneType " + zoneType + " isn't downloaded yet.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Precondition: IsPlacementReadyToBeShown returned true. If the type was never downloaded
        /// or defined, the dictionary indexers throw KeyNotFoundException.
        /// </summary>
        public void ShowAd(AdColonyZoneType zoneType)
        {
            Ads.ShowAd(zoneTypeToDownloadedAds[zoneType]);
            TrackAdShown();
            // The slot is emptied before the new request, so IsPlacementReadyToBeShown returns
            // false until OnAdDownloadSuccess fills it again.
            zoneTypeToDownloadedAds[zoneType] = null;
            Ads.RequestInterstitialAd(zoneTypeToZoneID[zoneType], null);

            Debug.Log("AdColony shown zone: " + zoneTypeToZoneID[zoneType]);

            TrackAdShownSuccess();
        }

        /// <summary>
        /// Records each show call, separately from the callback-based success stat that
        /// TrackAdShownSuccess records under "adcolony".
        /// </summary>
        private static void TrackAdShown()
        {
            StatsManager statsManager = Manager.Get<StatsManager>();
            statsManager.AdShown();
        }

        private static void TrackAdShownSuccess()
        {
            StatsManager statsManager = Manager.Get<StatsManager>();
            statsManager.AdShownSuccessBasedOnCallbacks("adcolony");
        }
    }
}
