/*
 * Parses fixed-format UTC timestamp strings and turns time spans into short countdown text, with
 * the two largest non-zero units or colon-separated fields.
 */
using System;
using System.Globalization;

public sealed class TimeUtils
{
	public const string JavaScriptISOTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

	public static DateTime ParseJavaScriptISODateTimeString(string javaScriptISODateTimeString)
	{
		// The text must match exactly, with three fractional digits; the quoted Z is matched as a
		// plain character, so no UTC conversion takes place, and any mismatch throws
		// FormatException.
		return DateTime.ParseExact(javaScriptISODateTimeString, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
	}

	public static string BuildTimeString(DateTime utcNow, DateTime utcComparison, string dayLabel, string hourLabel, string minuteLabel, string secondLabel)
	{
		// The span is positive when utcComparison is later than utcNow.
		TimeSpan utcTimeSpan = utcComparison.Subtract(utcNow);
		return BuildTimeString(utcTimeSpan, dayLabel, hourLabel, minuteLabel, secondLabel);
	}

	public static string BuildTimeString(TimeSpan utcTimeSpan, string localisedDayLabel, string localisedHourLabel, string localisedMinuteLabel, string localisedSecondLabel)
	{
		// Zero and negative spans show as zero seconds. Units are truncated, not rounded, and only
		// the largest unit and the next one are shown; for example, 1 day 3 h 20 min with labels d
		// and h gives "1d 3h".
		string result = $"0{localisedSecondLabel}";
		if (utcTimeSpan > TimeSpan.Zero)
		{
			if (utcTimeSpan.Days > 0)
			{
				result = $"{utcTimeSpan.Days}{localisedDayLabel} {utcTimeSpan.Hours}{localisedHourLabel}";
			}
			else if (utcTimeSpan.Hours > 0)
			{
				result = $"{utcTimeSpan.Hours}{localisedHourLabel} {utcTimeSpan.Minutes}{localisedMinuteLabel}";
			}
			else if (utcTimeSpan.Minutes > 0)
			{
				result = $"{utcTimeSpan.Minutes}{localisedMinuteLabel} {utcTimeSpan.Seconds}{localisedSecondLabel}";
			}
			else
			{
				result = $"{utcTimeSpan.Seconds}{localisedSecondLabel}";
			}
		}
		return result;
	}

	public static string BuildShortTimeString(DateTime utcNow, DateTime utcComparison)
	{
		TimeSpan utcTimeSpan = utcComparison.Subtract(utcNow);
		return BuildShortTimeString(utcTimeSpan);
	}

	public static string BuildShortTimeString(TimeSpan utcTimeSpan)
	{
		// Fields are zero-padded to two digits, and the leading unit is the largest non-zero one.
		// For example, 90 s gives "01:30" and 5 s gives "05"; days above 99 use more digits, and
		// non-positive spans give "0".
		string result = "0";
		if (utcTimeSpan > TimeSpan.Zero)
		{
			if (utcTimeSpan.Days > 0)
			{
				result = $"{utcTimeSpan.Days:D2}:{utcTimeSpan.Hours:D2}:{utcTimeSpan.Minutes:D2}:{utcTimeSpan.Seconds:D2}";
			}
			else if (utcTimeSpan.Hours > 0)
			{
				result = $"{utcTimeSpan.Hours:D2}:{utcTimeSpan.Minutes:D2}:{utcTimeSpan.Seconds:D2}";
			}
			else if (utcTimeSpan.Minutes > 0)
			{
				result = $"{utcTimeSpan.Minutes:D2}:{utcTimeSpan.Seconds:D2}";
			}
			else
			{
				result = $"{utcTimeSpan.Seconds:D2}";
			}
		}
		return result;
	}
}
