// Stand-in for Android.Telephony (Mono.Android): the country is ANDROID_COUNTRY (default "it");
// FormatNumberToE164 keeps "+digits" and gives a local number the country's calling code.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager() { }

        internal static string CountryIso
        {
            get
            {
                string country = System.Environment.GetEnvironmentVariable("ANDROID_COUNTRY");
                return string.IsNullOrWhiteSpace(country) ? "it" : country.Trim().ToLowerInvariant();
            }
        }

        public string NetworkCountryIso { get { return CountryIso; } }

        public string SimCountryIso { get { return CountryIso; } }
    }

    public static class PhoneNumberUtils
    {
        private static readonly Dictionary<string, string> CallingCodes = new Dictionary<string, string>
        {
            { "AT", "43" }, { "AU", "61" }, { "BE", "32" }, { "BR", "55" }, { "CA", "1" }, { "CH", "41" },
            { "DE", "49" }, { "ES", "34" }, { "FR", "33" }, { "GB", "44" }, { "GR", "30" }, { "IE", "353" },
            { "IN", "91" }, { "IT", "39" }, { "NL", "31" }, { "PL", "48" }, { "PT", "351" }, { "SE", "46" },
            { "SM", "378" }, { "US", "1" }, { "VA", "39" }
        };

        /// <summary>"+" and the digits; a number without "+" or "00" gets the country's code (its
        /// trunk 0 dropped, except for Italy). Null when there are fewer than 5 or more than 15 digits,
        /// or the country is unknown.</summary>
        public static string FormatNumberToE164(string phoneNumber, string defaultCountryIso)
        {
            if (phoneNumber == null)
            {
                return null;
            }
            string trimmed = phoneNumber.Trim();
            string digits = new string(trimmed.Where(char.IsDigit).ToArray());
            string number;
            if (trimmed.StartsWith("+"))
            {
                number = digits;
            }
            else if (digits.StartsWith("00"))
            {
                number = digits.Substring(2);
            }
            else
            {
                string code;
                string country = (defaultCountryIso ?? string.Empty).ToUpperInvariant();
                if (!CallingCodes.TryGetValue(country, out code))
                {
                    return null;
                }
                if (code != "39" && code != "378" && digits.StartsWith("0"))
                {
                    digits = digits.Substring(1);
                }
                number = code + digits;
            }
            return number.Length < 5 || number.Length > 15 ? null : "+" + number;
        }
    }
}
