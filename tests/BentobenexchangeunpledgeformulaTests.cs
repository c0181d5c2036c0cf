/*
 * Runs bentoclient.bentobenexchangeunpledgeformula against a seeded database and checks the
 * "client" and "pay" tables it returns. Each test inserts rows with Db.Exec, writes an unpledge
 * lines file with LinesXml, logs in with Db.Login and calls Run, which fixes the dates and the
 * "PLG" argument. Branch fields on the login are set after Db.Login and before Run, so each call
 * sees the values current at that moment. A missing file gives a null DataSet, and the reason is
 * left in gcErrormessage.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace beneficiarytoclient.Tests
{
    public class BentobenexchangeunpledgeformulaTests
    {
        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile, string tcDpid = "12000001", string tcClientid = "1000000001")
        {
            // Every date argument comes from 5 March 2024, and the second is two days later. The
            // seeded opening date (January) and pledge date (February) both fall before it.
            DateTime ldDay = new DateTime(2024, 3, 5);
            return new bentoclient().bentobenexchangeunpledgeformula(ldDay, ldDay.AddDays(2), ldDay, "PLG", tcDpid, tcClientid, 0, loLdcommon, tcXmlFile, 0, "Y", ldDay);
        }

        // The unpledge lines file: client, pledgee, scrip flag, possession, list code, unpledge bencode, row id, option.
        private static string LinesXml(params object[][] taRows)
        {
            DataTable loLines = new DataTable();
            foreach (string lcColumn in new[] { "vclientcode", "vbenbenorpl", "vunpledgescripcd", "vbenpossess", "vcolistcode", "vunpledgebencode" })
            {
                loLines.Columns.Add(lcColumn);
            }
            // Row id and option are typed columns that follow the six text columns.
            loLines.Columns.Add("nidrow", typeof(int));
            loLines.Columns.Add("nunpledopt", typeof(double));
            foreach (object[] laRow in taRows)
            {
                // Rows.Add matches values by position, so each row array needs eight entries in
                // the column order above.
                loLines.Rows.Add(laRow);
            }
            return Db.Xml(loLines);
        }

        [Fact]
        public void TakesTheUnpledgeableUnitsOfEachPledgeeAccountOfAClientWithOnlyAnEmail()
        {
            Db.Exec("INSERT INTO scrips (id, isin, rowtype, venbencode, unpledgableunits) VALUES ('12000001', '11111', 'F', 'PLG1', 25.7), ('12000001', '11111', 'F', 'PLG2', 40)",
                "INSERT INTO cdsl_benfile_family (vbenfirmnumber, vdpid, vcltidcode, vbencode, vtrantype, nidrow, vcdslexempted, vemail, vala1, twhopened) VALUES ('B3', '12000001', '1000000001', 'I', 'c', 1, 'N', 'ONLY@MAIL.IN', '2, MG ROAD', DATE '2024-01-01')",
                "INSERT INTO cds_clientpledge VALUES ('B3', '12000001', '1000000001', 'N', 'Y', DATE '2024-02-01')");
            // The lines are out of row-id order, and PLG9 has no scrips row for this account.
            string lcXmlFile = LinesXml(new object[] { "1000000001", "PLG2", "Y", "Y", "L1", "U2", 2, 9 }, new object[] { "1000000001", "PLG1", "Y", "Y", "L1", "U1", 1, 9 },
                new object[] { "1000000001", "PLG9", "Y", "Y", "L1", "U9", 3, 9 });
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("B3");
            DataSet loResult = Run(loLdcommon, lcXmlFile);
            Assert.NotNull(loResult);
            Assert.Equal(2, loResult.Tables["client"].Rows.Count);
            // The seeded address was "2, MG ROAD", so the comma is expected to be gone from the
            // returned value.
            Assert.Equal("2 MG ROAD", loResult.Tables["client"].Rows[0]["vala1"]);
            // The expected order is PLG1, PLG2, PLG9, which follows row ids 1, 2, 3 and not file
            // order. PLG1's 25.7 units come back as 25, PLG2's 40 stay 40, and PLG9 gets 0. None
            // of them keeps the file's option of 9.
            Assert.Equal(new[] { 25d, 40d, 0d }, loResult.Tables["pay"].Rows.Cast<DataRow>().Select(r => (double)r["nunpledopt"]));
        }

        [Fact]
        public void SubHoAndBranchLoginsGetOnlyTheirBranchesAndFamiliesClient()
        {
            Db.Exec("INSERT INTO scrips (id, isin, rowtype, venbencode, unpledgableunits) VALUES ('12000009', '11111', 'F', 'PLG1', 25)",
                "INSERT INTO cdsl_benfile_family (vbenfirmnumber, vdpid, vcltidcode, vbrancode, vbranchcode, vbencode, vtrantype, nidrow, vcdslexempted, vemail, twhopened) VALUES ('BU9', '12000009', '1000000009', 'BR2', 'F1', 'I', 'C', 1, 'N', 'A@MAIL.IN', DATE '2024-01-01')",
                "INSERT INTO cds_clientpledge VALUES ('BU9', '12000009', '1000000009', 'N', 'Y', DATE '2024-02-01')");
            string lcXmlFile = LinesXml(new object[] { "1000000009", "PLG1", "Y", "Y", "L1", "U1", 1, 9 });
            // Reruns the same one-line file for account 12000009 and counts client rows, so each
            // login variant is judged by one number.
            Func<Ldcommon.ldclasslibrary, int> lfClientrows = loLdcommon => Run(loLdcommon, lcXmlFile, "12000009", "1000000009").Tables["client"].Rows.Count;
            Ldcommon.ldclasslibrary loSubho = Db.Login("BU9");
            (loSubho.gcBranchid, loSubho.gnSubho, loSubho.gaSubbranchho) = ("C05", 1, new[] { "BR1", "BR3" });
            Assert.Equal(0, lfClientrows(loSubho));
            Ldcommon.ldclasslibrary loFamily = Db.Login("BU9");
            (loFamily.gcBranchid, loFamily.gnSubho, loFamily.gaSubbranchho, loFamily.gnFamilyfilter, loFamily.gaSubbranchcode) = ("C05", 1, new[] { "BR2", "" }, 1, new[] { "F2", "" });
            Assert.Equal(0, lfClientrows(loFamily));
            (loFamily.gaSubbranchho, loFamily.gaSubbranchcode) = (new[] { "BR1", "BR2" }, new[] { "F1" });
            Assert.Equal(1, lfClientrows(loFamily));
            Ldcommon.ldclasslibrary loBranch = Db.Login("BU9");
            (loBranch.gcBranchid, loBranch.gcBranchcode) = ("C02", "BR2");
            Assert.Equal(1, lfClientrows(loBranch));
        }

        [Fact]
        public void AMissingLinesFileIsRefused()
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("B4");
            // The check on the file comes before anything else produces a result, so the call
            // returns null.
            Assert.Null(Run(loLdcommon, "nofile.xml"));
            Assert.Equal("File nofile.xml does not exist.", loLdcommon.gcErrormessage);
        }
    }
}
