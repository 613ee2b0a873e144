using System.Text;
using System.Globalization;

// helper class to handle common string operations such as number formatting.
public class EMStringHelper {
	/// <summary>
	/// Returns a string representation of the initialized num argument with a format that observes the current
	/// Culture's thousands separator.
	/// </summary>
	/// <returns>
	/// A <see cref="System.String"/> representing the num parameter with the current Culture separator and no
	/// decimal places. For example, 1 is 1, 999 is 999, 1000 is 1,000, and 100000 is 100,000.
	/// Depending on the current Culture, numbers display differently; e.g. 100000 may display 100.000.
	/// </returns>
	/// <param name='num'>
	/// The number to represent as a string.
	/// </param>
	public static string StringWithThousandSeparatorsFromNumber(int num)
	{
		return num.ToString("N0", CultureInfo.CurrentCulture);
	}
	
	public static string StringWithThousandSeparatorsFromNumberWithPadding(int num, int numDigits)
	{
		string representation = StringWithThousandSeparatorsFromNumber(num);
		// Padding counts the separators as characters: 1234 with 6 digits becomes "01,234", not
		// "001,234".
		return representation.PadLeft(numDigits, '0');
	}

	public static bool IsEmailValid(string email) {
		// Also rejects strings with spaces or non-ASCII letters before the structure checks below.
		if (StringContainsInvalidEmailCharacters(email)) {
			return false;
		}
		int indexOfAtSign = email.IndexOf("@");
		if (indexOfAtSign == -1) {
			return false;
		}
		int indexOfLastDot = email.LastIndexOf(".");
		if ((indexOfLastDot == -1) || (indexOfLastDot <= indexOfAtSign)) {
			return false;
		}
		// A trailing dot leaves no domain suffix, so "a@b." is rejected.
		if (indexOfLastDot == (email.Length - 1)) {
			return false;
		}
		return true;
	}
	
	public static bool StringContainsInvalidEmailCharacters(string email) {
		string accepted = ".@()[]+!#$\u2006_-~'";
		for (int i = 0; i < email.Length; i++) {
			char character = email[i];
			bool valid = ((character >= 'a') && (character <= 'z')) || ((character >= 'A') && (character <= 'Z'))
				|| ((character >= '0') && (character <= '9')) || (accepted.IndexOf(character) != -1);
			if (!valid) {
				return true;
			}
		}
	    if ((email.Length > 0) && (char.IsWhiteSpace(email[0]))) {
	        return true;
	    }
		return false;
	}
	
	// does basic clean up of email as user types.
	// remove stray space characters, trim leading and trailing whitespace, and convert to lower case.
	public static string ScrubEmail(string email) {
		email = email.Replace("\u2006", string.Empty);           // whitespace characters encountered
		email = email.Trim();
		email = email.ToLower();
		return email;
	}
	
	public static string LocalizeWithFormat(string key, params object[] args) {
		string rawString = Localization.Get(key);
		StringBuilder builder = new StringBuilder();
		// The localized string must hold {0}, {1} placeholders for args; a missing index makes
		// AppendFormat throw.
		builder.AppendFormat(rawString, args);
		return builder.ToString();
	}
}
