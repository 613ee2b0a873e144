/// <summary>
/// Converts between seconds and days, hours or minutes, and formats a second count as localized
/// text with the largest non-zero unit, through EMStringHelper.LocalizeWithFormat. A restriction
/// drops the smaller units and rounds up to the smallest unit still shown.
/// </summary>
public class EMTimeHelper {
	public enum TimeDisplayFormatRestriction {
		None,
		NoSeconds,
		NoMinutes,
		NoHours
	}

	public static float DaysToSeconds(float days) {
		return days * 24 * 60 * 60;
	}
	
	public static float HoursToSeconds(float hours) {
		return hours * 60 * 60;
	}
	
	public static float MinutesToSeconds(float minutes) {
		return minutes * 60;
	}

	public static float SecondsToDays(float seconds) {
		seconds /= 60;          // to minutes
		seconds /= 60;          // to hours
		seconds /= 24;          // to days
		return seconds;
	}

	public static string FormatSecondsUsingTwoComponents(uint seconds) {
		return FormatSecondsUsingTwoComponentsWithRestriction(seconds, TimeDisplayFormatRestriction.None);
	}

	public static string FormatSecondsUsingTwoComponentsWithRestriction(uint seconds, TimeDisplayFormatRestriction restriction) {
		// Splits by successive division: 93784 seconds gives 4 seconds, then 1563 leaves 3
		// minutes, then 26 leaves 2 hours, and 1 day remains.
		uint secsComponent = seconds % 60;
		seconds /= 60;

		uint minutesComponent = seconds % 60;
		seconds /= 60;

		uint hoursComponent = seconds % 24;
		seconds /= 24;

		uint daysComponent = seconds;

		if (restriction == TimeDisplayFormatRestriction.NoSeconds) {
			// Days are shown with hours here, as with no restriction.
			if (daysComponent > 0) {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_DAYS]", daysComponent, hoursComponent);
			} else if (hoursComponent > 0) {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_HOURS]", hoursComponent, minutesComponent);
			} else if (minutesComponent > 0) {
				// A partial minute rounds up, so 125 seconds shows 3 minutes.
				int adjustment = (secsComponent == 0) ? 0 : 1;
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_MINUTES_ONLY]", minutesComponent + adjustment);
			} else {
				// Anything under a minute, zero included, shows 1 minute.
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_MINUTES_ONLY]", 1);
			}
		} else if (restriction == TimeDisplayFormatRestriction.NoMinutes) {
			if (daysComponent > 0) {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_DAYS]", daysComponent, hoursComponent);
			} else if (hoursComponent > 0) {
				// Only leftover minutes round the hour up; 3601 seconds still shows 1 hour.
				int adjustment = (minutesComponent == 0) ? 0 : 1;
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_HOURS_ONLY]", hoursComponent + adjustment);
			} else {
				// Under an hour shows 1 hour.
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_HOURS_ONLY]", 1);
			}
		} else if (restriction == TimeDisplayFormatRestriction.NoHours) {
			if (daysComponent > 0) {
				// Only leftover hours round the day up.
				int adjustment = (hoursComponent == 0) ? 0 : 1;
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_DAYS_ONLY]", daysComponent + adjustment);
			} else {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_DAYS_ONLY]", 1);
			}
		} else {                // no restriction, so include all units
			// Shows the largest non-zero unit with the next one below, so 93784 seconds shows 1
			// day and 2 hours and drops the minutes.
			if (daysComponent > 0) {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_DAYS]", daysComponent, hoursComponent);
			} else if (hoursComponent > 0) {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_HOURS]", hoursComponent, minutesComponent);
			} else if (minutesComponent > 0) {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_MINUTES]", minutesComponent, secsComponent);
			} else {
				return EMStringHelper.LocalizeWithFormat("[TIME_FORMATTER_SECONDS]", secsComponent);
			}
		}
	}
}
