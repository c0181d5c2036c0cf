/*
 * Drives bentobenexchangepledgeformula for a window starting at mdDay and ending two days later,
 * with a separate firm code for each test. Grid turns object rows into a "pledgetoclient" XML
 * file, and each test seeds rows into xyjdgg, cdsltaxabledetails, tmpsdcdetail or dptransactions.
 * After the call, a test reads back the xyjdgg rows tagged with its firm in attribute47, the
 * returned DataSet's "sqlinert" and "pledetocl" tables, or both. The DP id and account that Run
 * passes match the pledgerdpid and pledgerdpacno of every seeded row.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentobenexchangepledgeformulaTests
    {
        private static readonly DateTime mdDay = new DateTime(2024, 6, 3);

        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile)
        {
            // The 1500.5 passed here comes back as the growthmargin of the PLDBLE row, and "PLG01"
            // matches the pledgeecode of the release test's rows.
            return new bentoclient().bentobenexchangepledgeformula(mdDay, mdDay.AddDays(2), mdDay.AddDays(2), "PLG01", "12345678", "1234567800000001", 1500.5,
                loLdcommon, tcXmlFile, 1, "1", mdDay.AddDays(1));
        }

        // The grid file; each row: companycode, branchcode, username, sourcedpid, ptoc_seq, ptoc_sr, growthmargin, alowexport, tradedate.
        private static string Grid(params object[][] taRows)
        {
            DataTable loGrid = new DataTable("pledgetoclient");
            foreach (string lcColumn in new[] { "companycode", "branchcode", "username", "sourcedpid" })
            {
                loGrid.Columns.Add(lcColumn);
            }
            foreach (string lcColumn in new[] { "ptoc_seq", "ptoc_sr", "growthmargin", "alowexport" })
            {
                // These four columns are decimal, so the int values in the tests' object rows are
                // converted on Rows.Add and alowexport reads back as a decimal.
                loGrid.Columns.Add(lcColumn, typeof(decimal));
            }
            loGrid.Columns.Add("tradedate", typeof(DateTime));
            // Each object[] must list its values in the column order above; calling Grid() with no
            // rows yields an empty grid.
            foreach (object[] laRow in taRows)
            {
                loGrid.Rows.Add(laRow);
            }
            return Db.Xml(loGrid);
        }

        // Two pending trades of the client (one moving nothing) and a taxable instruction refill the working
        // table with the pledge row; each grid row takes the validation of the refilled row of its serial and day.
        [Fact]
        public void RefillsTheWorkingTableAndMarksTheGridRowsToExport()
        {
            string lcPending = "INSERT INTO xyjdgg (cdsl_seq, companycode, username, tradedate, pledgerdpid, pledgerdpacno, pledgeename, pledgeepan, transmode, growthmargin, isin, securityname, exebranch, settno, entrytype, pledgetype, executiondate) VALUES ";
            // Trade 9001 carries growthmargin 100 and 9002 carries 0, which makes 9002 the trade
            // moving nothing; neither sets attribute47 or entryno.
            Db.Exec(lcPending + "(9001, 'F1', 'USER ONE', DATE '2024-06-03', '12345678', '1234567800000001', 'PLEDGEE A', 'PANA', 'COMPLETE', 100, 'INE001A01011', 'ALPHA LTD', 'B1', 'N', 'TRADE', '01', DATE '2024-06-03')",
                lcPending + "(9002, 'F1', 'USER ONE', DATE '2024-06-03', '12345678', '1234567800000001', 'PLEDGEE A', 'PANA', 'COMPLETE', 0, 'INE002A01012', 'BETA LTD', 'B2', 'N', 'TRADE', '01', DATE '2024-06-03')",
                "INSERT INTO cdsltaxabledetails VALUES ('F1', 'S', 'EQ', DATE '2024-06-05', '12345678', '1234567800000001', 20, 'INE004A01014', 'DELTA LTD', 'CM', 'P1', 1, 'CM', 0, 'EQ', 'RGH')");
            // A is serial 1 on mdDay, B serial 2 on mdDay, C serial 1 two days later, and D serial
            // 9 on mdDay, a day for which only two pending trades exist.
            DataSet loResult = Run(Db.Login("F1"), Grid(new object[] { "F1", "HO", "A", "12345678", 1, 1, 100, 1, mdDay }, new object[] { "F1", "HO", "B", "12345678", 2, 2, 0, 1, mdDay },
                new object[] { "F1", "HO", "C", "12345678", 3, 1, 20, 1, mdDay.AddDays(2) }, new object[] { "F1", "HO", "D", "12345678", 4, 9, 5, 1, mdDay }));

            DataTable loRefilled = Db.Query("SELECT entryno, tradedate, growthmargin, settno, entrytype FROM xyjdgg WHERE attribute47 = 'F1' ORDER BY cdsl_seq");
            // The two pending trades give PND1 and PND2, the taxable instruction gives TXBLES and
            // TTBLES, and PLDBLE is the pledge row.
            Assert.Equal(new[] { "PND1", "PND2", "TXBLES", "TTBLES", "PLDBLE" }, loRefilled.Rows.Cast<DataRow>().Select(r => (string)r["entryno"]));
            Assert.Equal((1500.5m, "D", "PLEDGE"), ((decimal)loRefilled.Rows[4]["growthmargin"], (string)loRefilled.Rows[4]["settno"], (string)loRefilled.Rows[4]["entrytype"]));
            Assert.Equal(6, loResult.Tables["sqlinert"].Rows.Count);
            DataTable loPledgetoclient = loResult.Tables["pledetocl"];
            // C, the only grid row dated two days later, comes after D even though its ptoc_seq of
            // 3 is lower.
            Assert.Equal(new[] { "A", "B", "D", "C" }, loPledgetoclient.Rows.Cast<DataRow>().Select(r => (string)r["username"]));
            // B, pointing at the zero-quantity trade, and D, whose serial 9 matches no refilled
            // row on mdDay, both get 0.
            Assert.Equal(new decimal[] { 1, 0, 0, 1 }, loPledgetoclient.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["alowexport"])));
        }

        // The same call run twice leaves what one run leaves: the rows it generated replaced, not doubled, the
        // pending trade it reads kept though it carries the firm in firmnumber, the same grid marks.
        [Fact]
        public void ARerunReplacesTheRowsThePreviousRunGenerated()
        {
            // This source row carries the firm only in firmnumber and has its own entryno SRC1,
            // with no attribute47.
            Db.Exec("INSERT INTO xyjdgg (cdsl_seq, companycode, firmnumber, entryno, username, tradedate, pledgerdpid, pledgerdpacno, pledgeename, pledgeepan, transmode, growthmargin, isin, securityname, exebranch, settno, entrytype, pledgetype, executiondate) " +
                "VALUES (9101, 'F3', 'F3', 'SRC1', 'USER ONE', DATE '2024-06-03', '12345678', '1234567800000001', 'PLEDGEE A', 'PANA', 'COMPLETE', 100, 'INE001A01011', 'ALPHA LTD', 'B1', 'N', 'TRADE', '01', DATE '2024-06-03')");
            string lcGrid = Grid(new object[] { "F3", "HO", "A", "12345678", 1, 2, 5, 1, mdDay.AddDays(1) });

            DataSet[] laResults = { Run(Db.Login("F3"), lcGrid), Run(Db.Login("F3"), lcGrid) };

            // Including firmnumber in the filter lets the seeded source row appear alongside the
            // generated ones.
            DataTable loRows = Db.Query("SELECT entryno FROM xyjdgg WHERE attribute47 = 'F3' OR firmnumber = 'F3' ORDER BY cdsl_seq");
            // After two runs there is still one PND1 and one PLDBLE. SRC1, with cdsl_seq 9101,
            // sorts after both, so the generated rows were given lower sequence numbers.
            Assert.Equal(new[] { "PND1", "PLDBLE", "SRC1" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["entryno"]));
            Assert.Equal(new[] { 3, 3 }, laResults.Select(r => r.Tables["sqlinert"].Rows.Count));
            // The single grid row, serial 2 one day after mdDay, gets 0 on both runs.
            Assert.Equal(new[] { 0m, 0m }, laResults.Select(r => Convert.ToDecimal(r.Tables["pledetocl"].Rows[0]["alowexport"])));
        }

        // A depository row flagged H (its response not Y) comes in as its SETBL row and as its HYPTH row,
        // the latter with its entry number HYHTH (|| takes the null branch for ''), the pledge confirmation's record date as pledge date and the DP id as pledgee client.
        [Fact]
        public void ADepositoryRowFlaggedHGivesItsSetblAndHypthRows()
        {
            // The row has depository_resp_status N, flag H, quantity 11 and seqno S1.
            Db.Exec("INSERT INTO tmpsdcdetail (id, firmnumber, sourcedpid, clientid, depositoty, short_name, security_segment, trans_date, quantity, isin, scrip_name, transaction_date, received_date, seqno, instrument_type, dep_reject_reason1, dep_reject_reason3, depository_resp_status, flag) " +
                "VALUES (1, 'F4', '12345678', '1234567800000001', 'CDSL', 'SHORT S1', 'SLBS', DATE '2024-06-04', 11, 'INE021A01011', 'SCRIP S1', DATE '2024-06-04', DATE '2024-06-04', 'S1', 'EQUITIES', 'ACCEPTED', 'ACCEPTED', 'N', 'H')",
                "INSERT INTO dptransactions VALUES (DATE '2024-05-31', 'F4', '12345678', '1234567800000001', 'ADDLPLD', 'PLEDGE_CONFIRM', 'ADD', 5)");

            // An empty grid is enough here because the check concerns only the rows added to
            // xyjdgg.
            Run(Db.Login("F4"), Grid());

            DataTable loRows = Db.Query("SELECT entrytype, entryno, packnumber, growthmargin, pledgedate, pledgeeclientid FROM xyjdgg WHERE attribute47 = 'F4' AND entrytype <> 'PLEDGE' ORDER BY cdsl_seq");
            // The first row reads entrytype "SD selection", entryno F4, packnumber S1,
            // growthmargin 11, and empty pledge date and pledgee client. The second takes its
            // pledge date from the dptransactions row.
            Assert.Equal(new[] { "SD selection|F4|S1|11||", "HYPTHC|HYHTH|NA|0|31/05/2024 00:00:00|12345678" }, loRows.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        // Releases of an ISIN the client pledged to the pledgee come in over the whole settlement window,
        // the one on the transaction date and the one two days later alike.
        [Fact]
        public void ReleasesComeInOverTheWholeSettlementWindow()
        {
            string lcRow = "INSERT INTO xyjdgg (cdsl_seq, companycode, entryno, tradedate, pledgerdpid, pledgerdpacno, pledgeename, pledgeecode, pledgeepan, transmode, growthmargin, isin, securityname, pledgedate, execomp, transeri, settno, entrytype, pledgetype, executiondate) VALUES ";
            // 9201 is the PLEDGE row, pledged before the window. 9202 is a release on mdDay and
            // 9203 a release two days later, at the window's end.
            Db.Exec(lcRow + "(9201, 'F5', 'PLG', DATE '2024-05-20', '12345678', '1234567800000001', 'PLEDGEE A', 'PLG01', 'PANA', 'COMPLETE', 50, 'INE031A01011', 'GAMMA LTD', DATE '2024-06-04', 'E1', 'T0', 'X', 'PLEDGE', '01', DATE '2024-05-20')",
                lcRow + "(9202, 'F5', 'REL1', DATE '2024-06-03', '12345678', '1234567800000001', 'PLEDGEE A', 'PLG01', 'PANA', 'COMPLETE', 10, 'INE031A01011', 'GAMMA LTD', DATE '2024-06-04', 'E1', 'T1', 'N', 'RELEASE', '01', DATE '2024-06-03')",
                lcRow + "(9203, 'F5', 'REL2', DATE '2024-06-05', '12345678', '1234567800000001', 'PLEDGEE A', 'PLG01', 'PANA', 'COMPLETE', 15, 'INE031A01011', 'GAMMA LTD', DATE '2024-06-04', 'E1', 'T2', 'N', 'RELEASE', '01', DATE '2024-06-05')");

            Run(Db.Login("F5"), Grid());

            DataTable loRows = Db.Query("SELECT transeri, tradedate, growthmargin FROM xyjdgg WHERE attribute47 = 'F5' AND entrytype = 'RELEASE' ORDER BY tradedate");
            // Both releases come in, T1 with 10 and T2 with 15.
            Assert.Equal(new[] { "T1|03/06/2024 00:00:00|10", "T2|05/06/2024 00:00:00|15" }, loRows.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void AMissingGridFileIsRefusedAndTheConnectionClosed()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("F2");
            Assert.Null(Run(loLdcommon, "/nonexistent/pledgetoclient.xml"));
            // The path is appended directly after "Found!" with no space.
            Assert.Equal("Xml File Not Found!/nonexistent/pledgetoclient.xml Pledge to Client Export Not Done", loLdcommon.gcErrormessage);
            // The method closes the connection itself when it refuses the missing file.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }
    }
}
