/*
 * Runs beneficiarytoclient end to end against seeded tables. Each test writes rows for its own
 * firm number, builds a login context for that firm and calls the job through Run. It then checks
 * Table1 (holdings per client), Table2 (obligations) and gcErrormessage. Every look-up shown
 * filters on acc_type, so the separate firm numbers keep one test's rows out of another's results.
 * Between tests only the process request, selection XML, status list, margin formula, gross filter
 * and the login's branch fields change.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BeneficiarytoclientTests
    {
        // Two clients, each with a beneficiary account holding the scrip it can transfer.
        private static void Seed(string tcFirm)
        {
            // The seeded quantities all differ, so each assertion can tell where a number came
            // from. For C001/S001: 60 in client_holding, 100 in benholding and demat_holding, 10
            // pledged, a buy obligation of 10 and a trade obligation of 5. For C002/S002: 40 held
            // and 50 in demat.
            Db.Exec(
                "INSERT INTO setupparameters VALUES ('" + tcFirm + "', 2024, DATE '2024-04-01', DATE '2025-03-31', DATE '2024-04-01', DATE '2025-03-31')",
                "INSERT INTO settlementmaster VALUES ('" + tcFirm + "', 'NSE', 'N', 2024101, DATE '2024-06-03', DATE '2024-06-07')",
                "INSERT INTO dpmaster VALUES ('" + tcFirm + "', 'IN300001', 'DP ONE')",
                "INSERT INTO account VALUES ('" + tcFirm + "', 'C001', '2', 'HO', 'A'), ('" + tcFirm + "', 'C002', '2', 'HO', 'A')",
                "INSERT INTO scrip VALUES ('" + tcFirm + "', 'S001', 'ALPHA INDUSTRIES LTD', 'ALPHA', 'Y', 'INE000A01011'), ('" + tcFirm + "', 'S002', 'BETA MOTORS LTD', 'BETA', 'Y', 'INE000B01012')",
                "INSERT INTO benmaster VALUES ('" + tcFirm + "', 'B001', 'C001', 'IN300001'), ('" + tcFirm + "', 'B002', 'C002', 'IN300001')",
                "INSERT INTO benholding VALUES ('" + tcFirm + "', 'B001', 'S001', 'INE000A01011', 100), ('" + tcFirm + "', 'B002', 'S002', 'INE000B01012', 50)",
                "INSERT INTO client_holding VALUES ('" + tcFirm + "', '" + tcFirm + "', 'C001', 'S001', 60, 'A', DATE '2024-06-01'), ('" + tcFirm + "', '" + tcFirm + "', 'C002', 'S002', 40, 'A', DATE '2024-06-01')",
                "INSERT INTO demat_holding VALUES ('" + tcFirm + "', 'B001', 'S001', 100, 'F', DATE '2024-06-01'), ('" + tcFirm + "', 'B002', 'S002', 50, 'F', DATE '2024-06-01')",
                "INSERT INTO obligation VALUES ('" + tcFirm + "', 'NSE', 'N', 2024101, 'C001', 'S001', 'B', 10, 'O')",
                "INSERT INTO trade_obligation VALUES ('" + tcFirm + "', 'C001', 'S001', 'CM', '2024101', 5, 0, 'B', DATE '2024-06-06', 'O')",
                "INSERT INTO pledgedetail VALUES ('" + tcFirm + "', 'B001', 'S001', 10, 'P', DATE '2024-06-01')");
        }

        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, short tnProcessrequest, string tcBenidxmlfile, string tcStatus = "ALL", int tnMarformula = 0, string tcGrossdetails = "")
        {
            DateTime ldDay = new DateTime(2024, 6, 5);
            // Settlement 2024101, exchange NSE, book type N and DP IN300001 match the seeded
            // settlementmaster and dpmaster rows. tcGrossdetails is prepended to the GROUP BY
            // text, so a gross filter such as " AND ledger.scripcode = 'S002'" must begin with a
            // space and lands before the grouping.
            return new bentoclient().beneficiarytoclient(1, "NSE", "N", 2024101, 1, new DateTime(2024, 4, 1), ldDay, 0, 0, ldDay, ldDay, ldDay, ldDay, ldDay,
                "AND bencode='B001'", "BACK", 0, 0, 0, 0, "", tcStatus, tnProcessrequest, loLdcommon, "AND 1=1", "IN300001", "X",
                tcGrossdetails + " GROUP BY acctable.acccode, ob.code, ob.scripcode, scrip.cd_demat", 0, "", tnMarformula, new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(),
                0, ldDay, 0, tcBenidxmlfile, 0, 1);
        }

        [Fact]
        public void ListsEachClientsTransferableHoldingAndTheObligations()
        {
            Seed("11");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("11");
            DataSet loResult = Run(loLdcommon, 0, "none.xml");
            // The expected message carries the count 2, matching the two Table1 rows asserted
            // next; the single-row tests expect OK 1.
            Assert.Equal("OK 2", loLdcommon.gcErrormessage);
            DataTable loTable1 = loResult.Tables["Table1"];
            Assert.Equal(new[] { "C001", "C002" }, new[] { loTable1.Rows[0]["code"], loTable1.Rows[1]["code"] });
            DataRow loAlpha = loTable1.Rows[0];
            Assert.Equal(("B001", "S001", "2024101"), ((string)loAlpha["bencode"], (string)loAlpha["scripcode"], (string)loAlpha["settno"]));
            // Traced from the seed for C001/S001: holding and free are 60 from client_holding, and
            // payout and net are 5 from the trade obligation. Demat is 100 and pledge is 10. The
            // listed qty of 60 equals the client holding, not the demat quantity.
            Assert.Equal(new decimal[] { 60, 60, 5, 5, 100, 10, 60 }, new[] { "holdingqty", "freeqty", "payoutqty", "netqty", "dematqty", "pledgeqty", "qty" }.Select(c => (decimal)loAlpha[c]));
            // C002 has no obligation or pledge, and its qty of 40 is again its client holding.
            Assert.Equal(("B002", 40m, "Y"), ((string)loTable1.Rows[1]["bencode"], (decimal)loTable1.Rows[1]["qty"], (string)loTable1.Rows[1]["clearflag"]));
            DataTable loTable2 = loResult.Tables["Table2"];
            Assert.Single(loTable2.Rows);
            // Table2 holds only the seeded obligation row, at its quantity of 10.
            Assert.Equal(("C001", "S001", 10m), ((string)loTable2.Rows[0]["code"], (string)loTable2.Rows[0]["scripcode"], (decimal)loTable2.Rows[0]["qty"]));
            // After a run the context's connection field is expected to be null, so a test that
            // needs a second run takes a fresh login, as the branch test does.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void ProcessRequestKeepsTheObligedRowsAtTheObligationQuantity()
        {
            Seed("12");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("12");
            DataTable loTable1 = Run(loLdcommon, 1, "none.xml").Tables["Table1"];
            Assert.Equal("OK 1", loLdcommon.gcErrormessage);
            // With process request 1 only the obliged client stays, and its qty drops from the
            // held 60 to the obligation's 10.
            Assert.Equal(("C001", 10m), ((string)loTable1.Rows[0]["code"], Convert.ToDecimal(loTable1.Rows[0]["qty"])));
        }

        [Fact]
        public void TheSelectionFileLimitsTheListAndIsNotKept()
        {
            Seed("13");
            DataTable loSelection = new DataTable();
            foreach (string lcColumn in new[] { "code", "bencode", "procflag", "scripcode" })
            {
                loSelection.Columns.Add(lcColumn);
            }
            // qty is typed double and transfermode int; the single row picks C002 with transfer
            // mode 3, which must come back in Table1.
            loSelection.Columns.Add("qty", typeof(double));
            loSelection.Columns.Add("transfermode", typeof(int));
            loSelection.Rows.Add("C002", "B002", "Y", "S002", 40, 3);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("13");
            DataTable loTable1 = Run(loLdcommon, 0, Db.Xml(loSelection)).Tables["Table1"];
            Assert.Equal("OK 1", loLdcommon.gcErrormessage);
            Assert.Equal(("C002", 3m), ((string)loTable1.Rows[0]["code"], (decimal)loTable1.Rows[0]["transfermode"]));
            // setclient is still empty after the run, so the selection is not kept in the
            // database.
            Assert.Equal(0m, Db.Query("SELECT COUNT(*) FROM setclient").Rows[0][0]);
        }

        [Fact]
        public void AConfiguredTransferModeShowsWithoutASelectionFile()
        {
            Seed("181");
            // The configured mode 4 applies only to C001 with S001, so C002 shows mode 0.
            Db.Exec("INSERT INTO bl_transfer_mode VALUES ('181', 'CM', 'G1', 'C001', 'S001', 'T', 'F', 4)");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("181");
            DataTable loTable1 = Run(loLdcommon, 0, "none.xml").Tables["Table1"];
            Assert.Equal(new[] { ("C001", 4m), ("C002", 0m) }, loTable1.Rows.Cast<DataRow>().Select(r => ((string)r["code"], Convert.ToDecimal(r["transfermode"]))));
        }

        [Fact]
        public void BranchAndSubHoLoginsListOnlyTheirBranchesClients()
        {
            Seed("182");
            // C002 moves to BR2, and a third client C003 with its own holdings is added in BR1.
            // C001 stays at HO.
            Db.Exec("UPDATE account SET branchcode = 'BR2' WHERE acc_type = '182' AND acccode = 'C002'", "INSERT INTO account VALUES ('182', 'C003', '2', 'BR1', 'A')",
                "INSERT INTO benmaster VALUES ('182', 'B003', 'C003', 'IN300001')", "INSERT INTO benholding VALUES ('182', 'B003', 'S001', 'INE000A01011', 30)",
                "INSERT INTO client_holding VALUES ('182', '182', 'C003', 'S001', 20, 'A', DATE '2024-06-01')", "INSERT INTO demat_holding VALUES ('182', 'B003', 'S001', 30, 'F', DATE '2024-06-01')");
            Ldcommon.ldclasslibrary loBranch = Db.Login("182");
            loBranch.gcBranchid = loBranch.gcBranchcode = "BR2";
            // A plain branch login at BR2 sees C002 alone.
            Assert.Equal(new object[] { "C002" }, Run(loBranch, 0, "none.xml").Tables["Table1"].Rows.Cast<DataRow>().Select(r => r["code"]));
            Ldcommon.ldclasslibrary loSubho = Db.Login("182");
            (loSubho.gcBranchid, loSubho.gnSubho, loSubho.gaSubbranchho) = ("BSUB", 1, new[] { "BR1", "BR2" });
            Assert.Equal(new object[] { "C003", "C002" }, Run(loSubho, 0, "none.xml").Tables["Table1"].Rows.Cast<DataRow>().Select(r => r["code"]));
        }

        [Fact]
        public void TheStatusListKeepsTheClientsOfThoseStatuses()
        {
            Seed("1831");
            Db.Exec("UPDATE account SET status = 'I' WHERE acc_type = '1831' AND acccode = 'C002'");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("1831");
            // The status list is written as quoted codes joined by |; only C002, set to status I,
            // matches.
            Assert.Equal(new object[] { "C002" }, Run(loLdcommon, 0, "none.xml", "'I'|'D'").Tables["Table1"].Rows.Cast<DataRow>().Select(r => r["code"]));
        }

        [Fact]
        public void TheMarginFormulaTakesTheGrossFilterOnLedgerAndTheBranchAsTheObligationFormulaDoes()
        {
            Seed("1832");
            // Of the three margin rows, C001's falls outside branch BR2 and C002's S001 row fails
            // the gross filter on S002. That leaves one row, whose last value 6 is the expected
            // qty.
            Db.Exec("UPDATE account SET branchcode = 'BR2' WHERE acc_type = '1832' AND acccode = 'C002'",
                "INSERT INTO margin_obligation VALUES ('1832', 'C001', 'S001', 8, 6), ('1832', 'C002', 'S002', 8, 6), ('1832', 'C002', 'S001', 3, 9)");
            Ldcommon.ldclasslibrary loBranch = Db.Login("1832");
            loBranch.gcBranchid = loBranch.gcBranchcode = "BR2";
            DataTable loTable2 = Run(loBranch, 0, "none.xml", "ALL", 1, " AND ledger.scripcode = 'S002'").Tables["Table2"];
            Assert.Equal(("C002", "S002", 6m), ((string)loTable2.Rows[0]["code"], (string)loTable2.Rows[0]["scripcode"], (decimal)loTable2.Rows[0]["qty"]));
            Assert.Single(loTable2.Rows);
        }

        [Fact]
        public void AClosedConnectionIsRefused()
        {
            // No rows are seeded for firm 14; closing the connection first must make the job
            // return null with its own message.
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("14");
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon, 0, "none.xml"));
            Assert.Equal("Connection is not open!", loLdcommon.gcErrormessage);
        }
    }
}
