/*
 * Holds two float coefficients with defaults and parses them from a JSON response body.
 */
using System;
using LitJson;

[Serializable]
public class GoldPackSettingsKoeficientsHolder
{
    public float k = 0.01f;
    public float c = 0.7f;

    public static GoldPackSettingsKoeficientsHolder Parse(string responceBody)
    {
        var holer = new GoldPackSettingsKoeficientsHolder();
        try
        {
            var json = JsonMapper.ToObject(responceBody);
            // A null entry keeps the default. An exception is logged, and the holder comes back
            // with the fields set before it and the rest at defaults.
            holer.k = json["coefK"] != null ? (float)json["coefK"] : holer.k;
            holer.c = json["coefC"] != null ? (float)json["coefC"] : holer.c;
        }
        catch (Exception ex)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
        }

        return holer;
    }
}
