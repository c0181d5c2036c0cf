/*
 * Checks SavePledgetoclient, which takes three line files built by Lines plus a file of requested
 * counts. It stores the lines in lc_pledgetoclient and the counts in lvcorprepplgcount, and the
 * first test reads both back by firm. The second test expects a closed connection to be refused
 * with null and a message.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class SavePledgetoclientTests
    {
        /// <summary>
        /// Fixed string columns of each line, in the order in which Lines passes their values after
        /// SETT_QTY.
        /// </summary>
        private static readonly string[] maColumns = { "SETTLEMENT_NO", "APCOBOID", "ONLBOID", "ISIN_CODE", "CMCPCD", "CLICD", "APCOCD", "SCRIPCODEREFNO", "CLOBOID", "RECORDSEQNO", "BrokerDpId", "CMBOID", "ONLCD", "RUNNO", "CREDITNO", "CLRDPVALUE" };

        // Lines of a pledge, MTF or re-pledge file: SETT_QTY, ISIN_CODE, BrokerDpId; the other columns fixed.
        private static string Lines(params (double tnQty, string tcIsin, string tcBrokerdpid)[] taLines)
        {
            DataTable loLines = new DataTable("pledge");
            loLines.Columns.Add("SETT_QTY", typeof(double));
            foreach (string lcColumn in maColumns)
            {
                loLines.Columns.Add(lcColumn);
            }
            foreach (var loLine in taLines)
            {
                // Only the quantity, the ISIN and BrokerDpId vary; the fixed CMBOID and RUNNO show
                // in the saved rows which file kept them.
                loLines.Rows.Add(loLine.tnQty, "2024101", "1201000000000001", "1201000000000002", loLine.tcIsin, "CM1", "C001", "AP1", "11", "1201000000000003", "1", loLine.tcBrokerdpid, "1201000000000004", "ON1", "21", "31", "41");
            }
            return Db.Xml(loLines);
        }

        [Fact]
        public void SavesThePledgeMtfAndRepledgeLinesAndTheRequestedCounts()
        {
            DataTable loRequested = new DataTable("requested");
            foreach (string lcColumn in new[] { "CPOLACNO", "CPACNO", "CPINSCODE", "CPFIRMNO", "APCOBOID", "ONLBOID" })
            {
                loRequested.Columns.Add(lcColumn);
            }
            loRequested.Columns.Add("CPCLQTY", typeof(double));
            loRequested.Columns.Add("CPOPQTY", typeof(double));
            loRequested.Rows.Add("OL1", "AC1", "INE000A01011", "D4", "12345678", "1201000000000002", 0, 10);
            loRequested.Rows.Add("OL2", "AC2", "INE000A01012", "D4", "1201000000000001", "87654321", 4, 10);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("D4");
            // Arguments in order: the first line file, the second line file, the login, the as-on
            // date, the machine IP, the requested counts and the third line file, whose first line
            // has quantity 0.
            string lcResult = new bentoclient().SavePledgetoclient(Lines((5, "INE000A01011", "1"), (3, "INE000A01012", "2")), Lines((2, "INE000R01011", "3")),
                loLdcommon, new DateTime(2024, 11, 25), "10.0.0.1", Db.Xml(loRequested), Lines((0, "INE000M01010", "4"), (4, "INE000M01011", "5")));
            Assert.Equal(("False", "Uploaded Successfully"), (lcResult, loLdcommon.gcErrormessage));
            DataTable loSaved = Db.Query("SELECT scripcode, sett_qty, brokerdpid, cmboid, runno, TO_CHAR(asondate, 'YYYY-MM-DD') asondate, userid, machineip FROM lc_pledgetoclient WHERE firmnumber = 'D4' ORDER BY scripcode");
            // The zero-quantity line is not saved, and each saved brokerdpid is one above its
            // line's BrokerDpId (1, 2, 3, 5 give 2, 3, 4, 6); cmboid is kept only for the first
            // file's lines and runno only for the second file's line, and null items join as empty
            // text.
            Assert.Equal(new[] {
                "INE000A01011 5 2 1201000000000004  2024-11-25 TESTER 10.0.0.1", "INE000A01012 3 3 1201000000000004  2024-11-25 TESTER 10.0.0.1",
                "INE000M01011 4 6   2024-11-25 TESTER 10.0.0.1", "INE000R01011 2 4  21 2024-11-25 TESTER 10.0.0.1" },
                loSaved.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            DataTable loCounts = Db.Query("SELECT cpinscode, cpopbaltype, cpclbaltype, dhancltype FROM lvcorprepplgcount WHERE cpbenobal = 'D4' ORDER BY cpinscode");
            // The request with closing quantity 0 is expected with closing type CR and the one
            // with 4 with CRRP, each carrying its own APCOBOID.
            Assert.Equal(new[] { "INE000A01011 CR CR 12345678  ", "INE000A01012 CR CRRP 1201000000000001" }, loCounts.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }

        [Fact]
        public void AClosedConnectionIsRefused()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("D5");
            loLdcommon.gcConn.Close();
            // With the connection closed the job returns null, whatever file names it is given.
            Assert.Null(new bentoclient().SavePledgetoclient("p.xml", "r.xml", loLdcommon, new DateTime(2024, 11, 25), "10.0.0.1", "", "m.xml"));
            Assert.Equal("Unable to access connection string.Please contact administrator..", loLdcommon.gcErrormessage);
        }
    }
}
