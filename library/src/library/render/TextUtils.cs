using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using System.Globalization;

namespace library.render {
	/// <summary>
	/// A class for helping make text display purposes easier
	/// Note that it supports formatting numbers for international users.
	/// Including the use of "thousand" seperators.
	/// </summary>

	public class TextUtils {

		private static Dictionary<string, int> finnish;
		private static Dictionary<string, int> norwegian;
		private static Dictionary<string, int> german;
		private static Dictionary<string, int> spanish;
		private static Dictionary<string, int> russian;

		public TextUtils() {
		}

		private static string thousandSeperator = ",";
		private static string decimalSeperator = ".";

		//the default thousands input for most currency languages is ","
		//so it is assumed that is the code path
		//the following codes implement the only exceptional cases.

		public static void updateLocale(string locale)
		{
			// Only the first two letters are used, so the locale must be at least two characters
			// long.
			string languageCode = locale.Substring(0, 2);
			switch (languageCode) {
			case "fr":
				thousandSeperator = " ";
				decimalSeperator = ",";
				break;
			case "es":
				thousandSeperator = ".";
				decimalSeperator = ",";
				break;
			case "de":
				thousandSeperator = " ";
				decimalSeperator = ",";
				break;
			case "it":
				thousandSeperator = ".";
				decimalSeperator = ",";
				break;
			default:
				thousandSeperator = ",";
				decimalSeperator = ".";
				break;
			}
		}

		/**
		 * Turn a number of seconds into a properly formatted countdown text.
		 * Minute and second digits will always display 2 digits and be padded with a zero if needed.
		 */
		
		public static string secondsToCountdownTime(int sec, bool useHours = true) {
			if(sec < 0) {
				if (!useHours) {
					return "00:00";
				} else {
					return "00:00:00";
				}
			}
			// Integer division already floors, so the float conversions here do not change the
			// results.
			int minutes = (int)Mathf.Floor((float)(sec / 60));
			int seconds = (int)Mathf.Round((float)(sec % 60));

			int hours = 0;
			if(minutes > 59) {
				hours = (int)Mathf.Floor((float)(minutes / 60));
				minutes = (int)Mathf.Round((float)(minutes % 60));
			}
			// The result is hours:minutes:seconds, for example 3725 seconds gives 01:02:05.
			string hoursStr = padNumber(hours, 2, "0");
			string minutesStr = padNumber(minutes, 2, "0");
			string secondsStr = padNumber(seconds, 2, "0");

			if (!useHours) {
				// Without hours any hours are dropped, so 3725 seconds gives 02:05.
				return minutesStr + ':' + secondsStr;
			} else {
				return hoursStr + ':' + minutesStr + ':' + secondsStr;
			}
		}

		/**
		 * Turn a number of seconds into a properly formatted countdown text.
		 * Minute and second digits will not be padded if they're a single digit
		 */
		
		public static string shortSecondsToCountdownTime(int sec, bool extraShort = false) {
			if(sec < 0) {
				if (extraShort) {
					return "0:00";
				} else {
					return "00:00";
				}
			}
			int minutes = (int)Mathf.Floor((float)(sec / 60));
			int seconds = (int)Mathf.Round((float)(sec % 60));
			
			if(minutes > 59) {
				// Whole hours are dropped, so 3725 seconds gives 02:05, or 2:05 when extraShort.
				minutes = (int)Mathf.Round((float)(minutes % 60));
			}

			string minutesStr = "";

			if (extraShort) {
				minutesStr = string.Empty + minutes;
			} else {
				minutesStr = padNumber(minutes, 2, "0");
			}

			string secondsStr = padNumber(seconds, 2, "0");
			
			
			return minutesStr + ':' + secondsStr;
		}

		/**
		 * Turn a number of seconds into a properly formatted countdown text.
		 * Minute and second digits will always display 2 digits and be padded with a zero if needed.
		 * Milliseconds will always display 3 digits and be padded with 2 zeroes if needed.
		 */
		
		public static string millisecondsToCountdownTime(int ms) {
			if(ms < 0) return "00:00:000";
			
			int seconds = (int)Mathf.Floor((float)(ms / 1000));
			int milliseconds = (int)Mathf.Floor((float)(ms % 1000));
			
			int minutes = 0;
			if(seconds > 59) {
				minutes = (int)Mathf.Floor((float)(seconds / 60));
				seconds = (int)Mathf.Floor((float)(seconds % 60));
			}
			string minutesStr = padNumber(minutes, 2, "0");
			string secondsStr = padNumber(seconds, 2, "0");
			// Milliseconds pad to three digits, for example 61005 gives 01:01:005.
			string millisecondsStr = padNumber(milliseconds, 3, "0");
			
			return minutesStr + ':' + secondsStr + ':' + millisecondsStr;
		}
		
		/**
		 * Turn a number of seconds into a textual version of Xhours Xmin
		 */

		public static string secondsToNiceText(int sec, bool shortS = false) {
			string seconds = " seconds";
			string minutes = " minutes";
			string hours = " hours";
			string days = " days";
			string second = " second";
			string minute = " minute";
			string hour = " hour";
			string day = " day";
			// The long form separates units with the thousands separator and a space, for example
			// "1 minute, 5 seconds" under the default locale.
			string padding = thousandSeperator + " ";

			if (shortS) {
				seconds = "s";
				minutes = "m";
				hours = "h";
				days = "d";
				second = "s";
				minute = "m";
				hour = "h";
				day = "d";
				padding = " ";
			}

			if(sec < 60) {
				if (sec == 1) {
					return 1 + string.Empty + second;
				} else if (sec == 0) {
					return "under 1" + second;
				}else {
					return sec + seconds;
				}
			}
			
			int min = (int)Mathf.Floor((float)(sec / 60));
			if (min < 60) {
				// Remainders are shown only below 2 of the larger unit, for example 90 seconds
				// gives "1 minute, 30 seconds" but 150 gives "2 minutes".
				if (min < 2 && sec % 60 != 0) {
					return min + minute + padding + sec % 60 + (sec % 60 == 1 ? second : seconds);
				} else {
					return min + minutes;
				}
			}
			
			int hrs = (int)Mathf.Floor((float)(sec  / 3600));
			if (hrs < 24) {
				if (hrs < 2  && min % 60  != 0) {
					return hrs + hour + padding + min % 60 + (min % 60 == 1 ? minute : minutes);
				} else {
					return hrs + hours;
				}
			}
			
			int dayCount =(int)Mathf.Floor((float) (sec / 86400)); 
			
			if (dayCount < 30) {
				if (dayCount < 2  && hrs % 24  != 0) {
					return dayCount + day + padding + hrs % 24 + (hrs % 24 == 1 ? hour : hours);
				} else {
					return dayCount + days;
				}
			}
			
			// Thirty days or more gives fixed text.
			return "A long time";
		}
		
		/**
		 * Format a number converting a 1000s to a 1,000 for instance.
		 * also limits the decimals to 2.
		 */
		public static string formatNumber(double num, int places = 2) {
			bool neg = num < 0;
			if(neg) {
				num = -num;
			}
			// The number is written with the invariant culture, so the decimal point is always ".".
			string str = num.ToString(CultureInfo.InvariantCulture);
			int decMarker = str.LastIndexOf(".");
			if(decMarker == -1) {
				str += ".";
				for(int i = places; i > 0; i--) {//fills in 2 characters 
					str += "0";
				}
			}
			else if(str.Length > decMarker + places + 1) {
				// Extra digits are cut off, not rounded, for example 1.239 with 2 places gives
				// 1.23.
				str = str.Substring(0,decMarker + places + 1);// make sure strings the same length
			}
			else {
				while(str.Length - decMarker < places + 1)
					str += '0';
			}
			if(places == 0) {// Places = 0, we don't need Decimal place, trim it.
				// With no places the string ends at the point, so this drops it.
				str = str.Substring(0,str.Length-1);
			}
			if(neg) {
				str = "-" + str;
			}
			return str;
		}
		
		public static string padNumber(int number, int padLen, string pad = "0") {
			bool neg = number < 0;
			StringBuilder sb = new StringBuilder();
			if(neg) {
				number = -number;
				// The minus sign counts toward the padded length, for example -5 padded to 3 gives
				// -05.
				padLen--;
				sb.Append('-');
			}
			string str = number.ToString();
			padLen -= str.Length;
			
			while(padLen > 0)
			{
				sb.Append(pad);
				padLen--;
			}
			
			sb.Append(str);
			return sb.ToString();
		}
		
		/**
		 * Format an int converting a 1000s to a 1,000 for instance.
		 * maximum decimal places are 2.
		 */
		public static string formatInt(int num) {
			StringBuilder digits = new StringBuilder();
			StringBuilder word = new StringBuilder();
			bool neg = num < 0;
			if(neg) {
				// int.MinValue stays negative when negated.
				num = -num;
			}
			digits.Append(num);
			for(int i=0; i<digits.Length; i++) {
				string letter = digits.ToString().Substring(i,1);
				int tempLen = digits.Length - i;
				// A separator goes before each digit whose remaining count is a multiple of three,
				// except the first, for example 1234567 gives 1,234,567.
				if(tempLen % 3 == 0 && tempLen != digits.Length) {
					word.Append(thousandSeperator);
				}
				word.Append(letter);
			}
			if(neg) {
				word.Insert(0,"-");
			}
			return word.ToString();
		}
		
		/**
		 * Turn an Int into an hour string
		 */
		public static string hourToString(int hour) {
			string str = string.Empty;
			// 0 gives 12am and 12 gives 12pm.
			if(hour >= 12) {
				str = (hour > 12 ? hour-12 : hour)+"pm";
			}
			else {
				str = (hour == 0 ? 12 : hour)+"am";
			}
			return str;
		}
		
		public static void getReferencedKeys(string val, List<string> container, int testOffset = 0)
		{
			return;
		}
		
		public static string urlEncode(string input) {
			return string.Empty;
		}

		public static string fullUrlEncode(string input) {
			return string.Empty;
		}
		
		public static string urlDecode(string encodedString) {
			return string.Empty;
		}
		
		public static double strToDate(string inp) {
			return 0.0;

		}

		public static string trim(string inp)
		{
			if (inp == null) {
				return null;
			}
			while (inp.Length > 0 && (inp.Substring(0, 1) == " " || inp.Substring(0, 1) == "\t")) {
				inp = inp.Substring(1);
			}
			while (inp.Length > 0 && (inp.Substring(inp.Length - 1, 1) == " " || inp.Substring(inp.Length - 1, 1) == "\t")) {
				inp = inp.Substring(0, inp.Length - 1);
			}
			return inp;
		}
		
		public static string createRank(int num) {
			return "#" + num;
		}
		
		public static string getFbIdFromUrl(string graphUrl) {
			graphUrl = graphUrl.Replace("https://","http://");
			// The URL must begin with the graph.facebook.com host and hold a slash after the id,
			// or Substring and IndexOf throw.
			graphUrl = graphUrl.Substring("http://graph.facebook.com/".Length);
			graphUrl = graphUrl.Substring(0,graphUrl.IndexOf("/"));
			return graphUrl;
		}
		
		/**
		 * Convert Byte[] to HEX string
		 */
		public static string byteArrayToHexString(byte[] contents) {
			if(contents == null) {
				return null;
			}
			string display = BitConverter.ToString(contents);
			display = display.Replace("-",string.Empty);
			return display;
		}
		
		/**
		 * Convert HEX string to byte[]
		 */
		public static byte[] hexStringToByteArray(string hex)
		{
			int numberChars = hex.Length;
			// An odd length leaves the last character to a two-character Substring that runs past
			// the end and throws.
			byte[] bytes = new byte[numberChars / 2];
			for (int i = 0; i < numberChars; i += 2)
				bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			return bytes;
		}

		/*
		 * Get the player's current set locale currency symbol via iso 4217 code
		 */
		public static string getCurrencySymbol(string code) {
		
			switch(code){
				
			//$
  			case "ARS" : case "AUD" : case "BSD" : case "BBD" : case "BMD" : case "CAD" : case "KYD" : case "CLP" : case "COP" : case "XCD" : case "SVC" : case "FJD" : case "GYD" : case "HKD" : case "LRD" : case "MXN" : case "NAD" : case "NZD" : case "SGD" : case "SBD" : case "SOS" : case "SRD" : case "TVD" : case "USD":
				return "$";
				
			//£
			case "EGP" : case "FKP" : case "GIP" : case "GGP" : case "IMP" : case "JEP" : case "LBP" : case "SHP" : case "SYP" : case "TRL" : case "GBP":
				return "£";
				
			//€
			case "EUR" : 
				return "€";
				
			//¥ 
			case "CNY":
				return "¥";
			case "JPY":
				return "¥";
			}

			// Codes not listed fall back to the dollar sign.
			return "$";
		}

		/*
		 * Get the player's current set locale currency code via iso 4217 code
		 */
		public static string getCurrencyCodeWithLocale(string localeCode) {
			string code = string.Empty;

			switch(localeCode)
			{
			case "en_GB":
				code = "GBP";
				break;

			case "es_ES":
			case "es-ES_tradnl":
			case "gl-ES":
			case "ca-ES":
			case "de-AT":
			case "fr-BE":
			case "nl-BE":
			case "et-EE":
			case "sv-FI":
			case "se-FI":
			case "sms-FI":
			case "smn-FI":
			case "fr-FR":
			case "br-FR":
			case "oc-FR":
			case "co-FR":
			case "gsw-FR":
			case "de-DE":
			case "hsb-DE":
			case "dsb-DE":
			case "el-GR":
			case "ga-IE":
			case "en-IE":
			case "it-IT":
			case "lv-LV":
			case "lt-LT":
			case "lb-LU":
			case "de-LU":
			case "fr-LU":
			case "mt-MT":
			case "fy-NL":
			case "nl-NL":
			case "pt-PT":
			case "sl-SI":
			case "sk-SK":
				code = "EUR";
				break;

			case "en_US":
			// Any locale not listed, including en_US, maps to USD.
			default:
				code = "USD";
				break;
			}

			return code;
		}

		//grabs locale and only grabs the string before the dash
		public static string getLanguage()
		{
			string input = getLocale(false, SystemLanguage.Unknown);
			string[] arr = input.Split(new Char [] {'-'});
			// The text before the first dash; Arabic gives an empty locale and so an empty
			// language.
			return arr[0];
		}

		//gets the default locale for a given language
		public static string getDefaultLocale(string language)
		{
			switch (language) 
			{
			case "en":
				return "en-US";
			default:
				// Other languages repeat the code upper-cased, for example fr gives fr-FR.
				return language + '-' + language.ToUpper();
			}
		}
		/*
		 * Get the player's current set locale
		 * Essentially it gets the system locale and passes out a platform/game friendly
		 * value
		 * Range: No change, or is overridden by the user
		 */

		//isOverrideLang - wether or not you want to use system lang or override it
		//overideLanguage - set the language return value
		public static string getLocale(bool isOverrideLang = false, SystemLanguage overideLanguge = SystemLanguage.Unknown)
		{
			SystemLanguage currentLang = Application.systemLanguage;

			if (isOverrideLang) {
				currentLang = overideLanguge;
			}
			
			switch(currentLang.ToString())
			{
			case "English": //en-US
				return "en-US";
			case "Arabic": //ar
				return string.Empty;
			case "Czech": //cs-CS
				return "cs-CS";
			case "Danish"://da-DA
				return "da-DA";
			case "Dutch": //nl-NL
				return "nl-NL";
			case "Finnish": //fi-FI
				return "fi-FI";
			case "French": //fr-FR
				return "fr-FR";
			case "German": //de-DE
				return "de-DE";
			case "Greek": //el-EL
				return "el-EL";
			case "Hebrew": //iw-IW
				return "iw-IW";
			case "Indonesian": //in-IN
				return "in-IN";
			case "Italian": //it-IT
				return "it-IT";
			case "Japanese": //ja-JA
				return "ja-JA";
			case "Korean": //ko-KO
				return "ko-KO";
			case "Norwegian": //no-NO
				return "no-NO";
			case "Polish": //pl-PL
				return "pl-PL";
			case "Portuguese": //pt-PT
				return "pt-PT";
			case "Romanian": //ro-RO
				return "ro-RO";
			case "Russian": //ru-RU
				return "ru-RU";
			case "SerboCroatian": //sr-SR
				return "sr-SR";
			case "Spanish": //es-ES
				return "es-ES";
			case "Swedish": //sv-SE
				return "sv-SE";
			case "Turkish": //tr-TR
				return "tr-TR";
			case "Ukrainian": //uk-UK
				return "uk-UK";
			case "Vietnamese": //vi-VI
				return "vi-VI";
			}
			
			return "en-US";
		}
		
	}
}
