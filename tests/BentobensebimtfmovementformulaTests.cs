/*
 * Runs bentoclient.Bentobensebimtfmovementformula over a fixed three-row bentoben XML and
 * tfplist_benclient rows seeded per login firm. It checks the invested and newsharefv figures of
 * each returned row. Run logs in as A3 and asserts the completion message and the order of
 * document numbers before returning the pairs. That lets each test compare pairs only. Every call
 * is made with 5 March 2024.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentobensebimtfmovementformulaTests
    {
        private static string Bentoben()
        {
            DataTable loXml = new DataTable("bentoben");
            loXml.Columns.Add("cambeneficiaryaccountno");
            loXml.Columns.Add("ctaxstatus");
            foreach (string lcColumn in new[] { "totalamount", "ncost", "nnotcharged", "invested", "newsharefv" })
            {
                loXml.Columns.Add(lcColumn, typeof(double));
            }
            loXml.Columns.Add("bentobenDocumentno");
            loXml.Columns.Add("bentobenDatescreated");
            // The rows are BEN2 first (D3, cost 10 with 2 not charged), then BEN1 twice (D1 and
            // D2, 200 at cost 20).
            loXml.Rows.Add("BEN2", "2", 100, 10, 2, 0, 0, "D3", "2024-03-01");
            loXml.Rows.Add("BEN1", "2", 200, 20, 0, 0, 0, "D1", "2024-03-01");
            loXml.Rows.Add("BEN1", "2", 200, 20, 0, 0, 0, "D2", "2024-03-01");
            return Db.Xml(loXml);
        }

        private static (double, double)[] Run(string tcFile, double tnAdditionalpercentage, int tnReverseTransfer)
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A3");
            DataTable loResult = new bentoclient().Bentobensebimtfmovementformula(tcFile, loLdcommon, new DateTime(2024, 3, 5), tnAdditionalpercentage, tnReverseTransfer);
            // Three XML rows cover two accounts, BEN1 and BEN2, and the message counts accounts.
            Assert.Equal("Bentoben data calculation complete. Bentoben records=2", loLdcommon.gcErrormessage);
            // Rows come back ordered by document number, not in the XML order of D3, D1, D2.
            Assert.Equal(new[] { "D1", "D2", "D3" }, loResult.Rows.Cast<DataRow>().Select(r => (string)r["bentobenDocumentno"]));
            return loResult.Rows.Cast<DataRow>().Select(r => ((double)r["invested"], (double)r["newsharefv"])).ToArray();
        }

        [Fact]
        public void AllocatesEachAccountsRowsUpToItsBalanceForwardAndReverse()
        {
            string lcRows = "INSERT INTO tfplist_benclient VALUES ";
            Db.Exec(lcRows + "('A3', 'BEN1', '2', 'O', 'C', 'D', 1000, 300, DATE '2024-03-01', 10, DATE '2024-03-01', 'N'), ('A3', 'BEN1', '2', 'O', 'C', 'D', 1000, 300, DATE '2024-03-04', 12, DATE '2024-03-02', 'N')",
                lcRows + "('A3', 'BEN2', '2', 'O', 'C', 'D', 1000, 500, DATE '2024-03-01', 10, DATE '2024-03-01', 'N'), ('A3', 'BEN2', '3', 'O', 'C', 'D', 1000, 999, DATE '2024-03-10', 10, DATE '2024-03-10', 'N')",
                lcRows + "('A3', 'BEN1', '5', 'O', 'C', 'D', 1000, 150, DATE '2024-03-01', 10, DATE '2024-03-01', 'N'), ('A3', 'BEN2', '6', 'O', 'C', 'D', 1000, 80, DATE '2024-03-01', 10, DATE '2024-03-01', 'N')",
                lcRows + "('A3', 'BEN1', '6', 'O', 'C', 'D', 1000, 999, DATE '2024-03-01', 10, DATE '2024-03-01', 'D')");
            string lcFile = Bentoben();
            // D2 gets half of D1's figures (10 of 20, 100 of 200), so BEN1's balance runs out
            // partway through D2. D3's cost 10 less its 2 not charged gives 8.
            Assert.Equal(new[] { (20.0, 200.0), (10.0, 100.0), (8.0, 100.0) }, Run(lcFile, 0, 0));
            // The same file is run again with an extra 5 percent and reverse transfer on. The
            // database rows are unchanged, so only those two arguments account for the new
            // figures.
            Assert.Equal(new[] { (15.0, 150.0), (0.0, 0.0), (7.0, 87.5) }, Run(lcFile, 5, 1));
        }

        [Fact]
        public void AnAccountWhoseRowsDifferInTaxStatusClassOrTfnBalanceIsOneAccount()
        {
            // Two BEN1 rows that differ in tax status, class and the 1000/900 figure. Firm A8 has
            // no rows for BEN2.
            Db.Exec("INSERT INTO tfplist_benclient VALUES ('A8', 'BEN1', '2', 'O', 'C', 'D', 1000, 255, DATE '2024-03-01', 10, DATE '2024-03-01', 'N'), ('A8', 'BEN1', '3', 'O', 'E', 'D', 900, 255, DATE '2024-03-02', 10, DATE '2024-03-02', 'N')");
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A8");
            DataTable loResult = new bentoclient().Bentobensebimtfmovementformula(Bentoben(), loLdcommon, new DateTime(2024, 3, 5), 0, 0);
            // The two differing rows are counted as one account.
            Assert.Equal("Bentoben data calculation complete. Bentoben records=1", loLdcommon.gcErrormessage);
            // D3 belongs to BEN2, which has no rows under A8, so it gets zero.
            Assert.Equal(new[] { (20.0, 200.0), (6.0, 60.0), (0.0, 0.0) }, loResult.Rows.Cast<DataRow>().Select(r => ((double)r["invested"], (double)r["newsharefv"])));
        }

        [Fact]
        public void AMissingFileIsReported()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("A4");
            // The file is checked first, so a missing path returns null before any calculation.
            Assert.Null(new bentoclient().Bentobensebimtfmovementformula("nofile.xml", loLdcommon, new DateTime(2024, 3, 5), 0, 0));
            Assert.Equal("Bentoben XML:nofile.xml not exist.", loLdcommon.gcErrormessage);
        }
    }
}
