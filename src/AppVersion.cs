using UnityEngine;

public class AppVersion : ScriptableObject
{
    public string VersionCode = "1.2.39";
    public int AndroidVersionCode = 14;
    public int Build = 1;
    public bool SimulatePurchases;

    public string BuildVersion
    {
        get
        {
            return VersionCode + "." + Build;
        }
    }

    public string ShortBuildVersion
    {
        get
        {
            string[] parts = BuildVersion.Split('.');
            return parts[0] + "." + parts[1] + "." + parts[2];
        }
    }
}
