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
            // f is the firm code, already quoted for SQL.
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

        // Firm G7: K1-K5 over branches BX (blocked), BY and BZ; scrips T1 and T2 in the pool; a buy (K1)
        // and a sell (K5); K2 with two beneficiary accounts and a margin of 10 on a hold of 20 (T1); K3 with T1 and T2,
        // a pledge and a margin of 20 on a hold of 10 (T2), so a shortfall; K4's pay-out of 12 with 2 squared off;
        // MTF shortages K1 8 and K5 6; rates with haircuts and VaR/ELM as on the run's day.
        private static void SeedG7(string tcFirm)
        {
            // b opens a benmaster row up to the fifteenth character of the bencode. Appending a
            // digit and a quote completes codes like IN30000100000001.
            string f = "'" + tcFirm + "'", b = "(" + f + ", 'IN3000010000000";
            Db.Exec(
                "INSERT INTO account (acc_type, acccode, ac_type, branchcode, status, cho) VALUES (" + f + ", 'K1', '2', 'BX', 'A', 'HO'), (" + f + ", 'K2', '2', 'BY', 'A', 'HO'), (" + f + ", 'K3', '2', 'BY', 'A', 'HO'), (" + f + ", 'K4', '2', 'BZ', 'A', 'HO'), (" + f + ", 'K5', '2', 'BZ', 'A', 'HO')",
                "INSERT INTO scrip (acc_type, scripcode, company_nm, nsecashsymbol, cd_demat, isin, nbfceligible, mtfapproved) VALUES (" + f + ", 'T1', 'TEE ONE LTD', 'TONE', 'Y', 'INE000T01011', 1, 1), (" + f + ", 'T2', 'TEE TWO LTD', 'TTWO', 'Y', 'INE000T02012', 1, 1)",
                "INSERT INTO dpmaster VALUES (" + f + ", 'IN300001', 'DP ONE')",
                "INSERT INTO benmaster VALUES " + b + "1', 'K1', 'IN300001'), " + b + "2', 'K2', 'IN300001'), (" + f + ", 'IN30000100000022', 'K2', 'IN300001'), " + b + "3', 'K3', 'IN300001'), " + b + "4', 'K4', 'IN300001'), " + b + "5', 'K5', 'IN300001')",
                "INSERT INTO poa SELECT acc_type, code, bencode, DATE '2024-04-01', NULL, 'A' FROM benmaster WHERE acc_type = " + f,
                "INSERT INTO client_holding VALUES (" + f + ", " + f + ", 'K1', 'T1', 60, 'A', DATE '2024-06-01'), (" + f + ", " + f + ", 'K2', 'T1', 100, 'A', DATE '2024-06-01'), (" + f + ", " + f + ", 'K3', 'T1', 50, 'A', DATE '2024-06-01'), (" + f + ", " + f + ", 'K3', 'T2', 40, 'A', DATE '2024-06-01'), (" + f + ", " + f + ", 'K4', 'T1', 30, 'A', DATE '2024-06-01'), (" + f + ", " + f + ", 'K5', 'T2', 15, 'A', DATE '2024-06-01')",
                "INSERT INTO settlementmaster VALUES (" + f + ", 'NSE', 'N', 2024101, DATE '2024-06-03', DATE '2024-06-07')",
                "INSERT INTO obligation (acc_type, exchangecode, booktypecode, settlement, code, scripcode, buysell, qty, status, productcode) VALUES (" + f + ", 'NSE', 'N', 2024101, 'K1', 'T1', 'B', 10, 'O', 'CNC'), (" + f + ", 'NSE', 'N', 2024101, 'K5', 'T2', 'S', 5, 'O', 'CNC')",
                "INSERT INTO trade_obligation (acc_type, code, scripcode, segment, settno, qty, sqoffqty, buysell, payoutdate, status, productcode) VALUES (" + f + ", 'K4', 'T1', 'CM', '2024101', 12, 2, 'B', DATE '2024-06-06', 'O', 'CNC')",
                "INSERT INTO pledgedetail VALUES (" + f + ", 'IN30000100000003', 'T2', 4, 'P', DATE '2024-06-01')",
                "INSERT INTO margin_obligation (acc_type, code, scripcode, marginqty, holdqty, productcode) VALUES (" + f + ", 'K2', 'T1', 10, 20, 'CNC'), (" + f + ", 'K3', 'T2', 20, 10, 'CNC')",
                "INSERT INTO demat_holding VALUES (" + f + ", 'POOL000000000001', 'T1', 500, 'F', DATE '2024-06-05'), (" + f + ", 'POOL000000000001', 'T2', 500, 'F', DATE '2024-06-05')",
                "INSERT INTO scriprate VALUES (" + f + ", 'T1', DATE '2024-06-05', 100, 20), (" + f + ", 'T2', DATE '2024-06-05', 50, 10)",
                "INSERT INTO varmargin VALUES (" + f + ", 'T1', DATE '2024-06-05', 12.5, 3.5), (" + f + ", 'T2', DATE '2024-06-05', 15, 3.5)",
                "INSERT INTO setupparameters VALUES (" + f + ", 2024, DATE '2024-04-01', DATE '2025-03-31', DATE '2024-04-01', DATE '2025-03-31')",
                "INSERT INTO mtfshortage VALUES (" + f + ", 'K1', 'T1', 'MTF', DATE '2024-06-05', 8), (" + f + ", 'K5', 'T2', 'MTF', DATE '2024-06-05', 6)");
        }

        // The branch file: transfers of branches BR1 and BX are blocked.
        private static string Branches()
        {
            // A block of 1 blocks a branch. BY and BZ are absent from the file and stay unblocked.
            DataTable loBranches = new DataTable("branch");
            loBranches.Columns.Add("cBranchCode");
            loBranches.Columns.Add("block", typeof(short));
            loBranches.Rows.Add("BR1", 1);
            loBranches.Rows.Add("BR2", 0);
            loBranches.Rows.Add("BX", 1);
            return Db.Xml(loBranches);
        }

        private static DataTable Run(Ldcommon.ldclasslibrary loLdcommon, string tcBranchfile, int tnIgnoreelm)
        {
            DateTime ldDay = new DateTime(2024, 6, 5);
            // Pool accounts are picked by the POOL bencode prefix and DP id IN300001. tnIgnoreelm
            // 1 leaves ELM out of the cover. All dates are 5 June, the day of the seeded rates and
            // VaR.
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
            // VaR 15 plus ELM 3.5 is 18.5% of 40 shares at 50, which is 370. 370 / 45 = 8.2, and
            // it is kept as 9, so retained shares round up to a whole share.
            Assert.Equal((40m, 9m, 31m), ((decimal)loC2["marginfreedqty"], (decimal)loC2["retainqty"], (decimal)loC2["transferqty"]));
            // The connection comes back closed after a successful run.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        // Ignoring ELM leaves only the VaR to cover: 300 / 45 per share keeps 7 of C2's 40 back.
        [Fact]
        public void IgnoringElmKeepsLessBack()
        {
            Seed("I2");
            DataRow loC2 = Run(Db.Login("I2"), Branches(), 1).Rows[1];
            // 300 / 45 = 6.7, rounded up to 7.
            Assert.Equal((7m, 33m), ((decimal)loC2["retainqty"], (decimal)loC2["transferqty"]));
        }

        // K2's margin counts once over its two accounts: hold 20, retain 15, so 85 of its 100 are free and 73 go once
        // the VaR + ELM of 1360 less the collateral of 400 is kept back (12 at 80). K4's pay-out counts net of the 2
        // squared off (10). K5's row short of its MTF shortage still carries its VaR: 3 go with or without ELM.
        [Fact]
        public void AClientsMarginCountsOnceOverItsBeneficiaryAccounts()
        {
            SeedG7("G7");
            DataTable loResult = Run(Db.Login("G7"), Branches(), 0);
            // Rows come back by client, then scrip: K1, then K2 once for both its accounts, then
            // K3/T1, K3/T2, K4 and K5.
            DataRow loK1 = loResult.Rows[0], loK2 = loResult.Rows[1], loK4 = loResult.Rows[4];
            Assert.Equal((20m, 15m, 85m, 12m, 73m), ((decimal)loK2["marginholdqty"], (decimal)loK2["marginretainqty"], (decimal)loK2["marginfreedqty"], (decimal)loK2["retainqty"], (decimal)loK2["transferqty"]));
            // K4 has 40 free; 16% of 40 at 100 is 640, and 640 / 80 = 8 kept back, so 32 go.
            Assert.Equal((10m, 40m, 32m), ((decimal)loK4["payoutnetqty"], (decimal)loK4["marginfreedqty"], (decimal)loK4["transferqty"]));
            // K1 is in the blocked branch BX, so its row reads 0.
            Assert.Equal(("K1", 0m, "K5", 3m), ((string)loK1["acccode"], Convert.ToDecimal(loK1["transferqty"]), (string)loResult.Rows[5]["acccode"], (decimal)loResult.Rows[5]["transferqty"]));
            Assert.Equal(3m, (decimal)Run(Db.Login("G7"), Branches(), 1).Rows[5]["transferqty"]);
        }

        // K3's shortfall of 1733.25 is kept back once: T1 comes first and covers it (22 at 80), so all 9 free of T2 go.
        // VaR and rate rows dated after the run's day leave a re-run of that day as it was.
        [Fact]
        public void AClientsShortfallIsRetainedOnceOverItsScrips()
        {
            SeedG7("G8");
            // The second pass runs after rows dated 7 June with other rates are in. It must still
            // give the 5 June figures.
            for (int lnRun = 0; lnRun < 2; lnRun++)
            {
                DataTable loResult = Run(Db.Login("G8"), Branches(), 0);
                DataRow loT1 = loResult.Rows[2], loT2 = loResult.Rows[3];
                // 1733.25 / 80 = 21.7, rounded up to 22. T2 then keeps nothing back.
                Assert.Equal(("T1", 22m, 28m, "T2", 0m, 9m), ((string)loT1["scripcode"], (decimal)loT1["retainqty"], (decimal)loT1["transferqty"], (string)loT2["scripcode"], (decimal)loT2["retainqty"], (decimal)loT2["transferqty"]));
                Assert.Equal(32m, (decimal)loResult.Rows[4]["transferqty"]);
                Db.Exec("INSERT INTO scriprate VALUES ('G8', 'T1', DATE '2024-06-07', 80, 40), ('G8', 'T2', DATE '2024-06-07', 40, 30)",
                    "INSERT INTO varmargin VALUES ('G8', 'T1', DATE '2024-06-07', 25, 5), ('G8', 'T2', DATE '2024-06-07', 30, 5)");
            }
        }

        [Fact]
        public void AFirmWithNothingToTransferGetsNoTable()
        {
            // I3 is never seeded.
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("I3");
            Assert.Null(Run(loLdcommon, Branches(), 0));
            Assert.Equal("No beneficiary to beneficiary transfer found for the given dates and filter", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }
    }
}
