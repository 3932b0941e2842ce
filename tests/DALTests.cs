/*
 * Checks the data layer against a live database: a write made through the transaction call is read
 * back by the query call, and a refused statement comes out of both calls as a plain Exception.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace ComponenteBroker.Tests
{
    public class DALTests
    {
        [Fact]
        public void Transaccion_WritesWhatConsultaReadsBack()
        {
            // Deleting first keeps the row single across repeated runs, so Assert.Single below
            // holds.
            ProgramTests.Sql("delete from dbo.User_Info where user_account = 'Prueba DAL'");
            ProgramTests.Sql("insert into dbo.User_Info values ('Prueba DAL')");

            DataTable dt = new DAL { sentenciaSQL = "select user_account from [dbo].[User_Info] where user_account = 'Prueba DAL'" }.ejecutaConsulta();

            Assert.Equal("Prueba DAL", Assert.Single(dt.Rows.Cast<DataRow>())[0]);
        }

        [Fact]
        public void RefusedStatementOrQuery_ComesBackAsPlainExceptionWithTheServersMessage()
        {
            var dal = new DAL { sentenciaSQL = "select * from dbo.No_Existe" };

            foreach (Action run in new Action[] { () => dal.ejecutaConsulta(), dal.ejecutaTransaccion })
            {
                Exception ex = Assert.ThrowsAny<Exception>(run);
                // ThrowsAny accepts subclasses, so this exact type check rules out SqlException;
                // the expected message is lower case because the server folds the unquoted table
                // name.
                Assert.Equal(typeof(Exception), ex.GetType());
                Assert.Equal("relation \"dbo.no_existe\" does not exist", ex.Message);
            }
        }
    }
}
