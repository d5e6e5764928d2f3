using System;
using System.Globalization;
using MySqlConnector;

namespace lib_ss
{
	public class SqlSession
	{
		private MySqlConnection con;
		public string err_txt = "";
		//=================================================================
		public SqlSession(string con_str) { // abre la conexion, el error queda en err_txt
			try {
				con = new MySqlConnection(con_str);
				con.Open();
			} catch (Exception ex) {
				err_txt = ex.Message;
			}
		} // SqlSession
		//=================================================================
		private MySqlCommand comando(string sq) { // null si no hay conexion, deja el error de abrir
			if (con == null || con.State != System.Data.ConnectionState.Open) return null;
			return new MySqlCommand(sq, con);
		} // comando
		//=================================================================
		public int sql_exec(string sq) { // filas afectadas o -1
			try {
				MySqlCommand cmd = comando(sq);
				if (cmd == null) return -1;
				int n = cmd.ExecuteNonQuery();
				err_txt = "";
				return n;
			} catch (Exception ex) {
				err_txt = ex.Message;
				return -1;
			}
		} // sql_exec
		//=================================================================
		public int sql_exec2(string sq) { // el del log4
			return sql_exec(sq);
		} // sql_exec2
		//=================================================================
		public string last_id() {
			return sql_chr("select LAST_INSERT_ID()");
		} // last_id
		//=================================================================
		public string sql_chr(string sq) { // primera columna del primer renglon o ""
			try {
				MySqlCommand cmd = comando(sq);
				if (cmd == null) return "";
				object v = cmd.ExecuteScalar();
				err_txt = "";
				if (v == null || v == DBNull.Value) return "";
				return Convert.ToString(v, CultureInfo.InvariantCulture);
			} catch (Exception ex) {
				err_txt = ex.Message;
				return "";
			}
		} // sql_chr
		//=================================================================
	} // SqlSession
} // lib_ss
