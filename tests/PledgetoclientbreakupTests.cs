/*
 * Checks the Pledgetoclientbreakup job, which reads an XML file of client lines and returns the
 * pledgetoclient, pledgetoclient1 and pledgetoclient2 tables. Each test seeds firm-keyed pool rows
 * in scrip_bengroup and dpmbworking, together with relationship, scrip, branch, customer and
 * industry rows. It writes the lines through Lines, logs in with Db.Login and compares quantities,
 * per-DP totals and looked-up names. A missing file is expected to produce null and a message.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class PledgetoclientbreakupTests
    {
        [Fact]
        public void BreaksTheClientLinesUpOverThePoolHoldings()
        {
            Db.Exec(
                "INSERT INTO scrip_bengroup VALUES ('A5', 1, 'POOL1', 'Pool', 10, 'A5S1', 'IN309999', 'MH', 'CUS', '0', 'INE001', 'P1'), ('A5', 2, 'POOL2', 'Pool', 10, 'A5S2', 'IN309999', 'MH', 'CUS', 'K2', 'INE002', 'P2')",
                "INSERT INTO dpmbworking VALUES ('A5', 'IN309999', 'POOL1', 'P1', 'Pool One'), ('A5', 'IN309999', 'POOL2', 'P2', 'Pool Two')",
                "INSERT INTO relationship VALUES ('R1', 'Rel One', 'RONE', 'r1@x.in', '111', '9000000001', NULL, 'Addr 1', NULL, NULL), ('R2', 'Rel Two', 'RTWO', 'r2@x.in', '222', NULL, '9000000002', NULL, 'Addr 2', NULL)",
                "INSERT INTO scrip1 VALUES ('A5S1', 'INE001', DATE '2024-03-01', 'SEC1', 'IND1'), ('A5S2', 'INE002', DATE '2024-03-01', 'SEC2', 'IND2')",
                "INSERT INTO itemp_branch_detail VALUES (10, 'Main', '1')",
                "INSERT INTO cliparty VALUES ('A5', 'MH', 'CUS', 'K2', 'R2', 'CUSTWO', 'SEC2', 10, '9111', NULL, 'Cust addr', NULL, NULL)",
                "INSERT INTO industrycodes VALUES ('SEC2', 'IND2', 'Autos')");
            // Four lines: the third has quantity 0 and the second is marked as a virtual entry.
            string lcXml = Lines(new object[] { 100, "INE001", "A5S1", "IN300001", "CL0001", 0, 0, "R1" }, new object[] { 40, "INE001", "A5S1", "IN300001", "CL0001", 1, 1, "R1" },
                new object[] { 0, "INE001", "A5S1", "IN300001", "CL0001", 0, 0, "R1" }, new object[] { 30, "INE002", "A5S2", "IN300002", "CL0002", 0, 0, "R2" });
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A5");
            DataSet loResult = new bentoclient().Pledgetoclientbreakup(loLdcommon, lcXml, 0, 0, 0, 0, 0);
            // Each table holds three rows for the four lines, so the zero-quantity line is
            // expected to drop out.
            Assert.Equal(new[] { 3, 3, 3 }, new[] { "pledgetoclient", "pledgetoclient1", "pledgetoclient2" }.Select(t => loResult.Tables[t].Rows.Count));
            DataRow[] laRows = loResult.Tables["pledgetoclient"].Select("", "dpqty");
            // dpqtyf totals the lines of one DP id and instrument, 100 + 40 = 140 for IN300001,
            // and only the virtual line shows Y.
            Assert.Equal(new[] { ("IN300002", 30m, 30m, ""), ("IN300001", 40m, 140m, "Y"), ("IN300001", 100m, 140m, "") },
                laRows.Select(r => ((string)r["dpid"], (decimal)r["dpqty"], (decimal)r["dpqtyf"], Convert.ToString(r["virtualentrydesc"]))));
            // The IN300002 line is expected to take Pool Two from its pool, R2's id and name
            // joined as branchid, and its mobile number and first address line from R2's
            // relationship row.
            Assert.Equal(("Pool Two", "R2 Rel Two", "Rel Two", "9000000002", "Addr 2"),
                ((string)laRows[0]["benname"], (string)laRows[0]["branchid"], (string)laRows[0]["relationshipdescription"], (string)laRows[0]["mobileno"], (string)laRows[0]["cus_add1_x"]));
            // The customer row comes from cliparty with the industry description looked up in
            // industrycodes, and Autos picks it out here.
            DataRow loCustomer = loResult.Tables["pledgetoclient2"].Select("industrydesc = 'Autos'").Single();
            Assert.Equal(("CL0002", "CUSTWO", "9111"), ((string)loCustomer["clientid"], (string)loCustomer["shortname"], (string)loCustomer["mobileno"]));
            Assert.Null(loLdcommon.gcConn);
        }

        // BK3: five lines over three clients (CL0011 holds two instruments); XX9 has a pool of its own in the same scrip.
        [Fact]
        public void ARerunBreaksUpOnlyItsOwnLinesAndAnotherFirmsPoolStaysOut()
        {
            Db.Exec(
                "INSERT INTO scrip_bengroup VALUES ('BK3', 1, 'BKPOOL1', 'Pool', 23, 'BK3S1', 'IN309999', 'MH', 'CUS', '0', 'INEBK1', 'P1'), ('BK3', 2, 'BKPOOL2', 'Pool', 23, 'BK3S2', 'IN309999', 'MH', 'CUS', 'BKC2', 'INEBK2', 'P2'), ('XX9', 1, 'XXPOOL', 'Pool', 23, 'BK3S1', 'IN309998', 'MH', 'CUS', '0', 'INEBK1', 'P1')",
                "INSERT INTO dpmbworking VALUES ('BK3', 'IN309999', 'BKPOOL1', 'P1', 'BK Pool One'), ('BK3', 'IN309999', 'BKPOOL2', 'P2', 'BK Pool Two'), ('XX9', 'IN309998', 'XXPOOL', 'P1', 'Other Firm Pool')",
                "INSERT INTO relationship (cus_smic_code, relationshipdesc) VALUES ('B1', 'BK Rel One'), ('B2', 'BK Rel Two')",
                "INSERT INTO scrip1 VALUES ('BK3S1', 'INEBK1', DATE '2024-03-01', 'BKSEC', 'BKIND'), ('BK3S2', 'INEBK2', DATE '2024-03-01', 'BKSEC', 'BKIND')",
                "INSERT INTO itemp_branch_detail VALUES (23, 'BK Branch', '1')",
                "INSERT INTO cliparty VALUES ('BK3', 'MH', 'CUS', 'BKC1', 'B1', 'BKCUST', 'BKSEC', 23, '9222', NULL, 'BK addr', NULL, NULL)",
                "INSERT INTO industrycodes VALUES ('BKSEC', 'BKIND', 'BK Industry')");
            // CL0011 has 25 and 15 of INEBK1 on DP IN300011 and also 5 of INEBK2 on that DP.
            string lcXml = Lines(new object[] { 25, "INEBK1", "BK3S1", "IN300011", "CL0011", 0, 0, "B1" }, new object[] { 15, "INEBK1", "BK3S1", "IN300011", "CL0011", 0, 0, "B1" },
                new object[] { 12, "INEBK1", "BK3S1", "IN300012", "CL0012", 0, 0, "B1" }, new object[] { 60, "INEBK2", "BK3S2", "IN300013", "CL0013", 0, 0, "B2" },
                new object[] { 5, "INEBK2", "BK3S2", "IN300011", "CL0011", 0, 0, "B2" });
            // Two runs over the same file must give identical tables, so a rerun is expected to
            // break up only its own lines and not add to the first run's lines.
            for (int lnRun = 1; lnRun <= 2; lnRun++)
            {
                DataSet loResult = new bentoclient().Pledgetoclientbreakup(Db.Login("BK3"), lcXml, 0, 0, 0, 0, 0);
                // dpqtyf sums only lines with the same DP and instrument: 25 + 15 = 40 for INEBK1
                // on IN300011, while the INEBK2 line there stays at 5.
                Assert.Equal(new[] { ("IN300011", 5m, 5m), ("IN300012", 12m, 12m), ("IN300011", 15m, 40m), ("IN300011", 25m, 40m), ("IN300013", 60m, 60m) },
                    loResult.Tables["pledgetoclient"].Select("", "dpqty").Select(r => ((string)r["dpid"], (decimal)r["dpqty"], (decimal)r["dpqtyf"])));
                // Every customer row names BK3's first pool, and XX9's pool in the same scrip code
                // never appears.
                Assert.Equal(Enumerable.Repeat("BK Pool One", 6), loResult.Tables["pledgetoclient2"].Rows.Cast<DataRow>().Select(r => (string)r["benname"]));
            }
        }

        [Fact]
        public void AMissingFileIsReported()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A6");
            // A file name that does not exist makes the job return null and report the name in
            // gcErrormessage.
            Assert.Null(new bentoclient().Pledgetoclientbreakup(loLdcommon, "nofile.xml", 0, 0, 0, 0, 0));
            Assert.Equal("XML query file name : nofile.xml not availabile", loLdcommon.gcErrormessage);
        }

        // The caller's XML file: one line per (Qty, Instrumentid, Scripcd, Dpid, Clientid, Virtual_entry, Virtual_entry_value, RELATIONSHIPID).
        private static string Lines(params object[][] taLines)
        {
            // Qty is a double and the two virtual-entry columns are longs; the schema that Db.Xml
            // writes carries these types into the file.
            DataTable loXml = new DataTable("breakup");
            loXml.Columns.Add("Qty", typeof(double));
            foreach (string lcColumn in new[] { "Instrumentid", "Scripcd", "Dpid", "Clientid" })
            {
                loXml.Columns.Add(lcColumn);
            }
            loXml.Columns.Add("Virtual_entry", typeof(long));
            loXml.Columns.Add("Virtual_entry_value", typeof(long));
            loXml.Columns.Add("RELATIONSHIPID");
            foreach (object[] laLine in taLines)
            {
                loXml.Rows.Add(laLine);
            }
            return Db.Xml(loXml);
        }
    }
}
