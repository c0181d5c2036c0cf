/*
 * Runs bentoclient.bentocliformula on a seeded firm and reads the per-ISIN "securities" table it
 * returns. Seed inserts securities, clients, holdings, ledger and POA rows into the database and
 * returns the XML securities and request files. RunForTheFirstClient passes a demat-details
 * condition so that only client C1 is valued. The tests check that each client's debit, holdings
 * and POA lines stay its own. They also check the F&O balance sign and how the debit is set
 * against stock value. Securities and client codes carry the firm code, so tests sharing one
 * database do not see each other's rows.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentocliformulaTests
    {
        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile, string tcReqXmlfile, string tcDematdetails = "", short tnIncludefobal = 0, int tnIncludemargin = 0)
        {
            DateTime ldDay = new DateTime(2024, 6, 28);
            // The settlement date is 30 June and the other dates are 28 June. A holding credited
            // on 29 June therefore falls after the holding-up-to date. Only the F&O and margin
            // switches can be varied by callers.
            return new bentoclient().bentocliformula(new DateTime(2024, 6, 30), tnIncludefobal, ldDay, 0, 0, 0, 0, ldDay, 0, ldDay, ldDay, loLdcommon, "",
                tcXmlFile, tcReqXmlfile, tcDematdetails, 0, 0, 0, "", false, 0, 0, 0, ldDay, tnIncludemargin, 0, 0, 0, 0, 0, 0, 0, ldDay, false, 0, 0);
        }

        // Firm tcFirm: client C1 owes 25000 (and has an F&O credit of 5000), holds GAMMA (60 + 40, 10 of them under a POA line)
        // and DELTA (60, and 40 credited after the holding-up-to date); C2 is in credit by 8000 and holds GAMMA and OMEGA;
        // C9 is closed; C1 is also a client of tcOtherfirm. Returns C1's securities file and request file.
        private static string[] Seed(string tcFirm, string tcOtherfirm)
        {
            // ISINs embed the firm code so two tests seeding different firms never insert the same
            // security twice.
            string lcGamma = "INE" + tcFirm + "GAMMA1", lcDelta = "INE" + tcFirm + "DELTA1", lcOmega = "INE" + tcFirm + "OMEGA1";
            Db.Exec(
                $"INSERT INTO cln_security VALUES ('{lcGamma}', 'GAMMA', '0', 1, 500, 500, 20, 1, 0, 1, 'N', 'A', 10, 'EQ', 'NSE', 'IT'), ('{lcDelta}', 'DELTA', '0', 1, 200, 200, 10, 1, 0, 1, 'N', 'A', 10, 'EQ', 'NSE', 'IT'), ('{lcOmega}', 'OMEGA', '0', 1, 20, 20, 10, 1, 0, 1, 'N', 'A', 10, 'EQ', 'NSE', 'IT')",
                $"INSERT INTO cln_client (firmnumber, clientcode, finid, branchcode, status) VALUES ('{tcFirm}', '{tcFirm}C1', 1, 'HO', 'A'), ('{tcFirm}', '{tcFirm}C2', 2, 'HO', 'A'), ('{tcFirm}', '{tcFirm}C9', 9, 'HO', 'C'), ('{tcOtherfirm}', '{tcFirm}C1', 1, 'HO', 'A')",
                $"INSERT INTO cln_holding (firmnumber, clientcode, bencode, isin, holdingdate, freeqty, pledgeqty, mtfflag, approved) VALUES ('{tcFirm}', '{tcFirm}C1', 'D1', '{lcGamma}', DATE '2024-06-01', 60, 0, 0, 2), ('{tcFirm}', '{tcFirm}C1', 'D2', '{lcGamma}', DATE '2024-06-01', 40, 0, 0, 2), ('{tcFirm}', '{tcFirm}C1', 'D1', '{lcDelta}', DATE '2024-06-01', 60, 0, 0, 2), ('{tcFirm}', '{tcFirm}C1', 'D2', '{lcDelta}', DATE '2024-06-29', 40, 0, 0, 2), "
                    + $"('{tcFirm}', '{tcFirm}C2', 'D3', '{lcGamma}', DATE '2024-06-01', 200, 0, 0, 2), ('{tcFirm}', '{tcFirm}C2', 'D3', '{lcOmega}', DATE '2024-06-01', 500, 0, 0, 2), ('{tcFirm}', '{tcFirm}C9', 'D9', '{lcGamma}', DATE '2024-06-01', 50, 0, 0, 2), ('{tcOtherfirm}', '{tcFirm}C1', 'D4', '{lcGamma}', DATE '2024-06-01', 300, 0, 0, 2)",
                $"INSERT INTO cln_ledger (firmnumber, clientcode, ledgertype, datepart, fin_year, dramt, cramt, status) VALUES ('{tcFirm}', '{tcFirm}C1', 'N', DATE '2024-06-10', 2024, 25000, 0, 'A'), ('{tcFirm}', '{tcFirm}C2', 'N', DATE '2024-06-10', 2024, 0, 8000, 'A'), ('{tcFirm}', '{tcFirm}C1', 'FOBAL', DATE '2024-06-12', 2024, 0, 5000, 'A'), ('{tcOtherfirm}', '{tcFirm}C1', 'N', DATE '2024-06-10', 2024, 90000, 0, 'A')",
                $"INSERT INTO cln_poa (firmnumber, clientcode, isin, poadate, qty, status, pledgetype, mtfflag) VALUES ('{tcFirm}', '{tcFirm}C1', '{lcGamma}', DATE '2024-06-01', 10, 'A', 'POA', 0)");
            // Both files are built in memory and written by Db.Xml. Only their paths are passed
            // on.
            DataTable loSecurities = new DataTable(), loRequest = new DataTable();
            foreach (string lcColumn in new[] { "isincode", "calc_isin", "clientcode", "akshara", "commodity_prodtype", "dpaccount" })
            {
                loSecurities.Columns.Add(lcColumn);
            }
            foreach (string lcColumn in new[] { "remvalpledg", "valuepercent", "valuepledged", "value_basedoncurrent", "comcol_factcurr", "blsqty_rem", "usedqty", "unitval", "reqqty" })
            {
                loSecurities.Columns.Add(lcColumn, typeof(double));
            }
            foreach (object[] laRow in new[] { new object[] { lcGamma, "D1", 60, 500 }, new object[] { lcGamma, "D2", 40, 500 }, new object[] { lcDelta, "D1", 60, 200 }, new object[] { lcDelta, "D2", 40, 200 }, new object[] { lcOmega, "D1", 0, 20 } })
            {
                // The values fill the six text columns, then remvalpledg, valuepercent,
                // valuepledged and value_basedoncurrent at 0, comcol_factcurr at 1, the remaining
                // quantity, usedqty 0, the unit value and reqqty 0.
                loSecurities.Rows.Add(laRow[0], "", tcFirm + "C1", "A", "E", laRow[1], 0, 0, 0, 0, 1, laRow[2], 0, laRow[3], 0);
            }
            foreach (string lcColumn in new[] { "isin", "skey", "omtf_regular" })
            {
                loRequest.Columns.Add(lcColumn);
            }
            loRequest.Columns.Add("thirteendaysup", typeof(double));
            loRequest.Columns.Add("MUTHAIRCUT_DBAMT", typeof(double));
            foreach (string lcIsin in new[] { lcGamma, lcDelta, lcOmega })
            {
                // One REGULAR request row per ISIN, all on D1 with zero figures.
                loRequest.Rows.Add(lcIsin, "D1", "REGULAR", 0, 0);
            }
            return new[] { Db.Xml(loSecurities), Db.Xml(loRequest) };
        }

        // C1's run, as the caller makes it: its demat details name the client. The figures of GAMMA, DELTA and OMEGA, in that order.
        private static decimal[][] RunForTheFirstClient(string tcFirm, string[] taFiles, short tnIncludefobal, int tnIncludemargin, params string[] taColumns)
        {
            // The demat details are a condition on the hd alias, naming C1. They are appended by
            // the callee, so the figures cover C1 only.
            DataTable loValues = Run(Db.Login(tcFirm), taFiles[0], taFiles[1], $" and hd.clientcode = '{tcFirm}C1'", tnIncludefobal, tnIncludemargin).Tables["securities"];
            // Rows.Find works only because the securities table is keyed by ISIN. An ISIN missing
            // from it would make Find return null, and the indexer would then throw.
            return new[] { "GAMMA1", "DELTA1", "OMEGA1" }.Select(c => taColumns.Select(lcColumn => Convert.ToDecimal(loValues.Rows.Find("INE" + tcFirm + c)[lcColumn])).ToArray()).ToArray();
        }

        // C1's own figures: its debit of 25000 (not netted with C2's credit, nor with its debit in firm H4), its 100 GAMMA with
        // one POA line of 10, its 60 DELTA held by the holding-up-to date. C2's further credit and holdings, and closing C2, change nothing.
        [Fact]
        public void EachClientsFiguresComeFromItsOwnRows()
        {
            string[] laFiles = Seed("H3", "H4"), laColumns = { "haircut_dbamt", "holdqty", "stockvalue", "poaqty", "poabal", "pledged_qty" };
            decimal[][] laFigures = RunForTheFirstClient("H3", laFiles, 0, 0, laColumns);
            // GAMMA: holding 60+40=100 at 500 gives 50000, POA 10×500=5000, and 25000 pledged to
            // cover the debit. DELTA: only the 60 held by 28 June, 60×200=12000, which is short of
            // 25000, so 0 is pledged. OMEGA: nothing. Every row carries C1's 25000 debit, without
            // C2's credit or the 90000 owed in H4.
            Assert.Equal(new[] { new decimal[] { 25000, 100, 50000, 10, 5000, 25000 }, new decimal[] { 25000, 60, 12000, 0, 0, 0 }, new decimal[] { 25000, 0, 0, 0, 0, 0 } }, laFigures);
            // C2 gets closed, gains a 30000 credit and 70 DELTA. None of this should move C1's
            // figures.
            Db.Exec("UPDATE cln_client SET status = 'C' WHERE firmnumber = 'H3' AND clientcode = 'H3C2'",
                "INSERT INTO cln_ledger (firmnumber, clientcode, ledgertype, datepart, fin_year, dramt, cramt, status) VALUES ('H3', 'H3C2', 'N', DATE '2024-06-11', 2024, 0, 30000, 'A')",
                "INSERT INTO cln_holding (firmnumber, clientcode, bencode, isin, holdingdate, freeqty, pledgeqty, mtfflag, approved) VALUES ('H3', 'H3C2', 'D3', 'INEH3DELTA1', DATE '2024-06-02', 70, 0, 0, 2)");
            Assert.Equal(laFigures, RunForTheFirstClient("H3", laFiles, 0, 0, laColumns));
        }

        // With the F&O balance included, C1's F&O credit of 5000 counts once, in net_fobal, negative (a debit there is what
        // must be covered); the ledger debit stays 25000 and GAMMA's pledgeable value 25000.
        [Fact]
        public void TheFoBalanceCountsOnceWithTheSignTheCalculationExpects()
        {
            // Firm H5 with both the F&O balance and margin switches on.
            decimal[][] laFigures = RunForTheFirstClient("H5", Seed("H5", "H6"), 1, 1, "haircut_dbamt", "net_fobal", "pledged_qty");
            // The 5000 F&O credit appears once, as -5000 in net_fobal. The ledger debit and
            // GAMMA's 25000 stay as before.
            Assert.Equal(new decimal[] { 25000, -5000, 25000 }, laFigures[0]);
        }

        // One client holding two securities and owing 20000 on the ledger: ALPHA (100 at 500, prev. 480) covers the
        // debit and leaves 30000 to pledge, BETA (50 at 200) cannot cover it.
        [Fact]
        public void SharesThePledgeableValueOverTheHoldingRows()
        {
            Db.Exec(
                "INSERT INTO cln_security VALUES ('INE001H01011', 'ALPHA LTD', '0', 1, 500, 480, 20, 0.8, 0, 1, 'N', 'A', 10, 'EQ', 'NSE', 'IT'), ('INE002H01019', 'BETA LTD', '0', 1, 200, 200, 10, 1, 0, 1, 'N', 'A', 10, 'EQ', 'NSE', 'AUTO')",
                "INSERT INTO cln_client (firmnumber, clientcode, finid, branchcode, status) VALUES ('H1', 'H1C1', 101, 'HO', 'A')",
                "INSERT INTO cln_holding (firmnumber, clientcode, bencode, isin, holdingdate, freeqty, pledgeqty, mtfflag, approved) VALUES ('H1', 'H1C1', 'D1', 'INE001H01011', DATE '2024-06-01', 100, 0, 0, 2), ('H1', 'H1C1', 'D1', 'INE002H01019', DATE '2024-06-01', 50, 0, 0, 2)",
                "INSERT INTO cln_ledger (firmnumber, clientcode, ledgertype, datepart, fin_year, dramt, cramt, status) VALUES ('H1', 'H1C1', 'N', DATE '2024-06-10', 2024, 20000, 0, 'A')");
            DataTable loSecurities = new DataTable();
            foreach (string lcColumn in new[] { "isincode", "calc_isin", "clientcode", "akshara", "commodity_prodtype", "dpaccount" })
            {
                loSecurities.Columns.Add(lcColumn);
            }
            foreach (string lcColumn in new[] { "remvalpledg", "valuepercent", "valuepledged", "value_basedoncurrent", "comcol_factcurr", "blsqty_rem", "usedqty", "unitval", "reqqty" })
            {
                loSecurities.Columns.Add(lcColumn, typeof(double));
            }
            // Two ALPHA lines (40 on D1, 100 on D2) and one BETA line. The fourth double,
            // value_basedoncurrent, is given 1, 2 and 3.
            loSecurities.Rows.Add("INE001H01011", "", "H1C1", "A", "E", "D1", 0, 0, 0, 1, 1, 40, 0, 500, 0);
            loSecurities.Rows.Add("INE001H01011", "", "H1C1", "A", "E", "D2", 0, 0, 0, 2, 1, 100, 0, 500, 0);
            loSecurities.Rows.Add("INE002H01019", "", "H1C1", "A", "E", "D1", 0, 0, 0, 3, 1, 50, 0, 200, 0);
            DataTable loRequest = new DataTable();
            loRequest.Columns.Add("isin");
            loRequest.Columns.Add("skey");
            loRequest.Columns.Add("omtf_regular");
            loRequest.Columns.Add("thirteendaysup", typeof(double));
            loRequest.Columns.Add("MUTHAIRCUT_DBAMT", typeof(double));
            // Only BETA is requested, as MTF with a MUTHAIRCUT_DBAMT of 30.
            loRequest.Rows.Add("INE002H01019", "D1", "MTF", 0, 30);
            DataSet loResult = Run(Db.Login("H1"), Db.Xml(loSecurities), Db.Xml(loRequest));
            DataTable loValues = loResult.Tables["securities"];
            DataRow loAlpha = loValues.Rows.Find("INE001H01011");
            // 100×500=50000, times 0.8 gives 40000, and 100×480=48000. Pledged is
            // 50000−20000=30000. 30000/48000 gives 62.5 and 30000/50000 gives 60.
            Assert.Equal(new decimal[] { 20000, 50000, 40000, 50000, 48000, 30000, 62.5m, 60 }, new[] { "haircut_dbamt", "stockvalue", "stockvalue_factor", "totalstockvalue", "comcol_sol", "pledged_qty", "valuepledged", "value_basedoncurrent" }.Select(c => (decimal)loAlpha[c]));
            // BETA's 50×200=10000 cannot cover the 20000 debit, so nothing is pledged on it.
            Assert.Equal(0m, (decimal)loValues.Rows.Find("INE002H01019")["pledged_qty"]);
            // The rows of tblsecurity follow the order of the securities file: ALPHA D1, ALPHA D2,
            // BETA D1.
            Assert.Equal(new double[] { 40, 20, 30 }, loResult.Tables["tblsecurity"].Rows.Cast<DataRow>().Select(r => (double)r["remvalpledg"]));
        }

        [Fact]
        public void AMissingSecuritiesFileIsReported()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("H2");
            // The file check returns null before the request file is read.
            Assert.Null(Run(loLdcommon, "/nonexistent/H2.xml", "/nonexistent/H2req.xml"));
            Assert.Equal("File : '/nonexistent/H2.xml' does not exists at specified path", loLdcommon.gcErrormessage);
        }
    }
}
