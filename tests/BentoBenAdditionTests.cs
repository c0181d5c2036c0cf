/*
 * Exercises BentoBenAddition against the database reached through the Db helper, using firms C3,
 * C4 and C5. Run builds a two-line transfer table, serialises it with Db.Xml, logs in as the firm,
 * calls the method, checks the success message and closes the connection. Posted then reads back
 * the rows written to sdtlt for that firm. The first two tests compare those rows with productwise
 * off and on, and the third passes a path that does not exist.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentoBenAdditionTests
    {
        // Two transfer lines: one whose counter group differs from its own, one with no counter group.
        private static bool Run(string tcFirm, bool tlProductwise)
        {
            DataTable loLines = new DataTable();
            loLines.Columns.Add("qty", typeof(double));
            foreach (string lcColumn in new[] { "srprfrefno", "refno", "trty", "prd", "delno", "sbkdate", "drcr", "ctpccdtflg" })
            {
                loLines.Columns.Add(lcColumn);
            }
            loLines.Columns.Add("CtrTrtyGroup", typeof(int));
            loLines.Columns.Add("TrtyGroup", typeof(int));
            // Values follow the column order, so this line has qty 10, ctpccdtflg N, CtrTrtyGroup
            // 3 and TrtyGroup 5, which makes its counter group differ from its own.
            loLines.Rows.Add(10, "SR01", "R01", "19999", "CNC", "D1", "05/06/2024", "CR", "N", 3, 5);
            // DBNull in CtrTrtyGroup is why both group columns are typed int rather than left as
            // strings.
            loLines.Rows.Add(4, "SR02", "R02", "10", "MIS", "D2", "05/06/2024", "DR", "Y", DBNull.Value, 3);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login(tcFirm);
            // The dealer is passed with surrounding spaces so the tests can see whether each mode
            // trims it.
            bool llDone = new bentoclient().BentoBenAddition(loLdcommon, Db.Xml(loLines), new DateTime(2024, 6, 5), new DateTime(2024, 6, 6), " TRANSFER ", "NSE", "N", 2024101, tlProductwise);
            Assert.Equal("Beneficiary to client done", loLdcommon.gcErrormessage);
            loLdcommon.gcConn.Close();
            return llDone;
        }

        private static DataTable Posted(string tcFirm)
        {
            // The ORDER BY fixes the row order that the string comparisons in both tests depend
            // on.
            return Db.Query("SELECT trdt, trsubbrocd, trtrty, trinpt, trqty, trfqty, trproglvl, trft, trft1, trsubref, trglob, trtrdt, trrefdt, trdealer FROM sdtlt WHERE trbrcd = '" + tcFirm + "' ORDER BY trdt, trsubbrocd, trtrty");
        }

        [Fact]
        public void PostsTheBenIntoClientAndIntoBenLegsOfEachLine()
        {
            Assert.True(Run("C3", false));
            DataTable loRows = Posted("C3");
            // Each string joins trdt, trsubbrocd, trtrty, trinpt, trqty, trproglvl, trft and trft1
            // with spaces; the three spaces in the INTOBEN rows are an empty trtrty and an empty
            // trinpt.
            Assert.Equal(new[] { "R01 BEN-INTO-CLIENT 17 0 10 3 CR CR", "R01 INTOBEN   10 3 CR CR", "R02 BEN-INTO-CLIENT 7 1 4 3 DR DR", "R02 INTOBEN   4 3 DR DR" },
                loRows.Rows.Cast<DataRow>().Select(r => string.Join(" ", r["trdt"], r["trsubbrocd"], r["trtrty"], r["trinpt"], r["trqty"], r["trproglvl"], r["trft"], r["trft1"])));
            // Both legs of R01 share one trsubref, and the second leg carries the two dates passed
            // to Run plus the dealer trimmed to "TRANSFER".
            Assert.Equal((loRows.Rows[0]["trsubref"], new DateTime(2024, 6, 5), new DateTime(2024, 6, 6), "TRANSFER"), (loRows.Rows[1]["trsubref"], (DateTime)loRows.Rows[1]["trtrdt"], (DateTime)loRows.Rows[1]["trrefdt"], (string)loRows.Rows[1]["trdealer"]));
            Assert.NotEqual(loRows.Rows[0]["trsubref"], loRows.Rows[2]["trsubref"]);
            Assert.IsType<decimal>(loRows.Rows[2]["trglob"]);
        }

        [Fact]
        public void ProductwisePostsTheReverseLegsOnlyWhenTheCounterGroupDiffers()
        {
            Assert.True(Run("C4", true));
            DataTable loRows = Posted("C4");
            // Fields are trdt, trtrty, trqty, trfqty, trproglvl and trft1. R01 yields four rows
            // and R02 only two, and trft1 repeats each line's ctpccdtflg (N, then Y).
            Assert.Equal(new[] { "R01 -8 0 10 3 N", "R01 -7 10 0 5 N", "R01 8 0 10 5 N", "R01 17 10 0 3 N", "R02 7 4 0 3 Y", "R02 8 0 4 3 Y" },
                loRows.Rows.Cast<DataRow>().Select(r => string.Join(" ", r["trdt"], r["trtrty"], r["trqty"], r["trfqty"], r["trproglvl"], r["trft1"])));
            Assert.Single(loRows.Rows.Cast<DataRow>().Take(4).Select(r => r["trsubref"]).Distinct());
            // Unlike the non-productwise run, the dealer is stored untrimmed here.
            Assert.Equal(" TRANSFER ", loRows.Rows[0]["trdealer"]);
        }

        [Fact]
        public void AMissingImportFileIsRefused()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("C5");
            Assert.False(new bentoclient().BentoBenAddition(loLdcommon, "/nonexistent/lines.xml", new DateTime(2024, 6, 5), new DateTime(2024, 6, 6), "TRANSFER", "NSE", "N", 2024101, false));
            // The message carries two spaces before the path.
            Assert.Equal("Error : Import File  /nonexistent/lines.xml does not exist", loLdcommon.gcErrormessage);
            // Nothing in this test closes the connection, so the method itself must leave it
            // closed on refusal.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }
    }
}
