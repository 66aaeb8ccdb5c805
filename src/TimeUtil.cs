using System;

public static class TimeUtil
{
	/// <summary>
	/// Local time; dates read from the server are converted to local time before they are compared
	/// with it.
	/// </summary>
	public static DateTime Now
	{
		get { return DateTime.Now; }
	}

	/// <summary>
	/// Decodes a time sent as a UTC file time, the form TimeUtil.Now.ToFileTimeUtc() gives.
	/// </summary>
	public static DateTime LongToTime(long time)
	{
		return DateTime.FromFileTimeUtc(time).ToLocalTime();
	}

	/// <summary>
	/// Diamonds asked to skip the time left: one diamond for each started period of this many
	/// seconds, by what is sped up.
	/// </summary>
	private static int SecondsPerDiamond(TimeToCashCoefs coef)
	{
		switch (coef)
		{
			case TimeToCashCoefs.PetHealth:
				return 120;
			case TimeToCashCoefs.Gym:
			case TimeToCashCoefs.Questing:
				return 600;
			default:
				return 300;
		}
	}

	public static Cash TimeToCash(double seconds, TimeToCashCoefs coef)
	{
		if (seconds <= 0)
			return new Cash();
		return new Cash(0, (int)Math.Ceiling(seconds / SecondsPerDiamond(coef)), 0);
	}

	/// <summary>
	/// Every unit from the largest nonzero one down to seconds, e.g. "1d 2h 0m 5s"; a span that has
	/// passed reads as "0s".
	/// </summary>
	public static string StringTimeFromTimeSpan(TimeSpan time)
	{
		return Format(time, 4);
	}

	/// <summary>
	/// The two largest units from the largest nonzero one, e.g. "1d 2h", "5m 30s" or "20s".
	/// </summary>
	public static string StringTimeFromTimeSpanShort(TimeSpan time)
	{
		return Format(time, 2);
	}

	public static string StringTimeFromSeconds(int seconds)
	{
		return StringTimeFromTimeSpan(TimeSpan.FromSeconds(seconds));
	}

	public static string StringTimeFromSecondsShort(int seconds)
	{
		return StringTimeFromTimeSpanShort(TimeSpan.FromSeconds(seconds));
	}

	private static string Format(TimeSpan time, int units)
	{
		if (time < TimeSpan.Zero)
			time = TimeSpan.Zero;
		int[] values = { time.Days, time.Hours, time.Minutes, time.Seconds };
		StringKey[] keys = { StringKey.TIME_SHORT_DAY, StringKey.TIME_SHORT_HOUR, StringKey.TIME_SHORT_MINUTE, StringKey.TIME_SHORT_SECOND };
		int first = 0;
		while (first < 3 && values[first] == 0)
			first++;
		string result = string.Empty;
		for (int i = first; i < values.Length && i < first + units; i++)
		{
			if (result.Length > 0)
				result += " ";
			result += values[i] + LocalizationProvider.GetString(keys[i]);
		}
		return result;
	}
}
