namespace Common.Managers
{
    public enum AdColonyZoneType
    {
        Interstitial,
        Rewarded
    }
}
