/*
 * Builds one long query text from numbered StringTable fragments and runs it on the Oracle
 * connection held by the Ldcommon object. It then returns the rows as a DataTable after adjusting
 * one column per row from a branch XML file. BentoBentransfer first checks the connection and the
 * process bitness. It then derives branch restriction strings from the caller's branch id and code
 * arrays, loads the branch file, and appends fragments in a fixed order. Caller flags pick
 * alternative fragments, and the firm number, caller filters and formatted dates are pasted
 * between fragments. The connection must be open on entry and is closed on the later exits.
 * Failures come back as a null result plus a reason in gcErrormessage, not as an exception.
 */
using System;
using System.Data;
using System.Xml;
using BLL;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace beneficiarytoclient
{
    public partial class bentoclient : BllDisposable
    {
        /// <summary>
        /// Returns the fetched rows in a table named by fragment 279486. It returns null when the
        /// connection is not open, when a 32-bit process runs on a 64-bit OS, when the query yields
        /// no rows, or when any step throws; each case leaves a reason in
        /// loLdcommon.gcErrormessage. The tn flags are tested against exactly 1 or exactly 0. A
        /// value such as 2 therefore counts as off where the code tests == 1 and as on where it
        /// tests == 0. String filters are appended verbatim, so each must already be valid query
        /// text for its position; a null filter adds nothing.
        /// </summary>
        public DataTable BentoBentransfer(int tnAngleselection, int tnDatasessionid, string tcBackend,
        string tcMainstring, string tcSubstring, string tcNodelfilter, string tcPhysicalfilter,
        string tcDematfilter, Ldcommon.ldclasslibrary loLdcommon, string tcSettlementfilter, LdAddon.ldclasslibrary loLdAddon,
        DateTime tdHoldingdate, DateTime tdPayoutdate, DateTime tdPoadate, int tnIncludeExpectpayout,
        string tcBeneficiaryfromfilter, int tnNbfceligiblescrips, string tcStatusfilter, string tcBentransfertofilter,
        int tnProductshortage, int tnNormalTransfer, string tcBranchxmlfile, DateTime tdTransactiondate, int tnSebimtfshortage, int tnSebimtfcredit, 
        DateTime tdFinupto, int tnSebimtfdisapprovedscrips, int tnIgnoreelm,DateTime tdMarketdate, DateTime tdVardate, 
        DateTime tdPledgedate, int tnDonotSquareoff)
        {
            // Starts as null, not empty. The first += still works, because C# string concatenation
            // treats null as empty. The catch block logs this variable, so it holds as much of the
            // query as had been built when the failure happened, or null if the failure came
            // before the first fragment was appended.
            string lcApplylincense = null;
            DataTable loGetgendata;
            string lcHoajoin;
            string lcSubHoajoin;
            string lcInvestoroffice;
            string lcFilterbranchwise;
            DataTable loBranchofficedata;
            string lcSubbranchfilter;

            // Every later step, including the XML load, the fill and the row post-processing, sits
            // inside this try. Any exception therefore ends in the catch block's logging,
            // connection close and null result, rather than reaching the caller.
            try
            {
                // Precondition: the caller opens loLdcommon.gcConn before the call. This is the
                // only exit that leaves the connection as it found it; each later exit closes the
                // connection when it is still open.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection is not open";
                    return null;
                }

                // Only the combination of a 64-bit OS and a 32-bit process is refused. On a 32-bit
                // OS the inner test is never reached, so a 32-bit process carries on. The refusal
                // closes the already open connection, so a caller that retries must reopen it
                // first.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please check you have valid 64bit client properly to run Ledgerplus";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // All five restriction strings start empty. A gcBranchid that does not begin with
                // "A", or that is exactly "AAAAAAAAAA", leaves them all empty and gets no
                // restriction text. Substring(0, 1) throws on an empty gcBranchid, and a null one
                // throws as well; either case lands in the catch block and returns null.
                loGetgendata = new System.Data.DataTable();
                lcHoajoin = string.Empty;
                lcSubHoajoin = string.Empty;
                lcInvestoroffice = string.Empty;
                lcSubbranchfilter = string.Empty;
                lcFilterbranchwise = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "AAAAAAAAAA")
                    {
                        // With gnSubho equal to 1, each restriction is an or chain over the codes
                        // in gaSubbranchho, up to the first blank entry after the first. Any other
                        // gnSubho value takes the single-code form further down. The four strings
                        // carry the same codes but differ in prefix and column. lcHoajoin starts
                        // with "and " and uses cHo, lcSubHoajoin uses cSub_ho, lcFilterbranchwise
                        // uses a.cHo and lcInvestoroffice uses c.cHo; the last three start with
                        // "select ".
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnLp = 1;
                            lcHoajoin = "and ";
                            lcFilterbranchwise = "select ";
                            lcInvestoroffice = "select ";
                            lcSubHoajoin = "select ";
                            lnLp = 0;
                            // Each pass appends one "column='code' or" term to all four strings,
                            // then looks at the next entry. A non-blank next entry adds a space; a
                            // blank next entry, or the end of the array, appends " 1=0 " and
                            // stops, so the chain never ends on a bare or. Example with {"X", "Y",
                            // ""}: pass 0 sees "Y" and adds a space, and pass 1 sees "" and
                            // closes. lcHoajoin becomes "and  cHo='X' or  cHo='Y' or 1=0 ". An
                            // empty array skips the loop and leaves just the prefixes.
                            for (lnLp = 0; lnLp <= loLdcommon.gaSubbranchho.Length - 1; lnLp++)
                            {
                                // Entry 0 is never tested for blankness; only entries after it are
                                // examined by the look-ahead. A blank first code therefore still
                                // produces a term comparing the column with an empty quoted value.
                                // A null entry after the first makes Trim throw, which sends the
                                // call to the catch block.
                                lcHoajoin = lcHoajoin + " cHo='" + loLdcommon.gaSubbranchho[lnLp] + "' or";
                                lcSubHoajoin = lcSubHoajoin + " cSub_ho='" + loLdcommon.gaSubbranchho[lnLp] + "' or";
                                lcFilterbranchwise = lcFilterbranchwise + " a.cHo='" + loLdcommon.gaSubbranchho[lnLp] + "' or";
                                lcInvestoroffice = lcInvestoroffice + " c.cHo='" + loLdcommon.gaSubbranchho[lnLp] + "' or";
                                // Inside the loop lnLp is at most Length - 1, so this outer test
                                // holds on every pass; the inner test alone decides between
                                // continuing and closing. On the last element lnLp + 1 equals
                                // Length. The first clause of the inner test fails and
                                // short-circuits, so no index past the end is read, and the else
                                // branch closes the chain with 1=0.
                                if (lnLp + 1 <= loLdcommon.gaSubbranchho.Length)
                                {
                                    if (lnLp + 1 < loLdcommon.gaSubbranchho.Length && !string.IsNullOrEmpty(loLdcommon.gaSubbranchho[lnLp + 1].Trim()))
                                    {
                                        lcHoajoin += " ";
                                        lcFilterbranchwise += " ";
                                        lcInvestoroffice += " ";
                                        lcSubHoajoin += " ";
                                    }
                                    else
                                    {
                                        lcHoajoin += " 1=0 ";
                                        lcFilterbranchwise += " 1=0 ";
                                        lcInvestoroffice += " 1=0 ";
                                        lcSubHoajoin += " 1=0 ";
                                        break;
                                    }
                                }
                            }
                            // The hierarchy filter is built only when at least one of these seven
                            // flags equals 1. Each entry then uses the column of the first set
                            // flag in the if chain, in this order: cFamily, cSubfamily, cDealer,
                            // ccurdealer, cteam_leader, cintroducer, crelationshipmanager.
                            // ccurdealer is tested before cteam_leader here, although the outer
                            // condition lists them the other way round. The last column is reached
                            // only when gnRelationshipfilter is the one set.
                            if ((loLdcommon.gnFamilyfilter == 1) ||
                                (loLdcommon.gnSubFamilyfilter == 1) ||
                                (loLdcommon.gnDealerfilter == 1) ||
                                (loLdcommon.gnTeamleaderfilter == 1) ||
                                (loLdcommon.gnIntroducerfilter == 1) ||
                                (loLdcommon.gnRelationshipfilter == 1) ||
                                (loLdcommon.gnCurDealerfilter == 1))
                            {
                                lnLp = 0;
                                lcSubbranchfilter = "select ";
                                // Walks gaSubbranchcode, a different array from the office codes
                                // above. The flags do not change inside the loop, so every term
                                // uses the same column.
                                for (lnLp = 0; lnLp <= loLdcommon.gaSubbranchcode.Length - 1; lnLp++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + " cFamily='" + loLdcommon.gaSubbranchcode[lnLp] + "' or";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + " cSubfamily='" + loLdcommon.gaSubbranchcode[lnLp] + "' or";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + " cDealer='" + loLdcommon.gaSubbranchcode[lnLp] + "' or";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + " ccurdealer='" + loLdcommon.gaSubbranchcode[lnLp] + "' or";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + " cteam_leader='" + loLdcommon.gaSubbranchcode[lnLp] + "' or";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + " cintroducer='" + loLdcommon.gaSubbranchcode[lnLp] + "' or";
                                    }
                                    else
                                    {
                                        lcSubbranchfilter = lcSubbranchfilter + " crelationshipmanager='" + loLdcommon.gaSubbranchcode[lnLp] + "' or";
                                    }

                                    // The look-ahead runs only while a next index exists. A
                                    // non-blank next entry adds a space, and a blank one adds "
                                    // 1=0 " and stops. The last entry is ended by the loop bound
                                    // alone, with no look-ahead text after its or. Example with
                                    // {"P", ""} and gnFamilyfilter = 1: pass 0 sees the blank next
                                    // entry, and the result is "select  cFamily='P' or 1=0 ".
                                    if (lnLp + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (!string.IsNullOrEmpty(loLdcommon.gaSubbranchcode[lnLp + 1].Trim()))
                                        {
                                            lcSubbranchfilter += " ";
                                        }
                                        else
                                        {
                                            lcSubbranchfilter += " 1=0 ";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-office case: each string holds one equality on gcBranchcode,
                            // with no or chain and no 1=0 terminator. lcSubbranchfilter stays
                            // empty on this path whatever the hierarchy flags say.
                            lcHoajoin = "and  cho='" + loLdcommon.gcBranchcode + "' ";
                            lcInvestoroffice = "select  c.cho='" + loLdcommon.gcBranchcode + "' ";
                            lcSubHoajoin = "select  cSub_ho='" + loLdcommon.gcBranchcode + "' ";
                            lcFilterbranchwise = "select  a.cho='" + loLdcommon.gcBranchcode + "' ";
                        }
                    }
                }

                // The branch file is read before any query text is assembled or run. A missing or
                // malformed file therefore ends in the catch block without touching the database.
                // DTDs are ignored and no resolver is set, so the reader does not fetch external
                // resources referenced from the file.
                loBranchofficedata = new DataTable();
                using (XmlReader loBranchreader = XmlReader.Create(tcBranchxmlfile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    loBranchofficedata.ReadXml(loBranchreader);
                }
                // The primary key on cBranchCode is what lets Rows.Find look up each result row's
                // branch after the fill. DataTable rejects the key with an exception if the file
                // holds duplicate cBranchCode values, and that also ends in the catch block.
                loBranchofficedata.PrimaryKey = new DataColumn[] { loBranchofficedata.Columns["cBranchCode"] };

                // From here on, the query is one string built by appending numbered fragments from
                // StringTable. The append order is the text order, so moving, dropping or
                // repeating a line changes the statement Oracle receives. Several ids recur at
                // different points, and each time they contribute the same text again.
                lcApplylincense += StringTable.Get(180686);
                lcApplylincense += StringTable.Get(180725);
                lcApplylincense += StringTable.Get(180814);
                lcApplylincense += StringTable.Get(180903);
                lcApplylincense += StringTable.Get(181006);
                lcApplylincense += StringTable.Get(181101);
                lcApplylincense += StringTable.Get(181204);
                lcApplylincense += StringTable.Get(181255);
                lcApplylincense += StringTable.Get(181417);
                lcApplylincense += StringTable.Get(21886);
                lcApplylincense += StringTable.Get(181472);
                lcApplylincense += StringTable.Get(181658);
                lcApplylincense += StringTable.Get(181204);
                lcApplylincense += StringTable.Get(181255);
                lcApplylincense += StringTable.Get(181731);
                lcApplylincense += StringTable.Get(21886);
                lcApplylincense += StringTable.Get(181792);
                lcApplylincense += StringTable.Get(181893);
                lcApplylincense += StringTable.Get(181978);
                lcApplylincense += StringTable.Get(182122);
                lcApplylincense += StringTable.Get(182286);
                lcApplylincense += StringTable.Get(182363);
                lcApplylincense += StringTable.Get(182406);
                lcApplylincense += StringTable.Get(182578);
                lcApplylincense += StringTable.Get(182655);
                lcApplylincense += StringTable.Get(182698);
                lcApplylincense += StringTable.Get(182749);
                // tnProductshortage picks one of two alternative fragments here. The same flag is
                // read at many later points. Some pair it with an alternative and some only add
                // text when it is 1, so each site shapes only its own part of the text.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(182816);
                }
                else
                {
                    lcApplylincense += StringTable.Get(182913);
                }
                // This run, 182970 then 183031, reappears later just before the payout-date
                // section, where it is again followed by firm-number insertions led by 183639 and
                // 183849.
                lcApplylincense += StringTable.Get(182970);
                lcApplylincense += StringTable.Get(183031);
                lcApplylincense += StringTable.Get(183100);
                lcApplylincense += StringTable.Get(183215);
                lcApplylincense += StringTable.Get(183328);
                lcApplylincense += StringTable.Get(183441);
                lcApplylincense += StringTable.Get(183556);
                // gcFirmnumber sits between fragment 183639 and fragment 2100, and the node filter
                // follows with no separator of its own. Fragment 2100 follows the firm number at
                // most insertion points in this method; the exceptions use 262439 or 263135.
                lcApplylincense += StringTable.Get(183639) + loLdcommon.gcFirmnumber + StringTable.Get(2100) + tcNodelfilter;
                lcApplylincense += StringTable.Get(183728);
                // A second firm-number insertion led by a different fragment. The same 183849 +
                // firm + 2100 triple is repeated later in the payout section.
                lcApplylincense += StringTable.Get(183849) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(183918);
                lcApplylincense += StringTable.Get(183995);
                lcApplylincense += StringTable.Get(184104);
                lcApplylincense += StringTable.Get(184223);
                // tcSettlementfilter is pasted right after fragment 184350 with nothing between,
                // so it must supply its own leading spacing. This is its only use in the text.
                lcApplylincense += StringTable.Get(184350) + tcSettlementfilter;
                lcApplylincense += StringTable.Get(184469);
                lcApplylincense += StringTable.Get(184619);
                lcApplylincense += StringTable.Get(184730);
                lcApplylincense += StringTable.Get(184837);
                lcApplylincense += StringTable.Get(184962);
                lcApplylincense += StringTable.Get(185029);
                lcApplylincense += StringTable.Get(185096);
                lcApplylincense += StringTable.Get(185175);
                lcApplylincense += StringTable.Get(185246);
                // Here the flag only adds fragment 185321 when it equals 1; other values skip it
                // with no substitute. The same conditional append recurs in the payout section.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(185321);
                }
                lcApplylincense += StringTable.Get(185388);
                lcApplylincense += StringTable.Get(185439);
                lcApplylincense += StringTable.Get(185617);
                lcApplylincense += StringTable.Get(185700);
                lcApplylincense += StringTable.Get(185755);
                lcApplylincense += StringTable.Get(185812);
                lcApplylincense += StringTable.Get(185855);
                lcApplylincense += StringTable.Get(185904);
                lcApplylincense += StringTable.Get(186070);
                lcApplylincense += StringTable.Get(186129);
                lcApplylincense += StringTable.Get(186184);
                lcApplylincense += StringTable.Get(186283);
                lcApplylincense += StringTable.Get(186372);
                lcApplylincense += StringTable.Get(186487);
                lcApplylincense += StringTable.Get(186602);
                lcApplylincense += StringTable.Get(186671);
                lcApplylincense += StringTable.Get(186708);
                // The run 186809 through 187381 is repeated fragment for fragment a little further
                // on, right after fragment 189396.
                lcApplylincense += StringTable.Get(186809);
                lcApplylincense += StringTable.Get(186906);
                lcApplylincense += StringTable.Get(187005);
                lcApplylincense += StringTable.Get(187102);
                lcApplylincense += StringTable.Get(187201);
                lcApplylincense += StringTable.Get(187274);
                lcApplylincense += StringTable.Get(187381);
                lcApplylincense += StringTable.Get(187426);
                lcApplylincense += StringTable.Get(187580);
                lcApplylincense += StringTable.Get(187631);
                lcApplylincense += StringTable.Get(182698);
                // This run, 187680 and 187745 followed by a firm insertion under 187881 and 187956
                // through 188281, is repeated fragment for fragment after the second copy of the
                // run above. The two copies then diverge: this one continues with 188396, the
                // other with 189812.
                lcApplylincense += StringTable.Get(187680);
                lcApplylincense += StringTable.Get(187745);
                lcApplylincense += StringTable.Get(187881) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(187956);
                lcApplylincense += StringTable.Get(188073);
                lcApplylincense += StringTable.Get(188174);
                lcApplylincense += StringTable.Get(188281);
                lcApplylincense += StringTable.Get(188396);
                // The physical filter gets a literal leading space at this first use. At its
                // second use it follows fragment 189919 directly, so the filter text reaches the
                // query in two places with slightly different joins.
                lcApplylincense += " " + tcPhysicalfilter;
                lcApplylincense += StringTable.Get(188501);
                lcApplylincense += StringTable.Get(188588);
                lcApplylincense += StringTable.Get(188665);
                lcApplylincense += StringTable.Get(188744);
                lcApplylincense += StringTable.Get(188821);
                lcApplylincense += StringTable.Get(185388);
                // The run 188896 through 189278 recurs twice more: once after 190217 and once, in
                // part, in the payout section.
                lcApplylincense += StringTable.Get(188896);
                lcApplylincense += StringTable.Get(189058);
                lcApplylincense += StringTable.Get(189117);
                lcApplylincense += StringTable.Get(189174);
                lcApplylincense += StringTable.Get(189233);
                lcApplylincense += StringTable.Get(189278);
                lcApplylincense += StringTable.Get(189359);
                lcApplylincense += StringTable.Get(189396);
                lcApplylincense += StringTable.Get(186809);
                lcApplylincense += StringTable.Get(186906);
                lcApplylincense += StringTable.Get(187005);
                lcApplylincense += StringTable.Get(187102);
                lcApplylincense += StringTable.Get(187201);
                lcApplylincense += StringTable.Get(187274);
                lcApplylincense += StringTable.Get(187381);
                lcApplylincense += StringTable.Get(189499);
                lcApplylincense += StringTable.Get(189655);
                lcApplylincense += StringTable.Get(189708);
                lcApplylincense += StringTable.Get(189759);
                lcApplylincense += StringTable.Get(187680);
                lcApplylincense += StringTable.Get(187745);
                lcApplylincense += StringTable.Get(187881) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(187956);
                lcApplylincense += StringTable.Get(188073);
                lcApplylincense += StringTable.Get(188174);
                lcApplylincense += StringTable.Get(188281);
                lcApplylincense += StringTable.Get(189812);
                // Second insertion of tcPhysicalfilter, this time with no added space. A filter
                // that starts without whitespace joins straight onto fragment 189919.
                lcApplylincense += StringTable.Get(189919) + tcPhysicalfilter;
                lcApplylincense += StringTable.Get(190002);
                lcApplylincense += StringTable.Get(190075);
                lcApplylincense += StringTable.Get(185175);
                lcApplylincense += StringTable.Get(190148);
                lcApplylincense += StringTable.Get(190217);
                lcApplylincense += StringTable.Get(188896);
                lcApplylincense += StringTable.Get(189058);
                lcApplylincense += StringTable.Get(189117);
                lcApplylincense += StringTable.Get(189174);
                lcApplylincense += StringTable.Get(189233);
                lcApplylincense += StringTable.Get(189278);
                lcApplylincense += StringTable.Get(190262);
                // The run 190307, 190410, 190501, 187005, 190594 and the tnProductshortage choice
                // between 190687 and 190786 appear twice in the same order. Both copies choose by
                // the same == 1 test.
                lcApplylincense += StringTable.Get(190307);
                lcApplylincense += StringTable.Get(190410);
                lcApplylincense += StringTable.Get(190501);
                lcApplylincense += StringTable.Get(187005);
                lcApplylincense += StringTable.Get(190594);
                // Same two-way choice as the later copy. With tnProductshortage = 2 both copies
                // take 190786, because only exactly 1 selects 190687.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(190687);
                }
                else
                {
                    lcApplylincense += StringTable.Get(190786);
                }
                lcApplylincense += StringTable.Get(190845);
                lcApplylincense += StringTable.Get(190938);
                lcApplylincense += StringTable.Get(190991);
                lcApplylincense += StringTable.Get(191116);
                lcApplylincense += StringTable.Get(191248);
                lcApplylincense += StringTable.Get(21886);
                lcApplylincense += StringTable.Get(181417);
                lcApplylincense += StringTable.Get(191325);
                lcApplylincense += StringTable.Get(187381);
                lcApplylincense += StringTable.Get(191408);
                lcApplylincense += StringTable.Get(187580);
                lcApplylincense += StringTable.Get(191556);
                lcApplylincense += StringTable.Get(191653);
                lcApplylincense += StringTable.Get(187580);
                lcApplylincense += StringTable.Get(187631);
                lcApplylincense += StringTable.Get(182698);
                lcApplylincense += StringTable.Get(191827);
                lcApplylincense += StringTable.Get(191892);
                lcApplylincense += StringTable.Get(191967);
                lcApplylincense += StringTable.Get(192044);
                lcApplylincense += StringTable.Get(192123);
                lcApplylincense += StringTable.Get(192204);
                // tcDematfilter follows the firm number and fragment 2100. This three-part
                // insertion, with the six fragments from 191827 to 192204 before it, is repeated
                // later word for word.
                lcApplylincense += StringTable.Get(192291) + loLdcommon.gcFirmnumber + StringTable.Get(2100) + tcDematfilter;
                lcApplylincense += StringTable.Get(192360);
                lcApplylincense += StringTable.Get(192449);
                lcApplylincense += StringTable.Get(192538);
                lcApplylincense += StringTable.Get(192629);
                // The run 192720 through 193775 is repeated later in the same order. What follows
                // each copy differs: 193894 here and 196403 there.
                lcApplylincense += StringTable.Get(192720);
                lcApplylincense += StringTable.Get(192829);
                lcApplylincense += StringTable.Get(192936);
                lcApplylincense += StringTable.Get(193017);
                lcApplylincense += StringTable.Get(193128);
                lcApplylincense += StringTable.Get(193223);
                lcApplylincense += StringTable.Get(193324);
                lcApplylincense += StringTable.Get(193437);
                lcApplylincense += StringTable.Get(193534);
                lcApplylincense += StringTable.Get(193664);
                lcApplylincense += StringTable.Get(193775);
                lcApplylincense += StringTable.Get(193894);
                lcApplylincense += StringTable.Get(193967);
                lcApplylincense += StringTable.Get(194034);
                lcApplylincense += StringTable.Get(194101);
                // Another add-only site: fragment 194170 appears only for tnProductshortage == 1.
                // The later matching position uses 196628 instead.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(194170);
                }
                lcApplylincense += StringTable.Get(185175);
                lcApplylincense += StringTable.Get(194237);
                lcApplylincense += StringTable.Get(194284);
                lcApplylincense += StringTable.Get(189058);
                lcApplylincense += StringTable.Get(194440);
                lcApplylincense += StringTable.Get(194545);
                lcApplylincense += StringTable.Get(189058);
                lcApplylincense += StringTable.Get(194725);
                lcApplylincense += StringTable.Get(189174);
                lcApplylincense += StringTable.Get(194776);
                lcApplylincense += StringTable.Get(194825);
                lcApplylincense += StringTable.Get(194910);
                lcApplylincense += StringTable.Get(190307);
                lcApplylincense += StringTable.Get(190410);
                lcApplylincense += StringTable.Get(190501);
                lcApplylincense += StringTable.Get(187005);
                lcApplylincense += StringTable.Get(190594);
                // Second copy of the 190687/190786 choice. It is followed by 194955 rather than
                // the 190845 used after the first copy.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(190687);
                }
                else
                {
                    lcApplylincense += StringTable.Get(190786);
                }
                lcApplylincense += StringTable.Get(194955);
                lcApplylincense += StringTable.Get(190938);
                lcApplylincense += StringTable.Get(195048);
                lcApplylincense += StringTable.Get(195175);
                lcApplylincense += StringTable.Get(195309);
                lcApplylincense += StringTable.Get(195388);
                lcApplylincense += StringTable.Get(195447);
                lcApplylincense += StringTable.Get(195504);
                lcApplylincense += StringTable.Get(187381);
                lcApplylincense += StringTable.Get(195589);
                lcApplylincense += StringTable.Get(195739);
                lcApplylincense += StringTable.Get(195792);
                lcApplylincense += StringTable.Get(195891);
                lcApplylincense += StringTable.Get(195739);
                lcApplylincense += StringTable.Get(189708);
                lcApplylincense += StringTable.Get(189759);
                lcApplylincense += StringTable.Get(191827);
                lcApplylincense += StringTable.Get(191892);
                lcApplylincense += StringTable.Get(191967);
                lcApplylincense += StringTable.Get(192044);
                lcApplylincense += StringTable.Get(192123);
                lcApplylincense += StringTable.Get(192204);
                // Repeats the demat insertion exactly, so any change to how tcDematfilter is
                // placed has to be made at both spots for the two parts to match.
                lcApplylincense += StringTable.Get(192291) + loLdcommon.gcFirmnumber + StringTable.Get(2100) + tcDematfilter;
                lcApplylincense += StringTable.Get(196067);
                lcApplylincense += StringTable.Get(196150);
                lcApplylincense += StringTable.Get(196233);
                lcApplylincense += StringTable.Get(196318);
                lcApplylincense += StringTable.Get(192720);
                lcApplylincense += StringTable.Get(192829);
                lcApplylincense += StringTable.Get(192936);
                lcApplylincense += StringTable.Get(193017);
                lcApplylincense += StringTable.Get(193128);
                lcApplylincense += StringTable.Get(193223);
                lcApplylincense += StringTable.Get(193324);
                lcApplylincense += StringTable.Get(193437);
                lcApplylincense += StringTable.Get(193534);
                lcApplylincense += StringTable.Get(193664);
                lcApplylincense += StringTable.Get(193775);
                lcApplylincense += StringTable.Get(196403);
                lcApplylincense += StringTable.Get(196482);
                lcApplylincense += StringTable.Get(196555);
                lcApplylincense += StringTable.Get(194101);
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(196628);
                }
                lcApplylincense += StringTable.Get(188744);
                lcApplylincense += StringTable.Get(185388);
                lcApplylincense += StringTable.Get(196701);
                lcApplylincense += StringTable.Get(196855);
                lcApplylincense += StringTable.Get(196912);
                lcApplylincense += StringTable.Get(194545);
                lcApplylincense += StringTable.Get(196855);
                lcApplylincense += StringTable.Get(185700);
                lcApplylincense += StringTable.Get(185755);
                lcApplylincense += StringTable.Get(194776);
                lcApplylincense += StringTable.Get(197015);
                // With tnSebimtfcredit equal to 1, a block is added that inserts tdFinupto,
                // gnFinancialyear and lcHoajoin. lcHoajoin enters the query text only here. The
                // flag is read once more near the end of the second tail, so a value of 1 adds
                // text in both places.
                if (tnSebimtfcredit == 1)
                {
                    lcApplylincense += StringTable.Get(197088);
                    lcApplylincense += StringTable.Get(123755);
                    lcApplylincense += StringTable.Get(197121);
                    lcApplylincense += StringTable.Get(197202);
                    lcApplylincense += StringTable.Get(197255);
                    lcApplylincense += StringTable.Get(197338);
                    lcApplylincense += StringTable.Get(197455);
                    lcApplylincense += StringTable.Get(197564);
                    lcApplylincense += StringTable.Get(197655);
                    lcApplylincense += StringTable.Get(197778);
                    // Dates are formatted with the pattern from fragment 10735. tdFinupto,
                    // tdHoldingdate, tdPoadate and tdPledgedate are followed by fragment 10756.
                    // tdPayoutdate, tdVardate, tdMarketdate and tdTransactiondate are followed by
                    // fragment 20768 instead.
                    lcApplylincense += StringTable.Get(125692) + tdFinupto.ToString(StringTable.Get(10735)) + StringTable.Get(10756);
                    // The financial year from loLdcommon is written with ToString() and a trailing
                    // space, so the next fragment does not run into the digits.
                    lcApplylincense += StringTable.Get(10561) + loLdcommon.gnFinancialyear.ToString() + " ";
                    // lcHoajoin goes in exactly as built above. It is empty when no office
                    // restriction applies, "and  cho='code' " in the single-office case, or an or
                    // chain ending in 1=0.
                    lcApplylincense += StringTable.Get(197908) + lcHoajoin;
                    lcApplylincense += StringTable.Get(197989);
                    lcApplylincense += StringTable.Get(20941);
                    lcApplylincense += StringTable.Get(198102);
                    lcApplylincense += StringTable.Get(198169);
                    lcApplylincense += StringTable.Get(198206);
                    lcApplylincense += StringTable.Get(15121);
                }
                // Common text resumes after the optional credit block, so the fragments from
                // 198317 onward appear whatever tnSebimtfcredit holds.
                lcApplylincense += StringTable.Get(198317);
                lcApplylincense += StringTable.Get(198362);
                lcApplylincense += StringTable.Get(198465);
                lcApplylincense += StringTable.Get(198560);
                lcApplylincense += StringTable.Get(198645);
                lcApplylincense += StringTable.Get(198722);
                lcApplylincense += StringTable.Get(198809);
                // Add-only site for tnProductshortage == 1, adding fragment 198947.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(198947);
                }
                lcApplylincense += StringTable.Get(199040);
                lcApplylincense += StringTable.Get(199182);
                lcApplylincense += StringTable.Get(39614);
                lcApplylincense += StringTable.Get(199356);
                lcApplylincense += StringTable.Get(199528);
                lcApplylincense += StringTable.Get(199692);
                lcApplylincense += StringTable.Get(199896);
                lcApplylincense += StringTable.Get(199949);
                lcApplylincense += StringTable.Get(200048);
                lcApplylincense += StringTable.Get(200188);
                lcApplylincense += StringTable.Get(200318);
                // The status block is added only for a non-empty tcStatusfilter. Before insertion,
                // string.Replace swaps every occurrence of fragment 3900 inside the filter for
                // fragment 200829, and the result is closed with fragment 3944. A null or empty
                // filter adds none of the four fragments.
                if (!string.IsNullOrEmpty(tcStatusfilter))
                {
                    lcApplylincense += StringTable.Get(200439);
                    lcApplylincense += StringTable.Get(200518);
                    lcApplylincense += StringTable.Get(200629);
                    lcApplylincense += StringTable.Get(200738) + tcStatusfilter.Replace(StringTable.Get(3900), StringTable.Get(200829)) + StringTable.Get(3944);
                }
                // Only tnNbfceligiblescrips == 1 adds these five fragments; other values add no
                // alternative text.
                if (tnNbfceligiblescrips == 1)
                {
                    lcApplylincense += StringTable.Get(200892);
                    lcApplylincense += StringTable.Get(201024);
                    lcApplylincense += StringTable.Get(201164);
                    lcApplylincense += StringTable.Get(201298);
                    lcApplylincense += StringTable.Get(201413);
                }
                // The firm number, then the holding date, then the beneficiary filter follow one
                // another. tcBeneficiaryfromfilter is appended bare, so a null or empty filter
                // lets fragment 141116 follow the holding date directly.
                lcApplylincense += StringTable.Get(201536) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(201605) + tdHoldingdate.ToString(StringTable.Get(10735)) + StringTable.Get(10756);
                lcApplylincense += tcBeneficiaryfromfilter;
                lcApplylincense += StringTable.Get(141116);
                lcApplylincense += StringTable.Get(201696);
                lcApplylincense += StringTable.Get(201763);
                lcApplylincense += StringTable.Get(201824);
                // Two add-only sites for tnProductshortage close together, adding 201885 and then
                // 202307. Each depends only on the flag, not on the other.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(201885);
                }
                lcApplylincense += StringTable.Get(201946);
                lcApplylincense += StringTable.Get(202003);
                lcApplylincense += StringTable.Get(202064);
                lcApplylincense += StringTable.Get(202109);
                lcApplylincense += StringTable.Get(202208);
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(202307);
                }
                lcApplylincense += StringTable.Get(202408);
                lcApplylincense += StringTable.Get(202580);
                lcApplylincense += StringTable.Get(202740);
                lcApplylincense += StringTable.Get(202872);
                lcApplylincense += StringTable.Get(203004);
                lcApplylincense += StringTable.Get(203134);
                lcApplylincense += StringTable.Get(203217);
                lcApplylincense += StringTable.Get(203004);
                lcApplylincense += StringTable.Get(203349);
                lcApplylincense += StringTable.Get(203541);
                // This firm insertion is led by 203646 and is followed, two fragments later, by
                // the POA date under fragment 203986.
                lcApplylincense += StringTable.Get(203646) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(203735);
                lcApplylincense += StringTable.Get(203865);
                // tdPoadate uses the 10735 pattern and the 10756 follow-up. This is its only
                // appearance in the text.
                lcApplylincense += StringTable.Get(203986) + tdPoadate.ToString(StringTable.Get(10735)) + StringTable.Get(10756);
                lcApplylincense += StringTable.Get(204087);
                lcApplylincense += StringTable.Get(204122);
                // Add-only site adding fragment 204191 for tnProductshortage == 1. A long
                // unconditional stretch follows before the next flag test.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(204191);
                }
                lcApplylincense += StringTable.Get(204260);
                lcApplylincense += StringTable.Get(204337);
                lcApplylincense += StringTable.Get(204378);
                lcApplylincense += StringTable.Get(204540);
                lcApplylincense += StringTable.Get(204629);
                lcApplylincense += StringTable.Get(204722);
                lcApplylincense += StringTable.Get(204815);
                lcApplylincense += StringTable.Get(204916);
                lcApplylincense += StringTable.Get(205050);
                lcApplylincense += StringTable.Get(205139);
                lcApplylincense += StringTable.Get(205226);
                lcApplylincense += StringTable.Get(205313);
                lcApplylincense += StringTable.Get(205408);
                lcApplylincense += StringTable.Get(205533);
                lcApplylincense += StringTable.Get(205624);
                lcApplylincense += StringTable.Get(205713);
                lcApplylincense += StringTable.Get(205802);
                lcApplylincense += StringTable.Get(205899);
                lcApplylincense += StringTable.Get(206024);
                lcApplylincense += StringTable.Get(206115);
                lcApplylincense += StringTable.Get(206204);
                lcApplylincense += StringTable.Get(206293);
                lcApplylincense += StringTable.Get(206390);
                lcApplylincense += StringTable.Get(206515);
                lcApplylincense += StringTable.Get(206610);
                lcApplylincense += StringTable.Get(206703);
                lcApplylincense += StringTable.Get(206796);
                lcApplylincense += StringTable.Get(206897);
                lcApplylincense += StringTable.Get(207031);
                lcApplylincense += StringTable.Get(207130);
                lcApplylincense += StringTable.Get(207223);
                lcApplylincense += StringTable.Get(207322);
                lcApplylincense += StringTable.Get(207419);
                lcApplylincense += StringTable.Get(207506);
                lcApplylincense += StringTable.Get(207601);
                lcApplylincense += StringTable.Get(207700);
                lcApplylincense += StringTable.Get(207803);
                lcApplylincense += StringTable.Get(207908);
                lcApplylincense += StringTable.Get(208029);
                lcApplylincense += StringTable.Get(208159);
                lcApplylincense += StringTable.Get(208280);
                lcApplylincense += StringTable.Get(208377);
                lcApplylincense += StringTable.Get(208472);
                lcApplylincense += StringTable.Get(208567);
                lcApplylincense += StringTable.Get(208670);
                lcApplylincense += StringTable.Get(208808);
                lcApplylincense += StringTable.Get(208895);
                lcApplylincense += StringTable.Get(208980);
                lcApplylincense += StringTable.Get(209065);
                lcApplylincense += StringTable.Get(209158);
                lcApplylincense += StringTable.Get(209275);
                lcApplylincense += StringTable.Get(209392);
                lcApplylincense += StringTable.Get(209479);
                lcApplylincense += StringTable.Get(209653);
                lcApplylincense += StringTable.Get(209853);
                lcApplylincense += StringTable.Get(209479);
                lcApplylincense += StringTable.Get(209948);
                lcApplylincense += StringTable.Get(210122);
                lcApplylincense += StringTable.Get(210235);
                lcApplylincense += StringTable.Get(210403);
                lcApplylincense += StringTable.Get(210575);
                lcApplylincense += StringTable.Get(210747);
                lcApplylincense += StringTable.Get(210927);
                lcApplylincense += StringTable.Get(211103);
                lcApplylincense += StringTable.Get(211271);
                lcApplylincense += StringTable.Get(211437);
                lcApplylincense += StringTable.Get(211603);
                lcApplylincense += StringTable.Get(211777);
                lcApplylincense += StringTable.Get(211945);
                lcApplylincense += StringTable.Get(212050);
                lcApplylincense += StringTable.Get(212210);
                lcApplylincense += StringTable.Get(212374);
                lcApplylincense += StringTable.Get(212538);
                lcApplylincense += StringTable.Get(212710);
                lcApplylincense += StringTable.Get(212878);
                lcApplylincense += StringTable.Get(213038);
                lcApplylincense += StringTable.Get(213196);
                lcApplylincense += StringTable.Get(213354);
                lcApplylincense += StringTable.Get(213520);
                lcApplylincense += StringTable.Get(213680);
                lcApplylincense += StringTable.Get(213868);
                lcApplylincense += StringTable.Get(214014);
                lcApplylincense += StringTable.Get(214075);
                lcApplylincense += StringTable.Get(214164);
                lcApplylincense += StringTable.Get(214291);
                lcApplylincense += StringTable.Get(214412);
                lcApplylincense += StringTable.Get(214529);
                lcApplylincense += StringTable.Get(214667);
                lcApplylincense += StringTable.Get(214792);
                lcApplylincense += StringTable.Get(214917);
                lcApplylincense += StringTable.Get(215051);
                lcApplylincense += StringTable.Get(215132);
                lcApplylincense += StringTable.Get(215320);
                lcApplylincense += StringTable.Get(215496);
                lcApplylincense += StringTable.Get(215666);
                lcApplylincense += StringTable.Get(215848);
                lcApplylincense += StringTable.Get(216030);
                lcApplylincense += StringTable.Get(216224);
                lcApplylincense += StringTable.Get(216424);
                lcApplylincense += StringTable.Get(216511);
                lcApplylincense += StringTable.Get(216745);
                lcApplylincense += StringTable.Get(216961);
                lcApplylincense += StringTable.Get(217169);
                lcApplylincense += StringTable.Get(217413);
                lcApplylincense += StringTable.Get(217637);
                lcApplylincense += StringTable.Get(217863);
                lcApplylincense += StringTable.Get(218099);
                lcApplylincense += StringTable.Get(218186);
                lcApplylincense += StringTable.Get(218460);
                lcApplylincense += StringTable.Get(218710);
                lcApplylincense += StringTable.Get(218950);
                lcApplylincense += StringTable.Get(219240);
                lcApplylincense += StringTable.Get(219500);
                lcApplylincense += StringTable.Get(219760);
                lcApplylincense += StringTable.Get(220034);
                lcApplylincense += StringTable.Get(220115);
                // Within the next few fragments the firm number is inserted six times, under leads
                // 220397, 220871, 221395, 221877, 222345 and 223630, each followed by 2100.
                lcApplylincense += StringTable.Get(220397) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(220480);
                lcApplylincense += StringTable.Get(220563);
                lcApplylincense += StringTable.Get(220871) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(220956);
                lcApplylincense += StringTable.Get(221063);
                lcApplylincense += StringTable.Get(221395) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(221504);
                lcApplylincense += StringTable.Get(221573);
                lcApplylincense += StringTable.Get(221877) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(221958);
                lcApplylincense += StringTable.Get(222098);
                lcApplylincense += StringTable.Get(222244);
                lcApplylincense += StringTable.Get(222345) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(222470);
                lcApplylincense += StringTable.Get(222610);
                lcApplylincense += StringTable.Get(222770);
                lcApplylincense += StringTable.Get(222897);
                lcApplylincense += StringTable.Get(223175);
                lcApplylincense += StringTable.Get(223345);
                lcApplylincense += StringTable.Get(223529);
                lcApplylincense += StringTable.Get(223630) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(223755);
                lcApplylincense += StringTable.Get(223923);
                lcApplylincense += StringTable.Get(224219);
                lcApplylincense += StringTable.Get(224373);
                lcApplylincense += StringTable.Get(224529);
                lcApplylincense += StringTable.Get(224638);
                lcApplylincense += StringTable.Get(224745);
                lcApplylincense += StringTable.Get(224786);
                lcApplylincense += StringTable.Get(224877);
                // Two-way choice: 224968 when tnProductshortage is 1, otherwise 190786. The same
                // 190786 is the alternative used at the two earlier sites.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(224968);
                }
                else
                {
                    lcApplylincense += StringTable.Get(190786);
                }
                lcApplylincense += StringTable.Get(190938);
                lcApplylincense += StringTable.Get(181255);
                lcApplylincense += StringTable.Get(181417);
                lcApplylincense += StringTable.Get(225061);
                lcApplylincense += StringTable.Get(181472);
                lcApplylincense += StringTable.Get(225118);
                lcApplylincense += StringTable.Get(187381);
                lcApplylincense += StringTable.Get(182406);
                lcApplylincense += StringTable.Get(182578);
                lcApplylincense += StringTable.Get(187631);
                lcApplylincense += StringTable.Get(225193);
                lcApplylincense += StringTable.Get(187680);
                lcApplylincense += StringTable.Get(182970);
                lcApplylincense += StringTable.Get(183031);
                lcApplylincense += StringTable.Get(225250);
                lcApplylincense += StringTable.Get(225315);
                lcApplylincense += StringTable.Get(225428);
                lcApplylincense += StringTable.Get(225539);
                lcApplylincense += StringTable.Get(225650);
                lcApplylincense += StringTable.Get(225763);
                // This firm insertion repeats the 183639 lead used earlier, but without the node
                // filter after it. Here fragment 225872 follows 2100.
                lcApplylincense += StringTable.Get(183639) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(225872);
                lcApplylincense += StringTable.Get(225995);
                lcApplylincense += StringTable.Get(226110);
                lcApplylincense += StringTable.Get(226227);
                // tdPayoutdate appears twice in this section, here and a few fragments later. Both
                // times it uses the 10735 pattern and the 20768 follow-up.
                lcApplylincense += StringTable.Get(226334) + tdPayoutdate.ToString(StringTable.Get(10735)) + StringTable.Get(20768);
                lcApplylincense += StringTable.Get(226443);
                lcApplylincense += StringTable.Get(183849) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(183918);
                lcApplylincense += StringTable.Get(226562);
                lcApplylincense += StringTable.Get(226677);
                lcApplylincense += StringTable.Get(226802);
                lcApplylincense += StringTable.Get(226936);
                lcApplylincense += StringTable.Get(227061);
                lcApplylincense += StringTable.Get(227170);
                lcApplylincense += StringTable.Get(227283);
                lcApplylincense += StringTable.Get(227406);
                // tnDonotSquareoff is written as its decimal digits plus a space, so the query
                // sees the raw integer. For example, 1 becomes "1 " and 0 becomes "0 ".
                lcApplylincense += StringTable.Get(227505) + tnDonotSquareoff.ToString() + " ";
                lcApplylincense += StringTable.Get(227538) + tdPayoutdate.ToString(StringTable.Get(10735)) + StringTable.Get(20768);
                // The run 184469 through 184837 repeats the one after the settlement filter, but
                // the settlement filter itself is not inserted again.
                lcApplylincense += StringTable.Get(184469);
                lcApplylincense += StringTable.Get(184619);
                lcApplylincense += StringTable.Get(184730);
                lcApplylincense += StringTable.Get(184837);
                lcApplylincense += StringTable.Get(227631);
                lcApplylincense += StringTable.Get(227704);
                // Add-only repeat of fragment 185321 for tnProductshortage == 1, mirroring the
                // earlier site.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(185321);
                }
                lcApplylincense += StringTable.Get(185388);
                lcApplylincense += StringTable.Get(227777);
                lcApplylincense += StringTable.Get(227957);
                lcApplylincense += StringTable.Get(189117);
                lcApplylincense += StringTable.Get(189174);
                lcApplylincense += StringTable.Get(194776);
                lcApplylincense += StringTable.Get(228042);
                lcApplylincense += StringTable.Get(185904);
                lcApplylincense += StringTable.Get(186070);
                lcApplylincense += StringTable.Get(228097);
                lcApplylincense += StringTable.Get(228158);
                lcApplylincense += StringTable.Get(228263);
                lcApplylincense += StringTable.Get(228360);
                lcApplylincense += StringTable.Get(228473);
                lcApplylincense += StringTable.Get(228607);
                lcApplylincense += StringTable.Get(228674);
                lcApplylincense += StringTable.Get(228717);
                lcApplylincense += StringTable.Get(228865);
                lcApplylincense += StringTable.Get(228970);
                lcApplylincense += StringTable.Get(229071);
                lcApplylincense += StringTable.Get(229172);
                lcApplylincense += StringTable.Get(229281);
                lcApplylincense += StringTable.Get(229386);
                lcApplylincense += StringTable.Get(229487);
                lcApplylincense += StringTable.Get(229596);
                lcApplylincense += StringTable.Get(229697);
                lcApplylincense += StringTable.Get(229790);
                lcApplylincense += StringTable.Get(229899);
                lcApplylincense += StringTable.Get(230004);
                lcApplylincense += StringTable.Get(230113);
                lcApplylincense += StringTable.Get(230222);
                lcApplylincense += StringTable.Get(230347);
                lcApplylincense += StringTable.Get(230481);
                lcApplylincense += StringTable.Get(230594);
                lcApplylincense += StringTable.Get(230681);
                lcApplylincense += StringTable.Get(230772);
                lcApplylincense += StringTable.Get(230867);
                lcApplylincense += StringTable.Get(230990);
                lcApplylincense += StringTable.Get(231113);
                lcApplylincense += StringTable.Get(231226);
                lcApplylincense += StringTable.Get(231378);
                lcApplylincense += StringTable.Get(231113);
                lcApplylincense += StringTable.Get(231226);
                lcApplylincense += StringTable.Get(231568);
                lcApplylincense += StringTable.Get(231716);
                lcApplylincense += StringTable.Get(231862);
                lcApplylincense += StringTable.Get(232008);
                lcApplylincense += StringTable.Get(232158);
                lcApplylincense += StringTable.Get(232350);
                lcApplylincense += StringTable.Get(232475);
                lcApplylincense += StringTable.Get(44422);
                lcApplylincense += StringTable.Get(232611);
                lcApplylincense += StringTable.Get(232851);
                lcApplylincense += StringTable.Get(233077);
                lcApplylincense += StringTable.Get(233182);
                lcApplylincense += StringTable.Get(233309);
                lcApplylincense += StringTable.Get(232851);
                lcApplylincense += StringTable.Get(233077);
                lcApplylincense += StringTable.Get(233549);
                lcApplylincense += StringTable.Get(44613);
                lcApplylincense += StringTable.Get(44564);
                lcApplylincense += StringTable.Get(233658);
                lcApplylincense += StringTable.Get(233735);
                lcApplylincense += StringTable.Get(233846);
                lcApplylincense += StringTable.Get(233899);
                lcApplylincense += StringTable.Get(233976);
                lcApplylincense += StringTable.Get(234114);
                // Two add-only sites separated by one fragment, 234250 and then 234591, both gated
                // on tnProductshortage == 1.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(234250);
                }
                lcApplylincense += StringTable.Get(234384);
                lcApplylincense += StringTable.Get(234457);
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(234591);
                }
                lcApplylincense += StringTable.Get(234721);
                lcApplylincense += StringTable.Get(234851);
                lcApplylincense += StringTable.Get(234902);
                lcApplylincense += StringTable.Get(235013);
                lcApplylincense += StringTable.Get(235116);
                lcApplylincense += StringTable.Get(235231);
                lcApplylincense += StringTable.Get(235344);
                // Two-way choice between 235467 and 235572.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(235467);
                }
                else
                {
                    lcApplylincense += StringTable.Get(235572);
                }
                lcApplylincense += StringTable.Get(235629);
                lcApplylincense += StringTable.Get(235740);
                lcApplylincense += StringTable.Get(235884);
                lcApplylincense += StringTable.Get(152243);
                lcApplylincense += StringTable.Get(235999);
                lcApplylincense += StringTable.Get(236153);
                lcApplylincense += StringTable.Get(236295);
                // The firm number under 236445 is followed by tdPledgedate under 236542. The
                // pledge date is inserted again shortly after, under 238937, with the same
                // formatting.
                lcApplylincense += StringTable.Get(236445) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(236542) + tdPledgedate.ToString(StringTable.Get(10735)) + StringTable.Get(10756);
                lcApplylincense += StringTable.Get(236669);
                lcApplylincense += StringTable.Get(236768);
                lcApplylincense += StringTable.Get(236863);
                lcApplylincense += StringTable.Get(236960);
                lcApplylincense += StringTable.Get(237059);
                lcApplylincense += StringTable.Get(237160);
                lcApplylincense += StringTable.Get(237239);
                lcApplylincense += StringTable.Get(237262);
                lcApplylincense += StringTable.Get(237472);
                lcApplylincense += StringTable.Get(237497);
                lcApplylincense += StringTable.Get(237608);
                lcApplylincense += StringTable.Get(237711);
                lcApplylincense += StringTable.Get(237820);
                lcApplylincense += StringTable.Get(237927);
                // Two-way choice between 238044 and 238143. Fragment 152243 follows in both cases,
                // as it did after the previous two-way choice.
                if (tnProductshortage == 1)
                {
                    lcApplylincense += StringTable.Get(238044);
                }
                else
                {
                    lcApplylincense += StringTable.Get(238143);
                }
                lcApplylincense += StringTable.Get(238192);
                lcApplylincense += StringTable.Get(238303);
                lcApplylincense += StringTable.Get(152243);
                lcApplylincense += StringTable.Get(238406);
                lcApplylincense += StringTable.Get(238554);
                lcApplylincense += StringTable.Get(238696);
                // Second firm number and pledge-date pair, built the same way as the first but
                // with different leading fragments.
                lcApplylincense += StringTable.Get(238846) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                lcApplylincense += StringTable.Get(238937) + tdPledgedate.ToString(StringTable.Get(10735)) + StringTable.Get(10756);
                lcApplylincense += StringTable.Get(239056);
                lcApplylincense += StringTable.Get(239145);
                lcApplylincense += StringTable.Get(239244);
                lcApplylincense += StringTable.Get(239339);
                lcApplylincense += StringTable.Get(239430);
                lcApplylincense += StringTable.Get(239523);
                lcApplylincense += StringTable.Get(237160);
                lcApplylincense += StringTable.Get(237239);
                lcApplylincense += StringTable.Get(239618);
                lcApplylincense += StringTable.Get(239721);
                lcApplylincense += StringTable.Get(239766);
                lcApplylincense += StringTable.Get(239871);
                lcApplylincense += StringTable.Get(239968);
                lcApplylincense += StringTable.Get(240077);
                lcApplylincense += StringTable.Get(240184);
                lcApplylincense += StringTable.Get(240301);
                lcApplylincense += StringTable.Get(240422);
                lcApplylincense += StringTable.Get(240549);
                lcApplylincense += StringTable.Get(240652);
                lcApplylincense += StringTable.Get(240691);
                lcApplylincense += StringTable.Get(240780);
                lcApplylincense += StringTable.Get(240865);
                lcApplylincense += StringTable.Get(240958);
                lcApplylincense += StringTable.Get(241051);
                lcApplylincense += StringTable.Get(241150);
                lcApplylincense += StringTable.Get(241249);
                lcApplylincense += StringTable.Get(241268);
                lcApplylincense += StringTable.Get(241325);
                lcApplylincense += StringTable.Get(241475);
                lcApplylincense += StringTable.Get(241582);
                lcApplylincense += StringTable.Get(241685);
                lcApplylincense += StringTable.Get(241788);
                lcApplylincense += StringTable.Get(241899);
                lcApplylincense += StringTable.Get(242006);
                lcApplylincense += StringTable.Get(242109);
                lcApplylincense += StringTable.Get(242220);
                lcApplylincense += StringTable.Get(242323);
                lcApplylincense += StringTable.Get(242418);
                lcApplylincense += StringTable.Get(242529);
                lcApplylincense += StringTable.Get(242636);
                lcApplylincense += StringTable.Get(242747);
                lcApplylincense += StringTable.Get(242858);
                lcApplylincense += StringTable.Get(242985);
                lcApplylincense += StringTable.Get(243121);
                lcApplylincense += StringTable.Get(243236);
                lcApplylincense += StringTable.Get(243361);
                lcApplylincense += StringTable.Get(243456);
                lcApplylincense += StringTable.Get(243555);
                lcApplylincense += StringTable.Get(243658);
                lcApplylincense += StringTable.Get(243790);
                lcApplylincense += StringTable.Get(243905);
                lcApplylincense += StringTable.Get(244020);
                lcApplylincense += StringTable.Get(244156);
                lcApplylincense += StringTable.Get(244251);
                lcApplylincense += StringTable.Get(244378);
                lcApplylincense += StringTable.Get(187381);
                lcApplylincense += StringTable.Get(244485);
                lcApplylincense += StringTable.Get(244584);
                lcApplylincense += StringTable.Get(244677);
                lcApplylincense += StringTable.Get(244786);
                lcApplylincense += StringTable.Get(244845);
                lcApplylincense += StringTable.Get(244954);
                lcApplylincense += StringTable.Get(245081);
                lcApplylincense += StringTable.Get(245156);
                lcApplylincense += StringTable.Get(245281);
                lcApplylincense += StringTable.Get(245457);
                lcApplylincense += StringTable.Get(245635);
                lcApplylincense += StringTable.Get(245716);
                lcApplylincense += StringTable.Get(245807);
                lcApplylincense += StringTable.Get(246001);
                lcApplylincense += StringTable.Get(246157);
                lcApplylincense += StringTable.Get(246351);
                lcApplylincense += StringTable.Get(246545);
                lcApplylincense += StringTable.Get(246642);
                lcApplylincense += StringTable.Get(246782);
                lcApplylincense += StringTable.Get(246869);
                lcApplylincense += StringTable.Get(246940);
                lcApplylincense += StringTable.Get(246999);
                lcApplylincense += StringTable.Get(247066);
                lcApplylincense += StringTable.Get(182655);
                lcApplylincense += StringTable.Get(53324);
                lcApplylincense += StringTable.Get(247123);
                lcApplylincense += StringTable.Get(247204);
                lcApplylincense += StringTable.Get(247273);
                // tnNormalTransfer == 0 selects the first of two long alternative tails; any other
                // value, not only 1, selects the second. Both tails open with fragment 247296 and
                // share several runs. This one reads tnIncludeExpectpayout. The other reads
                // tnIgnoreelm, tnSebimtfshortage, tnSebimtfcredit and tnSebimtfdisapprovedscrips,
                // and inserts tdVardate, tdMarketdate and tdTransactiondate.
                if (tnNormalTransfer == 0)
                {
                    lcApplylincense += StringTable.Get(247296);
                    lcApplylincense += StringTable.Get(247347);
                    lcApplylincense += StringTable.Get(247511);
                    lcApplylincense += StringTable.Get(247632);
                    lcApplylincense += StringTable.Get(247749);
                    lcApplylincense += StringTable.Get(247866);
                    lcApplylincense += StringTable.Get(247991);
                    lcApplylincense += StringTable.Get(248112);
                    lcApplylincense += StringTable.Get(248229);
                    lcApplylincense += StringTable.Get(248354);
                    lcApplylincense += StringTable.Get(248471);
                    lcApplylincense += StringTable.Get(248580);
                    lcApplylincense += StringTable.Get(248705);
                    lcApplylincense += StringTable.Get(248826);
                    lcApplylincense += StringTable.Get(248951);
                    lcApplylincense += StringTable.Get(249076);
                    lcApplylincense += StringTable.Get(249218);
                    lcApplylincense += StringTable.Get(249368);
                    lcApplylincense += StringTable.Get(249483);
                    lcApplylincense += StringTable.Get(249623);
                    lcApplylincense += StringTable.Get(249771);
                    lcApplylincense += StringTable.Get(249898);
                    lcApplylincense += StringTable.Get(250038);
                    lcApplylincense += StringTable.Get(250151);
                    lcApplylincense += StringTable.Get(250258);
                    lcApplylincense += StringTable.Get(250365);
                    lcApplylincense += StringTable.Get(250472);
                    lcApplylincense += StringTable.Get(250585);
                    lcApplylincense += StringTable.Get(250715);
                    lcApplylincense += StringTable.Get(250826);
                    lcApplylincense += StringTable.Get(250939);
                    lcApplylincense += StringTable.Get(251056);
                    lcApplylincense += StringTable.Get(251202);
                    lcApplylincense += StringTable.Get(251332);
                    lcApplylincense += StringTable.Get(251462);
                    lcApplylincense += StringTable.Get(251571);
                    lcApplylincense += StringTable.Get(251713);
                    // tnIncludeExpectpayout == 0 adds the four-fragment form, and any other value
                    // adds the five-fragment form. The text after it is shared.
                    if (tnIncludeExpectpayout == 0)
                    {
                        lcApplylincense += StringTable.Get(251843);
                        lcApplylincense += StringTable.Get(251904);
                        lcApplylincense += StringTable.Get(251975);
                        lcApplylincense += StringTable.Get(252163);
                    }
                    else
                    {
                        lcApplylincense += StringTable.Get(252749);
                        lcApplylincense += StringTable.Get(252862);
                        lcApplylincense += StringTable.Get(252996);
                        lcApplylincense += StringTable.Get(253252);
                        lcApplylincense += StringTable.Get(253416);
                    }
                    lcApplylincense += StringTable.Get(253952);
                    lcApplylincense += StringTable.Get(254025);
                    lcApplylincense += StringTable.Get(254128);
                    lcApplylincense += StringTable.Get(254237);
                    // Two firm insertions here, under leads 254411 and 254852. The second tail has
                    // no insertions with these leads.
                    lcApplylincense += StringTable.Get(254411) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(254526);
                    lcApplylincense += StringTable.Get(254674);
                    lcApplylincense += StringTable.Get(254852) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(254967);
                    lcApplylincense += StringTable.Get(255101);
                    // The run from 255206 through 39117 also appears in the second tail, just
                    // before its own tnProductshortage test.
                    lcApplylincense += StringTable.Get(255206);
                    lcApplylincense += StringTable.Get(255317);
                    lcApplylincense += StringTable.Get(255410);
                    lcApplylincense += StringTable.Get(39117);
                    // This test is written against 0. With tnProductshortage = 2, the case counted
                    // as off at every == 1 test, this tail adds 255604, the "on" alternative.
                    if (tnProductshortage == 0)
                    {
                        lcApplylincense += StringTable.Get(255495);
                    }
                    else
                    {
                        lcApplylincense += StringTable.Get(255604);
                    }
                    lcApplylincense += StringTable.Get(255665);
                    lcApplylincense += StringTable.Get(255758);
                    lcApplylincense += StringTable.Get(255859);
                    lcApplylincense += StringTable.Get(255970);
                    lcApplylincense += StringTable.Get(256079);
                    lcApplylincense += StringTable.Get(256188);
                    lcApplylincense += StringTable.Get(256305);
                    lcApplylincense += StringTable.Get(34172);
                    lcApplylincense += StringTable.Get(256432);
                    lcApplylincense += StringTable.Get(256640);
                    lcApplylincense += StringTable.Get(256772);
                    lcApplylincense += StringTable.Get(256956);
                    lcApplylincense += StringTable.Get(257081);
                    lcApplylincense += StringTable.Get(257223);
                    lcApplylincense += StringTable.Get(257367);
                    lcApplylincense += StringTable.Get(257486);
                    lcApplylincense += StringTable.Get(53283);
                    lcApplylincense += StringTable.Get(73703);
                    lcApplylincense += StringTable.Get(257613);
                    lcApplylincense += StringTable.Get(257674);
                    lcApplylincense += StringTable.Get(257753);
                    lcApplylincense += StringTable.Get(257814);
                    lcApplylincense += StringTable.Get(257873);
                    lcApplylincense += StringTable.Get(257928);
                    lcApplylincense += StringTable.Get(257997);
                    lcApplylincense += StringTable.Get(258060);
                    lcApplylincense += StringTable.Get(258117);
                    lcApplylincense += StringTable.Get(258176);
                    lcApplylincense += StringTable.Get(258261);
                    lcApplylincense += StringTable.Get(258411);
                    // Add-only fragment 258557 for tnProductshortage == 1; the second tail repeats
                    // the same three fragments and the same test.
                    if (tnProductshortage == 1)
                    {
                        lcApplylincense += StringTable.Get(258557);
                    }
                    lcApplylincense += StringTable.Get(258693);
                    // The firm insertion under 258792 opens a block that the second tail repeats
                    // from 258693 through 259004.
                    lcApplylincense += StringTable.Get(258792) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(258885);
                    lcApplylincense += StringTable.Get(259004);
                    lcApplylincense += StringTable.Get(259131);
                    lcApplylincense += StringTable.Get(259281);
                    lcApplylincense += StringTable.Get(259423);
                    lcApplylincense += StringTable.Get(259555);
                    lcApplylincense += StringTable.Get(259705);
                    lcApplylincense += StringTable.Get(259859);
                    lcApplylincense += StringTable.Get(259999);
                    lcApplylincense += StringTable.Get(260143);
                    lcApplylincense += StringTable.Get(260275);
                    lcApplylincense += StringTable.Get(260398);
                    lcApplylincense += StringTable.Get(260566);
                    lcApplylincense += StringTable.Get(260840);
                    lcApplylincense += StringTable.Get(260941) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(261058);
                    // tcBentransfertofilter is pasted directly after fragment 261202, with no
                    // separator. The second tail inserts it in the same way.
                    lcApplylincense += StringTable.Get(261202) + tcBentransfertofilter;
                    lcApplylincense += StringTable.Get(261338);
                    lcApplylincense += StringTable.Get(261506);
                    lcApplylincense += StringTable.Get(261670);
                    lcApplylincense += StringTable.Get(261777);
                    lcApplylincense += StringTable.Get(261915) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(262034);
                    lcApplylincense += StringTable.Get(262182);
                    // Here the firm number is followed by fragment 262439 rather than 2100. The
                    // matching spot further down uses 263135, and the second tail repeats both
                    // pairings.
                    lcApplylincense += StringTable.Get(262322) + loLdcommon.gcFirmnumber + StringTable.Get(262439);
                    lcApplylincense += StringTable.Get(262470);
                    // This run repeats the earlier 259131 to 260941 block with fragment 262600 in
                    // place of 259423 and 259555. It again ends with a firm insertion under
                    // 260941.
                    lcApplylincense += StringTable.Get(259131);
                    lcApplylincense += StringTable.Get(259281);
                    lcApplylincense += StringTable.Get(262600);
                    lcApplylincense += StringTable.Get(259705);
                    lcApplylincense += StringTable.Get(259859);
                    lcApplylincense += StringTable.Get(259999);
                    lcApplylincense += StringTable.Get(260143);
                    lcApplylincense += StringTable.Get(260275);
                    lcApplylincense += StringTable.Get(260398);
                    lcApplylincense += StringTable.Get(260566);
                    lcApplylincense += StringTable.Get(260840);
                    lcApplylincense += StringTable.Get(260941) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(262738);
                    lcApplylincense += StringTable.Get(261338);
                    lcApplylincense += StringTable.Get(262876);
                    lcApplylincense += StringTable.Get(261670);
                    lcApplylincense += StringTable.Get(262993);
                    // The firm number followed by 263135. The fragments after it end this tail.
                    lcApplylincense += StringTable.Get(262322) + loLdcommon.gcFirmnumber + StringTable.Get(263135);
                    lcApplylincense += StringTable.Get(263172);
                    lcApplylincense += StringTable.Get(263308);
                    lcApplylincense += StringTable.Get(263417);
                    lcApplylincense += StringTable.Get(263579);
                    lcApplylincense += StringTable.Get(263666);
                    lcApplylincense += StringTable.Get(263753);
                    lcApplylincense += StringTable.Get(263844);
                    lcApplylincense += StringTable.Get(263935);
                }
                else
                {
                    // Second tail, taken for any tnNormalTransfer other than 0. It shares its
                    // opening fragment 247296 with the first tail, then diverges straight away.
                    lcApplylincense += StringTable.Get(247296);
                    lcApplylincense += StringTable.Get(264022);
                    lcApplylincense += StringTable.Get(264141);
                    lcApplylincense += StringTable.Get(264256);
                    lcApplylincense += StringTable.Get(264379);
                    lcApplylincense += StringTable.Get(264551);
                    lcApplylincense += StringTable.Get(264693);
                    lcApplylincense += StringTable.Get(12343);
                    lcApplylincense += StringTable.Get(264790);
                    lcApplylincense += StringTable.Get(264891);
                    lcApplylincense += StringTable.Get(264990);
                    lcApplylincense += StringTable.Get(265099);
                    lcApplylincense += StringTable.Get(265202);
                    lcApplylincense += StringTable.Get(265301);
                    lcApplylincense += StringTable.Get(265362);
                    lcApplylincense += StringTable.Get(265423);
                    lcApplylincense += StringTable.Get(265486);
                    lcApplylincense += StringTable.Get(265581);
                    lcApplylincense += StringTable.Get(265682);
                    lcApplylincense += StringTable.Get(265799);
                    lcApplylincense += StringTable.Get(265894);
                    lcApplylincense += StringTable.Get(265987);
                    lcApplylincense += StringTable.Get(266070);
                    lcApplylincense += StringTable.Get(266161);
                    lcApplylincense += StringTable.Get(266256);
                    lcApplylincense += StringTable.Get(266355);
                    lcApplylincense += StringTable.Get(266456);
                    lcApplylincense += StringTable.Get(266573);
                    lcApplylincense += StringTable.Get(266698);
                    lcApplylincense += StringTable.Get(266809);
                    lcApplylincense += StringTable.Get(266945);
                    lcApplylincense += StringTable.Get(267089);
                    lcApplylincense += StringTable.Get(267212);
                    lcApplylincense += StringTable.Get(267321);
                    lcApplylincense += StringTable.Get(267424);
                    lcApplylincense += StringTable.Get(267527);
                    lcApplylincense += StringTable.Get(267630);
                    lcApplylincense += StringTable.Get(267739);
                    // Here tnProductshortage == 1 adds 267810, and any other value adds 51992.
                    if (tnProductshortage == 1)
                    {
                        lcApplylincense += StringTable.Get(267810);
                    }
                    else
                    {
                        lcApplylincense += StringTable.Get(51992);
                    }
                    lcApplylincense += StringTable.Get(267909);
                    lcApplylincense += StringTable.Get(267974);
                    lcApplylincense += StringTable.Get(268035);
                    lcApplylincense += StringTable.Get(268098);
                    lcApplylincense += StringTable.Get(268179);
                    lcApplylincense += StringTable.Get(268248);
                    lcApplylincense += StringTable.Get(268317);
                    lcApplylincense += StringTable.Get(268376);
                    lcApplylincense += StringTable.Get(268451);
                    lcApplylincense += StringTable.Get(268524);
                    lcApplylincense += StringTable.Get(268589);
                    lcApplylincense += StringTable.Get(268664);
                    lcApplylincense += StringTable.Get(255206);
                    lcApplylincense += StringTable.Get(255317);
                    lcApplylincense += StringTable.Get(255410);
                    lcApplylincense += StringTable.Get(39117);
                    // In this tail only tnProductshortage == 0 adds 255495, with nothing for other
                    // values; the first tail adds 255604 in that case.
                    if (tnProductshortage == 0)
                    {
                        lcApplylincense += StringTable.Get(255495);
                    }
                    lcApplylincense += StringTable.Get(255665);
                    lcApplylincense += StringTable.Get(255758);
                    lcApplylincense += StringTable.Get(255859);
                    lcApplylincense += StringTable.Get(255970);
                    lcApplylincense += StringTable.Get(256079);
                    lcApplylincense += StringTable.Get(256188);
                    lcApplylincense += StringTable.Get(256305);
                    lcApplylincense += StringTable.Get(268733);
                    lcApplylincense += StringTable.Get(34172);
                    lcApplylincense += StringTable.Get(268869);
                    lcApplylincense += StringTable.Get(269181);
                    lcApplylincense += StringTable.Get(53283);
                    lcApplylincense += StringTable.Get(73703);
                    lcApplylincense += StringTable.Get(269347);
                    lcApplylincense += StringTable.Get(269410);
                    lcApplylincense += StringTable.Get(269574);
                    lcApplylincense += StringTable.Get(269673);
                    lcApplylincense += StringTable.Get(269813);
                    // tnIgnoreelm == 0 adds the longer block, and any other value adds the
                    // seven-fragment alternative. Both end before the shared 273245 fragment.
                    if (tnIgnoreelm == 0)
                    {
                        lcApplylincense += StringTable.Get(269928);
                        lcApplylincense += StringTable.Get(270029);
                        lcApplylincense += StringTable.Get(270219);
                        lcApplylincense += StringTable.Get(270332);
                        lcApplylincense += StringTable.Get(270439);
                        lcApplylincense += StringTable.Get(270550);
                        lcApplylincense += StringTable.Get(270677);
                        lcApplylincense += StringTable.Get(270716);
                        lcApplylincense += StringTable.Get(270892);
                        lcApplylincense += StringTable.Get(44613);
                        lcApplylincense += StringTable.Get(44564);
                        lcApplylincense += StringTable.Get(271062);
                        lcApplylincense += StringTable.Get(271216);
                        lcApplylincense += StringTable.Get(271257);
                        lcApplylincense += StringTable.Get(271435);
                        lcApplylincense += StringTable.Get(53283);
                        lcApplylincense += StringTable.Get(73703);
                        lcApplylincense += StringTable.Get(271607);
                        lcApplylincense += StringTable.Get(271690);
                        lcApplylincense += StringTable.Get(271811);
                        lcApplylincense += StringTable.Get(272021);
                        lcApplylincense += StringTable.Get(272153);
                        lcApplylincense += StringTable.Get(272280);
                        lcApplylincense += StringTable.Get(272412);
                    }
                    else
                    {
                        lcApplylincense += StringTable.Get(272582);
                        lcApplylincense += StringTable.Get(272629);
                        lcApplylincense += StringTable.Get(272666);
                        lcApplylincense += StringTable.Get(272840);
                        lcApplylincense += StringTable.Get(273008);
                        lcApplylincense += StringTable.Get(53324);
                        lcApplylincense += StringTable.Get(273051);
                    }
                    lcApplylincense += StringTable.Get(273245);
                    lcApplylincense += StringTable.Get(273306);
                    lcApplylincense += StringTable.Get(273353);
                    // Repeats the first tail's 258261, 258411 and conditional 258557 sequence
                    // exactly.
                    lcApplylincense += StringTable.Get(258261);
                    lcApplylincense += StringTable.Get(258411);
                    if (tnProductshortage == 1)
                    {
                        lcApplylincense += StringTable.Get(258557);
                    }
                    lcApplylincense += StringTable.Get(273438);
                    lcApplylincense += StringTable.Get(273531);
                    lcApplylincense += StringTable.Get(273689);
                    lcApplylincense += StringTable.Get(273843);
                    lcApplylincense += StringTable.Get(273977);
                    // Add-only fragment 274119 for tnProductshortage == 1. It has no counterpart
                    // in the first tail.
                    if (tnProductshortage == 1)
                    {
                        lcApplylincense += StringTable.Get(274119);
                    }
                    lcApplylincense += StringTable.Get(274269);
                    lcApplylincense += StringTable.Get(274374);
                    // Four firm insertions in a row, under leads 274532, 274858, 275251 and
                    // 275617, each followed by 2100.
                    lcApplylincense += StringTable.Get(274532) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(274643);
                    lcApplylincense += StringTable.Get(274724);
                    lcApplylincense += StringTable.Get(274858) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(274945);
                    lcApplylincense += StringTable.Get(275089);
                    lcApplylincense += StringTable.Get(275251) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(275362);
                    lcApplylincense += StringTable.Get(275483);
                    lcApplylincense += StringTable.Get(275617) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(275726);
                    // tdVardate and tdMarketdate appear only in this tail, each once, with the
                    // 10735 pattern and the 20768 follow-up. Each date is separated from the next
                    // firm insertion by one fragment.
                    lcApplylincense += StringTable.Get(275876) + tdVardate.ToString(StringTable.Get(10735)) + StringTable.Get(20768);
                    lcApplylincense += StringTable.Get(276003);
                    lcApplylincense += StringTable.Get(276116) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(276213);
                    lcApplylincense += StringTable.Get(276340) + tdMarketdate.ToString(StringTable.Get(10735)) + StringTable.Get(20768);
                    lcApplylincense += StringTable.Get(276449);
                    lcApplylincense += StringTable.Get(276579) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(276686);
                    lcApplylincense += StringTable.Get(276834);
                    // tnSebimtfshortage == 1 adds a block with the firm number and
                    // tdTransactiondate. tdTransactiondate reaches the query only through this
                    // block.
                    if (tnSebimtfshortage == 1)
                    {
                        lcApplylincense += StringTable.Get(276947);
                        lcApplylincense += StringTable.Get(277066) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                        lcApplylincense += StringTable.Get(277169) + tdTransactiondate.ToString(StringTable.Get(10735)) + StringTable.Get(20768);
                        lcApplylincense += StringTable.Get(277284);
                    }
                    // tnSebimtfcredit is read a second time here. With a value of 1 the query
                    // gains both this pair and the earlier block that carries tdFinupto and
                    // lcHoajoin.
                    if (tnSebimtfcredit == 1)
                    {
                        lcApplylincense += StringTable.Get(277432);
                        lcApplylincense += StringTable.Get(277523);
                    }
                    // Same four-fragment opening as the block under 258693 in the first tail. Here
                    // it is followed by firm insertions under 277865 and 278165 before the shared
                    // 259131 run.
                    lcApplylincense += StringTable.Get(258693);
                    lcApplylincense += StringTable.Get(258792) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(258885);
                    lcApplylincense += StringTable.Get(259004);
                    lcApplylincense += StringTable.Get(277646);
                    lcApplylincense += StringTable.Get(277735);
                    lcApplylincense += StringTable.Get(277865) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(277950);
                    lcApplylincense += StringTable.Get(278035);
                    lcApplylincense += StringTable.Get(278165) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(259131);
                    lcApplylincense += StringTable.Get(278248);
                    lcApplylincense += StringTable.Get(259281);
                    lcApplylincense += StringTable.Get(262600);
                    lcApplylincense += StringTable.Get(259555);
                    lcApplylincense += StringTable.Get(259705);
                    lcApplylincense += StringTable.Get(259859);
                    lcApplylincense += StringTable.Get(259999);
                    lcApplylincense += StringTable.Get(260143);
                    lcApplylincense += StringTable.Get(260275);
                    lcApplylincense += StringTable.Get(260398);
                    lcApplylincense += StringTable.Get(278394);
                    lcApplylincense += StringTable.Get(260840);
                    lcApplylincense += StringTable.Get(260941) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(261058);
                    lcApplylincense += StringTable.Get(261202) + tcBentransfertofilter;
                    lcApplylincense += StringTable.Get(261338);
                    lcApplylincense += StringTable.Get(261506);
                    lcApplylincense += StringTable.Get(261670);
                    lcApplylincense += StringTable.Get(262993);
                    lcApplylincense += StringTable.Get(261915) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(262034);
                    lcApplylincense += StringTable.Get(262182);
                    // Same 262439 and 263135 closing pairs as the first tail, placed after the
                    // tcBentransfertofilter insertion.
                    lcApplylincense += StringTable.Get(262322) + loLdcommon.gcFirmnumber + StringTable.Get(262439);
                    lcApplylincense += StringTable.Get(278700);
                    lcApplylincense += StringTable.Get(259131);
                    lcApplylincense += StringTable.Get(259281);
                    lcApplylincense += StringTable.Get(262600);
                    lcApplylincense += StringTable.Get(259705);
                    lcApplylincense += StringTable.Get(259859);
                    lcApplylincense += StringTable.Get(259999);
                    lcApplylincense += StringTable.Get(260143);
                    lcApplylincense += StringTable.Get(260275);
                    lcApplylincense += StringTable.Get(260398);
                    lcApplylincense += StringTable.Get(260566);
                    lcApplylincense += StringTable.Get(260840);
                    lcApplylincense += StringTable.Get(260941) + loLdcommon.gcFirmnumber + StringTable.Get(2100);
                    lcApplylincense += StringTable.Get(262738);
                    lcApplylincense += StringTable.Get(261338);
                    lcApplylincense += StringTable.Get(262876);
                    lcApplylincense += StringTable.Get(261670);
                    lcApplylincense += StringTable.Get(262993);
                    lcApplylincense += StringTable.Get(262322) + loLdcommon.gcFirmnumber + StringTable.Get(263135);
                    lcApplylincense += StringTable.Get(278823);
                    lcApplylincense += StringTable.Get(263308);
                    lcApplylincense += StringTable.Get(263417);
                    // Fragment 278953 is added only when tnSebimtfdisapprovedscrips is 1. The last
                    // three fragments follow in either case and end the second tail.
                    if (tnSebimtfdisapprovedscrips == 1)
                    {
                        lcApplylincense += StringTable.Get(278953);
                    }
                    lcApplylincense += StringTable.Get(279155);
                    lcApplylincense += StringTable.Get(279186);
                    lcApplylincense += StringTable.Get(279245);
                }

                // The assembled text becomes the adapter's select command on the shared
                // connection. The adapter is stored in loLdcommon.moDataadapter, replacing any
                // adapter left there by an earlier call. Fill runs the query and adds its rows and
                // columns to loGetgendata. A database error comes back as an exception and goes to
                // the catch block, which logs the whole query text.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcApplylincense, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loGetgendata);
                // An empty result counts as a failure: the message is set from fragment 279304,
                // the connection is closed, and null is returned. The caller gets the same null as
                // after an exception and has to read gcErrormessage to tell the two apart.
                if (loGetgendata.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = StringTable.Get(279304);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Post-processing pass over the fetched rows. Each row's cBranchCode is looked up
                // through the branch table's primary key. If the branch row exists and its column
                // named by fragment 279454 converts to 1, the result row's column named by
                // fragment 279465 is set to 0. Rows whose code is missing from the file, or whose
                // branch value is anything else, keep what the query returned.
                int lnRow = 0;
                while (lnRow <= loGetgendata.Rows.Count - 1)
                {
                    // The query result must contain a cBranchCode column; without it, reading the
                    // column throws and the whole call returns null.
                    DataRow loBranchrow = loBranchofficedata.Rows.Find(new object[] { loGetgendata.Rows[lnRow]["cBranchCode"] });
                    if (loBranchrow != null)
                    {
                        // Convert.ToInt16 accepts text such as "1", the kind of value ReadXml
                        // usually stores. A blank, non-numeric, null or out-of-range value throws.
                        // That sends the call to the catch block, and the fetched rows are
                        // discarded.
                        if (Convert.ToInt16(loBranchrow[StringTable.Get(279454)]) == 1)
                        {
                            loGetgendata.Rows[lnRow][StringTable.Get(279465)] = 0;
                        }
                    }
                    lnRow++;
                }
                // On success the table is named from fragment 279486. gcErrormessage receives
                // fragment 100446 followed by the row count, so the message field carries a status
                // text rather than staying empty. For example, 12 rows give fragment 100446
                // followed by "12".
                loGetgendata.TableName = StringTable.Get(279486);
                loLdcommon.gcErrormessage = StringTable.Get(100446) + loGetgendata.Rows.Count.ToString();
                // Closing here means each successful call uses up the open connection the caller
                // supplied. The next call must find it reopened, or it returns at the first check.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loGetgendata;
            }
            catch (Exception ex)
            {
                // The line number is read from the stack trace only when the trace ends with
                // ":line" and digits and that match does not start at position 0. Otherwise
                // lcLineno stays empty.
                string lcLineno = string.Empty;
                const string lcLinepattern = @":line\s+\d+$";
                if (Regex.IsMatch(ex.StackTrace, lcLinepattern))
                {
                    if (Regex.Match(ex.StackTrace, lcLinepattern).Index > 0)
                    {
                        lcLineno = ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line", 0) + 6);
                    }
                }
                // The message joins a fixed prefix, the exception's message, a newline, the method
                // name from reflection (BentoBentransfer here) and the extracted line text. The
                // line text is empty when none was found.
                loLdcommon.gcErrormessage = "Error during bulk drift bene out and bene to text files:" + ex.Message + Environment.NewLine + "Module Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line Number: " + lcLineno;
                // WriteToErrorLog receives the method name, the stack trace, the message, two
                // single-space arguments and the partly built query. The logged query shows how
                // far assembly had got before the failure.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, " ", " ", lcApplylincense);
                // The connection is closed on this path too, matching the zero-row and success
                // exits, before null is returned.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
        }
    }
}
