/*
 * Checks the Stockrelease job, which lists a client's stock-release transactions into
 * tmp_plgdata_tocv6_update and reports the row count in gcErrormessage. The first test seeds one
 * client with three transactions and logs in scoped to sub-branches B1 and B2 and families F1 and
 * F2. The second test expects a closed connection to end the run with null.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class StockreleaseTests
    {
        [Fact]
        public void ListsTheClientsStockReleaseRowsOfTheSubBranchesAndFamilies()
        {
            // Branch B1 has two names under different dates. The third transaction is booked to
            // branch B3 and has a later entry date.
            Db.Exec(
                "INSERT INTO irdt_feedtypemaster VALUES ('A1', 1, 0, '1', 'Bonus feed')",
                "INSERT INTO irm_clientmaster (tcfirmnumber, tcclientcode, tcbranchcode, tcclienttypecode, tnisblocked) VALUES ('A1', 'C1', 'B1', 'T1', 0)",
                "INSERT INTO irm_branchmaster VALUES ('A1', 'B1', 'Old name', DATE '2020-01-01'), ('A1', 'B1', 'Branch One', DATE '2023-01-01')",
                "INSERT INTO irdt_transactionmaster VALUES ('A1', 'TR1', 'Stock release')",
                "INSERT INTO irt_clienttransactions (tcfirmnumber, tcclientcode, tcisinnumber, tcdpid, tcquantity, tcissuenumber, nbalanceqty, tdentrydate, tcreferenceno, tdtransactiondate, tnmoduleid, tcfeedsrno, tctransactioncode, tcbranchcode, tcfamilycode) VALUES "
                + "('A1', 'C1', 'INE000A01011', 'IN300001', '100', 'I1', 100, DATE '2024-03-05', 'R1', DATE '2024-03-05', 13, '1', 'TR1', 'B1', 'F1'), "
                + "('A1', 'C1', 'INE000B01012', 'IN300001', '50', 'I2', 50, DATE '2024-03-05', 'R2', DATE '2024-03-05', 13, '1', 'TR1', 'B2', 'F2'), "
                + "('A1', 'C1', 'INE000C01013', 'IN300001', '70', 'I3', 70, DATE '2024-03-06', 'R3', DATE '2024-03-05', 13, '1', 'TR1', 'B3', 'F1')");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A1");
            loLdcommon.gcBranchid = "A001";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B1", "B2" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "F1", "F2" };
            // The as-on date matches the transaction dates of all three seeded rows.
            DataSet loResult = new bentoclient().Stockrelease(new DateTime(2024, 3, 5), "C1", loLdcommon, 0, 1, "");
            Assert.Equal("No. of Rows in the Temp_Plg_Pledged_Shares Table are : 2", loLdcommon.gcErrormessage);
            DataRow[] laRows = loResult.Tables["tmp_plgdata_tocv6_update"].Select("", "tcisinnumber");
            // Only the B1/F1 and B2/F2 transactions come back, and the B3 one is left out.
            Assert.Equal(new[] { "INE000A01011", "INE000B01012" }, laRows.Select(r => (string)r["tcisinnumber"]));
            Assert.Equal(new[] { "I1", "I2" }, laRows.Select(r => (string)r["tcissuenumber"]));
            // Every row is expected with the client's own branch B1 and that branch's later name,
            // even the row booked to B2, and with an entry date one day after the as-on date
            // passed in.
            Assert.All(laRows, r => Assert.Equal(("B1", "Branch One", "Bonus feed", "Stock release", new DateTime(2024, 3, 6)),
                ((string)r["tcbranchcode"], (string)r["tcbranchname"], (string)r["tcdescription"], (string)r["tctransactiondesc"], (DateTime)r["tdentrydate"])));
            // The job is expected to set gcConn to null after the run.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void AClosedConnectionReturnsNull()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A2");
            loLdcommon.gcConn.Close();
            Assert.Null(new bentoclient().Stockrelease(new DateTime(2024, 3, 5), "C1", loLdcommon, 0, 1, ""));
            Assert.Equal("Topmost Connection Close, Terminating Operation.", loLdcommon.gcErrormessage);
        }
    }
}
