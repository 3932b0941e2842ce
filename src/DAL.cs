/*
 * Runs raw SQL against the database named by the "conn" connection string in App.config. A caller
 * sets sentenciaSQL first, then calls ejecutaConsulta to get rows back or ejecutaTransaccion for a
 * statement that returns none. Both methods turn a SqlException into a plain Exception that keeps
 * only its message.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace ComponenteBroker
{
    internal class DAL
    {
        private string _tagConn = "conn";
        private String _tagConnLabora = "conn2";
        private String _identity = "-1";
        private String _sentenciaSQL;
        private String _mensaje;
        private bool _hayError = false;


        public String identity { get { return _identity; } }
        /// <summary>
        /// Holds raw SQL text with no parameters; both execution methods read it, so it must be set
        /// before calling either one.
        /// </summary>
        public String sentenciaSQL
        {
            get {
                return _sentenciaSQL; 
            }
            set { _sentenciaSQL = value; }
        }
        public DataTable ejecutaConsulta()
        {
            DataTable dt = new DataTable();
            String cnnstr = ConfigurationManager.ConnectionStrings[_tagConn].ConnectionString;

            try
            {
                // Fill opens and closes the connection itself; a query that matches no rows still
                // yields a table with its columns and zero rows.
                SqlDataAdapter da = new SqlDataAdapter(_sentenciaSQL, cnnstr);
                da.Fill(dt);
            }
            catch (SqlException Ex)
            {
                throw new Exception(Ex.Message);
            }
            return dt;

        }
        public void ejecutaTransaccion()
        {
            String cnnstr = ConfigurationManager.ConnectionStrings[_tagConn].ConnectionString;
            SqlConnection cnn = new SqlConnection(cnnstr);
            SqlCommand cmd = new SqlCommand(_sentenciaSQL, cnn);
            cmd.CommandType = CommandType.Text;

            try
            {
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (SqlException Ex)
            {
                throw (new Exception(Ex.Message));
            }
            finally
            {
                // Runs after success or failure; if Open itself failed, the state is still Closed
                // and nothing is done.
                if (cnn != null && cnn.State != ConnectionState.Closed)
                {
                    cnn.Close();
                }
            }

        }

    }
}
