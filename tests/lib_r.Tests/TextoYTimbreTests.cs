/*
 * Tests the CfdiUtil helpers that use no files or database: dates, SAT-style rounding and
 * tolerance ranges, amount text, identifier checks, text cleaning and XML escaping, BOM handling,
 * the short UUID form, passwords, XML lookups, and the stamp node. The shared constants dt, uuid
 * and serie feed the stamp tests, which build a node, parse it back and compare the original
 * string built both ways. Failed date parses return 1900-01-01 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using lib_r;
using Xunit;

namespace lib_r.Tests
{
	// Trabajos 7 a 20: fechas, importes, validaciones, texto, XML y timbres
	public partial class CfdiUtilTests
	{
		private static readonly DateTime dt = new DateTime(2024, 1, 31, 10, 20, 30);
		private const string uuid = "FFBEEFFB-FFFF-4FBE-8F00-0000000000AB";
		private const string serie = "20001000000300022323";
		//=================================================================
		[Fact]
		public void fechas_leer_y_escribir() {
			// 1900-01-01 is the value returned for any date that can't be parsed, including
			// impossible ones such as 2024-02-30.
			DateTime d = new DateTime(2024, 1, 31), error = new DateTime(1900, 1, 1);
			Assert.Equal(d, CfdiUtil.ParseDateOrDefault("20240131"));
			Assert.Equal(d, CfdiUtil.ParseDateOrDefault("2024-01-31"));
			Assert.Equal(error, CfdiUtil.ParseDateOrDefault("2024-02-30"));
			Assert.Equal(error, CfdiUtil.ParseDateOrDefault("2024-xx-01"));
			Assert.Equal(dt, CfdiUtil.str_dt("2024-01-31T10:20:30"));
			Assert.Equal(error, CfdiUtil.str_dt("2024-0x-31T10:20:30"));
			Assert.Equal(dt, CfdiUtil.str_dt2("2024-01-31 10:20:30"));
			Assert.Equal(error, CfdiUtil.str_dt2("nada"));
			Assert.Equal("2024-01-31T10:20:30", CfdiUtil.fecha_xml(dt));
			Assert.StartsWith("2024-01-31T10:20:30", CfdiUtil.fecha_gmt(dt));
			// Only the start of the GMT text is fixed; the round trip must give back the same dt.
			Assert.Equal(dt, CfdiUtil.str_gmt(CfdiUtil.fecha_gmt(dt)));
			Assert.Equal(error, CfdiUtil.str_gmt("nada"));
			Assert.Matches(@"^\d{18}$", CfdiUtil.nom_hora());
			Assert.Equal("date_format(f,'%Y-%m-%d')", CfdiUtil.DateSqlFormat("f"));
		} // fechas_leer_y_escribir
		//=================================================================
		[Theory]
		[InlineData("2024-03-15", "2023-01-10", 1, 2, 6, "")]
		[InlineData("2024-03-05", "2024-01-10", 0, 1, 25, "")]
		[InlineData("2024-01-20", "2024-01-10", 0, 0, 11, "")]
		[InlineData("2024-01-10", "2024-01-10", 0, 0, 1, "")]
		[InlineData("2024-01-10", "2024-01-20", 0, 0, 0, "fecha1 es anterior a fecha2")]
		public void diferencia_de_fechas(string f1, string f2, int y, int m, int d, string err) {
			// Days are counted inclusively. Same date gives 1 day; 2024-01-10 to 2024-03-05 gives
			// 1 month (to 02-10) plus 24 days in leap February plus 1, so 25. A first date earlier
			// than the second returns an error and all zeros.
			int years, months, days;
			Assert.Equal(err, CfdiUtil.DateDifferenceParts(DateTime.Parse(f1), DateTime.Parse(f2), out years, out months, out days));
			Assert.Equal((y, m, d), (years, months, days));
		} // diferencia_de_fechas
		//=================================================================
		[Fact]
		public void redondeos_sat_y_limites() {
			// The half case goes down here: 2.345 gives 2.34 and 2.355 gives 2.35. redondea_up
			// sends 2.345 up to 2.35, while 2.344 stays 2.34.
			Assert.Equal(2.34m, CfdiUtil.redondea_sat(2.345m, 2));
			Assert.Equal(2.35m, CfdiUtil.redondea_sat(2.355m, 2));
			Assert.Equal(2.35m, CfdiUtil.redondea_up(2.345m, 2));
			Assert.Equal(2.34m, CfdiUtil.redondea_up(2.344m, 2));
			Assert.True(CfdiUtil.valida_redondeo(1.239m, 1.24m, 2));
			Assert.False(CfdiUtil.valida_redondeo(1.239m, 1.25m, 2));
			decimal inf, sup;
			// The expected bounds match 1.995 × 10.495 = 20.937525 and 2.005 × 10.505 = 21.062525,
			// cut to two decimals. 21.07 and 20.92 fall outside the range.
			Assert.True(CfdiUtil.valida_redondeo_sat(2, 2, 10.5m, 2, 21m, 2, out inf, out sup));
			Assert.Equal((20.93m, 21.06m), (inf, sup));
			Assert.False(CfdiUtil.valida_redondeo_sat(2, 2, 10.5m, 2, 21.07m, 2));
			Assert.False(CfdiUtil.valida_redondeo_sat(2, 2, 10.5m, 2, 20.92m, 2));
			// The expected bounds sit 1.02 either side of 100 × 20.5 ÷ 20 = 102.5.
			CfdiUtil.val_dlls_cce(100m, 20.5m, 20m, out inf, out sup);
			Assert.Equal((101.48m, 103.52m), (inf, sup));
			// Trailing zeros count, because the decimal keeps its scale: 1.250m has 3 decimals.
			Assert.Equal(3, CfdiUtil.CountDecimals(1.250m));
			Assert.Equal(0, CfdiUtil.CountDecimals(7m));
			Assert.Equal(0.001m, CfdiUtil.CalcDec(3));
		} // redondeos_sat_y_limites
		//=================================================================
		[Fact]
		public void importes_como_texto() {
			// Fractions get six decimals and whole numbers get none; 0.0000005 rounds up to
			// 0.000001. t_valor uses at least two decimals for fractions.
			Assert.Equal("1234.500000", CfdiUtil.t_importe(1234.5m));
			Assert.Equal("10", CfdiUtil.t_importe(10m));
			Assert.Equal("0.000001", CfdiUtil.t_importe(0.0000005m));
			Assert.Equal("0.50", CfdiUtil.t_valor(0.5m));
			Assert.Equal("-3", CfdiUtil.t_valor(-3m));
		} // importes_como_texto
		//=================================================================
		[Fact]
		public void valida_identificadores() {
			Assert.True(CfdiUtil.valida_RFC("AAA010101AAA"));
			Assert.True(CfdiUtil.valida_RFC("GODE561231GR8"));
			Assert.False(CfdiUtil.valida_RFC("AAA01010XAAA"));
			Assert.False(CfdiUtil.valida_RFC("AAA010101AAB"));
			Assert.True(CfdiUtil.valida_RFC_sin_dv("AAA010101AAB"));
			Assert.False(CfdiUtil.valida_RFC_sin_dv("AAA|10101AAB"));
			// Changing the eleventh character from H to X makes the CURP invalid.
			Assert.True(CfdiUtil.valida_CURP("GODE561231HDFRRN09"));
			Assert.False(CfdiUtil.valida_CURP("GODE561231XDFRRN09"));
			Assert.True(CfdiUtil.valida_uuid(uuid));
			Assert.False(CfdiUtil.valida_uuid(uuid.Replace('-', '_')));
			// CLABE_DV over the first 17 digits gives 9, which matches the last digit of the valid
			// CLABE.
			Assert.True(CfdiUtil.valida_CLABE("032180000118359719"));
			Assert.False(CfdiUtil.valida_CLABE("032180000118359718"));
			Assert.Equal(9, CfdiUtil.CLABE_DV("03218000011835971"));
			// 'ñ' becomes 'n' and ';' becomes '|'.
			Assert.Equal("Pena|x@y.com", CfdiUtil.quita_email("Peña;x@y.com"));
			Assert.True(CfdiUtil.valida_email("a.b-c@x.com.mx"));
			Assert.False(CfdiUtil.valida_email("a@b"));
			Assert.False(CfdiUtil.valida_email("añ@x.com"));
			Assert.True(CfdiUtil.valida_expReg("[0-9]{3}", "123"));
			Assert.False(CfdiUtil.valida_expReg("[0-9]{3}", "1234"));
			// A malformed pattern returns false instead of throwing.
			Assert.False(CfdiUtil.valida_expReg("(", "("));
		} // valida_identificadores
		//=================================================================
		[Fact]
		public void limpia_y_codifica_texto() {
			// In mode 'N', '|' becomes '!', a tab becomes a space, and control characters are
			// dropped. In mode 'X' the pipe is kept, double spaces collapse, and an existing
			// "&amp;" is not escaped twice.
			Assert.Equal("a!b c&lt;d", CfdiUtil.xml_encode("a|b\tc<d", 'N'));
			Assert.Equal("ab", CfdiUtil.xml_encode("a\u000Bb\u0007", 'N'));
			Assert.Equal("a|b &amp; &amp; &apos;q&quot;&gt;", CfdiUtil.xml_encode("a|b  & &amp; 'q\">", 'X'));
			// Pipe becomes '!', the tab becomes a space, and runs of spaces become one.
			Assert.Equal("a!b c d", CfdiUtil.cadena_encode("a|b\tc  d"));
			Assert.Equal("L1\nL2\r<&>", CfdiUtil.xml_decode("L1&#xA;L2&#xD;&lt;&amp;&gt;"));
			Assert.Equal("L1\nL2", CfdiUtil.xml_decode(new StringBuilder("L1&#xA;L2")).ToString());
			Assert.Equal("&lt;a&gt;", CfdiUtil.TrimAndEncode("  <a> "));
			// Each run of spaces becomes one space, so a single trailing space remains.
			Assert.Equal("a b c ", CfdiUtil.comprime2("a   b  c  "));
			// Values 0–15 map to one hex digit in lower case; 16 is out of range and gives 'x'.
			Assert.Equal("3b", "" + CfdiUtil.conv_hex((char)3) + CfdiUtil.conv_hex((char)11));
			Assert.Equal('x', CfdiUtil.conv_hex((char)16));
			Assert.True(CfdiUtil.char_malo("a`b"));
			// Both the backtick and the left single quote become a plain apostrophe.
			Assert.Equal("a'b'c", CfdiUtil.cambia_char_malo("a`b‘c"));
			Assert.True(CfdiUtil.es_str_base64("QUJD+/=="));
			Assert.False(CfdiUtil.es_str_base64("QU JD"));
		} // limpia_y_codifica_texto
		//=================================================================
		[Fact]
		public void quita_y_pone_bom() {
			byte[] xml = Encoding.UTF8.GetBytes("<a>hola</a>");
			byte[] con_bom = CfdiUtil.AddBom(xml);
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'<' }, con_bom[0..4]);
			Assert.Equal(xml, CfdiUtil.quita_BOM(con_bom));
			// Without a BOM, quita_BOM hands back the same array instance, not a copy.
			Assert.Same(xml, CfdiUtil.quita_BOM(xml));
		} // quita_y_pone_bom
		//=================================================================
		[Fact]
		public void uuid_corto_y_de_vuelta() {
			// The 36-character UUID becomes a 22-character string, and Base64UrlToUuid gives back
			// the same upper-case text.
			string corto = CfdiUtil.UuidToBase64Url(uuid);
			Assert.Equal("!!!!****vk!PAAAAAAAAqw", corto);
			Assert.Equal(uuid, CfdiUtil.Base64UrlToUuid(corto));
		} // uuid_corto_y_de_vuelta
		//=================================================================
		[Fact]
		public void genera_password() {
			// The result is 9 characters with 'j' at index 5. Over 200 calls, more than 150 must
			// differ; an empty user gives "".
			string pwd = CfdiUtil.gen_pwd("juan", "Juan Perez");
			Assert.Equal(9, pwd.Length);
			Assert.Equal('j', pwd[5]);
			HashSet<string> vistos = new HashSet<string>();
			for (int n = 0; n < 200; n++) vistos.Add(CfdiUtil.gen_pwd("juan", "Juan Perez"));
			Assert.True(vistos.Count > 150, "solo " + vistos.Count + " distintos");
			Assert.Equal("", CfdiUtil.gen_pwd("", "Juan"));
		} // genera_password
		//=================================================================
		[Fact]
		public void lee_valores_de_xml() {
			string xml = "<r a=\"1 &amp; 2\"><b>texto</b></r>";
			// get_xml reads the quoted value after the marker and decodes entities; an unknown
			// marker gives "".
			Assert.Equal("1 & 2", CfdiUtil.get_xml(xml, "a="));
			Assert.Equal("", CfdiUtil.get_xml(xml, "zz"));
			Assert.Equal("texto", CfdiUtil.get_xml_val2(xml, "<b"));
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			Assert.Equal("1 & 2", CfdiUtil.SelectXmlNodeValue("/r/@a", doc, ns));
			Assert.Equal("", CfdiUtil.SelectXmlNodeValue("/r/@z", doc, ns));
			Assert.Equal("1 & 2", CfdiUtil.GetXmlAttributeValue("a", doc.DocumentElement));
			Assert.Equal("", CfdiUtil.GetXmlAttributeValue("z", doc.DocumentElement));
			// A malformed XPath throws CfdiUtil.XMLExcep, while a path that matches nothing
			// returns "".
			Assert.Throws<CfdiUtil.XMLExcep>(() => CfdiUtil.SelectXmlNodeValue("//[", doc, ns));
		} // lee_valores_de_xml
		//=================================================================
		[Fact]
		public void timbre_10() {
			string tim = CfdiUtil.gen_xml_timbre10(uuid, dt, "SELLOCFD", serie, "SELLOSAT");
			string u, sello_sat, serie_sat, sello_orig, cadena, serie_cer;
			DateTime f;
			CfdiUtil.get_timbre(tim, out u, out f, out sello_sat, out serie_sat, out sello_orig, out cadena, out serie_cer);
			Assert.Equal((uuid, dt, "SELLOSAT", serie, "SELLOCFD"), (u, f, sello_sat, serie_sat, sello_orig));
			// The 1.0 original string is uuid, date, CFDI seal and certificate serial between
			// pipes; the SAT seal is left out.
			Assert.Equal("||1.0|" + uuid + "|2024-01-31T10:20:30|SELLOCFD|" + serie + "||", cadena);
			Assert.Equal(cadena, CfdiUtil.gen_cadena_tim(uuid, dt, "SELLOCFD", serie));
		} // timbre_10
		//=================================================================
		[Fact]
		public void timbre_11() {
			string tim = CfdiUtil.gen_timbre11(uuid, dt, "SAT970701NN3", "SELLOCFD", serie, "SELLOSAT", "Leyenda de  prueba");
			string u, sello_sat, serie_sat, sello_orig, rfc_pac, leyenda;
			DateTime f;
			CfdiUtil.get_timbre11(tim, out u, out f, out sello_sat, out serie_sat, out sello_orig, out rfc_pac, out leyenda);
			Assert.Equal((uuid, dt, "SELLOSAT", serie, "SELLOCFD", "SAT970701NN3"), (u, f, sello_sat, serie_sat, sello_orig, rfc_pac));
			// In 1.1 the RFC and legend come after the date, and the double space in the legend
			// collapses to one. The same string comes from the parts or from the whole node.
			string cadena = "||1.1|" + uuid + "|2024-01-31T10:20:30|SAT970701NN3|Leyenda de prueba|SELLOCFD|" + serie + "||";
			Assert.Equal(cadena, CfdiUtil.gen_cadena_tim11(u, f, rfc_pac, sello_orig, serie_sat, sello_sat, leyenda));
			Assert.Equal(cadena, CfdiUtil.gen_cadena_tim11(tim));
		} // timbre_11
		//=================================================================
		[Theory]
		[InlineData("SAT970701NN", uuid, serie, "", "@@@ RFC invalido")]
		[InlineData("SAT970701NN3", "no-uuid", serie, "", "@@@ UUID invalida")]
		[InlineData("SAT970701NN3", uuid, "2000100000030002232X", "", "@@@ seria sat invalida")]
		[InlineData("SAT970701NN3", uuid, serie, "Leyenda | con pipe", "@@@Leyenda tiene pipe")]
		[InlineData("SAT970701NN3", uuid, serie, "corta", "@@@Leyenda longitud invalida")]
		public void timbre_11_rechaza_datos_malos(string rfc, string u, string s, string leyenda, string err) {
			// Each row breaks one field: an 11-character RFC, a bad UUID, a non-digit in the
			// serial, a pipe in the legend, or a legend that is too short.
			Assert.Equal(err, CfdiUtil.gen_timbre11(u, dt, rfc, "SELLOCFD", s, "SELLOSAT", leyenda));
		} // timbre_11_rechaza_datos_malos
		//=================================================================
		[Fact]
		public void pone_y_saca_timbre() {
			// An empty legend is accepted and gives a valid node.
			string tim = CfdiUtil.gen_timbre11(uuid, dt, "SAT970701NN3", "SELLOCFD", serie, "SELLOSAT", "");
			string cfdi = "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" Version=\"3.3\"><cfdi:Emisor Rfc=\"AAA010101AAA\"/>";
			string nodo;
			// The stamp must go in whether or not an empty Complemento already exists. Adding it a
			// second time must leave the text unchanged.
			foreach (string fin in new[] { "</cfdi:Comprobante>", "<cfdi:Complemento></cfdi:Complemento></cfdi:Comprobante>" }) {
				string con_tim = CfdiUtil.add_timbre(cfdi + fin, tim);
				Assert.Equal("", CfdiUtil.get_nodoTimbre(con_tim, out nodo));
				Assert.Equal(CfdiUtil.gen_cadena_tim11(tim), CfdiUtil.gen_cadena_tim11(nodo));
				Assert.Equal(con_tim, CfdiUtil.add_timbre(con_tim, tim));
			}
			Assert.Equal("No hay nodo timbre Fiscal", CfdiUtil.get_nodoTimbre(cfdi + "<cfdi:Complemento/></cfdi:Comprobante>", out nodo));
			// A retenciones root also works, but an unknown root makes add_timbre return "".
			string reten = "<retenciones:Retenciones xmlns:retenciones=\"http://www.sat.gob.mx/esquemas/retencionpago/1\"><retenciones:Complemento/></retenciones:Retenciones>";
			Assert.Contains("<retenciones:Complemento>" + tim + "</retenciones:Complemento>", CfdiUtil.add_timbre(reten, tim));
			Assert.Equal("", CfdiUtil.add_timbre("<otro/>", tim));
		} // pone_y_saca_timbre
		//=================================================================
		[Fact]
		public void errores_sat() {
			// Known codes map to a message, and an unknown code comes back as it is.
			Assert.Equal("Folio Fiscal Cancelado Exitosamente", CfdiUtil.err_sat("201"));
			Assert.Equal("Timbre ya existe", CfdiUtil.err_sat("506"));
			Assert.Equal("999", CfdiUtil.err_sat("999"));
		} // errores_sat
		//=================================================================
	} // CfdiUtilTests
} // lib_r.Tests
