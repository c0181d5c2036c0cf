using System;
using System.Data;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class PledgetoclientTests
    {
        // Two clients on one CDSL DP: the first holds ALPHA and has a pay-out of it due, the second holds BETA,
        // owns BETA in the firm's CUSPA account and has part of it pledged from the beneficiary account.
        private static void Seed(string tcFirm, int tnFinid)
        {
            string lcA = tcFirm + "', " + tnFinid + ", ";
            string lcB = tcFirm + "', " + (tnFinid + 1) + ", ";
            Db.Exec(
                "INSERT INTO setupparameters VALUES ('" + tcFirm + "', 2024, DATE '2024-04-01', DATE '2025-03-31', DATE '2024-04-01', DATE '2025-03-31')",
                "INSERT INTO dpmaster VALUES ('" + tcFirm + "', '12081600', 'CDSL DP ONE', 2)",
                "INSERT INTO finclient VALUES ('" + lcA + "'C1', 'CLIENT ONE', 'A', 'N'), ('" + lcB + "'C2', 'CLIENT TWO', 'A', 'N')",
                "INSERT INTO clientdemat VALUES ('" + lcA + "2, 12081600, 'A" + tnFinid + "', 'HO', 'A', DATE '2020-01-01', 'Y', 'N'), ('" + lcB + "2, 12081600, 'B" + tnFinid + "', 'HO', 'A', DATE '2020-01-01', 'Y', 'N')",
                "INSERT INTO securitymaster SELECT 'INE000A01011', 'ALPHA INDUSTRIES LTD', 100, 'Y', 'N' UNION ALL SELECT 'INE000B01012', 'BETA MOTORS LTD', 50, 'Y', 'N' EXCEPT SELECT * FROM securitymaster",
                "INSERT INTO securityrate VALUES ('" + tcFirm + "', 'INE000A01011', DATE '2024-06-04', 100, 20), ('" + tcFirm + "', 'INE000B01012', DATE '2024-06-04', 50, 10)",
                "INSERT INTO finbalance VALUES ('" + lcA + "'HO', 2024, DATE '2024-05-01', 'JV', -5000, 1, 2, 'P', 'C', 'N'), ('" + lcB + "'HO', 2024, DATE '2024-05-01', 'JV', 2000, 1, 2, 'P', 'C', 'N')",
                "INSERT INTO dematholding VALUES ('" + lcA + "2, 12081600, 'A" + tnFinid + "', 'INE000A01011', DATE '2024-06-01', 60, 0, 0), ('" + lcB + "2, 12081600, 'B" + tnFinid + "', 'INE000B01012', DATE '2024-06-01', 40, 0, 0)",
                "INSERT INTO payoutobligation VALUES ('" + lcA + "'INE000A01011', 'CM', '2024101', 'N', DATE '2024-06-06', 10, 0, 'O', 'HO')",
                "INSERT INTO cuspaentry VALUES ('" + lcB + "'INE000B01012', DATE '2024-06-03', 30, 'O')",
                "INSERT INTO benpledge VALUES ('" + lcB + "2, 12081600, 'B" + tnFinid + "', 'INE000B01012', 'P1', 20, 0, 0, 50, 10, DATE '2024-06-03', 'A', 'HO')");
        }

        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcDpid, short tnProcessrequest, string tcBenidxmlfile, int tnOnlyCuspaaccount)
        {
            DateTime ldDay = new DateTime(2024, 6, 5);
            return new bentoclient().Pledgetoclient(1, 0, new DateTime(2024, 4, 1), ldDay, 0, 0, ldDay, ldDay, ldDay, ldDay, ldDay, "BACK", 1, 0, 0, 0, "",
                tnProcessrequest, loLdcommon, tcDpid, "", "", 0, "", 0, new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(), ldDay, 0, tcBenidxmlfile, 0, 0, tnOnlyCuspaaccount, 0, 0);
        }

        [Fact]
        public void ListsEachClientsPledgeableHoldingsAndTheCuspaBalance()
        {
            Seed("G1", 101);
            DataTable loSelection = new DataTable();
            foreach (string lcColumn in new[] { "cllid", "depositoryid", "actno", "securityisin" })
            {
                loSelection.Columns.Add(lcColumn);
            }
            loSelection.Columns.Add("benpledgebal", typeof(double));
            loSelection.Rows.Add("101", "2", "A101", "INE000A01011", 5);
            loSelection.Rows.Add("102", "2", "B101", "INE000B01012", 8);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("G1");
            DataSet loResult = Run(loLdcommon, "2", 0, Db.Xml(loSelection), 0);
            Assert.Equal("OK 3", loLdcommon.gcErrormessage);
            DataTable loTable1 = loResult.Tables["Table1"];
            Assert.Equal(new object[] { 101m, 102m, 102m }, new[] { loTable1.Rows[0]["finid"], loTable1.Rows[1]["finid"], loTable1.Rows[2]["finid"] });
            Assert.Equal(("CLIENT", 70m, 5m, -5000m, 5600m, 0m), ((string)loTable1.Rows[0]["pledgesource"], (decimal)loTable1.Rows[0]["availableqty"], (decimal)loTable1.Rows[0]["requestqty"], (decimal)loTable1.Rows[0]["ledgerbal"], (decimal)loTable1.Rows[0]["pbal"], (decimal)loTable1.Rows[0]["bpbal"]));
            Assert.Equal(("CUSPA", 30m, 8m, 1350m, 900m), ((string)loTable1.Rows[2]["pledgesource"], (decimal)loTable1.Rows[2]["availableqty"], (decimal)loTable1.Rows[2]["requestqty"], (decimal)loTable1.Rows[2]["pbal"], (decimal)loTable1.Rows[2]["bpbal"]));
            DataRow loBenpledge = (DataRow)Assert.Single(loResult.Tables["Table2"].Rows);
            Assert.Equal(("B101", 900m, 20m), ((string)loBenpledge["actno"], (decimal)loBenpledge["bpbal"], (decimal)loBenpledge["balanceqty"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void CuspaOnlyProcessRequestTakesTheBeneficiaryPledgeBalance()
        {
            Seed("G2", 201);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("G2");
            DataRow loRow = (DataRow)Assert.Single(Run(loLdcommon, "2", 1, "none.xml", 1).Tables["Table1"].Rows);
            Assert.Equal("OK 1", loLdcommon.gcErrormessage);
            Assert.Equal((202m, 30m, 900m, 900m), ((decimal)loRow["finid"], (decimal)loRow["cuspaasonqty"], (decimal)loRow["bpbal"], (decimal)loRow["pbal"]));
        }

        [Fact]
        public void AnUnknownDepositoryIsReported()
        {
            Seed("G3", 301);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("G3");
            Assert.Null(Run(loLdcommon, "9", 0, "none.xml", 0));
            Assert.Equal("DP does not exist in the DP master for depository id '9'.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
