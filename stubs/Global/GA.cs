// Stand-in for the GameAnalytics legacy SDK entry point (GA.SettingsGA): analytics are not sent; the custom user id is recorded and logged.
using UnityEngine;

public static class GA
{
    public static GA_Settings SettingsGA { get; } = new GA_Settings();
}

public class GA_Settings
{
    public string CustomUserID { get; private set; }

    public void SetCustomUserID(string customID)
    {
        CustomUserID = customID;
        Debug.Log("[analytics] GA custom user id " + customID);
    }
}
