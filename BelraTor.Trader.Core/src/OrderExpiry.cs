/*
 * Converts order expiry times between local wall-clock entries and Unix microseconds, and checks
 * them against the kind of expiration. Day orders end at the next 17:00 in New York. If the system
 * has no New York zone, a built-in zone of UTC-5 is used instead. That zone moves forward an hour
 * at 02:00 on the second Sunday of March and back on the first Sunday of November. Only
 * good-till-date orders carry an expiry time, which must lie in the future and within MaxAheadUs.
 */
using BelraTor.Contracts.Client.V1;
namespace BelraTor.Trader.Core;

public static class OrderExpiry {
	/// <summary>
	/// 3653 days written in microseconds, which is just over ten years.
	/// </summary>
	public const long MaxAheadUs = 3653L * 24 * 60 * 60 * 1_000_000;
	private static readonly Lazy<TimeZoneInfo> NewYorkZone = new(() => {
		// The IANA id is tried before the Windows id, and a failed lookup falls through to the
		// next one.
		foreach (var id in new[] { "America/New_York", "Eastern Standard Time" })
			try { return TimeZoneInfo.FindSystemTimeZoneById(id); } catch (Exception error) when (error is TimeZoneNotFoundException or InvalidTimeZoneException) { }
		var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1), TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 2, DayOfWeek.Sunday), TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 11, 1, DayOfWeek.Sunday));
		return TimeZoneInfo.CreateCustomTimeZone("BelraTor New York", TimeSpan.FromHours(-5), "New York", "EST", "EDT", [rule]);
	});
	public static TimeZoneInfo NewYork => NewYorkZone.Value;
	/// <summary>The first 17:00 New York boundary after the placement, looking up to three days ahead; otherwise the placement itself.</summary>
	public static long DayEndUs(long placedUs) {
		// Times are kept in microseconds, so dividing by 1000 gives the milliseconds that
		// FromUnixTimeMilliseconds expects.
		var opened = DateTimeOffset.FromUnixTimeMilliseconds(placedUs / 1000);
		var ny = TimeZoneInfo.ConvertTime(opened, NewYork).Date;
		// Example: an order placed at 18:00 New York time is past that day's 17:00, so offset 1
		// returns 17:00 on the next day.
		for (var offset = 0; offset < 3; offset++) {
			var day = new DateTime(ny.Year, ny.Month, ny.Day, 17, 0, 0, DateTimeKind.Unspecified).AddDays(offset);
			// The Unspecified 17:00 is read as New York wall time, so the offset follows daylight
			// saving for that date.
			var candidate = new DateTimeOffset(day, NewYork.GetUtcOffset(day));
			if (candidate > opened) return candidate.ToUnixTimeMilliseconds() * 1000;
		}
		return placedUs;
	}
	public static long? FromLocal(DateTime? date, string? time, TimeZoneInfo zone) {
		if (date is not { } value) return null;
		// A dot counts as a colon, so "9.30" parses as 09:30, and an empty time means midnight.
		var clock = Fixed.AsciiNumber(time ?? string.Empty).Replace('.', ':');
		if (clock.Length == 0) clock = "00:00";
		if (!TimeSpan.TryParseExact(clock, ["h\\:mm", "hh\\:mm", "h\\:mm\\:ss", "hh\\:mm\\:ss"], System.Globalization.CultureInfo.InvariantCulture, out var part) || part >= TimeSpan.FromDays(1)) return null;
		var local = DateTime.SpecifyKind(value.Date + part, DateTimeKind.Unspecified);
		// A wall time that falls in the spring-forward gap is moved one hour later, so 02:30
		// becomes 03:30.
		if (zone.IsInvalidTime(local)) local = local.AddHours(1);
		return new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUnixTimeMilliseconds() * 1000;
	}
	public static ExpiryProblem Check(OrderExpiration kind, long expiresUs, long nowUs) => kind switch {
		OrderExpiration.Gtc or OrderExpiration.Day => ExpiryProblem.None,
		OrderExpiration.Gtd when expiresUs <= 0 => ExpiryProblem.NoTime,
		OrderExpiration.Gtd when expiresUs <= nowUs => ExpiryProblem.Past,
		OrderExpiration.Gtd when expiresUs - nowUs > MaxAheadUs => ExpiryProblem.TooFar,
		OrderExpiration.Gtd => ExpiryProblem.None,
		_ => ExpiryProblem.NoTime
	};
	/// <summary>
	/// Only good-till-date orders send their time; every other kind sends zero.
	/// </summary>
	public static long Sent(OrderExpiration kind, long expiresUs) => kind == OrderExpiration.Gtd ? expiresUs : 0;
	/// <summary>Shows a time in the given zone.</summary>
	public static string Local(long us, TimeZoneInfo zone)
		=> TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(us / 1000), zone).ToString("yyyy.MM.dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
}
