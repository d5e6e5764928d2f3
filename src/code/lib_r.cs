/*
 * Static helpers for an electronic invoice (CFDI) system. They read and write files under date and
 * RFC folders, write daily text logs and SQL log rows, and queue e-mails with attachments into
 * database tables. They also parse and format dates, check SAT rounding tolerances, and escape
 * text for XML and for pipe-delimited chains. Validators cover RFC, CURP, UUID, CLABE and e-mail,
 * and further methods build, read and insert the TimbreFiscalDigital stamp. Failures are mostly
 * returned as text: an empty string means success, a leading '@' or '@@@' marks an error, and the
 * date parsers fall back to a fixed sentinel DateTime. The stamp path builds the node with
 * gen_timbre11 or gen_xml_timbre10, places it with add_timbre, and rebuilds the chain from a
 * stored node with get_timbre11 and gen_cadena_tim11.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using lib_ss;
using lib_00;
using lib_q;

namespace lib_r
{
	/// <summary>
	/// Holds only static members, so callers never create an instance; all public static fields,
	/// including gen_l, are shared by every caller.
	/// </summary>
	public class CfdiUtil
	{
		//=========================Constantes ============================
		public static string emisor_nom = "Empresa Ficticia S.A. de C.V.";
		/// <summary>
		/// The issuer fields are public and non-readonly, so any caller can change them for
		/// everyone.
		/// </summary>
		public static string emisor_rfc = "AAA010101AAA";
		public static string emisor_calle = "Av. Principal";
		public static string emisor_num_exterior = "100";
		public static string emisor_num_interior = "1";
		public static string emisor_colonia = "Centro";
		public static string emisor_localidad = "Cd. Juarez";
		public static string emisor_referencia = "Entre Calle Uno y Calle Dos";
		public static string emisor_municipio = "Cd. Juarez";
		public static string emisor_estado = "CHIH";
		public static string emisor_pais = "MEXICO";
		public static string emisor_cp = "00000";
		/// <summary>
		/// The declaration strings below are built from these URIs, so changing a URI also changes
		/// every hand-built XML fragment that embeds the declarations.
		/// </summary>
		public static string CfdiNamespaceUri = "http://www.sat.gob.mx/cfd/3";
		public static string XsiNamespaceUri = "http://www.w3.org/2001/XMLSchema-instance";
		public static string CfdiSchemaLocationUri = CfdiNamespaceUri + " http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv3.xsd";

		public static string CfdiNamespaceDeclaration = "xmlns:cfdi=\"" + CfdiNamespaceUri + "\"";
		/// <summary>
		/// Hand-built stamp strings embed this declaration so that the xsi prefix used by their
		/// schemaLocation attribute is declared inside the fragment itself. A fragment parsed on
		/// its own, as add_timbre_cfdi does through InnerXml, needs that.
		/// </summary>
		public static string XsiNamespaceDeclaration = "xmlns:xsi=\"" + XsiNamespaceUri + "\"";
		public static string SchemaLocationAttribute = "xsi:schemaLocation=\"" + CfdiSchemaLocationUri + "\"";


		//=================================================================
		public static string lee_arch(string arch) { //Lee un archivo de Texto y lo pone en memoria
			// Converts through CfdiCommonUtil.byte_str rather than a UTF-8 decoder, unlike
			// lee_arch_ut8. A missing or unreadable file gives "", not an exception.
			byte[] buf;
			buf = file_bytes(arch);
			if (buf == null) return "";
			string ret;
			ret = CfdiCommonUtil.byte_str(buf, 0, buf.Length);
			return ret;
		} // lee_arch
		//==================================================
		public static string lee_arch_ut8(string arch) { //Lee un archivo de Texto y lo pone en memoria
			// Decodes the whole file as UTF-8. A file that cannot be opened yields "", so an empty
			// file and a missing file look the same to the caller.
			byte[] buf;
			buf = file_bytes(arch);
			if (buf == null) return "";
			string ret;
			ret = Encoding.UTF8.GetString(buf);
			return ret;
		} // lee_arch_ut8
		//==================================================
		public static string ReadAllText(string arch) { //Lee un archivo de Texto y lo pone en memoria
			// Behaves the same as lee_arch_ut8: whole file decoded as UTF-8, "" when file_bytes
			// returns null.
			byte[] buf;
			buf = file_bytes(arch);
			if (buf == null) return "";
			string ret;
			ret = Encoding.UTF8.GetString(buf);
			return ret;
		} // ReadAllText
		//==================================================
		public static byte[] file_bytes(string archivo) { //lee el archivo y regresa en un buffer de memoria
			// Any exception while opening or reading becomes a null result, which the three
			// readers above turn into "".
			byte[] buf;
			try {
				// FileShare.Read lets other readers keep the file open at the same time while
				// still refusing writers.
				FileStream inStream = File.Open(archivo, FileMode.Open, FileAccess.Read, FileShare.Read);
				buf = new byte[inStream.Length];
				inStream.Read(buf, 0, (int)inStream.Length);
				inStream.Close();
			}
			catch (Exception) {
				return null;
			}
			return buf;
		} // file_bytes
		//====================================================
		public static string saveFile3(string dir, string fch, string rfc, string uuid, string buf) { //Guarda archivo en dir/fch/rfc/Uuid.xml
			// The fch argument is used as a relative folder piece, so a value with a separator
			// creates nested folders. The result path is dir/fch, then dir/fch/rfc when rfc is not
			// empty.
			string path = dir + @"/" + fch; //viene aaaa/mm en fch
			string fname = path;
			try {
				if (!Directory.Exists(path)) {
					Directory.CreateDirectory(path);
				}
				// An empty rfc skips the RFC subfolder, so the file lands directly under dir/fch.
				if (rfc != "") {
					path = path + @"/" + rfc;
					if (!Directory.Exists(path)) {
						Directory.CreateDirectory(path);
					}
				}

				// The file name is exactly the uuid argument; no extension is added here.
				fname = path + "/" + uuid;

				// An existing file is never overwritten through this method; the caller gets a
				// message starting with "@" instead. Because of this check, the delete step inside
				// saveFile5 does not come into play on this path.
				if (File.Exists(fname)) return "@Ya existe " + fname;

				byte[] bstr;
				bstr = Encoding.UTF8.GetBytes(buf);
				string err = saveFile5(fname, bstr);
				if (err != "") {
					return "@Error grabar archivo(" + fname + ")=" + err + "\n";
				}
				return "";
			}
			catch (Exception x) {
				return "@Error grabar archivo " + fname + "   " + x.ToString();
			}
		} // saveFile3
		//===============================================================
		public static string saveFile5(string fname, byte[] b) {
			// Returns "" on success or an error text. An existing file is deleted first, with any
			// delete error ignored, so that opening in Append mode starts from an empty file.
			try {
				if (File.Exists(fname)) {
					try {
						File.Delete(fname);
					}
					catch (Exception) { }
				}
				FileStream outStream = new FileStream(fname, FileMode.Append);
				outStream.Write(b, 0, b.Length);
				outStream.Close();
			}
			catch (Exception x) {
				return "savefile5 " + fname + "  Error=" + x.ToString();
			}
			return "";
		} // saveFile5
		//=======================================================
		public static string borra3(string dir, string rfc, string fech, string uuid) { //Borra archivo en dir/rfc/fech/uuid
			// Builds the path as dir/rfc[/fech]/uuid: RFC folder first, then the date folder. That
			// is the reverse of the dir/fch/rfc order saveFile3 writes. A file that does not exist
			// is not an error and returns "".
			string fname = dir + @"/" + rfc;
			if (fech != "") {
				fname = fname + @"/" + fech;
			}
			fname = fname + "/" + uuid;
			try {
				if (File.Exists(fname)) File.Delete(fname);
			}
			catch (Exception x) {
				return "Error borrar archivo " + fname + "   " + x.ToString();
			}
			return "";
		} // borra3
		//==============================================
		public static string delFile3(string dir, string rfc, string fech, string uuid, string buf) {
			// Deletes the same dir/rfc[/fech]/uuid path as borra3. It differs only in the error
			// text returned; the buf argument does not affect the result.
			string fname = dir + @"/" + rfc;
			if (fech != "") {
				fname = fname + @"/" + fech;
			}
			fname = fname + "/" + uuid;
			try {
				if (File.Exists(fname)) File.Delete(fname);
			}
			catch (Exception x) {
				return "Error=" + x.ToString();
			}
			return "";
		} // delFile3
		//=======================Logs==============================
		//=========================================================
		public static void WriteDailyLog(string tipo, string buf) {
			// Appends one line per call to AppConfig.disco/cfdi/<today>/log/<tipo>_<today>.txt. It
			// creates the day and log folders when missing, and each line is prefixed with the
			// current time.
			try {
				string hoy = lib_q.CfdiCommonUtil.editf("aaaa-mm-dd");
				string dir = lib_00.AppConfig.disco + @"/cfdi/" + hoy;
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}
				dir = dir + @"/log";
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}
				string fname = dir + @"/" + tipo + "_" + hoy + ".txt";
				string ahora = lib_q.CfdiCommonUtil.editf("hh:mm:ss") + "  " + buf + "\n";
				byte[] buffer = Encoding.UTF8.GetBytes(ahora);
				// FileShare.Write lets other writers append to the same daily file at the same
				// time.
				FileStream fileStream = new FileStream(fname, FileMode.Append, FileAccess.Write, FileShare.Write);
				fileStream.Write(buffer, 0, buffer.Length);
				fileStream.Close();
			} catch (System.Exception ex) {
				// Logging failures never propagate; they are only written to the console.
				System.Console.WriteLine("log3 Error=" + ex.ToString());
			}
		} // WriteDailyLog
		//===================================================
		public static string DateSqlFormat(string var) {
			// Returns SQL text that wraps the given column or expression in MySQL date_format; var
			// is inserted as is, so it must be an expression, not a quoted value.
			string ret = "date_format(" + var + ",'%Y-%m-%d')";
			return ret;
		}
		//==============================================
		public static string DateTimeSqlFormat(string var) {
			// Same as DateSqlFormat but keeps hours and minutes, giving year-month-day
			// hour:minute.
			string ret = "date_format(" + var + ",'%Y-%m-%d %H:%i')";
			return ret;
		}
		//============================================================
		public static string nom_hora() {
			// Produces an 18-digit stamp: year 4, month, day, hour, minute and second 2 each, then
			// milliseconds zero-padded to 4. A millisecond value of 7 becomes "0007".
			DateTime time1 = DateTime.Now;
			string s;
			s = String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D4}", time1.Year, time1.Month, time1.Day, time1.Hour, time1.Minute, time1.Second, time1.Millisecond);
			return s;
		} // nom_hora
		//============================================================
        public static string DateDifferenceParts(DateTime d1, DateTime d2, out int years, out int months, out int days)
        {
            // Splits the span from d2 up to the later date d1 into years, months and days,
            // counting both end days. Returns a message when d1 is earlier; identical values give
            // days = 1 and zero years and months.
            years = 0;
            months = 0;
            days = 0;

            if (d1 < d2)
                return "fecha1 es anterior a fecha2";
            else if (d1 == d2)
            {
                days = 1;
                return "";
            }

            TimeSpan diferencia = d1 - d2;
            // Within the same calendar month only days are reported. For example, day 3 to day 10
            // gives 7 + 1 = 8 days.
            if(d1.Year == d2.Year && d1.Month == d2.Month)
            {
                days = diferencia.Days + 1;
                return "";
            }

            // Whole calendar months between the two dates, ignoring the day of month. Later in one
            // year versus earlier in the previous year gives 12 * 1 + (month difference), which is
            // then split into years and the remaining months.
            months = 12 * (d1.Year - d2.Year) + (d1.Month - d2.Month);
            years = months / 12;
            if (years > 0) months = months - years * 12;
            if(months == 0 && years == 0)
            {
                days = diferencia.Days + 1;
                return "";
            }

            // Adds the candidate years and months to d2's date (its time part is dropped) and
            // counts the remaining days inclusively. If that lands after d1, one month is given
            // back and the step is retried. Example: day 20 to day 10 two months later first gives
            // -9 days, then with one month and a 30-day middle month gives 21 days.
            while (true)
            {
                DateTime newDate = new DateTime(d2.Year, d2.Month, d2.Day);
                if (years > 0) newDate = newDate.AddYears(years);
                if (months > 0) newDate = newDate.AddMonths(months);
                days = (d1 - newDate).Days + 1;
                // A non-negative day count means the candidate date is not after d1, so the
                // current years and months are final.
                if (days >= 0) break;
                months = months - 1;
                if (months < 0)
                {
                    years = years - 1;
                    months = 11;
                }
            }
            return "";
        } // DateDifferenceParts

		//==========================================================
		public static string comprime2(string in1) {
			// Collapses each run of spaces into a single space, so "a   b" becomes "a b". Other
			// whitespace such as tabs is left alone, and an empty input returns "".
			if (in1.Length <= 0) return "";
			int i, j;
			char c;
			StringBuilder sb = new StringBuilder(in1);
			for (i = 0; i < sb.Length; i++) {
				c = sb[i];
				if (c == ' ') {
					j = i + 1;
					// Removing at j shifts the next character into position j, so j stays put
					// while the run is consumed.
					while (j < sb.Length && sb[j] == ' ') {
						sb.Remove(j, 1);
					} // while
				} // if
			} // for
			return sb.ToString();
		} // comprime2 
		//===============================================================
		public static char conv_hex(char c) {
			// Maps a numeric value 0–15 held in a char to its lowercase hex digit, so (char)11
			// gives 'b'. Digit characters such as '5' are not converted this way, and any value
			// above 15 gives 'x'.
			char ret = ' ';
			if (c < 10) ret = (char)('0' + c);
			else {
				switch (c) {
					case (char)10:
						ret = 'a';
						break;
					case (char)11:
						ret = 'b';
						break;
					case (char)12:
						ret = 'c';
						break;
					case (char)13:
						ret = 'd';
						break;
					case (char)14:
						ret = 'e';
						break;
					case (char)15:
						ret = 'f';
						break;
					default:
						ret = 'x';
						break;
				} // switch
			} // else
			return ret;
		} // conv_hex

		//====================================================
		//Funciones para manejo de XML's
		//====================================================
		public static DateTime ParseDateOrDefault(string val) {
			// Accepts "yyyymmdd" (8 characters) or a 10-character form with any separator at
			// positions 4 and 7. Every other length, any non-numeric part, a year below 1900, a
			// month outside 1–12 or a day past the month's real length returns the sentinel date.
			int year, mon, day;
			DateTime fecha_error = new DateTime(1900, 1, 1);
			if (val.Length == 8) {
				try {
					year = int.Parse(val.Substring(0, 4));
					mon = int.Parse(val.Substring(4, 2));
					day = int.Parse(val.Substring(6, 2));
				}
				catch (Exception) {
					return fecha_error;
				}
			} else if (val.Length == 10) {
				try {
					year = int.Parse(val.Substring(0, 4));
					mon = int.Parse(val.Substring(5, 2));
					day = int.Parse(val.Substring(8, 2));
				}
				catch (Exception) {
					return fecha_error;
				}
			} else return fecha_error;

			if (year < 1900) return fecha_error;
			if (mon < 1 || mon > 12) return fecha_error;
			// DaysInMonth makes the day check exact for each month and leap year, so day 30 in
			// month 2 is rejected instead of reaching the DateTime constructor.
			if (day < 1 || day > DateTime.DaysInMonth(year, mon)) return fecha_error;
			fecha_error = new DateTime(year, mon, day);
			return fecha_error;
		} // ParseDateOrDefault
		//============================================================
		public static DateTime str_dt(string s) {
			// Expects a date and time split by 'T' with fixed positions: year at 0, month at 5,
			// day at 8, and hour, minute and second at 0, 3 and 6 of the time part. Inputs shorter
			// than 18 characters or without a 'T' return the sentinel.
			if (s != "") {
				if (s.Length >= 18) {
					int year, mon, day;
					int hour, min, sec;
					int pos_year = 0;
					int pos_mon = 5;
					int pos_day = 8;
					int pos_hour = 0;
					int pos_min = 3;
					int pos_sec = 6;
					string[] ss = s.Split('T');
					if (ss.Length >= 2) {
						// A one-digit leading part, detected by '/' or ':' in the second position,
						// gets a zero prefix so the fixed positions still line up.
						if (ss[0][1] == '/') ss[0] = "0" + ss[0];
						if (ss[1][1] == ':') ss[1] = "0" + ss[1];

						year = CfdiCommonUtil.char_to_num(ss[0].Substring(pos_year, 4));
						mon = CfdiCommonUtil.char_to_num(ss[0].Substring(pos_mon, 2));
						day = CfdiCommonUtil.char_to_num(ss[0].Substring(pos_day, 2));

						hour = CfdiCommonUtil.char_to_num(ss[1].Substring(pos_hour, 2));
						min = CfdiCommonUtil.char_to_num(ss[1].Substring(pos_min, 2));
						sec = CfdiCommonUtil.char_to_num(ss[1].Substring(pos_sec, 2));

						if (year >= 1900 && mon >= 1 && mon <= 12 && day >= 1 && day <= 31 &&
							hour >= 0 && hour <= 24 && min >= 0 && min <= 60 && sec >= 0 && sec <= 60) {
							return new DateTime(year, mon, day, hour, min, sec);
						}
					}
				}
			}
			return new DateTime(1900, 1, 1, 0, 0, 0);
		} // str_dt
		  //====================================================
		public static DateTime str_dt2(string s) {
			// Parses with DateTime.Parse, so the accepted formats follow the current culture;
			// empty or unparsable text gives the sentinel date.
			if (s != "") {
				try {
					DateTime ret = DateTime.Parse(s);
					return ret;
				}
				catch (Exception) { }
			}
			return new DateTime(1900, 1, 1, 0, 0, 0);
		} // str_dt2
		//============================================================
		public static string fecha_xml(DateTime f1) {
			// Reformats editf's "aaaa-mm-dd hh:mm:ss" output by replacing the character at index
			// 10 with 'T'. The result has the ISO shape yyyy-MM-ddTHH:mm:ss without fraction or
			// offset that the stamp attributes and chains use.
			string s = CfdiCommonUtil.editf(f1, "aaaa-mm-dd hh:mm:ss");
			s = s.Substring(0, 10) + "T" + s.Substring(11);
			return s;
		} // fecha_xml
		  //====================================================
		public static string fecha_gmt(DateTime f1) {
			// The "s" pattern gives the sortable local form and "zzz" appends the UTC offset as
			// +hh:mm or -hh:mm, with no space between them.
			string s7 = f1.ToString("s");
			string s8 = f1.ToString("zzz");
			s7 = s7 + s8;
			return s7;
		} // fecha_gmt
		  //====================================================
		public static DateTime str_gmt(string s) {
			// Same parsing as str_dt2; an offset in the text is applied by DateTime.Parse, and
			// failures give the sentinel date.
			if (s != "") {
				try {
					DateTime ret = DateTime.Parse(s);
					return ret;
				}
				catch (Exception) { }
			}
			return new DateTime(1900, 1, 1, 0, 0, 0);
		} // str_gmt
		  //============================Redondeos SAT======================
		public static decimal redondea_sat(decimal val, int decimales) {
			// Rounds to the given decimals but resolves exact midpoints downward, for example with
			// 2 decimals. For 2.355, Math.Round's to-even rule gives 2.36; the difference is
			// exactly 0.5/100, so one unit is taken back and the result is 2.35. For 2.345 the
			// rounding already went down to 2.34 and is returned as is. Zero is returned
			// unchanged.
			if (val == 0) return val;
			decimal val1 = Math.Round(val, decimales);
			decimal resta = val1 - val;
			if (resta < 0) return val1; // redondeo normal 
			decimal uno = 1;
			int i;
			// uno becomes 10^decimales, so 0.5m / uno is half of the last kept unit and 1m / uno
			// is one unit.
			for (i = 0; i < decimales; i++) uno *= 10;
			if (0.5m / uno == resta) { // me redondeo pero me pase
				val1 -= (1m / uno);
			}

			return val1;
		} // redondea_sat
		  //===========================================
		public static decimal redondea_up(decimal val, int decimales) {
			// Mirror of redondea_sat that resolves exact midpoints upward. For 2.345 with 2
			// decimals, Math.Round gives 2.34 and leaves 0.005 behind, which equals 0.5/100, so
			// one unit is added and the result is 2.35. Values that rounded up already, like
			// 2.355, are returned directly.
			if (val == 0) return val;
			decimal val1 = Math.Round(val, decimales);
			decimal resta = val - val1;
			if (resta <= 0) return val1; // redondeo normal 
			decimal uno = 1;
			int i;
			for (i = 0; i < decimales; i++) uno *= 10;
			if (0.5m / uno == resta) { // me redondeo pero me pase
				val1 += (1m / uno);
			}

			return val1;
		} // redondea_up
		  //================================Regimen de redondeos 201607========================
		public static decimal CalcDec(int decimales) {
			// Returns one unit of the given decimal place, 10^-decimales, for 0 to 6 decimals. Any
			// other count returns 0, which collapses the tolerances built from it.
			decimal ret = 0;
			switch (decimales) {
				case 0:
					ret = 1;
					break;
				case 1:
					ret = .1m;
					break;
				case 2:
					ret = .01m;
					break;
				case 3:
					ret = .001m;
					break;
				case 4:
					ret = .0001m;
					break;
				case 5:
					ret = .00001m;
					break;
				case 6:
					ret = .000001m;
					break;
			} // switch
			return ret;
		} // CalcDec
		  //====================================================
		public static bool valida_redondeo(decimal valor_calc, decimal valor_capt, int num_decimales) {
			// Accepts a captured value between the calc value after CfdiCommonUtil.trunc and that
			// value plus one unit of the last decimal. With 2 decimals the window is one hundredth
			// wide.
			decimal v1 = CfdiCommonUtil.trunc(valor_calc, num_decimales);
			decimal d1 = CalcDec(num_decimales);
			decimal v2 = v1 + d1;
			if (valor_capt >= v1 && valor_capt <= v2) return true;
			return false;
		} // valida_redondeo
		//============================================
		public static bool valida_redondeo_sat(decimal cant, int dec_cant, decimal valUnit, int dec_vu, decimal importe, int dec_moneda) {
			decimal limInf, limSup;
			// Convenience overload that discards the computed limits.
			return valida_redondeo_sat(cant, dec_cant, valUnit, dec_vu, importe, dec_moneda, out limInf, out limSup);
		} // valida_redondeo_sat
		  //======================================================
		public static bool valida_redondeo_sat(decimal cant, int dec_cant, decimal valUnit, int dec_vu, decimal importe, int dec_moneda, out decimal limInf, out decimal limSup) {
			// Bounds a line amount by widening quantity and unit price by half of their last
			// decimal unit. Example: quantity 3 with 0 decimals and price 10.25 with 2 decimals
			// gives a lower product of 2.5 * 10.245 = 25.6125, truncated to the currency decimals.
			// The upper product is just under 3.5 * 10.255 = 35.8925, which redondea_up gives as
			// 35.89; the amount must fall between those limits.
			limInf = 0;
			limSup = 0;
			decimal mcant = 0;
			decimal mvu = 0;
			decimal mhalf = .000000000001m;

			mcant = CalcDec(dec_cant);
			mvu = CalcDec(dec_vu);
			limInf = (cant - (mcant / 2)) * (valUnit - (mvu / 2));

			limInf = CfdiCommonUtil.trunc(limInf, dec_moneda);
			// Subtracting mhalf from each upper factor keeps an upper edge that lies exactly on a
			// half unit from counting as reached. The product then sits just below the boundary
			// before redondea_up rounds it.
			limSup = (cant + (mcant / 2) - mhalf) * (valUnit + (mvu / 2) - mhalf);
			limSup = redondea_up(limSup, dec_moneda);
			if (importe < limInf) return false;
			if (importe > limSup) return false;
			return true;
		} // valida_redondeo_sat
		  //======================================================
		public static void val_dlls_cce(decimal importe, decimal tipoCambio, decimal tipoDeCambioUSD,
                                        out decimal limInf, out decimal limSup)
        {
			// Computes the tolerance window for a converted dollar amount. Each value is widened
			// by half of its own last decimal unit, taken from CountDecimals, and the USD rate by
			// the same half unit as tipoCambio. The lowest amount divided by the highest rate
			// gives limInf, truncated to 2 decimals; the highest amount divided by the lowest rate
			// gives limSup, rounded up with redondea_up.
			limInf = 0;
			limSup = 0;

			decimal diff1 = CalcDec(CountDecimals(importe));
			decimal diff2 = CalcDec(CountDecimals(tipoCambio));
			decimal mhalf = .000000000001m;

			limInf = (importe - (diff1 / 2)) * (tipoCambio - (diff2 / 2)) / (tipoDeCambioUSD + (diff2 / 2) - mhalf);
			limInf = CfdiCommonUtil.trunc(limInf, 2);
			limSup = (importe + (diff1 / 2) - mhalf) * (tipoCambio + (diff2 / 2) - mhalf) / (tipoDeCambioUSD - (diff2 / 2));
			limSup = redondea_up(limSup, 2);
		} // val_dlls_cce
		  //======================================================
		public static string LogSqlInsert3(SqlSession e2, string prog, string rfc, string desc) {
			// The encoded description is cut when longer than 4000 characters. The row time is the
			// current local clock formatted by editf. Returns "" on success or the failed
			// statement with the session error.
			string p4 = CfdiCommonUtil.sql_encode(desc);
			if (p4.Length > 4000) p4 = p4.Substring(0, 3999);
			string sq = "insert into efact_log.log3(lg_hora,lg_prog,lg_rfc,lg_desc) values (" + CfdiCommonUtil.sql(CfdiCommonUtil.editf(DateTime.Now, "aaaa-mm-dd hh:mm:ss")) + "," + CfdiCommonUtil.sql(prog) + "," + CfdiCommonUtil.sql(rfc) + "," + CfdiCommonUtil.sql(p4) + ")";
			if (e2.sql_exec(sq) < 0) {
				return "Error INS log3 (" + sq + ")=" + e2.err_txt;
			}
			return "";
		} // LogSqlInsert3
		//====================================================
		public static void LogSqlInsert4(SqlSession e2, string svr, string prog, string rfc, string desc) {
			// Logs with the current local time; see LogSqlInsert4At.
			LogSqlInsert4At(e2, DateTime.Now, svr, prog, rfc, desc);
		} // LogSqlInsert4
		  //====================================================
		public static void LogSqlInsert4At(SqlSession e2, DateTime hr, string svr, string prog, string rfc, string desc) {
			// Writes a log row tagged with server and program. Nothing is returned: when the
			// insert fails, the error and the encoded text go to the daily file log named svr_prog
			// instead.
			string p4 = CfdiCommonUtil.sql_encode(desc);
			if (p4.Length > 4000) p4 = p4.Substring(0, 3999);
			string sq;
			sq = "insert into efact_log.log4(lg_hora,lg_server,lg_prog,lg_rfc,lg_desc) values ("
					+ CfdiCommonUtil.sql(CfdiCommonUtil.editf(hr, "aaaa-mm-dd hh:mm:ss"))
					+ "," + CfdiCommonUtil.sql(svr)
					+ "," + CfdiCommonUtil.sql(prog)
					+ "," + CfdiCommonUtil.sql(rfc)
					+ "," + CfdiCommonUtil.sql(p4)
					+ ")";
			if (e2.sql_exec2(sq) < 0) {
				string ss = svr + "_" + prog;
				WriteDailyLog(ss, "ERRins logdb4 " + e2.err_txt + "\n" + p4 + "\n");
			}
		} // LogSqlInsert4At
		
		//=========================================
		public static string[] get_email(string email1, string emailf) {
			// Merges a single address into a semicolon list unless it already occurs there as a
			// substring, then splits on ';'. For example "A" plus "B" gives ["A","B"], while an
			// empty email1 leaves emailf as is. When both are empty the result is null.
			if (emailf == "" && email1 == "") return null;
			if (emailf.Contains(email1)) { }
			else
                if (emailf == "") emailf = email1;
			else emailf = emailf + ";" + email1;
			string[] emails = emailf.Split(';');
			return emails;
		} // get_email
		  //==========================================
		public static string email2(SqlSession e2, string[] quien, string subject, string body,
                                    byte[] buf1, string arch1, byte[] buf2, string arch2) {
			string id;
			// Convenience overload that sends with the fixed default sender and discards the new
			// row id.
			return email2(e2, quien, "soporte@facturas.example", subject, body, buf1, arch1, buf2, arch2, out id);
		} // email2-sin from1 default soporte@
		  //==========================================
		public static string email2(SqlSession e2, string[] quien, string from1, string subject, string body,
                                    byte[] buf1, string arch1, byte[] buf2, string arch2) {
			string id;
			// Same as the full overload but discards the new row id.
			return email2(e2, quien, from1, subject, body, buf1, arch1, buf2, arch2, out id);
		} // email2
		  //==========================================
		public static string email2(SqlSession e2, string[] quien, string from1, string subject, string body,
                                    byte[] buf1, string arch1, byte[] buf2, string arch2, out string id) {
			// Queues an e-mail by inserting a row in efact_log.emails, then one row per attachment
			// in emails_file. Returns "" on success or an error text, and id receives the new
			// row's id from last_id.
			id = "";
			int k;
			string sq, id2;
			if (body.Length > 31990) return "Error Cuerpo email muy grande";
			if (quien == null || quien.Length < 1) return "Error a quien enviar";

			string sto = "";
			string p1 = "";
			if (quien != null) {
				foreach (string quien1 in quien) {
					// quita_email turns ';' and ',' into '|'. An entry holding more than one
					// address therefore contains '|', which valida_email rejects, so callers must
					// pass one address per array element.
					sto = quita_email(quien1);
					if (!valida_email(sto)) return "Error Direccion invalida " + sto;
					if (p1 != "") p1 = p1 + "|";
					p1 = p1 + sto;
				} // foreach
			} // quien
			int reintentos = 0;
			bool grabado = false;
			// Retries only on a MySQL deadlock message, sleeping 2 seconds between tries. With
			// reintentos checked after incrementing, the insert is attempted at most 5 times; any
			// other error stops at once.
			for (;;) {
				sq = "insert into efact_log.emails (em_to,em_from,em_subject,em_body) values ("
										+ CfdiCommonUtil.sql(p1) + "," + CfdiCommonUtil.sql(from1) + "," + CfdiCommonUtil.sql(CfdiCommonUtil.sql_encode(subject)) + ","
										+ CfdiCommonUtil.sql(CfdiCommonUtil.sql_encode(body)) + ")";
				if (e2.sql_exec(sq) >= 0) {
					grabado = true;
					break;
				}
				sto = e2.err_txt;
				if (sto.Contains("Deadlock found when trying to get lock")) {
					reintentos++;
					if (reintentos > 4) break;
					System.Threading.Thread.Sleep(2000);
				} else break;
			} // while
			if (!grabado) {
				LogSqlInsert4(e2, "", "email2", "", "Error INS email " + sto);
				return "ERROR " + sto;
			}
			id = e2.last_id();
			// Reads back to, from and subject of the row at the returned id. If another row had
			// been picked up, one of them differs and a numbered error is returned before any
			// attachment is written.
			id2 = " from efact_log.emails where em_id=" + CfdiCommonUtil.sql(id);
			sto = e2.sql_chr("select em_to " + id2);
			if (sto != p1) return "ERROR 101 grabar email id distinto";
			sto = e2.sql_chr("select em_from " + id2);
			if (sto != from1) return "ERROR 102 grabar email id distinto";
			sto = e2.sql_chr("select em_subject " + id2);
			if (sto != subject) return "ERROR 103 grabar email id distinto";
			k = 0;
			try {
				if (arch1 != "") {
					string s64 = Convert.ToBase64String(buf1);
					k++;
					sq = "insert into efact_log.emails_file ( ef_id,ef_line,ef_nom_arch,ef_text) values ("
											+ CfdiCommonUtil.sql(id)
											+ "," + CfdiCommonUtil.sql(k)
											+ "," + CfdiCommonUtil.sql(arch1)
											+ "," + CfdiCommonUtil.sql(CfdiCommonUtil.sql_encode(s64)) + ")";

					// A failed attachment insert is only logged; the method still returns ""
					// because the e-mail row already exists.
					if (e2.sql_exec(sq) < 0) {
						LogSqlInsert4(e2, "", "email2", "", "Error INS email_file: " + arch1 + "    ERROR= " + e2.err_txt);
						WriteDailyLog("lib_r", "ERR email2 ins arch1 " + e2.err_txt);
					}
				} // arch1

				if (arch2 != "") {
					string s64 = Convert.ToBase64String(buf2);
					k++;
					sq = "insert into efact_log.emails_file ( ef_id,ef_line,ef_nom_arch,ef_text) values ("
											+ CfdiCommonUtil.sql(id)
											+ "," + CfdiCommonUtil.sql(k)
											+ "," + CfdiCommonUtil.sql(arch2)
											+ "," + CfdiCommonUtil.sql(CfdiCommonUtil.sql_encode(s64)) + ")";
					if (e2.sql_exec(sq) < 0) {
						LogSqlInsert4(e2, "", "email2", "", "Error INS email_file: " + arch2 + "    ERROR=" + e2.err_txt);
						WriteDailyLog("lib_r", "ERR email2 ins arch2 " + e2.err_txt);
					}
				} // arch2
			} // try
			catch (System.Exception ex) {
				LogSqlInsert4(e2, "", "email2", "", "Error email=" + ex.Message);
				WriteDailyLog("lib_r", "ERR email2 " + ex.Message);

			} // catch
			return "";
		} // email2
		  //=======================================
		public static int gen_l = 1;
		/// <summary>
		/// Builds a 9-character password from the user key and name mixed with random picks from
		/// fixed alphabets. Each random byte is reduced to 0–9, and the static gen_l keeps the
		/// position used for the user-key character of the last call. Empty key or name returns "".
		/// </summary>
		public static string gen_pwd(string user_cve, string user_nom) {
			if (user_cve == "" || user_nom == "") return "";
			byte[] rnd = new byte[7]; // un digito al azar por posicion
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
				rng.GetBytes(rnd);
			}
			gen_l = rnd[1] % 10;
			int i = gen_l;
			int s = rnd[0] % 10;
			string p1 = "abcdefghij";
			string p2 = "klmnopqrst";
			string p3 = "uvwxyzabcd";
			string p4 = "0123456789";
			string p5 = "RbCvXoIrFa";
			StringBuilder sb;
			sb = new StringBuilder();
			char o1 = p2[i];//del user_cve

			// The user-key character at random position i replaces the default letter when the key
			// is long enough and that character is not a space; it is then uppercased.
			if (user_cve.Length > i && user_cve[i] != ' ') {
				o1 = user_cve[i];
			}
			o1 = Char.ToUpper(o1);
			// Codes 209 and 241 are replaced by plain ASCII letters, so the password keeps only
			// those substitutes for these two characters.
			if (o1 == 209) o1 = 'N';
			if (o1 == '%') o1 = 'K'; // tesis para buscar el per_cve

			char o2 = p5[s];
			if (user_nom.Length > s && user_nom[s] != ' ')
				o2 = user_nom[s];
			if (o2 == 209) o2 = 'N';
			if (o2 == 241) o2 = 'n';

			char o3 = p1[s];
			// Scans the name backward from index 5 to index 1 and takes the first non-space
			// character. The scan stops at once if the name has 5 or fewer characters, and index 0
			// is never used, keeping the default p1 letter in those cases.
			int j = 5;
			for (;;) {
				if (j == 0) break;
				if (user_nom.Length <= j) break;
				if (user_nom[j] != ' ') {
					o3 = user_nom[j];
					break;
				}
				j--;
			} // for p1
			if (o3 == 209) o3 = 'N';
			if (o3 == 241) o3 = 'n';

			// Final order: key char, name char from the scan, random letter, name char at position
			// s, random digit, first key char, two random letters and one more random letter. The
			// total is always nine characters.
			sb.Append(o1);
			sb.Append(o3);
			sb.Append(p1[rnd[2] % 10]);
			sb.Append(o2);
			sb.Append(p4[rnd[3] % 10]);
			sb.Append(user_cve[0]);
			sb.Append(p3[rnd[4] % 10]);
			sb.Append(p5[rnd[5] % 10]);
			j = rnd[6] % 10;
			sb.Append(p5[j]);
			return sb.ToString();
		} // gen_pwd
		  //==============================================

        public static string UuidToBase64Url(string uuid)
        {
            // Packs the 16 GUID bytes into 24 Base64 characters and drops the trailing "==",
            // giving 22 characters. '+' and '/' are swapped for '!' and '*' so the text avoids
            // those two characters.
            byte[] b = System.Guid.Parse(uuid).ToByteArray();
            string out1 = System.Convert.ToBase64String(b);
            out1 = out1.Replace("+", "!");
            out1 = out1.Replace("/", "*");
            out1 = out1.Replace("==", "");
            return out1;
        } // UuidToBase64Url
        //==============================================
        public static string Base64UrlToUuid(string uuid64)
        {
            // Reverses UuidToBase64Url: restores '+' and '/', re-adds the "==" padding that 16
            // bytes always produce, and rebuilds the GUID. Output is uppercase hyphenated
            // 36-character form; bad input throws from FromBase64String or the Guid constructor.
            uuid64 = uuid64.Replace("!", "+");
            uuid64 = uuid64.Replace("*", "/");
            uuid64 = uuid64 + "==";
            byte[] bytes = Convert.FromBase64String(uuid64);
            Guid guid = new Guid(bytes);
            string out1 = guid.ToString("D").ToUpper();
            return out1;
        } // Base64UrlToUuid
                            //======================================================
		public static bool es_str_base64(string s_in) {
			// Checks only the alphabet, not length or padding position. An empty string passes,
			// and "==A" passes too.
			foreach (char c in s_in) {
				if (c >= 'A' && c <= 'Z') continue;
				if (c >= 'a' && c <= 'z') continue;
				if (c >= '0' && c <= '9') continue;
				if (c == '+') continue;
				if (c == '/') continue;
				if (c == '=') continue;
				return false;
			}
			return true;
		} // es_str_base64
		  //==============================================
		public static string cambia_char_malo(string s) {
			// Replaces the backtick and the left single quotation mark with a plain apostrophe,
			// but only scans again to replace when char_malo found one.
			if (char_malo(s)) {
				s = s.Replace('`', '\'');
				s = s.Replace('‘', '\'');
			} // malo
			return s;
		} // cambia_char_malo
		  //==============================================
		public static bool char_malo(string s) {
			foreach (char c in s) {
				switch (c) {
					case '`':
					case '‘':
						return true;
				} // switch
			} // foreach
			return false;
		} // char_malo
		  //*********************************************
		public static byte[] quita_BOM(byte[] buf) {
			// Buffers shorter than 10 bytes and ones starting with '<' are returned unchanged.
			// Otherwise, when byte 3 is '<', the first three bytes are dropped whatever their
			// values.
			if (buf.Length < 10) return buf;
			if (buf[0] == '<') return buf; // no tiene BOM            
			if (buf[3] != '<') return buf; // no es un arch con BOM
			int k, l;
			byte[] buf1 = new byte[buf.Length - 3];
			l = 0;
			for (k = 3; k < buf.Length; k++) {
				buf1[l++] = buf[k];
			}
			return buf1;
		} // quita_BOM
		  //*********************************************
		public static byte[] AddBom(byte[] buf) {
			// Returns a new buffer with the UTF-8 byte order mark EF BB BF prepended; the input is
			// not modified.
			byte[] buf1 = new byte[buf.Length + 3];
			buf1[0] = 0xEF;
			buf1[1] = 0xBB;
			buf1[2] = 0xBF;
			int l, k;
			for (l = 0, k = 3; l < buf.Length; l++, k++) {
				buf1[k] = buf[l];
			} // for
			return buf1;
		} // AddBom
		  //*********************************************
		public static string xml_decode(string s_in) {
			// Turns the five predefined XML entities and the newline and carriage-return
			// references back into characters.
			if (s_in == "") return "";
			string s1 = s_in;
			s1 = s1.Replace("&amp;", "&");
			s1 = s1.Replace("&apos;", "'");
			s1 = s1.Replace("&quot;", "\"");
			s1 = s1.Replace("&lt;", "<");
			s1 = s1.Replace("&gt;", ">");
			s1 = s1.Replace("&#xA;", "\n");
			s1 = s1.Replace("&#xD;", "\r");
			return s1;
		} // xml_decode
		  //*********************************************
		public static StringBuilder xml_decode(StringBuilder sb) {
			// StringBuilder.Replace changes the builder in place, so the caller's builder is
			// modified as well as returned.
			sb = sb.Replace("&amp;", "&");
			sb = sb.Replace("&apos;", "'");
			sb = sb.Replace("&quot;", "\"");
			sb = sb.Replace("&lt;", "<");
			sb = sb.Replace("&gt;", ">");
			sb = sb.Replace("&#xA;", "\n");
			sb = sb.Replace("&#xD;", "\r");
			return sb;
		} // xml_decode
		  //*********************************************
		public static string xml_encode(string s, char tipo) {
			int i;
			// Escapes &, quotes and angle brackets, collapses space runs, and unless tipo is 'X'
			// also flattens tabs and line breaks to spaces, turns '|' into '!' and drops some
			// control characters. Empty input returns "".
			if (s == "") return "";
			StringBuilder sb = new StringBuilder(s.Length);
			sb.Length = 0;
			for (i = 0; i < s.Length; i++) {
				if (s[i] == '&') {
					if (i + 4 < s.Length) {
						// An '&' that already starts "&amp;" is copied alone; the following "amp;"
						// passes through the default branch, so existing &amp; is not doubled.
						if (s[i + 1] == 'a' && s[i + 2] == 'm' && s[i + 3] == 'p' && s[i + 4] == ';') {
							sb.Append(s[i]);
							continue;
						} // ok
					} // &amp
					sb.Append('&');
					sb.Append('a');
					sb.Append('m');
					sb.Append('p');
					sb.Append(';');
				} else {
					switch (s[i]) {
						case '\'':
							sb.Append('&');
							sb.Append('a');
							sb.Append('p');
							sb.Append('o');
							sb.Append('s');
							sb.Append(';');
							break;
						case '\"':
							sb.Append('&');
							sb.Append('q');
							sb.Append('u');
							sb.Append('o');
							sb.Append('t');
							sb.Append(';');
							break;
						case '<':
							sb.Append('&');
							sb.Append('l');
							sb.Append('t');
							sb.Append(';');
							break;
						case '>':
							sb.Append('&');
							sb.Append('g');
							sb.Append('t');
							sb.Append(';');
							break;
						default:
							sb.Append(s[i]);
							break;
					} // switch
				} // else
			} // for

            int j;
            // Collapses runs of spaces after escaping. Spaces produced later from tabs or line
            // breaks in the non-'X' branch are not collapsed again.
            for (i = 0; i < sb.Length; i++)
            {
                char c = sb[i];
                if (c != ' ') continue;
                j = i+1;
                if (j >= sb.Length) break;
                while (sb[j] == ' ')
                {
                    sb.Remove(j, 1);
                    if (j >= sb.Length) break;
                }
            } // quita espacios de mas

            if (tipo == 'X') { // no saco los enter ni <> ni tabs es xml
			} else { //normal
				for (i = 0; i < sb.Length; i++) {
					switch (sb[i]) {
						case '\t':
							sb[i] = ' ';
							break;
						case '\n':
							sb[i] = ' ';
							break;
						case '\r':
							sb[i] = ' ';
							break;
						case '|': // en vez de pipe = !
							sb[i] = '!';
							break;
						case (char)0x0B: // vertical tab
						case (char)0x0C: // form feed
						case (char)3: // end of txt
						case (char)4: // fin trans
						case (char)5: // enquery
						case (char)7: // BEL
							// Removing at i and decrementing keeps the loop on the character that
							// shifted into this position.
							sb.Remove(i--, 1);
							break;
						default:
							break;
					} // switch
				} // for
			} // else
			return sb.ToString();
		} // xml_encode
		  //************nl_encode********************
		private static string nl_encode(string s) {
			int i;
			// Writes line feeds and carriage returns as &#xA; and &#xD;, the references that
			// xml_decode turns back.
			if (s == "") return "";
			StringBuilder sb = new StringBuilder(s.Length);
			sb.Length = 0;
			for (i = 0; i < s.Length; i++) {
				switch (s[i]) {
					case '\n':
						sb.Append('&');
						sb.Append('#');
						sb.Append('x');
						sb.Append('A');
						sb.Append(';');
						break;
					case '\r':
						sb.Append('&');
						sb.Append('#');
						sb.Append('x');
						sb.Append('D');
						sb.Append(';');
						break;
					default:
						sb.Append(s[i]);
						break;
				} // switch
			} // for
			return sb.ToString();
		} // nl_encode
		  //********************************************
		public static string cadena_encode(string s) {
			int i;
			if (s == "") return "";

			// Collapses space runs first; the tabs and line breaks turned into spaces below are
			// not collapsed again. "a\t b" ends as "a  b".
			s = Regex.Replace(s, @" +", " ");

			StringBuilder sb = new StringBuilder(s);
			for (i = 0; i < sb.Length; i++) {
				switch (sb[i]) {
					case '\t':
						sb[i] = ' ';
						break;
					case '\n':
						sb[i] = ' ';
						break;
					case '\r':
						sb[i] = ' ';
						break;
					case '|': // en vez de pipe = !
						sb[i] = '!';
						break;
					case (char)0x0B: // vertical tab
					case (char)0x0C: // form feed
					case (char)3: // end of txt
					case (char)4: // fin trans
					case (char)5: // enquery
					case (char)7: // BEL
						sb.Remove(i--, 1);
						break;
					default:
						break;
				} // switch
			} // for
			return sb.ToString();
		} // cadena_encode
		  //********************************************
		public static string TrimAndEncode(string in1) {
			// Trims first, then escapes in 'X' mode, so tabs, line breaks and '|' survive.
			in1 = in1.Trim();
			in1 = xml_encode(in1, 'X');
			return in1;
		} // TrimAndEncode
		  //************t_importe*********************
		public static string t_importe(decimal val) {
			// Formats with six fixed decimals via editn and trims; when the fraction is exactly
			// ".000000" the decimal part is dropped, so 12 becomes "12" while 12.5 keeps all six
			// decimals.
			string ss = CfdiCommonUtil.editn(val, "z(12).9(6)").Trim();
			int i = ss.IndexOf(".");
			if (ss.Substring(i) == ".000000") ss = ss.Substring(0, i);

			return ss;
		} // t_importe
		//**************t_valor*********************
		public static string t_valor(decimal val) {
			// Same as t_importe with two decimals: "15.00" becomes "15", "15.50" stays.
			string ss = CfdiCommonUtil.editn(val, "z(12).9(2)").Trim();
			int i = ss.IndexOf(".");
			if (ss.Substring(i) == ".00") ss = ss.Substring(0, i);

			return ss;
		} // t_valor
		//*************SelectXmlNodeValue*************************************
		public class XMLExcep : Exception {
			/// <summary>
			/// Carries only the message of the wrapped exception, so the inner stack trace and
			/// exception type are lost.
			/// </summary>
			public XMLExcep(string s1) : base(s1) { }
		} // XMLExcep
		/// <summary>
		/// The XPath should select an attribute or text node; a missing node gives "". An element
		/// node has a null Value, which fails in the decode step and comes back as XMLExcep.
		/// </summary>
		public static string SelectXmlNodeValue(string nodo1, XmlDocument xml1, XmlNamespaceManager nsmgr) {
			try {
				if (xml1.SelectSingleNode(nodo1, nsmgr) == null) return "";
				string ss = xml1.SelectSingleNode(nodo1, nsmgr).Value;
				ss = xml_decode(ss);
				return ss;
			} catch (Exception ex) {
				throw new XMLExcep(ex.Message);
			}
		} // SelectXmlNodeValue
		  //==================================================================
		public static string GetXmlAttributeValue(string nodo1, XmlNode concepto) {
			// Missing attribute gives ""; a present one is entity-decoded again after the XML
			// parser's own decoding.
			try {
				if (concepto.Attributes[nodo1] == null) return "";
				string ss = concepto.Attributes[nodo1].Value;
				ss = xml_decode(ss);
				return ss;

			} catch (Exception ex) {
				throw new XMLExcep(ex.Message);
			}
		} // GetXmlAttributeValue
		//===============================================
		public static int CountDecimals(decimal v) {
			// Uses the decimal's stored scale as shown by "G": 12.340m prints "12.340", the dot is
			// at index 2, and 6 - 1 - 2 = 3 decimals. A value with no dot reports 0.
			StringBuilder s1 = new StringBuilder(v.ToString("G"));
			int i = CfdiCommonUtil.indice3(s1, '.');
			if (i < 0) return 0;
			int j = s1.Length - 1 - i;
			if (j < 0) j = 0;
			return j;
		} // CountDecimals
		  //================================================================
		  //************************************************
		public static bool valida_CURP(string curp) {
			// Requires exactly 18 characters and a match of the pattern.
			if (curp.Length != 18) return false;
			string re = @"[A-Z][A,E,I,O,U,X][A-Z]{2}[0-9]{2}[0-1][0-9][0-3][0-9][M,H][A-Z]{2}[B,C,D,F,G,H,J,K,L,M,N,Ñ,P,Q,R,S,T,V,W,X,Y,Z]{3}[0-9,A-Z][0-9]";
			if (!Regex.IsMatch(curp, re)) return false;
			return true;
		} // valida_CURP
		//*******************rfc***/
		public static bool valida_RFC(string rfc) {
			// Accepts 12 characters (date digits starting at index 3) or 13 characters (starting
			// at index 4). Those six positions must be numeric, the pattern must match, and the
			// last character must be a digit or 'A'.
			if (rfc == "") return false;
			if (rfc.Contains("|")) return false;
			if (rfc.Length < 12 || rfc.Length > 13) return false;
			int i = 3; // moral
			if (rfc.Length == 13) i = 4; // fisica
			string val = rfc.Substring(i, 6); // 6 digitos ya es seguro
			if (!CfdiCommonUtil.es_num(val)) return false;
			string re = @"[A-Z,Ñ,&amp;]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9][A-Z,0-9][0-9,A-Z]";
			if (!Regex.IsMatch(rfc, re)) return false;
			char c = rfc[rfc.Length - 1];
			if (c != 'A' && (c < '0' || c > '9')) return false;
			return true;
		} // valida_RFC
		//==================================================
		public static bool valida_RFC_sin_dv(string rfc) {
			// Same checks as valida_RFC except the final-character test, so any letter or digit is
			// allowed last.
			if (rfc == "") return false;
			if (rfc.Contains("|")) return false;
			if (rfc.Length < 12 || rfc.Length > 13) return false;
			int i = 3; // moral
			if (rfc.Length == 13) i = 4; // fisica
			string val = rfc.Substring(i, 6); // 6 digitos ya es seguro
			if (!CfdiCommonUtil.es_num(val)) return false;
			string re = @"[A-Z,Ñ,&amp;]{3,4}[0-9]{2}[0-1][0-9][0-3][0-9][A-Z,0-9][A-Z,0-9][0-9,A-Z]";
			if (!Regex.IsMatch(rfc, re)) return false;
			return true;
		} // valida_RFC_sin_dv
		//==================================================
		public static bool valida_uuid(string uuid) {
			// Requires 36 characters with hyphens at 8, 13, 18 and 23 and ASCII letters or digits
			// elsewhere. Any letter A–Z is accepted, not only hex digits.
			if (uuid == null) return false;
			if (uuid.Length != 36) return false;
			if (uuid[8] != '-') return false;
			if (uuid[13] != '-') return false;
			if (uuid[18] != '-') return false;
			if (uuid[23] != '-') return false;
			int cuantos = -1;
			foreach (char c in uuid) {
				cuantos++;
				if ((c >= '0') && (c <= '9')) continue;
				if ((c >= 'A') && (c <= 'Z')) continue;
				if ((c >= 'a') && (c <= 'z')) continue;
				if ((c == '-') && (cuantos == 8 || cuantos == 13 || cuantos == 18 || cuantos == 23))
					continue;
				return false;
			} // foreach
			return true;
		} // valida_uuid
		  //*****************************************
		public static string quita_email(string s1) {
			// Normalises a recipient string: ';' and ',' become '|', listed accented letters
			// become plain ones, and a set of punctuation characters is removed. An address with a
			// listed accented letter is thus changed, not rejected.
			if (s1 == "") return "";
			s1 = s1.Replace(";;;", "|");
			s1 = s1.Replace(";;", "|");
			s1 = s1.Replace(";", "|");
			s1 = s1.Replace(",", "|");
			s1 = s1.Replace("ñ", "n");
			s1 = s1.Replace("Ñ", "N");
			s1 = s1.Replace("á", "a");
			s1 = s1.Replace("é", "e");
			s1 = s1.Replace("í", "i");
			s1 = s1.Replace("ó", "o");
			s1 = s1.Replace("ú", "u");
			s1 = s1.Replace("Á", "A");
			s1 = s1.Replace("É", "E");
			s1 = s1.Replace("Í", "I");
			s1 = s1.Replace("Ó", "O");
			s1 = s1.Replace("Ú", "U");
			s1 = s1.Replace("ü", "u");
			s1 = s1.Replace("!", "");
			s1 = s1.Replace("%", "");
			s1 = s1.Replace("^", "");
			s1 = s1.Replace("&", "");
			s1 = s1.Replace("*", "");
			s1 = s1.Replace("=", "");
			s1 = s1.Replace("+", "");
			s1 = s1.Replace(":", "");
			s1 = s1.Replace("\"", "");
			s1 = s1.Replace("'", "");
			s1 = s1.Replace("<", "");
			s1 = s1.Replace(">", "");
			s1 = s1.Replace("?", "");
			return s1;
		} // quita_email
		  //******************************************
		public static bool valida_email(string s) {
			// Requires a non-empty text with exactly one '@'. Neither end nor the two sides of '@'
			// may be a dot, hyphen or underscore, and the domain must contain a dot and no '_',
			// '$', '%' or dot-hyphen pair.
			if (s == "") return false;
			if (!s.Contains("@")) return false;
			if (s.Contains("..")) return false;
			if (s.Contains("@@")) return false;
			if (s.Contains("@.")) return false;
			if (s.Contains(".@")) return false;
			if (s.Contains("_@")) return false;
			if (s.Contains("@_")) return false;
			if (s.Contains("-@")) return false;
			if (s.Contains("@-")) return false;

			if (s[0] == '.') return false;
			int cuantos = 0;
			int j3;
			foreach (char c in s) {
				if (c == '@') {
					cuantos++;
					continue;
				}

				// The listed character codes are rejected outright, while other letters pass
				// through Char.IsLetterOrDigit below.
				if (c == 241) return false; // no hay ñ
				if (c == 209) return false;
				if (c == 225) return false;
				if (c == 233) return false;
				if (c == 237) return false;
				if (c == 243) return false;
				if (c == 250) return false;
				if (c == 193) return false;
				if (c == 201) return false;
				if (c == 205) return false;
				if (c == 211) return false;
				if (c == 218) return false;
				if (c == 252) return false;

				if (Char.IsLetterOrDigit(c)) continue;
				if (c == '.') continue;
				if (c == '_') continue;
				if (c == '-') continue;
				if (c == '$') continue;
				if (c == '%') continue;
				// Characters that passed no earlier test are rejected when their code falls in the
				// listed ranges; any other code is allowed.
				j3 = c;
				if (j3 >= 123) return false;
				if (j3 < 48) return false;
				if (j3 >= 58 && j3 <= 63) return false;
				if (j3 >= 91 && j3 <= 96) return false;
			}
			if (cuantos != 1) return false;

			if (s[0] == '@') return false;
			char z = s[s.Length - 1];
			if (z == '.' || z == '@' || z == '-' || z == '_') return false;

			string[] ss = s.Split('@');
			if (ss.Length != 2) return false;
			if (!ss[1].Contains(".")) return false;
			if (ss[1].Trim() == "") return false;
			if (ss[1][0] == '.') return false;
			// One specific domain string is rejected here in addition to the general checks.
			if (ss[1] == "hotmai.com") return false;
			if (ss[1].Contains("_")) return false;
			if (ss[1].Contains("$")) return false;
			if (ss[1].Contains("%")) return false;
			if (ss[1].Contains("-.")) return false;
			if (ss[1].Contains(".-")) return false;

			return true;
		} // valida email
		  //===========================================
		public static bool valida_expReg(string ex1, string val) {
			// Anchors the given pattern with ^ and $ so the whole value must match. An invalid
			// pattern is caught and reported as no match.
			try {
				Regex exp_reg = new Regex("^" + ex1 + "$");
				if (exp_reg.Match(val).Success) return true;
			} catch (Exception) { }
			return false;
		} // valida_expReg
		//===========================================
		//********CLABE*******************
		public static bool valida_CLABE(string s1) {
			// Requires 18 digits with no spaces; the last digit must equal CLABE_DV of the first
			// 17.
			if (s1.Length != 18) return false;
			if (s1.Contains(" ")) return false;
			if (!CfdiCommonUtil.es_num(s1)) return false;
			int dv = CfdiCommonUtil.toi(s1.Substring(17));
			string s2 = s1.Substring(0, 17);
			int dig = CLABE_DV(s2);
			if (dv != dig) return false;
			return true;
		} // valida_CLABE
		  //***************CLABE_DV************************
		public static int CLABE_DV(string s3) { //regresa DV
			// Multiplies each of the 17 digits by the repeating weights 3, 7, 1, keeps each
			// product's last digit and sums them. The check digit is 10 minus the sum mod 10, or
			// 0. For "12345678901234567" the sum is 87, so the digit is 10 - 7 = 3.
			int[] ar1 = { 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7 };
			int i = 0;
			int suma = 0;
			int adv = 0;
			int Q1 = 0;
			for (i = 0; i < 17; i++) {
				Q1 = (s3[i] - '0') * ar1[i];
				adv = Q1 % 10;
				suma = suma + adv;
			} // for
			suma = suma % 10;
			if (suma == 0) return 0;
			i = 10 - suma;
			return i;
		} // CLABE_DV
		  //============================================
		  //==============================================
		public static string get_xml(string xml1, string nodo) {

			// Plain substring search: the first occurrence of nodo anywhere wins, even inside a
			// longer name, so "sello" also matches "selloCFD". The value is the text between the
			// next two double quotes, with only &amp; decoded; a missing name gives "".
			string retval = "";
			int i;
			i = xml1.IndexOf(nodo);
			if (i < 0) {
				return "";
			}

			for (; i < xml1.Length; i++) {
				if (xml1[i] == '\"') {
					break;
				}
			}
			i++;
			for (; i < xml1.Length; i++) {
				if (xml1[i] == '\"') {
					break;
				}
				retval = retval + xml1[i];
			}
			if (retval.Contains("&amp;")) retval = retval.Replace("&amp;", "&");
			return retval;
		} // get_xml
		  //=================================================
		public static string get_xml_val2(string xml1, string nodo) { //a partir del tag busca el valor >
			// Finds nodo, then returns the text between the next '>' and the following '<',
			// without entity decoding; missing nodo gives "".
			string retval = "";
			int i;
			i = xml1.IndexOf(nodo);
			if (i < 0) {
				return "";
			}

			for (; i < xml1.Length; i++) {
				if (xml1[i] == '>') {
					break;
				}
			} // for
			i++;
			for (; i < xml1.Length; i++) {
				if (xml1[i] == '<') {
					break;
				}
				retval = retval + xml1[i];
			} // for
			return retval;
		} // get_xml_val2
          //=========================================================
		public static string gen_xml_timbre10(string uuid, DateTime fecha_sat, string sello_orig, string serie_sat, string sello_sat) {
			// Builds a version 1.0 stamp element as text with the tfd and xsi declarations
			// included, and the date written by fecha_xml. Any failure returns the exception text
			// after "@@@".
			try {
				StringBuilder sb = new StringBuilder();
				sb.Append("<tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" ");
				sb.Append("xsi:schemaLocation=\"http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/TimbreFiscalDigital/TimbreFiscalDigital.xsd\" ");
				sb.Append(XsiNamespaceDeclaration);
				sb.Append(" version=\"1.0\" UUID=\"");
				sb.Append(uuid);
				sb.Append("\" FechaTimbrado=\"");
				sb.Append(fecha_xml(fecha_sat));
				sb.Append("\"");
				sb.Append(" selloCFD=\"");
				sb.Append(sello_orig); // tambien se llama sello_orig
				sb.Append("\" noCertificadoSAT=\"");
				sb.Append(serie_sat);
				sb.Append("\"");
				sb.Append(" selloSAT=\"");
				sb.Append(sello_sat);
				sb.Append("\" />\n");
				return sb.ToString();
			} catch (Exception ex) {
				return "@@@" + ex.ToString();
			}
		} // gen_xml_timbre10
          //=========================================================
		public static string gen_cadena_tim(string uuid,  DateTime dt2, string sello_orig, string cert_sat) {
			// Builds the 1.0 chain "||1.0|uuid|date|sello|cert||" with values inserted as given,
			// without pipe or whitespace cleaning.
			StringBuilder cadena_tim = new StringBuilder(2000);
			cadena_tim.Append("||1.0|");
			cadena_tim.Append(uuid);
			cadena_tim.Append("|");
			cadena_tim.Append(fecha_xml(dt2));
			cadena_tim.Append("|");
			cadena_tim.Append(sello_orig);
			cadena_tim.Append("|");
			cadena_tim.Append(cert_sat);
			cadena_tim.Append("||");
			return cadena_tim.ToString();
		} // gen_cadena_tim
          //==============================================================
		public static void get_timbre(string xml1, out string uuid, out DateTime fecha_timbre, out string sello_sat,
                                out string serie_sat, out string sello_orig, out string cadena_tim, out string serie_cer)
        {
			// Reads the 1.0 stamp values through get_xml, so each comes from the first match of
			// its name. "noCertificado" also matches the start of "noCertificadoSAT", and
			// whichever appears first in the text is taken. The date parsing falls back to the
			// sentinel, and the chain is rebuilt from the extracted values.
			uuid = "";
			fecha_timbre = DateTime.Now;
			sello_sat = "";
			serie_sat = "";
			sello_orig = "";
			cadena_tim = "";
			serie_cer = "";
			uuid = get_xml(xml1, "UUID");
			fecha_timbre = str_dt(get_xml(xml1, "FechaTimbrado"));
			sello_sat = get_xml(xml1, "selloSAT");
			serie_sat = get_xml(xml1, "noCertificadoSAT");
			sello_orig = get_xml(xml1, "sello");
			serie_cer = get_xml(xml1, "noCertificado");
			cadena_tim = gen_cadena_tim(uuid, fecha_timbre, sello_orig, serie_sat);
			return;
		} // get_timbre
		  //==========================================
		public static string add_timbre(string xml1, string tim_xml) {
			// A document that already holds a stamp is returned unchanged, so repeated calls are
			// harmless. Retenciones documents use text insertion, cfdi Comprobante documents use
			// the DOM, and anything else returns "".
			if (xml1.Contains("<tfd:TimbreFiscalDigital")) return xml1;
			if (xml1.Contains("<retenciones:Retenciones")) {
				return add_timbre_reten(xml1, tim_xml);
			} else
				if (xml1.Contains("<cfdi:Comprobante")) {
				return add_timbre_cfdi(xml1, tim_xml);
			}
			return "";
		} // add_timbre
		//============================================
		public static string add_timbre_cfdi(string xml1, string tim_xml) {
			// Loads with PreserveWhitespace so the original formatting survives in OuterXml. The
			// stamp text becomes a fragment, so it must declare its own prefixes.
			try {
				XmlDocument xml2 = new XmlDocument();
				xml2.PreserveWhitespace = true;
				xml2.LoadXml(xml1);
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(xml2.NameTable);
				nsmgr.AddNamespace("cfdi", CfdiNamespaceUri);
				XmlNode compro = xml2.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento", nsmgr);
				XmlDocumentFragment xmlFrag = xml2.CreateDocumentFragment();
				xmlFrag.InnerXml = tim_xml;
				if (compro != null) {
					compro.AppendChild(xmlFrag);
				} else {
					// Without an existing Complemento one is created in the cfdi namespace and
					// appended as the last child of Comprobante; a document lacking Comprobante
					// returns "".
					XmlNode el1 = xml2.CreateNode(XmlNodeType.Element, "cfdi", "Complemento", CfdiNamespaceUri);
					el1.AppendChild(xmlFrag);
					XmlNode comproRoot = xml2.SelectSingleNode("//cfdi:Comprobante", nsmgr);
					if (comproRoot != null) {
						comproRoot.AppendChild(el1);
					} else {
						return "";
					}
				} // else

				return xml2.OuterXml;

			}
			catch (Exception ex) {
				return "@@@" + ex.ToString();
			}
		} // add_timbre_cfdi
		//============================================
		//  add_timbre_reten
		//==============================
		public static string add_timbre_reten(string xml1, string tim_xml) {
			try {
				// Works on the raw text. Empty self-closing Complemento elements in either
				// spelling are removed first. The stamp then goes before an existing closing
				// Complemento tag, or inside a new Complemento placed before the closing root tag;
				// missing closing tags return "".
				if (xml1.Contains("<tfd:TimbreFiscalDigital")) return xml1;
				if (xml1.Contains("<retenciones:Complemento/>")) xml1 = xml1.Replace("<retenciones:Complemento/>", "");
				if (xml1.Contains("<retenciones:Complemento />")) xml1 = xml1.Replace("<retenciones:Complemento />", "");
				if (xml1.Contains("<retenciones:Complemento")) {
					int i;
					string xml2;
					i = xml1.IndexOf("</retenciones:Complemento>");
					if (i < 0) return "";
					xml2 = xml1.Substring(0, i) + "\n" + tim_xml + "\n" + xml1.Substring(i);
					return xml2;
				}
				string comp = "<retenciones:Complemento>" + tim_xml + "</retenciones:Complemento>";

				int j;
				string xml3;
				j = xml1.IndexOf("</retenciones:Retenciones>");
				if (j < 0) return "";
				xml3 = xml1.Substring(0, j) + "\n" + comp + "\n" + xml1.Substring(j);
				return xml3;

			} catch (Exception ex) {
				return "@@@" + ex.ToString();
			}
		} // add_timbre_reten
		//============================================
		//====================get_nodoTimbre================
		public static string get_nodoTimbre(string xml1, out string nodo_tim) {
			// Returns "" and the outer XML of the single stamp node under cfdi:Complemento, or a
			// message when there are none or more than one. A document without Complemento fails
			// inside the try and returns "@@@" text.
			nodo_tim = "";
			try {
				XmlDocument xml2 = new XmlDocument();
				xml2.PreserveWhitespace = true;
				xml2.LoadXml(xml1);
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(xml2.NameTable);
				nsmgr.AddNamespace("cfdi", CfdiNamespaceUri);
				nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
				XmlNode compro = xml2.SelectSingleNode("//cfdi:Comprobante/cfdi:Complemento", nsmgr);
				XmlNodeList coms = compro.SelectNodes("./tfd:TimbreFiscalDigital", nsmgr);
				XmlNode tim1 = null;
				if (coms.Count > 0) {
					if (coms.Count > 1) return "Hay mas de un Complemento de Timbre Fiscal";
					tim1 = coms[0];
					nodo_tim = tim1.OuterXml;
					return "";
				}
				return "No hay nodo timbre Fiscal";
			}
			catch (Exception ex) {
				return "@@@" + ex.ToString();
			}
		} // get_nodoTimbre
		//***************TIMBRE*******************
		public static string gen_timbre11(string uuid, DateTime fecha_sat, string rfcPAC, string sello_orig, string serie_sat, string sello_sat, string leyenda1) {
			// Checks the inputs before building: an optional legend of 12 to 150 characters
			// without '|', a valid provider RFC, a UUID shape and a 20-digit certificate number.
			// Failures return texts starting with "@@@".
			if (leyenda1 != "") {
				if (leyenda1.Contains("|")) return "@@@Leyenda tiene pipe";
				if (leyenda1.Length < 12 || leyenda1.Length > 150) return "@@@Leyenda longitud invalida";
			}
			if (!valida_RFC(rfcPAC)) return "@@@ RFC invalido";
			if (!valida_uuid(uuid)) return "@@@ UUID invalida";
			if (serie_sat.Length != 20 || !CfdiCommonUtil.es_num(serie_sat)) return "@@@ seria sat invalida";

			try {
				StringBuilder sb = new StringBuilder();
				sb.Append("<tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" ");
				sb.Append("xsi:schemaLocation=\"http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd\" ");
				sb.Append(XsiNamespaceDeclaration);
				sb.Append(" Version=\"1.1\" ");
				sb.Append("UUID=\"");
				sb.Append(uuid);
				sb.Append("\" ");
				sb.Append("FechaTimbrado=\"");
				sb.Append(fecha_xml(fecha_sat));
				sb.Append("\" ");
				sb.Append("RfcProvCertif=\"");
				sb.Append(rfcPAC);
				sb.Append("\" ");
				// Leyenda sits between RfcProvCertif and SelloCFD, the same place gen_cadena_tim11
				// gives it in the chain.
				if (leyenda1 != "") {
					sb.Append("Leyenda=\"");
					sb.Append(leyenda1);
					sb.Append("\" ");
				}
				sb.Append("SelloCFD=\"");
				sb.Append(sello_orig); // tambien se llama sello_orig
				sb.Append("\" ");
				sb.Append("NoCertificadoSAT=\"");
				sb.Append(serie_sat);
				sb.Append("\" ");
				sb.Append("SelloSAT=\"");
				sb.Append(sello_sat);
				sb.Append("\" ");
				sb.Append(" />\n");
				return sb.ToString();

			} catch (Exception ex) {
				return "@@@" + ex.ToString();
			}
		} // gen_timbre11
		//======================
		public static string gen_cadena_tim11(string nodo_timbre) {
			// Rebuilds the chain from a stored stamp node; selloSat is extracted but is not part
			// of the chain.
			string uuid, rfcPac, selloOrig, serieSat, selloSat, leyenda;
			DateTime fecha;
			get_timbre11(nodo_timbre, out uuid, out fecha, out selloSat, out serieSat, out selloOrig, out rfcPac, out leyenda);
			return gen_cadena_tim11(uuid, fecha, rfcPac, selloOrig, serieSat, selloSat, leyenda);
		} // gen_cadena_tim11
		  //=================================
		public static string gen_cadena_tim11(string uuid, DateTime fecha_sat, string rfcPAC, string sello_orig, string serie_sat, string sello_sat, string leyenda1) {
			// Whitespace runs in the legend collapse to one space and the ends are trimmed before
			// it goes into the chain.
			if (leyenda1 != "") {
				leyenda1 = Regex.Replace(leyenda1, @"\s+", " ");
				leyenda1 = leyenda1.Trim();
			}
			StringBuilder cadena_tim = new StringBuilder(2000);
			// Produces "||1.1|uuid|date|rfc|[legend|]selloCFD|certificate||"; without a legend
			// that field and its pipe are left out entirely.
			cadena_tim.Append("||1.1|");
			cadena_tim.Append(uuid);
			cadena_tim.Append("|");
			cadena_tim.Append(fecha_xml(fecha_sat));
			cadena_tim.Append("|");
			cadena_tim.Append(rfcPAC);
			cadena_tim.Append("|");
			if (leyenda1 != "") {
				cadena_tim.Append(leyenda1);
				cadena_tim.Append("|");
			}
			cadena_tim.Append(sello_orig);
			cadena_tim.Append("|");
			cadena_tim.Append(serie_sat);
			cadena_tim.Append("||");
			return cadena_tim.ToString();
		} // gen_cadena_tim11
          //=========================================================
		public static void get_timbre11(string xml1, out string uuid, out DateTime fecha_timbre,
                                        out string sello_sat, out string serie_sat, out string sello_orig,
                                        out string rfcPac, out string leyenda1) {
			// Each value comes from the first textual match of its attribute name through get_xml,
			// so a name that occurs earlier in a longer name would be read instead. Missing
			// attributes yield "" and the sentinel date.
			uuid = "";
			fecha_timbre = DateTime.Now;
			sello_sat = "";
			serie_sat = "";
			sello_orig = "";
			rfcPac = "";
			leyenda1 = "";
			uuid = get_xml(xml1, "UUID");
			fecha_timbre = str_dt(get_xml(xml1, "FechaTimbrado"));
			sello_sat = get_xml(xml1, "SelloSAT");
			serie_sat = get_xml(xml1, "NoCertificadoSAT");
			sello_orig = get_xml(xml1, "SelloCFD");
			rfcPac = get_xml(xml1, "RfcProvCertif");
			leyenda1 = get_xml(xml1, "Leyenda");

			return;
		} // get_timbre11
		//================================================
        //*****************ERROR*************************
        //************************************************
		public static string err_sat(string in1) {
			// Maps a status code string to a Spanish description; an unknown code is returned
			// unchanged, so callers can show the result either way.
			switch (in1) {
				case "201":
					return "Folio Fiscal Cancelado Exitosamente";
				case "202":
					return "Folio Fiscal Previamente cancelado"; // quiere decir que es exito tambien, porque ya la cancelo
				case "203":
					return "Folio Fiscal no corresponde a RFC Emisor y de quien solicita Cancelacion";
				case "205":
					return "Folio Fiscal no existe";

				case "300":
					return "Usuario con que se quiere conectar es invalido";
				case "301":
					return "XML mal formado";
				case "302":
					return "Sello mal formado o Invalido";
				case "303":
					return "Sello no corresponde al emisor";
				case "304":
					return "Certificado revocado o caduco";
				case "305":
					return "Fecha emision no esta dentro de vigencia CSD emisor";
				case "306":
					return "Certificado no es tipo CSD ( puede ser FIEL)";
				case "307":
					return "CFDI contiene timbre previo";
				case "308":
					return "Certificado no expedido por SAT";

				case "401":
					return "Fecha y hora de generacion fuera de rango (72 horas)";
				case "402":
					return "RFC emisor no se encuentra en regimen contribuyentes";
				case "403":
					return "Fecha emision no es posterior a 2011-01-01";

				case "501":
					return "Autenticacion invalida";
				case "502":
					return "Comprobante no encontrado";
				case "503":
					return "Metadatos recibidos invalidos";
				case "504":
					return "Estructura CFD invalida";
				case "505":
					return "Metadatos no corresponden al emisor";
				case "506":
					return "Timbre ya existe";
				case "507":
					return "CFD ha sido perviamente cancelado";
				case "508":
					return "PAC que envia es distinto a PAC que certifica";
				case "509":
					return "CFDI no cuenta con datos minimos";
				case "510":
					return "Sello de Certificacion Invalido";
				case "511":
					return "Sello Comprobante Invalido";
				case "512":
					return "TFD no valido";
				case "513":
					return "Version no vigente";
				case "514":
					return "Comprobante Extenporaneo por Vigencia Version";
				case "601":
					return "Informacion para buscar CFD invalida";
				case "602":
					return "CFD que desea descargar no existe";
				default:
					return in1;
			} // switch
		} // err_sat
        //************************************************

	} // CfdiUtil
} // fin
