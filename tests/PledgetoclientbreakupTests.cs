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
            DataTable loXml = new DataTable("breakup");
            loXml.Columns.Add("Qty", typeof(double));
            foreach (string lcColumn in new[] { "Instrumentid", "Scripcd", "Dpid", "Clientid" })
            {
                loXml.Columns.Add(lcColumn);
            }
            loXml.Columns.Add("Virtual_entry", typeof(long));
            loXml.Columns.Add("Virtual_entry_value", typeof(long));
            loXml.Columns.Add("RELATIONSHIPID");
            loXml.Rows.Add(100, "INE001", "A5S1", "IN300001", "CL0001", 0, 0, "R1");
            loXml.Rows.Add(40, "INE001", "A5S1", "IN300001", "CL0001", 1, 1, "R1");
            loXml.Rows.Add(0, "INE001", "A5S1", "IN300001", "CL0001", 0, 0, "R1");
            loXml.Rows.Add(30, "INE002", "A5S2", "IN300002", "CL0002", 0, 0, "R2");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A5");
            DataSet loResult = new bentoclient().Pledgetoclientbreakup(loLdcommon, Db.Xml(loXml), 0, 0, 0, 0, 0);
            Assert.Equal(new[] { 3, 3, 3 }, new[] { "pledgetoclient", "pledgetoclient1", "pledgetoclient2" }.Select(t => loResult.Tables[t].Rows.Count));
            DataRow[] laRows = loResult.Tables["pledgetoclient"].Select("", "dpqty");
            Assert.Equal(new[] { ("IN300002", 30m, 30m, ""), ("IN300001", 40m, 140m, "Y"), ("IN300001", 100m, 140m, "") },
                laRows.Select(r => ((string)r["dpid"], (decimal)r["dpqty"], (decimal)r["dpqtyf"], Convert.ToString(r["virtualentrydesc"]))));
            Assert.Equal(("Pool Two", "R2 Rel Two", "Rel Two", "9000000002", "Addr 2"),
                ((string)laRows[0]["benname"], (string)laRows[0]["branchid"], (string)laRows[0]["relationshipdescription"], (string)laRows[0]["mobileno"], (string)laRows[0]["cus_add1_x"]));
            DataRow loCustomer = loResult.Tables["pledgetoclient2"].Select("industrydesc = 'Autos'").Single();
            Assert.Equal(("CL0002", "CUSTWO", "9111"), ((string)loCustomer["clientid"], (string)loCustomer["shortname"], (string)loCustomer["mobileno"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void AMissingFileIsReported()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A6");
            Assert.Null(new bentoclient().Pledgetoclientbreakup(loLdcommon, "nofile.xml", 0, 0, 0, 0, 0));
            Assert.Equal("XML query file name : nofile.xml not availabile", loLdcommon.gcErrormessage);
        }
    }
}
