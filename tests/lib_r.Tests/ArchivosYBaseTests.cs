/*
 * Tests the file readers and writers, the daily text log, and the database log and email queue of
 * CfdiUtil. xUnit builds a new instance for each test, so each one gets its own temp folder, and
 * the constructor points the static AppConfig.disco at it so the daily logs land there. Dispose
 * deletes the folder. The database tests take their connection string from EFACT_DB and read rows
 * back through SqlSession.sql_chr.
 */
using System;
using System.IO;
using System.Text;
using lib_r;
using lib_ss;
using lib_00;
using MySqlConnector;
using Xunit;

namespace lib_r.Tests
{
	// Trabajos 1 a 6: archivos, log diario y base de datos efact_log (EFACT_DB de tests/run)
	public partial class CfdiUtilTests : IDisposable
	{
		/// <summary>
		/// Initialized per instance, so every test starts with an empty, separate folder.
		/// </summary>
		private readonly string dir = Directory.CreateTempSubdirectory("lib_r").FullName;
		private static readonly string con_str = Environment.GetEnvironmentVariable("EFACT_DB");
		//=================================================================
		public CfdiUtilTests() {
			// AppConfig.disco is static, so it must be set before any CfdiUtil call that writes a
			// daily log.
			AppConfig.disco = dir;
		} // CfdiUtilTests
		//=================================================================
		public void Dispose() {
			Directory.Delete(dir, true);
		} // Dispose
		//=================================================================
		private string log_hoy(string tipo) {
			string hoy = DateTime.Now.ToString("yyyy-MM-dd");
			// For tipo "prueba" on 2024-01-31 this reads cfdi/2024-01-31/log/prueba_2024-01-31.txt
			// under the test folder.
			return File.ReadAllText(Path.Combine(dir, "cfdi", hoy, "log", tipo + "_" + hoy + ".txt"));
		} // log_hoy
		//=================================================================
		[Fact]
		public void lee_archivo_latin1_y_utf8() {
			string f = Path.Combine(dir, "a.txt");
			// Writes 'a' and 0xF1 as raw bytes; read as Latin-1, 0xF1 is 'ñ'.
			File.WriteAllBytes(f, new byte[] { (byte)'a', 0xF1 });
			Assert.Equal("añ", CfdiUtil.lee_arch(f));
			// WriteAllText writes UTF-8 without a BOM, so "añ" takes 3 bytes because 'ñ' needs
			// two.
			File.WriteAllText(f, "añ");
			Assert.Equal("añ", CfdiUtil.lee_arch_ut8(f));
			Assert.Equal("añ", CfdiUtil.ReadAllText(f));
			Assert.Equal(3, CfdiUtil.file_bytes(f).Length);
			// For a missing file, the text readers return "" and file_bytes returns null.
			string no = Path.Combine(dir, "no.txt");
			Assert.Equal("", CfdiUtil.lee_arch(no));
			Assert.Equal("", CfdiUtil.lee_arch_ut8(no));
			Assert.Equal("", CfdiUtil.ReadAllText(no));
			Assert.Null(CfdiUtil.file_bytes(no));
		} // lee_archivo_latin1_y_utf8
		//=================================================================
		[Fact]
		public void guarda_cfdi_y_no_lo_repite() {
			Assert.Equal("", CfdiUtil.saveFile3(dir, "2024/01", "AAA010101AAA", "u.xml", "<a>ñ</a>"));
			string f = Path.Combine(dir, "2024", "01", "AAA010101AAA", "u.xml");
			Assert.Equal("<a>ñ</a>", File.ReadAllText(f));
			Assert.StartsWith("@Ya existe ", CfdiUtil.saveFile3(dir, "2024/01", "AAA010101AAA", "u.xml", "<b/>"));
			Assert.Equal("", CfdiUtil.saveFile5(f, new byte[] { (byte)'x' }));
			Assert.Equal("x", File.ReadAllText(f));
		} // guarda_cfdi_y_no_lo_repite
		//=================================================================
		[Fact]
		public void borra_cfdi_en_dir_rfc_fech() {
			// borra3 takes its path as folder, RFC, date, name. delFile3 with an empty date
			// deletes straight under the RFC folder.
			string f = Path.Combine(dir, "AAA010101AAA", "2024-01", "u.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(f));
			File.WriteAllText(f, "x");
			Assert.Equal("", CfdiUtil.borra3(dir, "AAA010101AAA", "2024-01", "u.xml"));
			Assert.False(File.Exists(f));
			f = Path.Combine(dir, "AAA010101AAA", "v.xml");
			File.WriteAllText(f, "x");
			Assert.Equal("", CfdiUtil.delFile3(dir, "AAA010101AAA", "", "v.xml", ""));
			Assert.False(File.Exists(f));
		} // borra_cfdi_en_dir_rfc_fech
		//=================================================================
		[Fact]
		public void log_diario() {
			CfdiUtil.WriteDailyLog("prueba", "uno");
			CfdiUtil.WriteDailyLog("prueba", "dos");
			// Each call appends a line of HH:mm:ss, two spaces and the text, ended by "\n" only.
			Assert.Matches(@"^\d\d:\d\d:\d\d  uno\n\d\d:\d\d:\d\d  dos\n$", log_hoy("prueba"));
		} // log_diario
		//=================================================================
		[Fact]
		public void log_en_base_y_falla_al_log_diario() {
			SqlSession e2 = new SqlSession(con_str);
			string prog = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
			string desc = "it's C:\\dir";
			Assert.Equal("", CfdiUtil.LogSqlInsert3(e2, prog, "AAA010101AAA", desc));
			Assert.Equal(desc, e2.sql_chr("select lg_desc from efact_log.log3 where lg_prog='" + prog + "'"));
			CfdiUtil.LogSqlInsert4At(e2, new DateTime(2024, 1, 31, 10, 20, 30), "svr", prog, "AAA010101AAA", desc);
			CfdiUtil.LogSqlInsert4(e2, "svr", prog, "AAA010101AAA", "ahora");
			Assert.Equal("2024-01-31 10:20", e2.sql_chr("select " + CfdiUtil.DateTimeSqlFormat("lg_hora")
				+ " from efact_log.log4 where lg_prog='" + prog + "' and lg_desc=" + "'it\\'s C:\\\\dir'"));
			Assert.Equal("2", e2.sql_chr("select count(*) from efact_log.log4 where lg_prog='" + prog + "'"));

			// With a wrong password the SqlSession constructor keeps the error. LogSqlInsert3
			// returns text containing "Access denied", and LogSqlInsert4 falls back to the daily
			// log file named "svr_" plus the program.
			MySqlConnectionStringBuilder mal = new MySqlConnectionStringBuilder(con_str) { Password = "mala" };
			SqlSession e3 = new SqlSession(mal.ConnectionString);
			Assert.Contains("Access denied", CfdiUtil.LogSqlInsert3(e3, prog, "", "x"));
			CfdiUtil.LogSqlInsert4(e3, "svr", prog, "", "perdido");
			Assert.Contains("ERRins logdb4 ", log_hoy("svr_" + prog));
			Assert.Contains("perdido", log_hoy("svr_" + prog));
		} // log_en_base_y_falla_al_log_diario
		//=================================================================
		[Fact]
		public void email_con_adjunto_en_cola() {
			SqlSession e2 = new SqlSession(con_str);
			// The test expects em_to to hold the two addresses in reverse order, joined by '|'.
			string[] quien = CfdiUtil.get_email("a@x.com", "b.c@y.com.mx");
			byte[] adj = { 0, 1, 0xFE, (byte)'<' };
			string subject = "Factura 'A' \\ 1";
			string id;
			// On success email2 returns "" and the queue id through the out parameter.
			Assert.Equal("", CfdiUtil.email2(e2, quien, "yo@z.com", subject, "cuerpo", adj, "f.xml", null, "", out id));
			string w = " from efact_log.emails where em_id=" + id;
			Assert.Equal("b.c@y.com.mx|a@x.com", e2.sql_chr("select em_to" + w));
			Assert.Equal(subject, e2.sql_chr("select em_subject" + w));
			Assert.Equal("cuerpo", e2.sql_chr("select em_body" + w));
			string b64 = e2.sql_chr("select ef_text from efact_log.emails_file where ef_line=1 and ef_nom_arch='f.xml' and ef_id=" + id);
			Assert.Equal(adj, Convert.FromBase64String(b64));
			Assert.Equal("1", e2.sql_chr("select count(*) from efact_log.emails_file where ef_id=" + id));

			// With both addresses empty there is no list, only null.
			Assert.Null(CfdiUtil.get_email("", ""));
			Assert.Equal("Error Direccion invalida mal@", CfdiUtil.email2(e2, new[] { "mal@" }, "yo@z.com", "s", "b", null, "", null, ""));
			Assert.Equal("Error a quien enviar", CfdiUtil.email2(e2, null, "s", "b", null, "", null, ""));
		} // email_con_adjunto_en_cola
		//=================================================================
	} // CfdiUtilTests
} // lib_r.Tests
