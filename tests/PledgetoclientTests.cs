/*
 * Runs the Pledgetoclient job against seeded rows and checks the rows it returns in Table1 and
 * Table2, and the status it leaves in gcErrormessage. Each test seeds its own firm through Seed or
 * SeedBranches and logs in through Db.Login, or through the local Login when it needs branch
 * scope. It then calls the job through Run and compares the result, often as one flattened string
 * from Rows. Two tests also expect the job to set the login's connection to null once it finishes.
 */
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
            // Builds the leading "firm', finid, " part of a row, so "('" + lcA + "'C1', ..." reads
            // as ('G1', 101, 'C1', ...; lcB is the same prefix for the second client, whose finid
            // is one higher.
            string lcA = tcFirm + "', " + tnFinid + ", ";
            string lcB = tcFirm + "', " + (tnFinid + 1) + ", ";
            // Only securitymaster has no firm column, so its insert drops with EXCEPT any rows
            // already present, which lets every test seed the same ISINs without duplicating them.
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

        // Firm E: client 1 (branch BR1) holds GAMMA under agreements A1 (40) and A2 (25); client 2 (BR2) holds DELTA under
        // A7 (16), has DELTA in the CUSPA account and a GAMMA pay-out of 12 of which 2 are squared off; client 3 (BR3) holds GAMMA.
        private static void SeedBranches(string tcFirm, int tnFinid)
        {
            // laKeys holds the firm-and-finid prefix of clients 1 to 3 (finids tnFinid to tnFinid
            // + 2); laDemat extends each prefix with the DP id and an account number of A, B or C
            // followed by tnFinid, so one prefix serves every demat-keyed table.
            string[] laKeys = { tcFirm + "', " + tnFinid + ", ", tcFirm + "', " + (tnFinid + 1) + ", ", tcFirm + "', " + (tnFinid + 2) + ", " };
            string[] laDemat = { laKeys[0] + "2, 12081600, 'A" + tnFinid + "', ", laKeys[1] + "2, 12081600, 'B" + tnFinid + "', ", laKeys[2] + "2, 12081600, 'C" + tnFinid + "', " };
            // Agreements A1 and A2 together give client 1 an agreed 65 of GAMMA and A7 gives
            // client 2 an agreed 16 of DELTA; client 3 has no agreement, so its agreed quantity is
            // expected to be 0.
            Db.Exec(
                "INSERT INTO setupparameters VALUES ('" + tcFirm + "', 2024, DATE '2024-04-01', DATE '2025-03-31', DATE '2024-04-01', DATE '2025-03-31')",
                "INSERT INTO dpmaster VALUES ('" + tcFirm + "', '12081600', 'CDSL DP ONE', 2)",
                "INSERT INTO finclient VALUES ('" + laKeys[0] + "'C1', 'ONE', 'A', 'N'), ('" + laKeys[1] + "'C2', 'TWO', 'A', 'N'), ('" + laKeys[2] + "'C3', 'THREE', 'A', 'N')",
                "INSERT INTO clientdemat VALUES ('" + laDemat[0] + "'BR1', 'A', DATE '2020-01-01', 'Y', 'N'), ('" + laDemat[1] + "'BR2', 'A', DATE '2020-01-01', 'Y', 'N'), ('" + laDemat[2] + "'BR3', 'A', DATE '2020-01-01', 'Y', 'N')",
                "INSERT INTO securitymaster SELECT 'INE000C01013', 'GAMMA STEEL LTD', 200, 'Y', 'N' UNION ALL SELECT 'INE000D01014', 'DELTA POWER LTD', 80, 'Y', 'N' EXCEPT SELECT * FROM securitymaster",
                "INSERT INTO securityrate VALUES ('" + tcFirm + "', 'INE000C01013', DATE '2024-06-04', 200, 20), ('" + tcFirm + "', 'INE000D01014', DATE '2024-06-04', 80, 10)",
                "INSERT INTO finbalance VALUES ('" + laKeys[0] + "'BR1', 2024, DATE '2024-05-01', 'JV', 1000, 1, 2, 'P', 'C', 'N'), ('" + laKeys[1] + "'BR2', 2024, DATE '2024-05-01', 'JV', -300, 1, 2, 'P', 'C', 'N')",
                "INSERT INTO dematholding VALUES ('" + laDemat[0] + "'INE000C01013', DATE '2024-06-01', 100, 0, 0), ('" + laDemat[1] + "'INE000D01014', DATE '2024-06-01', 50, 0, 0), ('" + laDemat[2] + "'INE000C01013', DATE '2024-06-01', 5, 0, 0)",
                "INSERT INTO payoutobligation VALUES ('" + laKeys[1] + "'INE000C01013', 'CM', '2024102', 'N', DATE '2024-06-06', 12, 2, 'O', 'BR2')",
                "INSERT INTO cuspaentry VALUES ('" + laKeys[1] + "'INE000D01014', DATE '2024-06-03', 30, 'O')",
                "INSERT INTO benpledge VALUES ('" + laDemat[0] + "'INE000C01013', 'P5', 10, 0, 0, 200, 20, DATE '2024-06-03', 'A', 'BR1'), ('" + laDemat[1] + "'INE000D01014', 'P6', 20, 0, 0, 80, 10, DATE '2024-06-03', 'A', 'BR2'), ('" + laDemat[2] + "'INE000C01013', 'P7', 5, 0, 0, 200, 20, DATE '2024-06-03', 'A', 'BR3')",
                "INSERT INTO pledgeagreement VALUES ('" + laDemat[0] + "'INE000C01013', 'A1', 40, DATE '2025-03-31', 'A'), ('" + laDemat[0] + "'INE000C01013', 'A2', 25, DATE '2025-03-31', 'A'), ('" + laDemat[1] + "'INE000D01014', 'A7', 16, DATE '2025-03-31', 'A')");
        }

        /// <summary>
        /// Adds branch scope on top of Db.Login: the branch code is the branch id without its first
        /// character ("#BR1" gives "BR1"), and naming any sub-branches turns gnSubho on and stores
        /// them in gaSubbranchho.
        /// </summary>
        private static Ldcommon.ldclasslibrary Login(string tcFirm, string tcBranchid, params string[] taSubbranchho)
        {
            Ldcommon.ldclasslibrary loLdcommon = Db.Login(tcFirm);
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gcBranchcode = tcBranchid.Substring(1);
            loLdcommon.gnSubho = taSubbranchho.Length > 0 ? 1 : 0;
            loLdcommon.gaSubbranchho = taSubbranchho;
            return loLdcommon;
        }

        /// <summary>
        /// Passes one fixed day for every date argument after the year start, so each run sees the
        /// same rates, holdings and pay-outs; all other arguments are fixed except the ones the
        /// tests vary.
        /// </summary>
        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcDpid, short tnProcessrequest, string tcBenidxmlfile, int tnOnlyCuspaaccount, int tnAngleselection = 0, int tnUseAgreementnumber = 0)
        {
            DateTime ldDay = new DateTime(2024, 6, 5);
            return new bentoclient().Pledgetoclient(1, tnAngleselection, new DateTime(2024, 4, 1), ldDay, 0, 0, ldDay, ldDay, ldDay, ldDay, ldDay, "BACK", 1, 0, 0, 0, "",
                tnProcessrequest, loLdcommon, tcDpid, "", "", 0, "", 0, new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(), ldDay, 0, tcBenidxmlfile, 0, 0, tnOnlyCuspaaccount, 0, tnUseAgreementnumber);
        }

        // (finid, securityisin, pledgesource, availableqty, agreedqty) of each row of Table1, in the job's order.
        private static string Rows(DataSet toResult)
        {
            // Each item prints in its default string form and each row ends with "; ", so an
            // expected string must repeat that trailing separator after its last row.
            string lcRows = "";
            foreach (DataRow loRow in toResult.Tables["Table1"].Rows)
            {
                lcRows += loRow["finid"] + " " + loRow["securityisin"] + " " + loRow["pledgesource"] + " " + loRow["availableqty"] + " " + loRow["agreedqty"] + "; ";
            }
            return lcRows;
        }

        [Fact]
        public void OneRowPerHoldingAndBranchLoginsListOnlyTheirBranchesClients()
        {
            SeedBranches("E1", 501);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("E1");
            // With a head-office login, client 502's GAMMA line shows 10, the pay-out of 12 less
            // the 2 squared off; its DELTA appears twice, once from the beneficiary holding of 50
            // and once as the CUSPA balance of 30, and "OK 5" counts these five rows.
            Assert.Equal("501 INE000C01013 CLIENT 100 65; 502 INE000C01013 CLIENT 10 0; 502 INE000D01014 CLIENT 50 16; 502 INE000D01014 CUSPA 30 16; 503 INE000C01013 CLIENT 5 0; ", Rows(Run(loLdcommon, "2", 0, "none.xml", 0)));
            Assert.Equal("OK 5", loLdcommon.gcErrormessage);
            // A login for branch #BR1 is expected to see only client 501, whose BR1 ledger balance
            // of 1000 comes through as ledgerbal, with only its pledge in Table2.
            loLdcommon = Login("E1", "#BR1");
            DataSet loResult = Run(loLdcommon, "2", 0, "none.xml", 0);
            Assert.Equal(("OK 1", "501 INE000C01013 CLIENT 100 65; ", 1000m), (loLdcommon.gcErrormessage, Rows(loResult), (decimal)loResult.Tables["Table1"].Rows[0]["ledgerbal"]));
            Assert.Equal(501m, ((DataRow)Assert.Single(loResult.Tables["Table2"].Rows))["finid"]);
            // A sub-branch head office over BR1 and BR2 is expected to see clients 501 and 502:
            // four Table1 rows and their two pledges, leaving out client 503 in BR3.
            loLdcommon = Login("E1", "#SH1", "BR1", "BR2");
            loResult = Run(loLdcommon, "2", 0, "none.xml", 0);
            Assert.Equal(("OK 4", 2), (loLdcommon.gcErrormessage, loResult.Tables["Table2"].Rows.Count));
            loLdcommon = Login("E1", "#SH1", "BR1", "BR2");
            // With the family filter on and only BR2 in gaSubbranchcode, the same login narrows to
            // client 502's three rows and its one pledge.
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "BR2" };
            loResult = Run(loLdcommon, "2", 0, "none.xml", 0);
            Assert.Equal("OK 3", loLdcommon.gcErrormessage);
            Assert.Equal(502m, ((DataRow)Assert.Single(loResult.Tables["Table2"].Rows))["finid"]);
        }

        [Fact]
        public void ModeATakesTheRequestedAgreementAndEachRunItsOwnRequests()
        {
            SeedBranches("E2", 601);
            // The selection names agreement A1 twice for client 601's GAMMA, with balances 10 and
            // 5 on separate item rows.
            DataTable loSelection = new DataTable();
            foreach (string lcColumn in new[] { "cllid", "depositoryid", "actno", "securityisin", "agreementnumber" })
            {
                loSelection.Columns.Add(lcColumn);
            }
            loSelection.Columns.Add("itemrowno", typeof(int));
            loSelection.Columns.Add("benpledgebal", typeof(double));
            loSelection.Rows.Add("601", "2", "A601", "INE000C01013", "A1", 1, 10);
            loSelection.Rows.Add("601", "2", "A601", "INE000C01013", "A1", 2, 5);
            string lcFile = Db.Xml(loSelection);
            // Runs the same file twice, each time with a new login, and expects the same answer
            // both times, so a run must not carry requests over from the previous one.
            for (int lnRun = 0; lnRun < 2; lnRun++)
            {
                Ldcommon.ldclasslibrary loLdcommon = Db.Login("E2");
                // Angle selection 50 and agreement flag 1 pick this mode; the CLIENT row must show
                // A1's own 40 agreed rather than the 65 across A1 and A2, and 15 = 10 + 5
                // requested.
                DataRow loRow = (DataRow)Assert.Single(Run(loLdcommon, "2", 0, lcFile, 0, 50, 1).Tables["Table1"].Select("pledgesource = 'CLIENT'"));
                Assert.Equal(("OK 2", 601m, "A1", 40m, 15m), (loLdcommon.gcErrormessage, (decimal)loRow["finid"], (string)loRow["agreementnumber"], (decimal)loRow["agreedqty"], (decimal)loRow["requestqty"]));
            }
        }

        [Fact]
        public void ListsEachClientsPledgeableHoldingsAndTheCuspaBalance()
        {
            Seed("G1", 101);
            // The selection requests 5 of ALPHA for client 101 and 8 of BETA for client 102.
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
            // Client 101 has one row and client 102 has two: its beneficiary BETA and its CUSPA
            // BETA.
            Assert.Equal(new object[] { 101m, 102m, 102m }, new[] { loTable1.Rows[0]["finid"], loTable1.Rows[1]["finid"], loTable1.Rows[2]["finid"] });
            // ALPHA's 70 is the 60 seeded in dematholding plus the 10 seeded in payoutobligation,
            // and ledgerbal carries the -5000 finbalance entry of client 101.
            Assert.Equal(("CLIENT", 70m, 5m, -5000m, 5600m, 0m), ((string)loTable1.Rows[0]["pledgesource"], (decimal)loTable1.Rows[0]["availableqty"], (decimal)loTable1.Rows[0]["requestqty"], (decimal)loTable1.Rows[0]["ledgerbal"], (decimal)loTable1.Rows[0]["pbal"], (decimal)loTable1.Rows[0]["bpbal"]));
            // The CUSPA row carries the 30 seeded in cuspaentry and the 8 requested for client
            // 102.
            Assert.Equal(("CUSPA", 30m, 8m, 1350m, 900m), ((string)loTable1.Rows[2]["pledgesource"], (decimal)loTable1.Rows[2]["availableqty"], (decimal)loTable1.Rows[2]["requestqty"], (decimal)loTable1.Rows[2]["pbal"], (decimal)loTable1.Rows[2]["bpbal"]));
            DataRow loBenpledge = (DataRow)Assert.Single(loResult.Tables["Table2"].Rows);
            // Table2 lists the single beneficiary pledge, on account B101, with its 20 pledged.
            Assert.Equal(("B101", 900m, 20m), ((string)loBenpledge["actno"], (decimal)loBenpledge["bpbal"], (decimal)loBenpledge["balanceqty"]));
            // The job is expected to set gcConn to null after a successful run.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void CuspaOnlyProcessRequestTakesTheBeneficiaryPledgeBalance()
        {
            Seed("G2", 201);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("G2");
            // Process request 1 with the CUSPA-only flag is expected to return just client 202's
            // CUSPA row, with bpbal equal to pbal.
            DataRow loRow = (DataRow)Assert.Single(Run(loLdcommon, "2", 1, "none.xml", 1).Tables["Table1"].Rows);
            Assert.Equal("OK 1", loLdcommon.gcErrormessage);
            Assert.Equal((202m, 30m, 900m, 900m), ((decimal)loRow["finid"], (decimal)loRow["cuspaasonqty"], (decimal)loRow["bpbal"], (decimal)loRow["pbal"]));
        }

        [Fact]
        public void AnUnknownDepositoryIsReported()
        {
            Seed("G3", 301);
            Ldcommon.ldclasslibrary loLdcommon = Db.Login("G3");
            // Depository id 9 has no dpmaster row for firm G3, so the job returns null, sets the
            // message and still clears gcConn.
            Assert.Null(Run(loLdcommon, "9", 0, "none.xml", 0));
            Assert.Equal("DP does not exist in the DP master for depository id '9'.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
