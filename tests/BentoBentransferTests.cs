using System;
using System.Data;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentoBentransferTests
    {
        // Two clients in two branches, their book stock, a settlement buy, a pay-out, a pledge, a margin
        // obligation, an MTF shortage, and the firm's pool account holding both scrips.
        private static void Seed(string tcFirm)
        {
            string f = "'" + tcFirm + "'";
            Db.Exec(
                "INSERT INTO account (acc_type, acccode, ac_type, branchcode, status, cho) VALUES (" + f + ", 'C1', '2', 'BR1', 'A', 'HO1'), (" + f + ", 'C2', '2', 'BR2', 'A', 'HO1')",
                "INSERT INTO scrip (acc_type, scripcode, company_nm, nsecashsymbol, cd_demat, isin, nbfceligible, mtfapproved) VALUES (" + f + ", 'S1', 'ALPHA LTD', 'ALPHA', 'Y', 'INE000A01011', 1, 1), (" + f + ", 'S2', 'BETA LTD', 'BETA', 'Y', 'INE000B01012', 1, 1)",
                "INSERT INTO dpmaster VALUES (" + f + ", 'IN300001', 'DP ONE')",
                "INSERT INTO benmaster VALUES (" + f + ", 'IN30000110000001', 'C1', 'IN300001'), (" + f + ", 'IN30000110000002', 'C2', 'IN300001')",
                "INSERT INTO poa VALUES (" + f + ", 'C1', 'IN30000110000001', DATE '2024-04-01', NULL, 'A'), (" + f + ", 'C2', 'IN30000110000002', DATE '2024-04-01', NULL, 'A')",
                "INSERT INTO client_holding VALUES (" + f + ", " + f + ", 'C1', 'S1', 100, 'A', DATE '2024-06-01'), (" + f + ", " + f + ", 'C2', 'S2', 50, 'A', DATE '2024-06-01')",
                "INSERT INTO settlementmaster VALUES (" + f + ", 'NSE', 'N', 2024101, DATE '2024-06-03', DATE '2024-06-07')",
                "INSERT INTO obligation (acc_type, exchangecode, booktypecode, settlement, code, scripcode, buysell, qty, status, productcode) VALUES (" + f + ", 'NSE', 'N', 2024101, 'C1', 'S1', 'B', 10, 'O', 'CNC')",
                "INSERT INTO trade_obligation (acc_type, code, scripcode, segment, settno, qty, sqoffqty, buysell, payoutdate, status, productcode) VALUES (" + f + ", 'C2', 'S2', 'CM', '2024101', 5, 0, 'B', DATE '2024-06-06', 'O', 'CNC')",
                "INSERT INTO pledgedetail VALUES (" + f + ", 'IN30000110000002', 'S2', 10, 'P', DATE '2024-06-01')",
                "INSERT INTO margin_obligation (acc_type, code, scripcode, marginqty, holdqty, productcode) VALUES (" + f + ", 'C1', 'S1', 10, 40, 'CNC')",
                "INSERT INTO demat_holding VALUES (" + f + ", 'POOL000000000001', 'S1', 500, 'F', DATE '2024-06-05'), (" + f + ", 'POOL000000000001', 'S2', 500, 'F', DATE '2024-06-05'), (" + f + ", 'IN30000110000001', 'S1', 20, 'F', DATE '2024-06-05')",
                "INSERT INTO scriprate VALUES (" + f + ", 'S1', DATE '2024-06-05', 100, 20), (" + f + ", 'S2', DATE '2024-06-05', 50, 10)",
                "INSERT INTO varmargin VALUES (" + f + ", 'S1', DATE '2024-06-05', 12.5, 3.5), (" + f + ", 'S2', DATE '2024-06-05', 15, 3.5)",
                "INSERT INTO setupparameters VALUES (" + f + ", 2024, DATE '2024-04-01', DATE '2025-03-31', DATE '2024-04-01', DATE '2025-03-31')",
                "INSERT INTO mtfshortage VALUES (" + f + ", 'C2', 'S2', 'MTF', DATE '2024-06-05', 5)");
        }

        // The branch file: transfers of branch BR1 are blocked.
        private static string Branches()
        {
            DataTable loBranches = new DataTable("branch");
            loBranches.Columns.Add("cBranchCode");
            loBranches.Columns.Add("block", typeof(short));
            loBranches.Rows.Add("BR1", 1);
            loBranches.Rows.Add("BR2", 0);
            return Db.Xml(loBranches);
        }

        private static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, string tcBranchfile, int tnIgnoreelm)
        {
            DateTime ldDay = new DateTime(2024, 6, 5);
            return new bentoclient().BentoBentransfer(0, 0, "", "", "", "", "", "", loLdcommon, "", new LdAddon.ldclasslibrary(),
                ldDay, ldDay.AddDays(1), ldDay, 0, " and h.bencode like 'POOL%'", 0, "", " and b.dp_id = 'IN300001'",
                0, 1, tcBranchfile, ldDay, 0, 0, new DateTime(2025, 3, 31), 0, tnIgnoreelm, ldDay, ldDay, ldDay, 0);
        }

        // Normal transfer: C1 may take 75 of its 90 free (15 stay for its margin obligation) but branch BR1 is
        // blocked, so its row comes back with 0; C2's 40 free lose 9 to cover VaR + ELM (370 / 45 per share).
        [Fact]
        public void NormalTransferKeepsTheMarginBackAndZeroesTheBlockedBranch()
        {
            Seed("I1");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("I1");
            DataTable loResult = Run(loLdcommon, Branches(), 0);
            Assert.Equal("OK 2", loLdcommon.gcErrormessage);
            Assert.Equal("BentoBentransfer", loResult.TableName);
            DataRow loC1 = loResult.Rows[0], loC2 = loResult.Rows[1];
            Assert.Equal(("C1", "BR1", 0m, 75m), ((string)loC1["acccode"], (string)loC1["cbranchcode"], Convert.ToDecimal(loC1["transferqty"]), (decimal)loC1["margintransferqty"]));
            Assert.Equal(("C2", "POOL000000000001", "IN30000110000002"), ((string)loC2["acccode"], (string)loC2["poolbencode"], (string)loC2["tobencode"]));
            Assert.Equal((40m, 9m, 31m), ((decimal)loC2["marginfreedqty"], (decimal)loC2["retainqty"], (decimal)loC2["transferqty"]));
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        // Ignoring ELM leaves only the VaR to cover: 300 / 45 per share keeps 7 of C2's 40 back.
        [Fact]
        public void IgnoringElmKeepsLessBack()
        {
            Seed("I2");
            DataRow loC2 = Run(Db.Login("I2"), Branches(), 1).Rows[1];
            Assert.Equal((7m, 33m), ((decimal)loC2["retainqty"], (decimal)loC2["transferqty"]));
        }

        [Fact]
        public void AFirmWithNothingToTransferGetsNoTable()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("I3");
            Assert.Null(Run(loLdcommon, Branches(), 0));
            Assert.Equal("No beneficiary to beneficiary transfer found for the given dates and filter", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }
    }
}
