/*
 * Static helpers used by the CFDI code: masks that turn a date or a decimal into text, digit
 * checks and integer parsing, decimal truncation, and quoting of SQL values. The methods keep no
 * state. editn reads its mask numbers with toi, char_to_num relies on es_num, and the one-argument
 * editf calls the two-argument one with the current time.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace lib_q
{
	public static class CfdiCommonUtil
	{
		//=================================================================
		public static string byte_str(byte[] buf, int ini, int len) { // un char por byte (Latin-1)
			// Latin-1 maps each byte to the char with the same code, so the result has exactly len
			// chars.
			return Encoding.Latin1.GetString(buf, ini, len);
		} // byte_str
		//=================================================================
		public static string editf(string mask) { // fecha y hora de ahora
			return editf(DateTime.Now, mask);
		} // editf
		//=================================================================
		public static string editf(DateTime f, string mask) { // aaaa mm dd hh:mm:ss, lo demas tal cual
			StringBuilder sb = new StringBuilder();
			int i = 0;
			while (i < mask.Length) {
				string resto = mask.Substring(i);
				if (resto.StartsWith("aaaa")) {
					sb.Append(f.Year.ToString("D4"));
					i += 4;
					continue;
				}
				int val = -1;
				// mm means minutes only when "hh:" comes right before it. So "hh:mm" gives minutes
				// and "aaaa/mm" gives the month.
				if (resto.StartsWith("mm")) val = (i >= 3 && mask.Substring(i - 3, 3) == "hh:") ? f.Minute : f.Month;
				else if (resto.StartsWith("dd")) val = f.Day;
				else if (resto.StartsWith("hh")) val = f.Hour;
				else if (resto.StartsWith("ss")) val = f.Second;
				if (val >= 0) {
					sb.Append(val.ToString("D2"));
					i += 2;
				} else {
					sb.Append(mask[i]);
					i++;
				}
			} // while
			return sb.ToString();
		} // editf
		//=================================================================
		public static int char_to_num(string s) { // -1 si algun char no es digito
			// Empty text skips the check and gives 0. Digits accumulate left to right, e.g. "042"
			// goes 0, 4, 42.
			if (s != "" && !es_num(s)) return -1;
			int ret = 0;
			foreach (char c in s) ret = ret * 10 + (c - '0');
			return ret;
		} // char_to_num
		//=================================================================
		public static int toi(string s) {
			int ret;
			// Any text that isn't an integer, empty included, gives 0.
			if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret)) return 0;
			return ret;
		} // toi
		//=================================================================
		public static bool es_num(string s) {
			if (s == "") return false;
			foreach (char c in s) {
				if (c < '0' || c > '9') return false;
			}
			return true;
		} // es_num
		//=================================================================
		public static decimal trunc(decimal v, int dec) { // corta sin redondear
			// ToZero drops the extra digits, e.g. 2.789 with 2 gives 2.78 and -2.789 gives -2.78.
			return Math.Round(v, dec, MidpointRounding.ToZero);
		} // trunc
		//=================================================================
		public static string sql_encode(string s) { // escapa \ y ' para MariaDB
			// Backslashes are doubled first so the ones added before quotes aren't doubled again.
			return s.Replace("\\", "\\\\").Replace("'", "\\'");
		} // sql_encode
		//=================================================================
		public static string sql(string s) {
			return "'" + s + "'";
		} // sql
		//=================================================================
		public static string sql(int n) {
			return n.ToString(CultureInfo.InvariantCulture);
		} // sql
		//=================================================================
		public static string editn(decimal v, string mask) { // z(n) enteros sin ceros a la izq, 9(n) decimales
			// Group 1 is the integer width and group 3 the decimal count. Without a decimal part
			// group 3 is empty and becomes 0.
			Match m = Regex.Match(mask, @"z\((\d+)\)(\.9\((\d+)\))?");
			int ent = toi(m.Groups[1].Value);
			int dec = toi(m.Groups[3].Value);
			// Rounds the absolute value half away from zero. For example, -3.456 with z(5).9(2)
			// gives 3.46, then "-3.46" padded to 8 chars.
			decimal r = Math.Round(Math.Abs(v), dec, MidpointRounding.AwayFromZero);
			string s = r.ToString("F" + dec, CultureInfo.InvariantCulture);
			// The sign is added only when the rounded value isn't zero, so -0.001 with two
			// decimals prints 0.00.
			if (v < 0 && r != 0) s = "-" + s;
			return s.PadLeft(ent + (dec > 0 ? dec + 1 : 0));
		} // editn
		//=================================================================
		public static int indice3(StringBuilder sb, char c) {
			for (int i = 0; i < sb.Length; i++) {
				if (sb[i] == c) return i;
			}
			return -1;
		} // indice3
		//=================================================================
	} // CfdiCommonUtil
} // lib_q
