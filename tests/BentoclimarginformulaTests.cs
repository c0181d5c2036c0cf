/*
 * Runs bentoclient.bentoclimarginformula for a seeded firm with an in-memory holdings XML and
 * requested XML. It reads the allocation, results and haircut-margin tables. Run passes fixed
 * values for every argument except product group, the ignore-max switch and member net margin, and
 * the three holding bencodes. Seed gives client C001 a debit not covered by its S1 holding and
 * gives C002 a credit. A nonzero product group is refused with a null result.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentoclimarginformulaTests
    {
        // C001: ledger -1500 + 500 by 5 June (-999 later), 10 S1 held at 100 less 30% haircut: margin -300, debit 1000, uncovered 300.
        // C002: ledger +200 and nothing held.
        private static void Seed(string tcFirm)
        {
            Db.Exec(
                "INSERT INTO account VALUES ('" + tcFirm + "', 'C001', '2', 'HO', 'A'), ('" + tcFirm + "', 'C002', '2', 'HO', 'A')",
                "INSERT INTO finledger VALUES ('" + tcFirm + "', 'C001', DATE '2024-06-01', -1500), ('" + tcFirm + "', 'C001', DATE '2024-06-03', 500), ('" + tcFirm + "', 'C001', DATE '2024-06-10', -999), ('" + tcFirm + "', 'C002', DATE '2024-06-01', 200)",
                "INSERT INTO client_holding VALUES ('" + tcFirm + "', '" + tcFirm + "', 'C001', 'S1', 10, 'A', DATE '2024-06-01')",
                "INSERT INTO scriprate VALUES ('" + tcFirm + "', 'S1', DATE '2024-06-04', 100, 30)");
        }

        // The holdings XML has three lines, of taBencodes (C002, C001, C001 unless given).
        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, int tnProductgroup, int tnIgnoremaxlogic, int tnMembernetMargin, params string[] taBencodes)
        {
            // With no bencodes given, the three holding lines go to C002, C001 and C001.
            taBencodes = taBencodes.Length == 0 ? new[] { "C002", "C001", "C001" } : taBencodes;
            DataTable loHoldings = new DataTable("holding");
            foreach (string lcColumn in new[] { "BENCODE", "SCRIP_CD", "ENCUMBERID", "ENCUMBERDESC" })
            {
                loHoldings.Columns.Add(lcColumn);
            }
            foreach (string lcColumn in new[] { "ALLOTQTY", "QTYEDIT", "ENCUMBERVAL", "BAL_QTY", "QTYTOBERET", "FINANCIALSECURITY" })
            {
                loHoldings.Columns.Add(lcColumn, typeof(double));
            }
            // Values are in column order: bencode, scrip, encumber id and description, ALLOTQTY 0,
            // edited quantity, encumber value, balance quantity, quantity to return, financial
            // security.
            loHoldings.Rows.Add(taBencodes[0], "S1", "E3", "PLEDGE", 0, 7, 50, 7, 0, 0);
            loHoldings.Rows.Add(taBencodes[1], "S1", "E1", "PLEDGE", 0, 10, 50, 10, 0, 1000);
            loHoldings.Rows.Add(taBencodes[2], "S2", "E2", "PLEDGE", 0, 20, 40, 20, 0, 1000);
            DataTable loRequested = new DataTable("requested");
            foreach (string lcColumn in new[] { "BENCODE", "SCRIP_CD", "CHKSTATUS", "CLAUSENO", "COMMENTS" })
            {
                loRequested.Columns.Add(lcColumn);
            }
            loRequested.Columns.Add("ALLOTMRGN", typeof(double));
            loRequested.Columns.Add("BENEALLOT", typeof(double));
            loRequested.Rows.Add("C001", "S1", "OK", "CL1", "c1", 0, 0);
            DateTime ldDay = new DateTime(2024, 6, 5);
            // Both firm arguments are taken from the login, so the run reads the rows seeded for
            // that firm.
            return new bentoclient().bentoclimarginformula("risk.dll", 0, "riskmaster", 25, ldDay, 0, 0, 0, 1, ldDay, ldDay, "", "", false, 0, 0, 0, 0, "", "", "",
                loLdcommon.gcFirmnumber, 0, tnProductgroup, loLdcommon, 1, "", 0, 0, 0, 0, 0, 0, ldDay, ldDay, 0, 0, "NSE", 0, 0, ldDay, loLdcommon.gcFirmnumber, 0,
                0, 0, ldDay, ldDay, 0, 0, 0, ldDay, 0, 0, 0, "", tnIgnoremaxlogic, 0, Db.Xml(loHoldings), Db.Xml(loRequested), false, 0, 0, 0, ldDay,
                0, 0, 0, 0, 0, 0, ldDay, 0, 0, 0, 0, tnMembernetMargin, 0, 0, 0, 0);
        }

        private static double[] Allotted(DataSet loResult)
        {
            return loResult.Tables["dt_Allocate"].Rows.Cast<DataRow>().Select(r => (double)r["ALLOTQTY"]).ToArray();
        }

        [Fact]
        public void AllotsEachClientsHoldingsUpToItsUncoveredDebit()
        {
            Seed("D1");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("D1");
            DataSet loResult = Run(loLdcommon, 0, 0, 0);
            Assert.Equal("OK2", loLdcommon.gcErrormessage);
            // The only nonzero allotment, 6, equals C001's uncovered 300 divided by the 50 valued
            // per unit on its S1 line.
            Assert.Equal(new double[] { 6, 0, 0 }, Allotted(loResult));
            Assert.Equal(6.0, loResult.Tables["dt_Results"].Rows[0]["BENEALLOT"]);
            // C001 is left with its uncovered 300 and C002, in credit, with nothing.
            Assert.Equal(new[] { 300m, 0m }, loResult.Tables["dt_HaircutMargin"].Rows.Cast<DataRow>().Select(r => (decimal)r["REMMARGIN"]));
            // The work table in mgrtrans is expected to be empty again once the run ends.
            Assert.Equal(0m, Db.Query("SELECT COUNT(*) FROM mgrtrans.pon_pedgeto_bentomrgn_code_tmp").Rows[0][0]);
        }

        [Fact]
        public void MarginFundingAllotsAgainstTheFinancialSecurityLessTheShortfall()
        {
            Seed("D2");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("D2");
            DataSet loResult = Run(loLdcommon, 0, 1, 1);
            Assert.Equal("OK2", loLdcommon.gcErrormessage);
            DataRow loC001 = loResult.Tables["dt_HaircutMargin"].Rows[0];
            Assert.Equal((-300m, 1000m), ((decimal)loC001["BENMARGIN"], (decimal)loC001["CURMARGIN"]));
            // 10×50 on S1 plus 5×40 on S2 makes 700, which is C001's financial security of 1000
            // less its 300 shortfall.
            Assert.Equal(new double[] { 10, 5, 7 }, Allotted(loResult));
        }

        // MG4: K10 and K20 in the holdings, K30 with a ledger credit but not in them, K50 in them without an account.
        [Fact]
        public void TheMarginsCoverTheClientsOfTheHoldingsOnEveryRun()
        {
            Db.Exec(
                "INSERT INTO account VALUES ('MG4', 'K10', '2', 'HO', 'A'), ('MG4', 'K20', '2', 'HO', 'A'), ('MG4', 'K30', '2', 'HO', 'A')",
                "INSERT INTO finledger VALUES ('MG4', 'K10', DATE '2024-06-01', -1500), ('MG4', 'K30', DATE '2024-06-01', 800)");
            // Two identical runs must give the same margins, so nothing kept from the first run
            // may change the second.
            for (int lnRun = 1; lnRun <= 2; lnRun++)
            {
                Ldcommon.ldclasslibrary loLdcommon = Db.Login("MG4");
                DataSet loResult = Run(loLdcommon, 0, 0, 0, "K20", "K10", "K50");
                Assert.Equal("OK2", loLdcommon.gcErrormessage);
                // Only clients named in the holdings and having an account appear. K30 is left out
                // though it has a credit, and so is K50, which has no account. K10's 1500 debit is
                // uncovered because it holds nothing.
                Assert.Equal(new[] { ("K10", 1500m), ("K20", 0m) }, loResult.Tables["dt_HaircutMargin"].Rows.Cast<DataRow>().Select(r => ((string)r["BENCODE"], (decimal)r["REMMARGIN"])));
            }
        }

        [Fact]
        public void AProductGroupIsRefused()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("D3");
            // With product group 1 the call returns null and sets the refusal message.
            Assert.Null(Run(loLdcommon, 1, 0, 0));
            Assert.Equal("Product group value must be zero for beneficiary to client", loLdcommon.gcErrormessage);
        }
    }
}
