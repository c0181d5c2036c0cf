/*
 * Checks bentoclient.CopyFiletoServer, which uploads a delimited dump file into the transfer
 * directory and merges XML request rows into perssched for the login's firm. Login sets the
 * financial year and gcOracledmpdir on each login before the call. The tests check the rows stored
 * per member, the status message and the boolean result, and that gcConn is null once the call
 * returns, whether it succeeded or failed.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class CopyFiletoServerTests
    {
        /// <summary>
        /// Read once per test class. Passing the value through Uri lets the variable hold either a
        /// file URI or an absolute path.
        /// </summary>
        private static readonly string mcTransfer = new Uri(Environment.GetEnvironmentVariable("BENTOCLIENT_TRANSFER") ?? Path.Combine(Path.GetTempPath(), "bentoclient-transfer")).LocalPath;

        private static Ldcommon.ldclasslibrary Login(string tcFirm)
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login(tcFirm);
            loLdcommon.gcFinancialyear = "2024-2025";
            loLdcommon.gcOracledmpdir = mcTransfer;
            return loLdcommon;
        }

        [Fact]
        public void ImportsTheUploadedDumpThenMergesTheRequestRows()
        {
            string lcDump = Path.GetTempFileName();
            // Two dump lines, for M1 and M2. The request below also has M1, plus M3, which appears
            // only there.
            File.WriteAllText(lcDump, "5,M1,ANA,SON,1980-05-01,50,R1,P1,48172417000132,,,\n7,M2,BIA,,1990-01-02,,R2        ,P2,48172417000132,,,\n");
            DataTable loRequest = new DataTable();
            loRequest.Columns.Add("banefaccid", typeof(double));
            loRequest.Columns.Add("brothru", typeof(double));
            foreach (string lcColumn in new[] { "perslmatno", "perslname", "pipcode", "rowid", "susestrt" })
            {
                loRequest.Columns.Add(lcColumn);
            }
            loRequest.Columns.Add("persbday", typeof(DateTime));
            loRequest.Rows.Add(9, 3, "M1", "ANA MARIA", "P1", "R1", "S1", new DateTime(1980, 5, 1));
            loRequest.Rows.Add(2, 4, "M3", "CAIO", "P3", "R3", "S3", new DateTime(2001, 3, 4));
            Ldcommon.ldclasslibrary loLdcommon = Login("C1");
            Assert.True(new bentoclient().CopyFiletoServer(lcDump, loLdcommon, Db.Xml(loRequest)));
            Assert.Equal("OK", loLdcommon.gcErrormessage);
            DataTable loRows = Db.Query("SELECT perslmatno, banefaccid, perslname, perslrela, contpholdname, contfrism, schmclmstatus, susrid, persbday FROM perssched WHERE contfirmcode = 'C1' ORDER BY perslmatno");
            Assert.Equal(3, loRows.Rows.Count);
            // For M1, present in both sources, the request's 9 and "ANA MARIA" replace the dump's
            // 5 and "ANA". Its susrid comes back padded to ten characters.
            Assert.Equal(("M1", 9m, "ANA MARIA", DBNull.Value, "S1        "), ((string)loRows.Rows[0][0], (decimal)loRows.Rows[0][1], (string)loRows.Rows[0][2], loRows.Rows[0][3], (string)loRows.Rows[0][7]));
            // M2, found only in the dump, keeps the dump's 7 and "BIA".
            Assert.Equal(("M2", 7m, "BIA"), ((string)loRows.Rows[1][0], (decimal)loRows.Rows[1][1], (string)loRows.Rows[1][2]));
            // M3, which exists only in the request, gets two stored values that the request row
            // does not carry. Its R3 comes back padded to ten characters and its birth date is
            // kept.
            Assert.Equal(("M3", "01443353000186", "06065913000109", "R3        ", new DateTime(2001, 3, 4)), ((string)loRows.Rows[2][0], (string)loRows.Rows[2][4], (string)loRows.Rows[2][5], (string)loRows.Rows[2][6], (DateTime)loRows.Rows[2][8]));
            // The connection on the login is cleared after a successful run.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void AStockFileThatCannotBeUploadedStopsTheJob()
        {
            Ldcommon.ldclasslibrary loLdcommon = Login("C2");
            // An unreadable path makes the call return false and clear the connection too.
            Assert.False(new bentoclient().CopyFiletoServer("/nonexistent/stock.dmp", loLdcommon, ""));
            Assert.StartsWith("Upload of /nonexistent/stock.dmp failed: ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
