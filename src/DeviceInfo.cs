/*
 * Reports the device model, a fixed OS string that does not depend on the running platform, and a
 * form-factor label worked out from the screen diagonal in inches.
 */
using UnityEngine;

public static class DeviceInfo
{
    public static string Device()
    {
        return SystemInfo.deviceModel;
    }

    public static string OS()
    {
        return "Android";
    }

    public static string Platform()
    {
        float num = ((float) Screen.width)/Screen.dpi;
        float num2 = ((float) Screen.height)/Screen.dpi;
        // A 1080 x 1920 screen at 440 dpi gives about 2.45 and 4.36 inches, a diagonal near 5.0,
        // so Phone. A diagonal of exactly 6.5 gives an empty string.
        float num3 = Mathf.Sqrt(Mathf.Pow(num, 2f) + Mathf.Pow(num2, 2));
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            return "PC";
        }
        else
        {
            if (num3 < 6.5f)
            {
                return "Phone";
            }
            if (num3 > 6.5f)
            {
                return "Tablet";
            }
            return string.Empty;
        }
    }
}
