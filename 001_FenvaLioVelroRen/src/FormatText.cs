// FormatText: text formatting helpers for the operator client's views.
using System;

namespace FenvaLio.VelroRen
{
	public static class FormatText
	{
		/// <summary>
		/// A duration in seconds. Short form (list columns): "m:ss", or "h:mm:ss" from one hour on.
		/// Long form (visitor panel): e.g. "1 hr 5 min 3 sec", leaving out leading zero parts.
		/// Negative values count as 0.
		/// </summary>
		public static string FormatTimeSpan(int nSeconds, bool bLongForm)
		{
			TimeSpan ts = TimeSpan.FromSeconds(Math.Max(0, nSeconds));
			int nHours = (int) ts.TotalHours;
			if (!bLongForm)
				return (nHours > 0) ? string.Format("{0}:{1:00}:{2:00}", nHours, ts.Minutes, ts.Seconds)
					: string.Format("{0}:{1:00}", ts.Minutes, ts.Seconds);
			if (nHours > 0)
				return string.Format("{0} hr {1} min {2} sec", nHours, ts.Minutes, ts.Seconds);
			if (ts.Minutes > 0)
				return string.Format("{0} min {1} sec", ts.Minutes, ts.Seconds);
			return string.Format("{0} sec", ts.Seconds);
		}
	}
}
