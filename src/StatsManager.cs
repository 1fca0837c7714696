using System.Collections.Generic;
using UnityEngine;

namespace Common.Managers
{
    public class StatsManager : Manager
    {
        private int adsShown;
        private Dictionary<string, int> adNetworkToAdsShownSuccess = new Dictionary<string, int>();

        public void AdShown()
        {
            adsShown++;
            Debug.Log("Ads shown: " + adsShown);
        }

        public void AdShownSuccessBasedOnCallbacks(string adNetwork)
        {
            int count;
            adNetworkToAdsShownSuccess.TryGetValue(adNetwork, out count);
            adNetworkToAdsShownSuccess[adNetwork] = count + 1;
            Debug.Log("Ads shown successfully on " + adNetwork + ": " + (count + 1));
        }
    }
}
