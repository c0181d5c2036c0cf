using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentocliformulaTests
    {
        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile, string tcReqXmlfile)
        {
            DateTime ldDay = new DateTime(2024, 6, 28);
            return new bentoclient().bentocliformula(new DateTime(2024, 6, 30), 0, ldDay, 0, 0, 0, 0, ldDay, 0, ldDay, ldDay, loLdcommon, "",
                tcXmlFile, tcReqXmlfile, "", 0, 0, 0, "", false, 0, 0, 0, ldDay, 0, 0, 0, 0, 0, 0, 0, 0, ldDay, false, 0, 0);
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
            loSecurities.Rows.Add("INE001H01011", "", "H1C1", "A", "E", "D1", 0, 0, 0, 1, 1, 40, 0, 500, 0);
            loSecurities.Rows.Add("INE001H01011", "", "H1C1", "A", "E", "D2", 0, 0, 0, 2, 1, 100, 0, 500, 0);
            loSecurities.Rows.Add("INE002H01019", "", "H1C1", "A", "E", "D1", 0, 0, 0, 3, 1, 50, 0, 200, 0);
            DataTable loRequest = new DataTable();
            loRequest.Columns.Add("isin");
            loRequest.Columns.Add("skey");
            loRequest.Columns.Add("omtf_regular");
            loRequest.Columns.Add("thirteendaysup", typeof(double));
            loRequest.Columns.Add("MUTHAIRCUT_DBAMT", typeof(double));
            loRequest.Rows.Add("INE002H01019", "D1", "MTF", 0, 30);
            DataSet loResult = Run(Db.Login("H1"), Db.Xml(loSecurities), Db.Xml(loRequest));
            DataTable loValues = loResult.Tables["securities"];
            DataRow loAlpha = loValues.Rows.Find("INE001H01011");
            Assert.Equal(new decimal[] { 20000, 50000, 40000, 50000, 48000, 30000, 62.5m, 60 }, new[] { "haircut_dbamt", "stockvalue", "stockvalue_factor", "totalstockvalue", "comcol_sol", "pledged_qty", "valuepledged", "value_basedoncurrent" }.Select(c => (decimal)loAlpha[c]));
            Assert.Equal(0m, (decimal)loValues.Rows.Find("INE002H01019")["pledged_qty"]);
            Assert.Equal(new double[] { 40, 20, 30 }, loResult.Tables["tblsecurity"].Rows.Cast<DataRow>().Select(r => (double)r["remvalpledg"]));
        }

        [Fact]
        public void AMissingSecuritiesFileIsReported()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("H2");
            Assert.Null(Run(loLdcommon, "/nonexistent/H2.xml", "/nonexistent/H2req.xml"));
            Assert.Equal("File : '/nonexistent/H2.xml' does not exists at specified path", loLdcommon.gcErrormessage);
        }
    }
}
