/*
 * Runs bentoclient.bentobenformula over rows seeded in kyctmp.tmp_short_open_debit_1 and a holding
 * XML file built by HoldingXml. Run always passes pledgee PLG1, DP IN300B and client 12345678,
 * with 10 September 2024 as the day and 12 September as the end date. Tests change only the
 * login's branch fields and the file, then read the "benpledgehold" and "benpledge" tables. A
 * missing file returns null with the reason in gcErrormessage.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentobenformulaTests
    {
        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile)
        {
            DateTime ldDay = new DateTime(2024, 9, 10);
            return new bentoclient().bentobenformula(ldDay, ldDay.AddDays(2), 0, 0, ldDay, 0, ldDay, "PLG1", "IN300B", "12345678", 0, loLdcommon, tcXmlFile, ldDay, 0, 0, "N");
        }

        // The holding file: party, pledgeable flag, amount, beneficiary account, DP id, closing balance, pledged.
        private static string HoldingXml(params object[][] taRows)
        {
            // Five text columns followed by two double columns. Rows must supply seven values in
            // this order.
            DataTable loHolding = new DataTable();
            foreach (string lcColumn in new[] { "fcpartyname", "ispledgeable", "fnamount", "fcbenacccode", "fcbendpid" })
            {
                loHolding.Columns.Add(lcColumn);
            }
            loHolding.Columns.Add("fnclosing_balance", typeof(double));
            loHolding.Columns.Add("fnpledged", typeof(double));
            foreach (object[] laRow in taRows)
            {
                loHolding.Rows.Add(laRow);
            }
            return Db.Xml(loHolding);
        }

        [Fact]
        public void CapsTheClosingBalanceAtThePledgeableQuantityOnASeptemberDay()
        {
            // Three rows: BEN1 (40) and BEN3 (5) for PLG1, and BEN2 (70) under client 12345678 in
            // BR2. Only BEN3's time, 09:00 on 12 September, lies after Run's end date.
            Db.Exec("INSERT INTO kyctmp.tmp_short_open_debit_1 VALUES ('B1', DATE '2024-09-10', TIMESTAMP '2024-09-11 10:00', 'PLG1', 'IN300B', 'X', 'HO', 'BEN1', 40),"
                + " ('B1', DATE '2024-09-10', DATE '2024-09-10', 'OTHER', 'IN300B', '12345678', 'BR2', 'BEN2', 70),"
                + " ('B1', DATE '2024-09-10', TIMESTAMP '2024-09-12 09:00', 'PLG1', 'IN300B', 'X', 'HO', 'BEN3', 5)");
            string lcXmlFile = HoldingXml(new object[] { "ZETA", "Y", "1000", "BEN1", "IN300B", 100, 10 }, new object[] { "ALPHA", "Y", "500", "BEN2", "IN300B", 50, 0 });
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("B1");
            loLdcommon.gcBranchid = "H00"; // this job's head office; other ids starting with H are branch logins
            DataSet loResult = Run(loLdcommon, lcXmlFile);
            Assert.NotNull(loResult);
            // Of the three seeded rows, two are expected in benpledgehold.
            Assert.Equal(2, loResult.Tables["benpledgehold"].Rows.Count);
            DataTable loBenpledge = loResult.Tables["benpledge"];
            // ALPHA comes first even though the file lists ZETA first. Its closing balance of 50
            // is under BEN2's 70, so it stays 50.
            Assert.Equal(("ALPHA", 50d), ((string)loBenpledge.Rows[0]["fcpartyname"], (double)loBenpledge.Rows[0]["fnclosing_balance"]));
            // ZETA's closing balance of 100 is capped at the 40 seeded for BEN1.
            Assert.Equal(("ZETA", 40d), ((string)loBenpledge.Rows[1]["fcpartyname"], (double)loBenpledge.Rows[1]["fnclosing_balance"]));
        }

        [Fact]
        public void SubHoAndBranchLoginsGetOnlyTheirBranchesRows()
        {
            Db.Exec("INSERT INTO kyctmp.tmp_short_open_debit_1 VALUES ('BB9', DATE '2024-09-10', DATE '2024-09-10', 'PLG1', 'IN300B', 'X', 'BR1', 'BEN1', 40),"
                + " ('BB9', DATE '2024-09-10', DATE '2024-09-10', 'OTHER', 'IN300B', '12345678', 'BR2', 'BEN2', 70),"
                + " ('BB9', DATE '2024-09-10', DATE '2024-09-10', 'PLG1', 'IN300B', 'X', 'BR2', 'BEN4', 15),"
                + " ('BB9', DATE '2024-09-10', DATE '2024-09-10', 'OTHER', 'IN300B', '12345678', 'BR3', 'BEN3', 5)");
            string lcXmlFile = HoldingXml(new object[] { "ALPHA", "Y", "500", "BEN1", "IN300B", 50, 0 });
            Ldcommon.ldclasslibrary loSubho = Db.Login("BB9");
            (loSubho.gcBranchid, loSubho.gnSubho, loSubho.gaSubbranchho) = ("H05", 1, new[] { "BR1", "BR3" });
            // The codes are sorted before comparing, so the order of the returned rows does not
            // matter.
            Assert.Equal(new[] { "BEN1", "BEN3" }, Run(loSubho, lcXmlFile).Tables["benpledgehold"].Rows.Cast<DataRow>().Select(r => (string)r["fcbenacccode"]).OrderBy(c => c));
            Ldcommon.ldclasslibrary loBranch = Db.Login("BB9");
            (loBranch.gcBranchid, loBranch.gcBranchcode) = ("H02", "BR2");
            Assert.Equal(new[] { "BEN2", "BEN4" }, Run(loBranch, lcXmlFile).Tables["benpledgehold"].Rows.Cast<DataRow>().Select(r => (string)r["fcbenacccode"]).OrderBy(c => c));
        }

        [Fact]
        public void AMissingHoldingFileIsRefused()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("B2");
            Assert.Null(Run(loLdcommon, "nofile.xml"));
            // StartsWith is used because the message may go on after the file name.
            Assert.StartsWith("Unable to Locate File nofile.xml.", loLdcommon.gcErrormessage);
        }
    }
}
