/*
 * Reads a pledge-export XML file, then runs one Oracle anonymous PL/SQL block that deletes the
 * firm's staging rows and rebuilds XYJDGG from several sources in a fixed order, committing after
 * each step. The block returns, for each trade date, a running number and a flag that marks a
 * nonzero growthmargin. The C# side copies that flag into alowexport on the XML rows whose ptoc_sr
 * and tradedate match, and returns both tables in a DataSet. All state travels through loLdcommon:
 * the connection must already be open, and any failure leaves a message in gcErrormessage and
 * returns null, closing the connection when it is open.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlTypes;
using System.Security.AccessControl;
using System.Reflection;

namespace beneficiarytoclient
{
    public partial class bentoclient : BLL.BllDisposable
    {
        /// <summary>
        /// Doubles every single quote so the text can sit inside a SQL string literal; for example,
        /// AB'C becomes AB''C. Null comes back as null, and concatenating null into a C# string
        /// adds nothing, so a null argument ends up as '' in the SQL, which Oracle reads as NULL.
        /// </summary>
        private static string lfSqltext(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        /// <summary>
        /// Returns a DataSet with two tables, or null on failure. Table pledetocl holds the XML
        /// rows with alowexport set, sorted by sourcedpid then tradedate. Table sqlinert holds
        /// ptoc_sr, tradedate and validate_transaction from the database. Most sources use the
        /// window tdTransactiondate to tdTranplus2date; the old-day margin rows use
        /// tdTransactiondate to tdMarketdate. tdPledgedate picks the pledge whose ISINs the release
        /// rows must match and dates the single PLEDGE row. The database work is committed step by
        /// step, so it persists even when the method later returns null.
        /// </summary>
        public DataSet bentobenexchangepledgeformula(DateTime tdTransactiondate, DateTime tdTranplus2date, DateTime tdMarketdate, string tcPledgeecode, string tcFromdpid, string tcFromdpcode, double tnPledgeamount, Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile, int tnIncludebenmargin, string tcIncludesebimtf, DateTime tdPledgedate)
        {
            // Receives the result set that the PL/SQL block returns; its key columns are set after
            // the fill.
            DataTable loValidatetable = new DataTable();
            DataTable loPledgetable;
            DataSet loDataset = new DataSet();
            // Declared outside the try so the catch can log whatever SQL text had been built when
            // the failure happened. It is still empty if the failure came before the SQL was
            // assembled.
            string lcSql = string.Empty;

            try
            {
                // The connection is not opened here. A closed or broken connection ends the call
                // at once with null and a message, and nothing else is touched.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Oracle Connection Not Open";
                    return null;
                }

                // A missing file also closes the connection, unlike the check above, so the caller
                // has to reopen it before the next call.
                if (!File.Exists(tcXmlFile))
                {
                    loLdcommon.gcErrormessage = "Xml File Not Found!" + tcXmlFile + " Pledge to Client Export Not Done";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // ReadXml infers the columns from the file. Later steps index alowexport,
                // growthmargin, tradedate, ptoc_sr, sourcedpid and the sort columns by name, so a
                // file that lacks any of them throws and ends in the catch with null.
                loPledgetable = new DataTable();
                loPledgetable.ReadXml(tcXmlFile);

                // Every row starts blocked. Only rows later matched to a returned database row get
                // a different value, so rows without a growthmargin, a tradedate or a match keep
                // 0.
                for (int i = 0; i <= (loPledgetable.Rows.Count - 1); i++)
                {
                    loPledgetable.Rows[i]["alowexport"] = 0;
                }

                // Setting the view sort does not reorder Rows, so ToTable is needed to make a new
                // table in this order; the index loops below walk that new order. The sorted copy
                // replaces loPledgetable and keeps the values just reset.
                loPledgetable.DefaultView.Sort = "companycode,branchcode,username,ptoc_seq";
                loPledgetable = loPledgetable.DefaultView.ToTable();

                // All eight filter strings start empty and stay empty unless the branch test below
                // builds them.
                string lcHOfilter = string.Empty, lcBranchfilter = string.Empty, lcFamilyfilter = string.Empty;
                string lcDealerfilter = string.Empty, lcIntroducerfilter = string.Empty, lcTeamleaderfilter = string.Empty, lcRelationshipfilter = string.Empty, lcCurdealerfilter = string.Empty;

                // Branch filter text is built only when gcBranchid starts with H and is not H38;
                // otherwise every filter stays empty. An empty gcBranchid makes Substring throw,
                // which ends in the catch.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H38")
                    {
                        // A gnSubho of 1 takes the list form built from gaSubbranchho. Any other
                        // value takes the single-branch form built from gcBranchcode further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            lcHOfilter = "(branchcode IN(";
                            lcBranchfilter = "(branchcode IN(";
                            lcIntroducerfilter = "(branchcode IN(";
                            lcRelationshipfilter = "(branchcode IN(";
                            lcDealerfilter = "(branchcode IN(";
                            lcTeamleaderfilter = "(branchcode IN(";
                            lcCurdealerfilter = "(branchcode IN(";
                            // Each code is quoted and followed by a comma, and a lookahead at the
                            // next entry decides what comes next. A blank next entry appends the
                            // closing text and stops the loop, so entries after the first blank
                            // are never read.
                            for (i = 0; i <= (loLdcommon.gaSubbranchho.Length - 1); i++)
                            {
                                lcHOfilter = lcHOfilter + "'" + loLdcommon.gaSubbranchho[i] + "',";
                                lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchho[i] + "',";
                                lcIntroducerfilter = lcIntroducerfilter + "'" + loLdcommon.gaSubbranchho[i] + "',";
                                lcRelationshipfilter = lcRelationshipfilter + "'" + loLdcommon.gaSubbranchho[i] + "',";
                                lcDealerfilter = lcDealerfilter + "'" + loLdcommon.gaSubbranchho[i] + "',";
                                lcTeamleaderfilter = lcTeamleaderfilter + "'" + loLdcommon.gaSubbranchho[i] + "',";
                                lcCurdealerfilter = lcCurdealerfilter + "'" + loLdcommon.gaSubbranchho[i] + "',";
                                // The bound check keeps gaSubbranchho[i + 1] from reading past the
                                // end of the array.
                                if ((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != String.Empty)
                                    {
                                        lcHOfilter = lcHOfilter + "','";
                                        lcBranchfilter = lcBranchfilter + "','";
                                        lcIntroducerfilter = lcIntroducerfilter + "','";
                                        lcRelationshipfilter = lcRelationshipfilter + "','";
                                        lcDealerfilter = lcDealerfilter + "','";
                                        lcTeamleaderfilter = lcTeamleaderfilter + "','";
                                        lcCurdealerfilter = lcCurdealerfilter + "','";
                                    }
                                    else
                                    {
                                        lcHOfilter = lcHOfilter + "')";
                                        lcBranchfilter = lcBranchfilter + "')";
                                        lcIntroducerfilter = lcIntroducerfilter + "')";
                                        lcRelationshipfilter = lcRelationshipfilter + "')";
                                        lcDealerfilter = lcDealerfilter + "')";
                                        lcTeamleaderfilter = lcTeamleaderfilter + "')";
                                        lcCurdealerfilter = lcCurdealerfilter + "')";
                                        break;
                                    }
                                }
                            }

                            // Family text is built only when at least one of the seven filter
                            // flags is 1. When all of them are 0, lcFamilyfilter stays empty.
                            if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) || (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1) || (loLdcommon.gnCurDealerfilter == 1))
                            {
                                i = 0;
                                lcFamilyfilter = lcFamilyfilter + "(branchcode IN(";
                                for (i = 0; i <= (loLdcommon.gaSubbranchcode.Length - 1); i++)
                                {
                                    // Whichever flag wins, the entry appended for
                                    // gaSubbranchcode[i] has the same ('code', form.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + "('" + loLdcommon.gaSubbranchcode[i] + "',";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + "('" + loLdcommon.gaSubbranchcode[i] + "',";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + "('" + loLdcommon.gaSubbranchcode[i] + "',";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + "('" + loLdcommon.gaSubbranchcode[i] + "',";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + "('" + loLdcommon.gaSubbranchcode[i] + "',";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcFamilyfilter = lcFamilyfilter + "('" + loLdcommon.gaSubbranchcode[i] + "',";
                                    }
                                    else
                                    {
                                        lcFamilyfilter = lcFamilyfilter + "('" + loLdcommon.gaSubbranchcode[i] + "',";
                                    }
                                    // Same lookahead as above: a blank next code ends the list
                                    // with a quote and stops the loop, and the bound check avoids
                                    // reading past the array.
                                    if ((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != String.Empty)
                                        {
                                            lcFamilyfilter = lcFamilyfilter + "','";
                                        }
                                        else
                                        {
                                            lcFamilyfilter = lcFamilyfilter + "'";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Single-branch form, used when gnSubho is not 1; each filter compares
                            // branchcode with gcBranchcode.
                            lcHOfilter = "((branchcode='" + loLdcommon.gcBranchcode + "')";
                            lcBranchfilter = "((branchcode = '" + loLdcommon.gcBranchcode + "')";
                            lcIntroducerfilter = "((branchcode = '" + loLdcommon.gcBranchcode + "')";
                            lcRelationshipfilter = "((branchcode = '" + loLdcommon.gcBranchcode + "')";
                            lcDealerfilter = "((branchcode = '" + loLdcommon.gcBranchcode + "')";
                            lcTeamleaderfilter = "((branchcode = '" + loLdcommon.gcBranchcode + "')";
                            lcCurdealerfilter = "((branchcode = '" + loLdcommon.gcBranchcode + "')";
                        }
                    }
                }

                // The whole job runs as one anonymous PL/SQL block: a DECLARE section holding the
                // inputs as literals, the cursor definitions, then a body of steps. Every C# value
                // is pasted into the text, so string values pass through lfSqltext first.
                lcSql = string.Empty;
                lcSql = lcSql + "DECLARE \n";
                // InvariantCulture keeps the decimal point a dot whatever the thread culture, so
                // 1234.5 is written as 1234.5 and never as 1234,5. NUMBER(14,2) takes at most 12
                // digits before the point; a larger amount raises an error when the block starts.
                lcSql = lcSql + "tnPledgeamount      NUMBER(14,2) := " + tnPledgeamount.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ; \n";
                lcSql = lcSql + "tcIncludebenmargin  NUMBER(1) := " + tnIncludebenmargin.ToString() + "; \n";
                // Each VARCHAR2 size is a hard limit. A firm number over 10 characters, a DP id
                // over 8, or a DP code or pledgee code over 16 raises a value error in the DECLARE
                // section. The block's own handler does not catch errors raised there, so they
                // reach the C# catch directly.
                lcSql = lcSql + "tcFirmnumber        VARCHAR2(10) := '" + lfSqltext(loLdcommon.gcFirmnumber) + "'; \n";
                // The date is written as day, month abbreviation and four-digit year, with the
                // abbreviation taken from the current thread culture. Oracle turns the text into a
                // DATE by implicit conversion under the session's date settings, so the two have
                // to agree.
                lcSql = lcSql + "tdTransactiondate   DATE := '" + tdTransactiondate.ToString("dd/MMM/yyyy") + "'; \n";
                lcSql = lcSql + "tcFromdpid          VARCHAR2(8) := '" + lfSqltext(tcFromdpid) + "';\n";
                lcSql = lcSql + "tcFromdpcode        VARCHAR2(16) := '" + lfSqltext(tcFromdpcode) + "'; \n";
                lcSql = lcSql + "tdTranplus2date     DATE := '" + tdTranplus2date.ToString("dd/MMM/yyyy") + "'; \n";
                lcSql = lcSql + "tcPledgeecode       VARCHAR2(16) := '" + lfSqltext(tcPledgeecode) + "'; \n";
                lcSql = lcSql + "tdPledgedate        DATE := '" + tdPledgedate.ToString("dd/MMM/yyyy") + "'; \n";
                lcSql = lcSql + "loResult            SYS_REFCURSOR; \n";
                // Pending trades and pledges of the firm within the transaction window, limited to
                // the settno passed as tcsttype; the body opens this cursor with N. Each row
                // becomes a staged row whose entryno starts with PND.
                lcSql = lcSql + "CURSOR Rsmarin_cur(tcsttype VARCHAR2, tcBranchcode VARCHAR2) \n";
                lcSql = lcSql + "IS \n";
                // ptoc_sr numbers the rows 1, 2, 3 and so on by sttype descending. Rows that share
                // an sttype get their numbers in no guaranteed order. The number is used only to
                // build entryno in the insert.
                lcSql = lcSql + "SELECT row_number() over (order by mrptoc.sttype DESC) as ptoc_sr, \n";
                lcSql = lcSql + "mrptoc.companycode, \n";
                lcSql = lcSql + "mrptoc.branchcode, \n";
                lcSql = lcSql + "mrptoc.userid, \n";
                lcSql = lcSql + "mrptoc.username, \n";
                lcSql = lcSql + "0 AS ptoc_seq, \n";
                lcSql = lcSql + "mrptoc.entryno, \n";
                lcSql = lcSql + "mrptoc.sourcedpid, \n";
                lcSql = lcSql + "mrptoc.entrytype, \n";
                lcSql = lcSql + "mrptoc.purposecode, \n";
                lcSql = lcSql + "mrptoc.purposename, \n";
                lcSql = lcSql + "mrptoc.instrumenttype, \n";
                lcSql = lcSql + "mrptoc.prefno, \n";
                lcSql = lcSql + "mrptoc.tradedate, \n";
                lcSql = lcSql + "mrptoc.pledgerdpid, \n";
                lcSql = lcSql + "mrptoc.pledgerdpacno, \n";
                lcSql = lcSql + "mrptoc.pledgeename, \n";
                lcSql = lcSql + "mrptoc.pledgeecode, \n";
                lcSql = lcSql + "mrptoc.pledgeepan, \n";
                lcSql = lcSql + "mrptoc.transmode, \n";
                lcSql = lcSql + "mrptoc.pledgeeclientid, \n";
                lcSql = lcSql + "mrptoc.growthmargin, \n";
                lcSql = lcSql + "mrptoc.isin, \n";
                lcSql = lcSql + "mrptoc.securityname, \n";
                lcSql = lcSql + "mrptoc.pledgedate, \n";
                lcSql = lcSql + "mrptoc.execomp, \n";
                lcSql = lcSql + "mrptoc.exebranch, \n";
                lcSql = lcSql + "mrptoc.exeuserid, \n";
                lcSql = lcSql + "mrptoc.exeusername, \n";
                lcSql = lcSql + "mrptoc.margincode, \n";
                lcSql = lcSql + "accode, \n";
                lcSql = lcSql + "mrptoc.contracttype, \n";
                lcSql = lcSql + "mrptoc.transeri, \n";
                lcSql = lcSql + "mrptoc.munseri, \n";
                lcSql = lcSql + "mrptoc.packnumber, \n";
                lcSql = lcSql + "mrptoc.LinkID, \n";
                lcSql = lcSql + "mrptoc.LinkSecondaryID \n";
                // All six declared cursors read their sources through the VALLELIX database link.
                lcSql = lcSql + "FROM XYJDGG@VALLELIX mrptoc \n";
                lcSql = lcSql + "WHERE mrptoc.companycode= tcFirmnumber \n";
                // BETWEEN includes both ends, so trades dated on either bound are read. A
                // tradedate with a time later than midnight on tdTranplus2date falls outside the
                // window.
                lcSql = lcSql + "AND mrptoc.tradedate BETWEEN tdTransactiondate AND tdTranplus2date \n";
                lcSql = lcSql + "AND mrptoc.settno = tcsttype \n";
                // A tcIncludesebimtf of 1 admits any pledgetype outside 98, 21, 22 and 23; 0
                // admits only the nine listed codes. Any other text, null included, makes the CASE
                // yield 0, and the cursor returns no rows.
                lcSql = lcSql + "AND (CASE WHEN '" + lfSqltext(tcIncludesebimtf) + "' = '1' AND mrptoc.pledgetype NOT IN ('98','21','22','23') \n";
                lcSql = lcSql + "THEN 1 WHEN '" + lfSqltext(tcIncludesebimtf) + "' = '0' AND mrptoc.pledgetype IN ('01','03','20','06','04','18','99','08','95') \n";
                lcSql = lcSql + "THEN 1 ELSE 0 END) = 1  \n";
                // Only these transmode values count. The same list is repeated in ptocrp_cur and
                // in its circulation subquery, so a change here has to be made in all three
                // places.
                lcSql = lcSql + "AND mrptoc.transmode IN ('COMPLETE','FULFILLED','DELIVERY','INITIATED','ACK_BY_PE','-COMPLETE','-FULFILLED','-DELIVERY','-INITIATED','COMPLETED','COMPLETED INITIATED') \n";
                lcSql = lcSql + "AND mrptoc.pledgeename NOT LIKE 'PELRALIX%' \n";
                // When tnIncludebenmargin is 0, this subquery returns the PANs of Active SUSPENSE
                // accounts whose isempdp is 0, and those pledgees are skipped. For any other value
                // the CASE gives 1, which never equals 0, so the subquery is empty and excludes no
                // one. The BO subquery below follows the same switch.
                lcSql = lcSql + "AND mrptoc.pledgeepan NOT IN (SELECT panno FROM CDSLCLIENTS@VALLELIX  \n";
                lcSql = lcSql + "WHERE companycode='" + lfSqltext(loLdcommon.gcFirmnumber) + "'  \n";
                lcSql = lcSql + "AND accttype='SUSPENSE'  \n";
                lcSql = lcSql + "AND pandes = 'Active' \n";
                lcSql = lcSql + "AND CASE WHEN tcIncludebenmargin=0 THEN isempdp ELSE '1' END='0'  \n";
                lcSql = lcSql + ")  \n";
                lcSql = lcSql + "AND mrptoc.pledgeepan NOT IN (SELECT panno FROM CDSLCLIENTS@VALLELIX  \n";
                lcSql = lcSql + "                            WHERE companycode='" + lfSqltext(loLdcommon.gcFirmnumber) + "'  \n";
                lcSql = lcSql + "                            AND accttype='BO'  \n";
                lcSql = lcSql + "                            AND STATUS_2='262325' \n";
                lcSql = lcSql + "                            AND CASE WHEN tcIncludebenmargin=0 THEN isempdp ELSE '1' END='0'  \n";
                lcSql = lcSql + "                          ) \n";
                lcSql = lcSql + "AND mrptoc.securityname NOT LIKE '%MF IN%' \n";
                // Securities named in UNEXCHOFFERSCHEMEMASTER for the firm are left out, as are
                // names that contain MF IN.
                lcSql = lcSql + "AND mrptoc.securityname NOT IN (SELECT DESCRIPTION FROM UNEXCHOFFERSCHEMEMASTER@VALLELIX WHERE firmnumber = tcFirmnumber) \n";
                // RELEASE entries are not read here; they come from ptocrp_cur.
                lcSql = lcSql + "AND mrptoc.entrytype IN ('TRADE','ADJTRADE','CIRCULATION','PLEDGE') \n";
                lcSql = lcSql + "AND mrptoc.pledgetype NOT IN ('98','21','22','23')   \n";
                lcSql = lcSql + "AND TRIM(mrptoc.ISIN)!='IN99999999999' \n";
                // NVL turns a null execution date into 01-JAN-2001, so the NOT test drops both
                // rows with no execution date and rows stamped with exactly that value. A time
                // part on that day would still pass.
                lcSql = lcSql + "AND NOT NVL(mrptoc.executiondate,TO_DATE('01/JAN/2001','DD/MON/YYYY'))=TO_DATE('01/JAN/2001','DD/MON/YYYY') \n";
                lcSql = lcSql + "ORDER BY companycode,mrptoc.exebranch,mrptoc.exeusername,mrptoc.exebranchcode; \n";
                // RELEASE entries in settno N for ISINs that the given DP account pledged to
                // tcPledgeecode on tdPledgedate. The cursor takes no parameters and reads every
                // column of the source row; the insert names the columns it needs.
                lcSql = lcSql + "CURSOR ptocrp_cur IS \n";
                lcSql = lcSql + "SELECT row_number() over (order by ptoc_rp.sttype DESC) as ptoc_sr, \n";
                lcSql = lcSql + "ptoc_rp.* \n";
                lcSql = lcSql + "FROM XYJDGG@VALLELIX ptoc_rp \n";
                lcSql = lcSql + "WHERE ptoc_rp.companycode= tcFirmnumber \n";
                lcSql = lcSql + "AND ptoc_rp.tradedate BETWEEN tdTransactiondate AND tdTranplus2date \n";
                // Unlike Rsmarin_cur, settno is fixed at N here rather than passed in.
                lcSql = lcSql + "AND ptoc_rp.settno = 'N' \n";
                lcSql = lcSql + "AND ptoc_rp.transmode IN ('COMPLETE','FULFILLED','DELIVERY','INITIATED','ACK_BY_PE','-COMPLETE','-FULFILLED','-DELIVERY','-INITIATED','COMPLETED','COMPLETED INITIATED')  \n";
                lcSql = lcSql + "                                AND  ptoc_rp.pledgeename NOT LIKE 'PELRALIX%' \n";
                lcSql = lcSql + "AND ptoc_rp.pledgeepan NOT IN (SELECT panno FROM CDSLCLIENTS@VALLELIX  \n";
                lcSql = lcSql + "                                WHERE companycode=tcFirmnumber  \n";
                lcSql = lcSql + "                                AND accttype='SUSPENSE'  \n";
                lcSql = lcSql + "                                AND pandes = 'Active' \n";
                lcSql = lcSql + "                                AND CASE WHEN tcIncludebenmargin=0 THEN isempdp ELSE '1' END='0'  \n";
                lcSql = lcSql + "                              )  \n";
                lcSql = lcSql + "AND ptoc_rp.pledgeepan NOT IN (SELECT panno FROM CDSLCLIENTS@VALLELIX  \n";
                lcSql = lcSql + "                            WHERE companycode=tcFirmnumber  \n";
                lcSql = lcSql + "                            AND accttype='BO'  \n";
                lcSql = lcSql + "                            AND STATUS_2='262325' \n";
                lcSql = lcSql + "                            AND CASE WHEN tcIncludebenmargin=0 THEN isempdp ELSE '1' END='0'  \n";
                lcSql = lcSql + "                          ) \n";
                lcSql = lcSql + "AND ptoc_rp.securityname NOT LIKE '%MF IN%' \n";
                lcSql = lcSql + "AND ptoc_rp.securityname NOT IN (SELECT DESCRIPTION FROM UNEXCHOFFERSCHEMEMASTER@VALLELIX WHERE firmnumber = tcFirmnumber) \n";
                lcSql = lcSql + "AND ptoc_rp.entrytype IN ('RELEASE') \n";
                lcSql = lcSql + "AND ptoc_rp.pledgetype NOT IN ('98','21','22','23')   \n";
                lcSql = lcSql + "AND TRIM(ptoc_rp.ISIN)!='IN99999999999' \n";
                // Equality with tdPledgedate, which holds midnight, matches only pledge dates
                // whose time part is midnight, because CAST to DATE keeps the time.
                lcSql = lcSql + "AND TRIM(ptoc_rp.ISIN) IN (SELECT DISTINCT isin FROM XYJDGG@VALLELIX  \n";
                lcSql = lcSql + "                            WHERE companycode=tcFirmnumber  \n";
                lcSql = lcSql + "                            AND entrytype='PLEDGE'  \n";
                lcSql = lcSql + "                            AND pledgerdpid='" + lfSqltext(tcFromdpid) + "' \n";
                lcSql = lcSql + "                            AND pledgerdpacno='" + lfSqltext(tcFromdpcode) + "'  \n";
                lcSql = lcSql + "                            AND pledgeecode=tcPledgeecode \n";
                lcSql = lcSql + "                            AND CAST(pledgedate AS DATE)=tdPledgedate \n";
                lcSql = lcSql + "                          ) \n";
                // Releases whose transeri already appears on a CIRCULATION entry of the same DP
                // account in the window, for the same pledged ISINs, are left out.
                lcSql = lcSql + "AND ptoc_rp.transeri NOT IN (SELECT transeri FROM XYJDGG@VALLELIX  \n";
                lcSql = lcSql + "                                WHERE companycode='" + lfSqltext(loLdcommon.gcFirmnumber) + "'  \n";
                lcSql = lcSql + "                                AND tradedate BETWEEN '" + tdTransactiondate.ToString("dd/MMM/yyyy") + "' AND '" + tdTranplus2date.ToString("dd/MMM/yyyy") + "' \n";
                lcSql = lcSql + "                                AND transmode IN ('COMPLETE','FULFILLED','DELIVERY','INITIATED','ACK_BY_PE','-COMPLETE','-FULFILLED','-DELIVERY','-INITIATED','COMPLETED','COMPLETED INITIATED')  \n";
                lcSql = lcSql + "                                AND pledgerdpid=tcFromdpid \n";
                lcSql = lcSql + "                                AND pledgerdpacno=tcFromdpcode \n";
                lcSql = lcSql + "                                AND entrytype='CIRCULATION'  \n";
                lcSql = lcSql + "                                AND TRIM(ISIN) IN (SELECT DISTINCT isin FROM XYJDGG@VALLELIX  \n";
                lcSql = lcSql + "                                                      WHERE companycode=tcFirmnumber  \n";
                lcSql = lcSql + "                                                      AND entrytype='PLEDGE'  \n";
                lcSql = lcSql + "                                                      AND pledgerdpid=tcFromdpid \n";
                lcSql = lcSql + "                                                      AND pledgerdpacno=tcFromdpcode  \n";
                lcSql = lcSql + "                                                      AND pledgeecode=tcPledgeecode \n";
                lcSql = lcSql + "                                                      AND CAST(pledgedate AS DATE)='" + tdPledgedate.ToString("dd/MMM/yyyy") + "' \n";
                lcSql = lcSql + "                                                    ) \n";
                lcSql = lcSql + "                            ) \n";
                // Rows whose execomp is in this fixed list are left out.
                lcSql = lcSql + "and ptoc_rp.execomp not in ('800068345','800068652','800068662','800068685','800068700','800068749') \n";
                lcSql = lcSql + "ORDER BY companycode,ptoc_rp.exebranch,ptoc_rp.exeusername,ptoc_rp.exebranchcode; \n";
                // One summary row per old-day group, built from CDSLOLDDAYMAST for the given DP
                // account. Most text columns are filled with the firm number or fixed tags, so
                // each row carries the firm's identity.
                lcSql = lcSql + "CURSOR Rscday_cur IS \n";
                lcSql = lcSql + "SELECT row_number() over (order by ptoc_old.sttype DESC) as ptoc_sr,''  companycode,'' branchcode,userid,''  username,0 ptoc_seq,'OLDDAY' entryno,'" + lfSqltext(loLdcommon.gcFirmnumber) + "' sourcedpid,tcFirmnumber  shsorempdpid,'' purposecode,'' purposename,ptoc_old.sttype||ptoc_old.posttype instrumenttype,'DAY' prefno,\n";
                lcSql = lcSql + "       tradedate,tcFirmnumber  pledgerdpid,tcFirmnumber  pledgerdpacno,tcFirmnumber  pledgeename,tcFirmnumber  pledgeecode,\n";
                // growthmargin adds up the absolute quantities of CR and DR rows and ignores all
                // others. For example, a group with CR 10, DR -4 and one other row of 7 gives 10 +
                // 4 + 0 = 14.
                lcSql = lcSql + "       tcFirmnumber  pledgeepan,'SUSPENSE' transmode,tcFirmnumber pledgeeclientid, SUM(CASE WHEN transtype IN('CR','DR') THEN ABS(qty) ELSE 0 END) growthmargin,'' isin,'' securityname,pledgedate,\n";
                // The insert reads the exebranchcode alias back as dayopen_rec.exebranchcode, so
                // renaming it breaks the day-open step.
                lcSql = lcSql + "       'O-'||tcFirmnumber  execomp,'O-'||tcFirmnumber  exebranchcode,'O-'||tcFirmnumber  exeuserid,'O-'||tcFirmnumber  exeusername,'O-'||tcFirmnumber  margincode,'' Contracttype,\n";
                lcSql = lcSql + "       '' transeri,'' munseri,'' LinkID,'' packnumber,''  LinkSecondaryID \n";
                // The window here is pasted as text literals rather than read from the DATE
                // variables; both come from the same parameters.
                lcSql = lcSql + "FROM CDSLOLDDAYMAST@VALLELIX ptoc_old WHERE tradedate BETWEEN '" + tdTransactiondate.ToString("dd/MMM/yyyy") + "' AND '" + tdTranplus2date.ToString("dd/MMM/yyyy") + "' \n";
                lcSql = lcSql + "AND pledgetype in ('01' ,'03','20','06','04','18','99','08','95')  \n";
                lcSql = lcSql + "AND pledgerdpid = tcFromdpId \n";
                lcSql = lcSql + "AND pledgerdpacno = tcFromdpcode \n";
                lcSql = lcSql + "AND NOT NVL(ptoc_old.executiondate,TO_DATE('01/JAN/2001','DD/MON/YYYY'))=TO_DATE('01/JAN/2001','DD/MON/YYYY') \n";
                // HAVING repeats the growthmargin sum and drops groups where it is 0, such as
                // groups with no CR or DR rows. Because userid is part of the grouping, one date
                // splits into one row per user.
                lcSql = lcSql + "GROUP BY tradedate,sttype,posttype,pledgedate,userid,'" + lfSqltext(loLdcommon.gcFirmnumber) + "' HAVING SUM(CASE WHEN transtype IN('CR','DR') THEN ABS(qty) ELSE 0 END)!=0 \n";
                lcSql = lcSql + "ORDER BY tradedate; \n";
                // Rows from CDSLOLDDAYPTOC with accode A15 or A16, staged later with entrytype
                // CSHMRG.
                lcSql = lcSql + "CURSOR BenMrgOld_cur IS \n";
                lcSql = lcSql + "SELECT row_number() over (order by ptoc_old.sttype DESC) as ptoc_sr, \n";
                lcSql = lcSql + "ptoc_old.companycode, \n";
                lcSql = lcSql + "ptoc_old.branchcode, \n";
                lcSql = lcSql + "ptoc_old.userid, \n";
                lcSql = lcSql + "ptoc_old.username, \n";
                lcSql = lcSql + "ptoc_old.ptoc_seq, \n";
                lcSql = lcSql + "ptoc_old.entryno, \n";
                // pledgerdpid is read twice, once under the alias sourcedpid, and shsorempdpid is
                // left blank, so the record fits the shared insert column list.
                lcSql = lcSql + "ptoc_old.pledgerdpid sourcedpid, \n";
                lcSql = lcSql + "'' shsorempdpid, \n";
                lcSql = lcSql + "ptoc_old.purposecode, \n";
                lcSql = lcSql + "ptoc_old.purposename, \n";
                lcSql = lcSql + "ptoc_old.sttype||ptoc_old.posttype instrumenttype, \n";
                lcSql = lcSql + "'Opening' prefno, \n";
                lcSql = lcSql + "ptoc_old.tradedate, \n";
                lcSql = lcSql + "ptoc_old.pledgerdpid, \n";
                lcSql = lcSql + "ptoc_old.pledgerdpacno, \n";
                lcSql = lcSql + "ptoc_old.pledgeename, \n";
                lcSql = lcSql + "ptoc_old.pledgeecode, \n";
                lcSql = lcSql + "ptoc_old.pledgeepan, \n";
                lcSql = lcSql + "ptoc_old.transmode, \n";
                lcSql = lcSql + "ptoc_old.pledgeeclientid, \n";
                // ISINs that start with IN9999 are staged with a growthmargin of 0, which gives
                // them a validate_transaction of 0 in the final result.
                lcSql = lcSql + "case when ISIN like 'IN9999%'  THEN 0 ELSE ptoc_old.qty end growthmargin, \n";
                lcSql = lcSql + "ptoc_old.isin, \n";
                lcSql = lcSql + "ptoc_old.securityname, \n";
                lcSql = lcSql + "ptoc_old.pledgedate, \n";
                lcSql = lcSql + "ptoc_old.execomp, \n";
                lcSql = lcSql + "ptoc_old.exebranch, \n";
                lcSql = lcSql + "ptoc_old.exeuserid, \n";
                lcSql = lcSql + "ptoc_old.exeusername, \n";
                lcSql = lcSql + "ptoc_old.margincode, \n";
                lcSql = lcSql + "accode, \n";
                lcSql = lcSql + "ptoc_old.contracttype, \n";
                lcSql = lcSql + "ptoc_old.oldid transeri, \n";
                lcSql = lcSql + "ptoc_old.munseri, \n";
                lcSql = lcSql + "ptoc_old.packnumber, \n";
                lcSql = lcSql + "ptoc_old.LinkID, \n";
                lcSql = lcSql + "ptoc_old.LinkSecondaryID \n";
                lcSql = lcSql + "FROM CDSLOLDDAYPTOC@VALLELIX ptoc_old \n";
                // The upper bound here is tdMarketdate, not tdTranplus2date. When tdMarketdate is
                // later, rows dated after tdTranplus2date are staged but fall outside the final
                // result query.
                lcSql = lcSql + "WHERE tradedate BETWEEN tdTransactiondate AND '" + tdMarketdate.ToString("dd/MMM/yyyy") + "' \n";
                lcSql = lcSql + "AND accode IN ('A15','A16') \n";
                lcSql = lcSql + "AND ltrim(rtrim(TRANSREASON))!=']' \n";
                // TRUNC makes any time on 01-JAN-2001 count as that date. A null execution date
                // makes the comparison unknown, so those rows are dropped as well.
                lcSql = lcSql + "AND NOT TRUNC(ptoc_old.executiondate) = TO_DATE('01/JAN/2001','DD/MON/YYYY') \n";
                lcSql = lcSql + "ORDER BY tradedate; \n";
                // Rows from CDSLTAXABLEDETAILS in two shapes joined by UNION ALL. The first shape
                // groups rows and joins their security names; the second passes rows through with
                // securityname 98. lctable matters only when it is UNIDIR.
                lcSql = lcSql + "CURSOR taxInstr_cur(lcfilter varchar2,lctable VARCHAR2,dtTransactiondate DATE, dtTranplus2date DATE, tcSettNo VARCHAR2, tcEntryType VARCHAR2) \n";
                lcSql = lcSql + "IS \n";
                // Each branch of the union numbers its own rows from 1, so ptoc_sr values repeat
                // across branches; entryno tells them apart with the prefix TXBLE or TTBLE.
                lcSql = lcSql + "SELECT row_number() over (order by tdc_txble.entryno DESC) as ptoc_sr,tdc_txble.* FROM \n";
                lcSql = lcSql + "(SELECT companycode,'' branchcode,'' userid, '' username,0 ptoc_seq, \n";
                lcSql = lcSql + "'TXBLE'||sttype entryno, '" + lfSqltext(loLdcommon.gcFirmnumber) + "'  sourcedpid,tcFirmnumber shsorempdpid,'' purposecode,'' purposename,securitytype instrumenttype,0 prefno, \n";
                lcSql = lcSql + "transdate tradedate,pledgerdpid,pledgerdpacno,'98' pledgeename,'98' pledgeecode,'98' pledgeepan,'98' transmode,'98' pledgeeclientid,taxquantity growthmargin,isin, \n";
                // LISTAGG joins the security names of each group with commas, ordered by
                // pledgerdpid, isin and transdate.
                lcSql = lcSql + "LISTAGG(securityname,',') within group (order by pledgerdpid,isin,transdate) securityname, ''   execomp,''   exebranch,''   exeuserid,''   exeusername,''   margincode, \n";
                lcSql = lcSql + "'98' transtype,all_param entrytype,all_param Contracttype,'' transeri,'' munseri,packnumber,transdate pledgedate,1 LinkID,'' LinkSecondaryID \n";
                // When lctable is UNIDIR, only rows whose upload_approve is 1 pass, with null
                // counted as 0. Any other lctable lets every row pass this test.
                lcSql = lcSql + "FROM CDSLTAXABLEDETAILS@VALLELIX WHERE COMPANYCODE=tcFirmnumber AND CASE WHEN lctable='UNIDIR' THEN NVL(upload_approve,0) ELSE 1 END=1 \n";
                // Only EQ rows of transaction type RGH or INST pass, outside TRADE and ADJTRADE,
                // with taxquantity above bonousunpaiddone and pledgerdpacno not equal to the firm
                // number. For example, a taxquantity of 50 with a bonousunpaiddone of 50 gives 0,
                // and the row is skipped.
                lcSql = lcSql + "AND entrytype NOT IN('TRADE','ADJTRADE') AND taxquantity - bonousunpaiddone >0 AND Securitygroup='EQ' AND TRANSACTION_TYPE IN ('RGH','INST') AND not pledgerdpacno=tcFirmnumber and TRANSDATE between '" + tdTransactiondate.ToString("dd/MMM/yyyy") + "' and '" + tdTranplus2date.ToString("dd/MMM/yyyy") + "' \n";
                // The GROUP BY lists constant expressions next to the real columns. Rows are
                // grouped by companycode, sttype, pledgerdpid, pledgerdpacno, securitytype,
                // transdate, taxquantity, isin, all_param and packnumber.
                lcSql = lcSql + "GROUP BY COMPANYCODE,'','',''  ,0 ,'TXBLE'||sttype, tcFirmnumber,pledgerdpid,pledgerdpacno,tcFirmnumber  ,tcFirmnumber  ,'','',securitytype ,0,transdate, \n";
                lcSql = lcSql + "pledgerdpid,pledgerdpacno,'98','98','98','98','98',taxquantity ,isin,''   ,''     ,''   ,''   ,''     , \n";
                lcSql = lcSql + "'98', all_param ,all_param ,'' ,'' ,packnumber ,'98' ,1 ,'' \n";
                lcSql = lcSql + ") tdc_txble   \n";
                // UNION ALL matches columns by position, and the insert reads them by the first
                // branch's names. Any column added to one branch must be added to the other at the
                // same place.
                lcSql = lcSql + "UNION ALL \n";
                lcSql = lcSql + "SELECT row_number() over (order by sttype DESC) as ptoc_sr, \n";
                lcSql = lcSql + "'98' companycode, \n";
                lcSql = lcSql + "'' branchcode, \n";
                lcSql = lcSql + "'' userid, \n";
                lcSql = lcSql + "'98' username, \n";
                lcSql = lcSql + "0 ptoc_seq, \n";
                lcSql = lcSql + "'TTBLE'||sttype entryno, \n";
                lcSql = lcSql + "'" + lfSqltext(loLdcommon.gcFirmnumber) + "' sourcedpid, \n";
                lcSql = lcSql + "tcFirmnumber shsorempdpid, \n";
                lcSql = lcSql + "'98' purposecode, \n";
                lcSql = lcSql + "'98' purposename, \n";
                lcSql = lcSql + "securitytype instrumenttype,0 prefno, \n";
                lcSql = lcSql + "transdate tradedate,pledgerdpid,pledgerdpacno,'98' pledgeename,'98' pledgeecode,'98' pledgeepan,'98' transmode,'98' pledgeeclientid, \n";
                lcSql = lcSql + "taxquantity growthmargin,isin,'98' securityname, \n";
                lcSql = lcSql + "tcFirmnumber   execomp, \n";
                lcSql = lcSql + "''   exebranch, \n";
                lcSql = lcSql + "''   exeuserid, \n";
                lcSql = lcSql + "''   exeusername, \n";
                lcSql = lcSql + "''   margincode,'98' transtype,all_param entrytype,all_param Contracttype, \n";
                lcSql = lcSql + "'' transeri,'' munseri,packnumber,transdate pledgedate,1 LinkID,'' LinkSecondaryID \n";
                lcSql = lcSql + "FROM CDSLTAXABLEDETAILS@VALLELIX WHERE COMPANYCODE=tcFirmnumber AND CASE WHEN lctable='UNIDIR' THEN NVL(upload_approve,0) ELSE 1 END=1 \n";
                lcSql = lcSql + "AND TRANSACTION_TYPE IN ('RGH','INST') AND not pledgerdpacno=tcFirmnumber  and transdate between dtTransactiondate and dtTranplus2date \n";
                lcSql = lcSql + "AND entrytype NOT IN('TRADE','ADJTRADE') AND taxquantity - bonousunpaiddone >0 AND Securitygroup='EQ' \n";
                // This ORDER BY sorts the whole union by tradedate.
                lcSql = lcSql + "ORDER BY tradedate; \n";
                // Rows from TMPSDCDETAIL for the DP account, in four shapes joined by UNION ALL.
                // Oracle names are not case-sensitive, so tcsearchtext in the query is the second
                // parameter, tcSearchText. Inside the cursor, the tcFromdpid and tcFromdpcode
                // parameters take precedence over the block variables of the same names, and every
                // call passes those variables.
                lcSql = lcSql + "CURSOR SecurityDet_Cur(lcSearchText varchar2, tcSearchText VARCHAR2, tcPledgefortransfer VARCHAR2, tcPledgeFilter VARCHAR2, tcFromdpid varchar2, \n";
                lcSql = lcSql + "tcFromdpcode varchar2, dtTransactiondate DATE, dtTranplus2date DATE, \n";
                lcSql = lcSql + "tcSdselection varchar2, tcStatus varchar2,tcsearchText2 varchar2) \n";
                lcSql = lcSql + "IS \n";
                lcSql = lcSql + "SELECT row_number() over (order by depositoty ASC) as ptoc_sr, \n";
                lcSql = lcSql + "DEPOSITOTY companycode, \n";
                lcSql = lcSql + "'' branchcode, \n";
                lcSql = lcSql + "'' userid, \n";
                lcSql = lcSql + "SHORT_NAME username, \n";
                lcSql = lcSql + "0 ptoc_seq, \n";
                lcSql = lcSql + "tcFirmnumber entryno, \n";
                lcSql = lcSql + "tcFromdpid sourcedpid, \n";
                lcSql = lcSql + "pledgor_dpid shsorempdpid, \n";
                lcSql = lcSql + "security_segment purposecode, \n";
                // purposename maps SLBS to BMA unless tcSearchText is N. For example, segment SLBS
                // with BCUDE gives BMA. With N the decode returns N, which is not SLBS, so the
                // segment SLBS is kept.
                lcSql = lcSql + "case decode(tcsearchtext,'N','N',security_segment) when 'SLBS' then 'BMA' else security_segment end purposename, \n";
                lcSql = lcSql + "'' instrumenttype,0 prefno, \n";
                lcSql = lcSql + "TRANS_DATE tradedate, \n";
                lcSql = lcSql + "tcFromdpid pledgerdpid, \n";
                // Here tcFromdpcode is pasted from C# as a literal rather than read from the
                // parameter; both hold the same value in every call.
                lcSql = lcSql + "'" + lfSqltext(tcFromdpcode) + "' pledgerdpacno, \n";
                lcSql = lcSql + "APPLICANT_NAME pledgeename, \n";
                lcSql = lcSql + "tcFromdpcode pledgeecode, \n";
                lcSql = lcSql + "applicant_pan pledgeepan, \n";
                lcSql = lcSql + "TRANSACTION_TYPE transmode, \n";
                lcSql = lcSql + "APPLICANT_CLIENT_ID pledgeeclientid, \n";
                lcSql = lcSql + "quantity growthmargin, \n";
                lcSql = lcSql + "isin, \n";
                lcSql = lcSql + "scrip_name securityname, \n";
                lcSql = lcSql + "record_date pledgedate, \n";
                lcSql = lcSql + "tcFirmnumber   execomp, \n";
                lcSql = lcSql + "''   exebranch, \n";
                lcSql = lcSql + "''   exeuserid, \n";
                lcSql = lcSql + "''   exeusername, \n";
                lcSql = lcSql + "''   margincode,'' transtype,'SD selection' entrytype, \n";
                lcSql = lcSql + "tcstatus || security_segment||'@'||nvl(instrn_date,'') Contracttype,'' transeri,'' munseri,seqno packnumber,'' munseri,1 LinkID,'' LinkSecondaryID \n";
                lcSql = lcSql + "FROM TMPSDCDETAIL@VALLELIX \n";
                lcSql = lcSql + "WHERE firmnumber =tcFirmnumber and sourcedpid='" + lfSqltext(tcFromdpid) + "' and clientid=tcFromdpcode  \n";
                // For an EQUITIES row with a tcSearchText other than D, these three tests together
                // require DEP_REJECT_REASON1 to be ACCEPTED, DEP_REJECT_REASON2 to be null and
                // DEP_REJECT_REASON3 to be ACCEPTED. With tcSearchText D, all three pass whatever
                // the reasons hold.
                lcSql = lcSql + "AND case INSTRUMENT_TYPE when 'OTHERS' THEN '1' ELSE decode(tcsearchtext,'D','1',case when not DEP_REJECT_REASON2 is null then '0' else case DEP_REJECT_REASON1 when 'ACCEPTED' THEN '1' else '0' end end) END = '1' \n";
                lcSql = lcSql + "AND case when not DEP_REJECT_REASON3 is null then '1' else  decode(tcsearchtext,'D','1',case DEP_REJECT_REASON2 when 'ACCEPTED' THEN '1' else '0' end) END='1' \n";
                lcSql = lcSql + "AND case DEP_REJECT_REASON3 when 'ACCEPTED' THEN '1' else decode(tcsearchtext,'D','1','0') END='1' \n";
                lcSql = lcSql + "AND not DEPOSITORY_RESP_STATUS IS null \n";
                // tcSdselection chooses the match. Y requires DEPOSITORY_RESP_STATUS to be Y. B
                // makes both sides Y, so every row passes. Any other value, such as H, requires
                // FLAG to equal it.
                lcSql = lcSql + "AND decode(tcSdselection ,'B','Y',tcSdselection) =decode (tcSdselection,'Y',DEPOSITORY_RESP_STATUS,decode(tcSdselection ,'B','Y',TMPSDCDETAIL.FLAG)) \n";
                // A row with no RECEIVED_DATE passes only when tcSearchText is H or B.
                lcSql = lcSql + "AND case when not RECEIVED_DATE is null then '1' else decode(tcsearchtext,'H','1','B','1','0') END ='1'  \n";
                lcSql = lcSql + "AND NVL(tcpledgefortransfer,'0') = '0'   \n";
                // When the computed date is null it falls back to 01/JAN/2001, so the row passes
                // only if the window covers that date. Rows outside the window still pass when
                // tcStatus is BRKR.
                lcSql = lcSql + "AND case (case when NVL(dp_transaction_getdate(3,'',nvl(TRANSACTION_DATE,instrn_date)),'01/JAN/2001') BETWEEN dtTransactiondate AND dtTranplus2date then '1' else '0' END) WHEN '1' THEN '1' ELSE \n";
                lcSql = lcSql + "                    case tcStatus when 'BRKR' THEN '1' ELSE '0' end   \n";
                lcSql = lcSql + "END='1' \n";
                // Only EQUITIES rows outside the DEMAT, NONDEMAT and UNAUTH segments pass.
                lcSql = lcSql + "AND security_segment!='DEMAT' AND security_segment!='NONDEMAT' AND INSTRUMENT_TYPE='EQUITIES' \n";
                lcSql = lcSql + "AND security_segment!='UNAUTH' \n";
                lcSql = lcSql + "union ALL \n";
                // Second shape, entrytype BCUDE. It takes ACCEPTED rows with both other reasons
                // empty, a RECEIVED_DATE, FLAG equal to the response status, AVAILABLE_QUANTITY
                // above 0 and a computed date inside the window. It has no BRKR fallback.
                lcSql = lcSql + "SELECT row_number() over (order by bcude.companycode ASC) as ptoc_sr,bcude.* FROM \n";
                lcSql = lcSql + "(SELECT det.DEPOSITOTY companycode,'' branchcode,'' userid,det.SHORT_NAME username,0 ptoc_seq,det.seqno entryno,tcFromdpid sourcedpid,det.pledgor_dpid shsorempdpid,det.security_segment purposecode,case decode(tcsearchtext,'N','N',det.security_segment) when 'SLBS' then 'BMA' else det.security_segment end purposename,'' instrumenttype,0 prefno,det.TRANS_DATE tradedate,tcFromdpid pledgerdpid,tcFromdpcode pledgerdpacno,det.APPLICANT_NAME pledgeename,tcFromdpcode pledgeecode,det.applicant_pan pledgeepan,det.TRANSACTION_TYPE transmode,det.APPLICANT_CLIENT_ID pledgeeclientid,(case when det.INSTRUMENT_TYPE='OTHERS' then case det.isin when 'NA' then 0 else (SELECT NVL(SUM(quantity),0) FROM TMPSDCDETAIL@VALLELIX \n";
                lcSql = lcSql + "                                                                                                                                                                                                                                                                                  WHERE firmnumber =tcFirmnumber AND INSTRUMENT_TYPE='OTHERS' AND isin = det.isin AND pledgestatus=5 AND ID<det.id \n";
                lcSql = lcSql + "                                                                                                                                                                                                                                                               ) END\n";
                lcSql = lcSql + "                                                                                                                                                         ELSE DETAILED_QUANTITY END) /*\n";
                lcSql = lcSql + "                                                                                                                               ELSE  case  when instrument_type='OTHERS'THEN case framingreason when 'ALLOTMENT' THEN  nvl(DETAILED_QUANTITY, 0)  when \n";
                lcSql = lcSql + "                                                                                                                              'BONUS' THEN (-1)*nvl(DETAILED_QUANTITY, 0)  \n";
                lcSql = lcSql + "                                                                                                                               when 'SPLIT' THEN (-1)*(nvl(QUANTITY, 0) - nvl(DETAILED_QUANTITY, 0))    \n";
                lcSql = lcSql + "                                                                                                                               when 'CONSOLIDATION' THEN nvl(QUANTITY, 0) - nvl(DETAILED_QUANTITY, 0) \n";
                lcSql = lcSql + "                                                                                                                               end   ELSE  det.QUANTITY \n";
                lcSql = lcSql + "                                                                                                                               end \n";
                lcSql = lcSql + "                                                ) END) */ growthmargin,det.isin,det.scrip_name securityname,det.record_date pledgedate,'" + lfSqltext(loLdcommon.gcFirmnumber) + "'   execomp,'' exebranch,''   exeuserid,''   exeusername,''   margincode,'' transtype,'BCUDE' entrytype,'BCUDE' Contracttype,'' transeri,'' munseri,det.MARGINTRANSCODE packnumber,'' munseri,1 LinkID,'' LinkSecondaryID \n";
                lcSql = lcSql + "  FROM TMPSDCDETAIL@VALLELIX det  \n";
                lcSql = lcSql + "WHERE firmnumber =tcFirmnumber and sourcedpid=tcFromdpid and clientid=tcFromdpcode  \n";
                lcSql = lcSql + "AND DEP_REJECT_REASON1 = 'ACCEPTED' AND NVL(DEP_REJECT_REASON2,'NA') = 'NA'   \n";
                lcSql = lcSql + "AND NVL(DEP_REJECT_REASON3,'NA') = 'NA'  \n";
                lcSql = lcSql + "AND not DEPOSITORY_RESP_STATUS IS null \n";
                lcSql = lcSql + "AND det.FLAG=DEPOSITORY_RESP_STATUS \n";
                lcSql = lcSql + "AND not RECEIVED_DATE IS null \n";
                lcSql = lcSql + "AND NVL(tcpledgefortransfer,'0') = '0'   \n";
                lcSql = lcSql + "AND (CASE WHEN (dp_transaction_getdate(3,'',nvl(TRANSACTION_DATE,instrn_date)) BETWEEN dtTransactiondate AND dtTranplus2date) THEN 1 ELSE 0 END)=1 \n";
                lcSql = lcSql + "            AND INSTRUMENT_TYPE!='OTHERS' AND AVAILABLE_QUANTITY>0 AND security_segment!='DEMAT' AND security_segment!='NONDEMAT' AND INSTRUMENT_TYPE='EQUITIES' \n";
                // This shape yields rows only when tcsearchText2 is D and tcStatus is none of ALL,
                // BRKR and SD.
                lcSql = lcSql + "              AND security_segment!='UNAUTH' AND tcStatus!='ALL' AND tcsearchText2='D'  \n";
                lcSql = lcSql + "AND tcstatus NOT IN ('BRKR','SD')) bcude \n";
                lcSql = lcSql + "UNION ALL \n";
                // Third shape, entrytype PURTR. It takes rows with a DEP_REJECTION_CAUSE of 1, 54
                // or 65 whose MARGINTRANSCODE also appears on an ACCEPTED row of the same DP
                // account. The outer select re-lists the inner columns in the cursor's order and
                // fixes entrytype, LinkID and LinkSecondaryID.
                lcSql = lcSql + "SELECT row_number() over (order by pur.companycode ASC) as ptoc_sr,pur.companycode,pur.branchcode,pur.userid,pur.username,pur.ptoc_seq,pur.entryno,pur.sourcedpid,pur.shsorempdpid,pur.purposecode,pur.purposename,pur.instrumenttype,pur.prefno,pur.tradedate,pur.pledgerdpid,pur.pledgerdpacno,pur.pledgeename,pur.pledgeecode,pur.pledgeepan,pur.transmode,pur.pledgeeclientid,pur.growthmargin,pur.isin,pur.securityname,pur.pledgedate,pur.execomp,pur.exebranch, \n";
                lcSql = lcSql + "                pur.exeuserid,pur.exeusername,pur.margincode,pur.transtype,'PURTR' entrytype,pur.Contracttype,pur.transeri,pur.munseri,pur.packnumber,pur.munseri,1 LinkID,'' LinkSecondaryID   FROM  \n";
                lcSql = lcSql + "(SELECT tcFirmnumber companycode,'' branchcode,'' userid,det.SHORT_NAME username,0 ptoc_seq,det.seqno entryno,tcFromdpid sourcedpid,det.pledgor_dpid shsorempdpid,det.security_segment purposecode,case decode(tcsearchtext,'N','N',det.security_segment) when 'SLBS' then 'BMA' else det.security_segment end purposename,'' instrumenttype,0 prefno,det.TRANS_DATE tradedate,tcFromdpid pledgerdpid,tcFromdpcode pledgerdpacno,det.APPLICANT_NAME pledgeename,tcFromdpcode pledgeecode,det.applicant_pan pledgeepan,det.TRANSACTION_TYPE transmode,det.APPLICANT_CLIENT_ID pledgeeclientid, \n";
                lcSql = lcSql + "(case when det.INSTRUMENT_TYPE='OTHERS' then case det.isin when 'NA' then 0 else (SELECT NVL(SUM(quantity),0) FROM TMPSDCDETAIL@VALLELIX WHERE firmnumber =tcFirmnumber AND INSTRUMENT_TYPE='OTHERS' AND isin = det.isin AND pledgestatus=5 AND ID<det.id \n";
                lcSql = lcSql + "                                                         ) END \n";
                lcSql = lcSql + "  ELSE quantity END) growthmargin,det.isin,det.scrip_name securityname,det.record_date pledgedate,tcFirmnumber   execomp,''   exebranch,''   exeuserid,''   exeusername,''   margincode,'' transtype,det.MARGINTRANSCODE transeri,det.MARGINTRANSCODE munseri,det.MARGINTRANSCODE packnumber \n";
                lcSql = lcSql + ",'PURTR' Contracttype FROM TMPSDCDETAIL@VALLELIX det \n";
                lcSql = lcSql + "WHERE firmnumber =tcFirmnumber and sourcedpid=tcFromdpid and clientid=tcFromdpcode  \n";
                lcSql = lcSql + "AND not DEP_REJECT_REASON1 IS null  \n";
                lcSql = lcSql + "AND DEP_REJECTION_CAUSE IN ('1','54','65')  \n";
                // The subquery carries the same tcsearchText2 D and tcStatus gates as the BCUDE
                // shape, so this shape returns nothing when no MARGINTRANSCODE passes them.
                lcSql = lcSql + "AND det.MARGINTRANSCODE in (SELECT DISTINCT MARGINTRANSCODE FROM TMPSDCDETAIL@VALLELIX  \n";
                lcSql = lcSql + "                            WHERE firmnumber =tcFirmnumber and sourcedpid=tcFromdpid and clientid=tcFromdpcode  \n";
                lcSql = lcSql + "                            AND DEP_REJECT_REASON1 = 'ACCEPTED' AND NVL(DEP_REJECT_REASON2,'NA') = 'NA'   \n";
                lcSql = lcSql + "                            AND NVL(DEP_REJECT_REASON3,'NA') = 'NA'  \n";
                lcSql = lcSql + "                            AND not DEPOSITORY_RESP_STATUS IS null  \n";
                lcSql = lcSql + "                            AND det.FLAG=DEPOSITORY_RESP_STATUS \n";
                lcSql = lcSql + "                            AND NVL(tcpledgefortransfer,'0') = '0' \n";
                lcSql = lcSql + "                            AND (CASE WHEN (dp_transaction_getdate(3,'',nvl(TRANSACTION_DATE,instrn_date)) BETWEEN dtTransactiondate AND dtTranplus2date) THEN 1 ELSE 0 END)=1  \n";
                lcSql = lcSql + "                            AND INSTRUMENT_TYPE='EQUITIES' AND security_segment!='DEMAT' \n";
                lcSql = lcSql + "                            AND security_segment!='NONDEMAT' AND security_segment!='UNAUTH' AND tcStatus!='ALL'\n";
                lcSql = lcSql + "                            AND tcsearchText2='D'   \n";
                lcSql = lcSql + "                            AND tcstatus NOT IN ('BRKR','SD') \n";
                lcSql = lcSql + "                            ) \n";
                lcSql = lcSql + ")pur  \n";
                lcSql = lcSql + "union ALL \n";
                // Fourth shape: the same rejected rows as the third, but instrumenttype, transeri
                // and munseri are set to PURTR, and Contracttype carries MARGINTRANSCODE.
                lcSql = lcSql + "SELECT row_number() over (order by det.DEPOSITOTY ASC) as ptoc_sr,det.DEPOSITOTY companycode,'' branchcode,'' userid,det.SHORT_NAME username,0 ptoc_seq,det.seqno entryno,tcFromdpid sourcedpid,det.pledgor_dpid shsorempdpid,det.security_segment purposecode,case decode(tcsearchtext,'N','N',det.security_segment) when 'SLBS' then 'BMA' else det.security_segment end purposename, \n";
                lcSql = lcSql + "'PURTR' instrumenttype,0 prefno,det.TRANS_DATE tradedate,tcFromdpid pledgerdpid,tcFromdpcode pledgerdpacno,det.APPLICANT_NAME pledgeename,tcFromdpcode pledgeecode,det.applicant_pan pledgeepan,det.TRANSACTION_TYPE transmode,det.APPLICANT_CLIENT_ID pledgeeclientid, \n";
                lcSql = lcSql + "(case when det.INSTRUMENT_TYPE='OTHERS' then case det.isin when 'NA' then 0 else (SELECT NVL(SUM(quantity),0) FROM TMPSDCDETAIL@VALLELIX WHERE firmnumber =tcFirmnumber AND INSTRUMENT_TYPE='OTHERS' AND isin = det.isin AND pledgestatus=5 AND ID<det.id \n";
                lcSql = lcSql + "                                                                                                      ) END \n";
                lcSql = lcSql + "end) growthmargin,det.isin,det.scrip_name securityname,det.record_date pledgedate,tcFirmnumber   execomp,''   exebranch,''   exeuserid,''   exeusername,''   margincode,'' transtype,'PURTR' entrytype,det.MARGINTRANSCODE Contracttype,'PURTR' transeri, \n";
                lcSql = lcSql + "'PURTR' munseri,det.MARGINTRANSCODE packnumber,'PURTR' munseri,1 LinkID,'' LinkSecondaryID FROM TMPSDCDETAIL@VALLELIX det \n";
                lcSql = lcSql + "WHERE firmnumber =tcFirmnumber and sourcedpid=tcFromdpid and clientid=tcFromdpcode  \n";
                lcSql = lcSql + "AND not DEP_REJECT_REASON1 IS null   \n";
                lcSql = lcSql + "AND DEP_REJECTION_CAUSE IN ('1','54','65')   \n";
                lcSql = lcSql + "AND det.MARGINTRANSCODE in (SELECT DISTINCT MARGINTRANSCODE FROM TMPSDCDETAIL@VALLELIX   \n";
                lcSql = lcSql + "                            WHERE firmnumber =tcFirmnumber and sourcedpid=tcFromdpid and clientid=tcFromdpcode  \n";
                lcSql = lcSql + "                            AND DEP_REJECT_REASON1 = 'ACCEPTED' AND NVL(DEP_REJECT_REASON2,'NA') = 'NA'   \n";
                lcSql = lcSql + "                            AND NVL(DEP_REJECT_REASON3,'NA') = 'NA'  \n";
                lcSql = lcSql + "                            AND not DEPOSITORY_RESP_STATUS IS null  \n";
                lcSql = lcSql + "                            AND det.FLAG=DEPOSITORY_RESP_STATUS \n";
                lcSql = lcSql + "                            AND NVL(tcpledgefortransfer,'0') = '0' \n";
                lcSql = lcSql + "                            AND (CASE WHEN (dp_transaction_getdate(3,'',nvl(TRANSACTION_DATE,instrn_date)) BETWEEN dtTransactiondate AND dtTranplus2date) THEN 1 ELSE 0 END)=1   \n";
                lcSql = lcSql + "                            AND INSTRUMENT_TYPE='EQUITIES' AND security_segment!='DEMAT' \n";
                lcSql = lcSql + "                            AND security_segment!='NONDEMAT' AND security_segment!='UNAUTH' AND tcStatus!='ALL'\n";
                lcSql = lcSql + "                            AND tcsearchText2='D'   \n";
                lcSql = lcSql + "                            AND tcstatus NOT IN ('BRKR','SD') \n";
                lcSql = lcSql + "                            ) \n";
                lcSql = lcSql + "ORDER BY tradedate; \n";
                // The DELETE runs first, each source is then staged in its own block, and the
                // result cursor is opened last, after every step has committed.
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "BEGIN \n";
                // Every insert below writes the firm number into ATTRIBUTE47, the column this
                // DELETE filters on.
                lcSql = lcSql + "DELETE FROM XYJDGG@vallelix WHERE ATTRIBUTE47 = tcFirmnumber; \n";
                lcSql = lcSql + "COMMIT; \n";
                // Each handler rolls back and raises again, so an error climbs to the outermost
                // handler, which rolls back once more and raises its own -20001. Steps that have
                // already committed stay committed.
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Cannot Deleting Pending Txns,ROLLBACK:7'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // The branch argument receives tcFirmnumber, and N selects settno N.
                lcSql = lcSql + "FOR markpnd_rec IN  Rsmarin_cur ('N', tcFirmnumber) LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid, shsorempdpid,purposecode, purposename, instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan, transmode, pledgeeclientid,growthmargin, isin, securityname, pledgedate,execomp,exebranch, exeuserid, exeusername, margincode, Contracttype,transeri, munseri, packnumber, settno, settlementType,entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                // companycode is forced to the firm number, and the source company goes into
                // ATTRIBUTE47. entryno becomes PND plus ptoc_sr, and shsorempdpid becomes PND plus
                // the source entryno; for example, the third row with entryno 77 stages as PND3
                // and PND77. A null contracttype is stored as 00000000.
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, tcFirmnumber,markpnd_rec.branchcode, markpnd_rec.userid,markpnd_rec.username,0, 'PND'||markpnd_rec.ptoc_sr, markpnd_rec.sourcedpId, 'PND'||markpnd_rec.entryno, markpnd_rec.purposecode,markpnd_rec.purposename, markpnd_rec.instrumenttype, markpnd_rec.prefno,markpnd_rec.tradedate, markpnd_rec.pledgerdpid, markpnd_rec.pledgerdpacno,markpnd_rec.pledgeename, markpnd_rec.pledgeecode, markpnd_rec.pledgeepan,markpnd_rec.transmode, markpnd_rec.pledgeeclientid, markpnd_rec.growthmargin,markpnd_rec.isin, markpnd_rec.securityname, markpnd_rec.pledgedate, markpnd_rec.execomp,markpnd_rec.exebranch, markpnd_rec.exeuserid, markpnd_rec.exeusername, markpnd_rec.margincode,nvl(markpnd_rec.contracttype, '00000000'), markpnd_rec.transeri,markpnd_rec.munseri, markpnd_rec.packnumber,'D', 'DEMAT', markpnd_rec.entrytype,markpnd_rec.LinkID, markpnd_rec.LinkSecondaryID,markpnd_rec.companycode);\n";
                // A failure on one row rolls back every uncommitted insert of this step, not just
                // the failing row, and raises an error naming the step.
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20001,'Error while inserting Pending Transaction,ROLLBACK'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                // Committing after each step means a later failure cannot undo this step's rows.
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Cannot Inserting Opening,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // Same shape as the pending step, except that companycode comes from the source
                // row instead of the firm number.
                lcSql = lcSql + "FOR markptoc_rec IN  ptocrp_cur  LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid, shsorempdpid,purposecode, purposename, instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan, transmode, pledgeeclientid,growthmargin, isin, securityname, pledgedate,execomp,exebranch, exeuserid, exeusername, margincode, Contracttype,transeri, munseri, packnumber, settno, settlementType,entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, markptoc_rec.companycode,markptoc_rec.branchcode, markptoc_rec.userid,markptoc_rec.username, 0, 'PND'||markptoc_rec.ptoc_sr, markptoc_rec.sourcedpId,'PND'||markptoc_rec.entryno, markptoc_rec.purposecode,markptoc_rec.purposename, markptoc_rec.instrumenttype, markptoc_rec.prefno,markptoc_rec.tradedate, markptoc_rec.pledgerdpid, markptoc_rec.pledgerdpacno,markptoc_rec.pledgeename, markptoc_rec.pledgeecode, markptoc_rec.pledgeepan,markptoc_rec.transmode, markptoc_rec.pledgeeclientid, markptoc_rec.growthmargin,markptoc_rec.isin, markptoc_rec.securityname, markptoc_rec.pledgedate,markptoc_rec.execomp, markptoc_rec.exebranch, markptoc_rec.exeuserid,markptoc_rec.exeusername, markptoc_rec.margincode,nvl(markptoc_rec.contracttype, '00000000'), markptoc_rec.transeri, markptoc_rec.munseri,markptoc_rec.packnumber, 'D', 'DEMAT',markptoc_rec.entrytype, markptoc_rec.LinkID, markptoc_rec.LinkSecondaryID, markptoc_rec.companycode); \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Error while Pending,Rollback'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Cannot Inserting Pending :8,Rollback'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // Each grouped old-day row is staged twice.
                lcSql = lcSql + "FOR dayopen_rec IN  Rscday_cur LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq,entryno, sourcedpid, shsorempdpid,purposecode, purposename, instrumenttype, prefno,tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname, pledgedate, execomp,exebranch, exeuserid, exeusername, margincode, Contracttype,transeri, munseri, packnumber, settno, settlementType,entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                // username is the first matching SHORT_NAME in CDSLUSERMAST for this DP account,
                // trimmed, when the instrument type is not GOLD, SILVER or CM. It is null when no
                // row matches, and the text Opening for those three types. ROWNUM=1 keeps the
                // scalar subquery from failing on several matches. pledgeename uses the same rule,
                // written the other way round.
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, dayopen_rec.companycode,dayopen_rec.branchcode,dayopen_rec.userid,(CASE WHEN dayopen_rec.Instrumenttype NOT IN ('GOLD','SILVER','CM') THEN (SELECT ltrim(rtrim(SHORT_NAME)) FROM CDSLUSERMAST@VALLELIX  WHERE firmnumber =tcFirmnumber AND dmatcode=dayopen_rec.pledgerdpid and clientid=dayopen_rec.pledgerdpacno AND rownum=1) ELSE 'Opening' END), \n";
                lcSql = lcSql + "0, 'DAYOPN'||dayopen_rec.ptoc_sr, dayopen_rec.sourcedpid, 'DAYPN'||dayopen_rec.ptoc_sr,dayopen_rec.purposecode, dayopen_rec.purposename,dayopen_rec.instrumenttype, dayopen_rec.prefno, dayopen_rec.tradedate,dayopen_rec.pledgerdpid,dayopen_rec.pledgerdpacno, (CASE WHEN dayopen_rec.Instrumenttype IN ('GOLD','SILVER','CM') THEN 'Opening' ELSE (SELECT ltrim(rtrim(SHORT_NAME)) FROM CDSLUSERMAST@VALLELIX  WHERE firmnumber =tcFirmnumber AND dmatcode=dayopen_rec.pledgerdpid and clientid=dayopen_rec.pledgerdpacno AND rownum=1) END), dayopen_rec.pledgeecode, dayopen_rec.pledgeepan,dayopen_rec.transmode, dayopen_rec.pledgeeclientid,dayopen_rec.growthmargin, dayopen_rec.isin, dayopen_rec.securityname,dayopen_rec.pledgedate, dayopen_rec.execomp,dayopen_rec.exebranchcode, dayopen_rec.exeuserid, dayopen_rec.exeusername,dayopen_rec.margincode, nvl(dayopen_rec.Contracttype, '00000000'),\n";
                // The first copy is stored with settno D and settlementType DEMAT. entrytype is
                // TRADE, and ATTRIBUTE47 takes the firm number carried in pledgerdpid.
                lcSql = lcSql + "dayopen_rec.transeri, dayopen_rec.munseri,dayopen_rec.packnumber, 'D', 'DEMAT', 'TRADE',dayopen_rec.LinkID, dayopen_rec.LinkSecondaryID, dayopen_rec.pledgerdpid); \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq,entryno, sourcedpid, shsorempdpid,purposecode, purposename, instrumenttype, prefno,tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname, pledgedate, execomp,exebranch, exeuserid, exeusername, margincode, Contracttype,transeri, munseri, packnumber, settno, settlementType,entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, dayopen_rec.companycode,dayopen_rec.branchcode,dayopen_rec.userid,(CASE WHEN dayopen_rec.Instrumenttype NOT IN ('GOLD','SILVER','CM') THEN (SELECT ltrim(rtrim(SHORT_NAME)) FROM CDSLUSERMAST@VALLELIX  WHERE firmnumber =tcFirmnumber AND dmatcode=dayopen_rec.pledgerdpid and clientid=dayopen_rec.pledgerdpacno AND rownum=1) ELSE 'Opening' END), \n";
                // The second copy differs only in settno S and settlementType TRADE, so each group
                // yields one DEMAT row and one TRADE row with the same entryno.
                lcSql = lcSql + "0, 'DAYOPN'||dayopen_rec.ptoc_sr, dayopen_rec.sourcedpid, 'DAYPN'||dayopen_rec.ptoc_sr,dayopen_rec.purposecode, dayopen_rec.purposename,dayopen_rec.instrumenttype, dayopen_rec.prefno, dayopen_rec.tradedate,dayopen_rec.pledgerdpid,dayopen_rec.pledgerdpacno, (CASE WHEN dayopen_rec.Instrumenttype IN ('GOLD','SILVER','CM') THEN 'Opening' ELSE (SELECT ltrim(rtrim(SHORT_NAME)) FROM CDSLUSERMAST@VALLELIX  WHERE firmnumber =tcFirmnumber AND dmatcode=dayopen_rec.pledgerdpid and clientid=dayopen_rec.pledgerdpacno AND rownum=1) END), dayopen_rec.pledgeecode, dayopen_rec.pledgeepan,dayopen_rec.transmode, dayopen_rec.pledgeeclientid,dayopen_rec.growthmargin, dayopen_rec.isin, dayopen_rec.securityname,dayopen_rec.pledgedate, dayopen_rec.execomp,dayopen_rec.exebranchcode, dayopen_rec.exeuserid, dayopen_rec.exeusername,dayopen_rec.margincode, nvl(dayopen_rec.Contracttype,'00000000'), dayopen_rec.transeri, dayopen_rec.munseri,dayopen_rec.packnumber, 'S', 'TRADE','TRADE',dayopen_rec.LinkID, dayopen_rec.LinkSecondaryID, dayopen_rec.pledgerdpid); \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Error while Day Opening,Rollback'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Cannot Inserting Day Opening,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // These rows keep their own ptoc_seq, entryno and shsorempdpid and are tagged
                // settno DEMAT and entrytype CSHMRG.
                lcSql = lcSql + "FOR benlgmrg_rec IN BenMrgOld_Cur  LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid, purposecode, purposename, instrumenttype, prefno, tradedate,pledgerdpid, pledgerdpacno, pledgeename, pledgeecode,pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname,pledgedate, execomp, exebranch, exeuserid, exeusername,margincode,Contracttype,transeri, munseri, packnumber, settno, settlementType,entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, benlgmrg_rec.companycode,benlgmrg_rec.branchcode, benlgmrg_rec.userid,benlgmrg_rec.username, benlgmrg_rec.ptoc_seq, benlgmrg_rec.entryno, benlgmrg_rec.sourcedpId, benlgmrg_rec.shsorempdpid, benlgmrg_rec.purposecode,benlgmrg_rec.purposename, benlgmrg_rec.instrumenttype, benlgmrg_rec.prefno, benlgmrg_rec.tradedate, benlgmrg_rec.pledgerdpid, benlgmrg_rec.pledgerdpacno, benlgmrg_rec.pledgeename,benlgmrg_rec.pledgeecode, benlgmrg_rec.pledgeepan, benlgmrg_rec.transmode,benlgmrg_rec.pledgeeclientid, benlgmrg_rec.growthmargin,benlgmrg_rec.isin, benlgmrg_rec.securityname, benlgmrg_rec.pledgedate,benlgmrg_rec.execomp, benlgmrg_rec.exebranch, benlgmrg_rec.exeuserid, benlgmrg_rec.exeusername, benlgmrg_rec.margincode,nvl(benlgmrg_rec.contracttype, '00000000'), benlgmrg_rec.transeri, benlgmrg_rec.munseri,benlgmrg_rec.packnumber, 'DEMAT', 'DEMAT','CSHMRG',benlgmrg_rec.LinkID, benlgmrg_rec.LinkSecondaryID, tcFirmnumber); \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Error while Releasing CashMargin,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Cannot Inserting Releasing Cashmargin,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // lctable is CDSLTAXABLEDETAILS, not UNIDIR, so the upload_approve test always
                // passes, and the two dates give the same window as the block.
                lcSql = lcSql + "FOR taxinstr_rec IN  taxInstr_cur('1=1','CDSLTAXABLEDETAILS',tdTransactiondate,tdTranplus2date,'N','TAXINSTR') LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid,purposecode, purposename,instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname,pledgedate, execomp,exebranch, exeuserid, exeusername,margincode, Contracttype,transeri, munseri, packnumber,settno, settlementType,entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                // A null isin is stored as NA. Rows are staged with settno N and settlementType
                // TRADE, and entrytype comes from all_param.
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, taxinstr_rec.companycode,taxinstr_rec.branchcode, taxinstr_rec.userid,taxinstr_rec.username, taxinstr_rec.ptoc_seq, taxinstr_rec.entryno, taxinstr_rec.sourcedpId, taxinstr_rec.shsorempdpid, taxinstr_rec.purposecode,taxinstr_rec.purposename, taxinstr_rec.instrumenttype, taxinstr_rec.prefno,taxinstr_rec.tradedate, taxinstr_rec.pledgerdpid, taxinstr_rec.pledgerdpacno, taxinstr_rec.pledgeename, taxinstr_rec.pledgeecode, taxinstr_rec.pledgeepan,taxinstr_rec.transmode, taxinstr_rec.pledgeeclientid, taxinstr_rec.growthmargin,(CASE WHEN LTRIM(RTrim(taxinstr_rec.securityname))=' ' THEN 'NA' else nvl(taxinstr_rec.isin,'NA') end), taxinstr_rec.securityname,taxinstr_rec.pledgedate, taxinstr_rec.execomp, taxinstr_rec.exebranch, taxinstr_rec.exeuserid, taxinstr_rec.exeusername,taxinstr_rec.margincode, nvl(taxinstr_rec.contracttype, '00000000'),taxinstr_rec.transeri, taxinstr_rec.munseri, taxinstr_rec.packnumber , 'N', 'TRADE', taxinstr_rec.entrytype,taxinstr_rec.LinkID, taxinstr_rec.LinkSecondaryID,tcFirmnumber); \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Error while Taxable Instruction,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Cannot Inserting Taxable Instruction,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // SETBL pass. tcSdselection H requires FLAG H, and tcStatus N rules out the BRKR
                // fallback. The fourth argument is query text assembled inside PL/SQL: the doubled
                // quotes inside the literals produce the single quotes around each value, and
                // gcUserid enters as its own quoted literal after lfSqltext.
                lcSql = lcSql + "FOR Sdselection_rec IN  SecurityDet_Cur('KDB','SETBL','0','SELECT distinct STTYPE FROM CDSLTAXABLEDETAILS@vallelix WHERE firmnumber='''||tcFirmnumber ||''' and userid='''||'" + lfSqltext(loLdcommon.gcUserid) + "'||''' and sourcedpid='''||tcFromdpid||''' and pledgerdpacno='''||tcFromdpcode||'''',tcFromdpid,tcFromdpcode,tdTransactiondate,tdTranplus2date,'H','N','-1')  LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid,purposecode, purposename,instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname, pledgedate, execomp,exebranch, exeuserid, exeusername,margincode, Contracttype,transeri, munseri, packnumber \n";
                lcSql = lcSql + ",settno,settlementType, entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, Sdselection_rec.companycode,Sdselection_rec.branchcode, Sdselection_rec.userid,Sdselection_rec.username, Sdselection_rec.ptoc_seq, Sdselection_rec.entryno, Sdselection_rec.sourcedpId, Sdselection_rec.shsorempdpid, Sdselection_rec.purposecode,Sdselection_rec.purposename, Sdselection_rec.instrumenttype, Sdselection_rec.prefno, Sdselection_rec.tradedate, Sdselection_rec.pledgerdpid, Sdselection_rec.pledgerdpacno,Sdselection_rec.pledgeename, Sdselection_rec.pledgeecode, Sdselection_rec.pledgeepan,Sdselection_rec.transmode, Sdselection_rec.pledgeeclientid, Sdselection_rec.growthmargin, Sdselection_rec.isin, Sdselection_rec.securityname,Sdselection_rec.pledgedate, Sdselection_rec.execomp, Sdselection_rec.exebranch,Sdselection_rec.exeuserid,Sdselection_rec.exeusername, Sdselection_rec.margincode,nvl(Sdselection_rec.contracttype, '00000000'),Sdselection_rec.transeri, Sdselection_rec.munseri,Sdselection_rec.packnumber, 'D', 'DEMAT',Sdselection_rec.entrytype, Sdselection_rec.LinkID, Sdselection_rec.LinkSecondaryID, tcFirmnumber ) ; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Error while Sales Hypothication or Selective Debit,Rollback'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                // -20005 carries SQLCODE, SQLERRM and the first 230 characters of the backtrace,
                // though the outermost handler replaces it with -20001.
                lcSql = lcSql + "RAISE_APPLICATION_ERROR(-20005, 'Error Sales Hypothication or Selective Debit: ' || SQLCODE || ', ' ||SQLERRM || ' at: ' || SUBSTR(dbms_utility.format_error_backtrace,1,230)); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // BCUDE pass; tcSdselection Y requires DEPOSITORY_RESP_STATUS to be Y in the first
                // shape.
                lcSql = lcSql + "FOR benselection_rec IN  SecurityDet_Cur('KDB','BCUDE','0','0',tcFromdpid,tcFromdpcode,tdTransactiondate,tdTranplus2date,'Y','N','-1')  LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid,purposecode, purposename,instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname,pledgedate, execomp,exebranch, exeuserid, exeusername,margincode, Contracttype,transeri, munseri, packnumber,settno,settlementType, entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, benselection_rec.companycode,benselection_rec.branchcode, benselection_rec.userid,benselection_rec.username, benselection_rec.ptoc_seq, benselection_rec.entryno, benselection_rec.sourcedpId, benselection_rec.shsorempdpid, benselection_rec.purposecode,benselection_rec.purposename, benselection_rec.instrumenttype, benselection_rec.prefno, benselection_rec.tradedate, benselection_rec.pledgerdpid, benselection_rec.pledgerdpacno,benselection_rec.pledgeename, benselection_rec.pledgeecode, benselection_rec.pledgeepan,benselection_rec.transmode, benselection_rec.pledgeeclientid, benselection_rec.growthmargin, benselection_rec.isin, benselection_rec.securityname,benselection_rec.pledgedate, benselection_rec.execomp, benselection_rec.exebranch,benselection_rec.exeuserid,benselection_rec.exeusername, benselection_rec.margincode,nvl(benselection_rec.contracttype, '00000000'),benselection_rec.transeri, benselection_rec.munseri,benselection_rec.packnumber, 'D', 'DEMAT', benselection_rec.entrytype,benselection_rec.LinkID, benselection_rec.LinkSecondaryID, tcFirmnumber); \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Error Benefi Account Selection,Rollback'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "RAISE_APPLICATION_ERROR(-20005, 'Error adding Benefi Account Selection: ' || SQLCODE || ', ' ||SQLERRM || ' at: ' || SUBSTR(dbms_utility.format_error_backtrace,1,230)); \n";
                lcSql = lcSql + "END; \n";
                // This step and the UNDCO step have no handler at step level. A row error raises
                // -20005 straight to the outermost handler, without the extra step-level rollback
                // that the other steps perform.
                lcSql = lcSql + "BEGIN \n";
                // PURTR pass, with tcStatus 0 and tcsearchText2 0.
                lcSql = lcSql + "FOR benexchpurtr_rec IN  SecurityDet_Cur('KDB','PURTR','0','0',tcFromdpid,tcFromdpcode,tdTransactiondate,tdTranplus2date,'Y','0','0')  LOOP \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid,purposecode, purposename,instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname,pledgedate, execomp,exebranch, exeuserid, exeusername,margincode, Contracttype,transeri, munseri, packnumber,settno,settlementType, entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, benexchpurtr_rec.companycode,benexchpurtr_rec.branchcode, benexchpurtr_rec.userid,benexchpurtr_rec.username, benexchpurtr_rec.ptoc_seq, benexchpurtr_rec.entryno, benexchpurtr_rec.sourcedpId, benexchpurtr_rec.shsorempdpid, benexchpurtr_rec.purposecode,benexchpurtr_rec.purposename, benexchpurtr_rec.instrumenttype, benexchpurtr_rec.prefno, benexchpurtr_rec.tradedate, benexchpurtr_rec.pledgerdpid, benexchpurtr_rec.pledgerdpacno,benexchpurtr_rec.pledgeename, benexchpurtr_rec.pledgeecode, benexchpurtr_rec.pledgeepan,benexchpurtr_rec.transmode, benexchpurtr_rec.pledgeeclientid, benexchpurtr_rec.growthmargin, benexchpurtr_rec.isin, benexchpurtr_rec.securityname,benexchpurtr_rec.pledgedate, benexchpurtr_rec.execomp, benexchpurtr_rec.exebranch,benexchpurtr_rec.exeuserid,benexchpurtr_rec.exeusername, benexchpurtr_rec.margincode,nvl(benexchpurtr_rec.contracttype, '00000000'),benexchpurtr_rec.transeri, benexchpurtr_rec.munseri,benexchpurtr_rec.packnumber, 'D', 'DEMAT',benexchpurtr_rec.entrytype,benexchpurtr_rec.LinkID, benexchpurtr_rec.LinkSecondaryID, tcFirmnumber); \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "RAISE_APPLICATION_ERROR(-20005, 'Error adding Beneficery Account Exchange Purchase : ' || SQLCODE || ', ' ||SQLERRM || ' at: ' || SUBSTR(dbms_utility.format_error_backtrace,1,230)); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // UNDCO pass, with tcSdselection Y, tcStatus 0 and tcsearchText2 -1.
                lcSql = lcSql + "FOR  clientpldexch_rec IN SecurityDet_Cur('KDB','UNDCO','0','0',tcFromdpid,tcFromdpcode,tdTransactiondate,tdTranplus2date,'Y','0','-1') Loop \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid,purposecode, purposename,instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname,pledgedate, execomp,exebranch, exeuserid, exeusername,margincode, Contracttype,transeri, munseri, packnumber,settno,settlementType, entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, clientpldexch_rec.companycode,clientpldexch_rec.branchcode, clientpldexch_rec.userid,clientpldexch_rec.username, clientpldexch_rec.ptoc_seq, clientpldexch_rec.entryno, clientpldexch_rec.sourcedpId, clientpldexch_rec.shsorempdpid, clientpldexch_rec.purposecode,clientpldexch_rec.purposename, clientpldexch_rec.instrumenttype, clientpldexch_rec.prefno, clientpldexch_rec.tradedate, clientpldexch_rec.pledgerdpid, clientpldexch_rec.pledgerdpacno,clientpldexch_rec.pledgeename, clientpldexch_rec.pledgeecode, clientpldexch_rec.pledgeepan,clientpldexch_rec.transmode, clientpldexch_rec.pledgeeclientid, clientpldexch_rec.growthmargin, clientpldexch_rec.isin, clientpldexch_rec.securityname,clientpldexch_rec.pledgedate, clientpldexch_rec.execomp, clientpldexch_rec.exebranch,clientpldexch_rec.exeuserid,clientpldexch_rec.exeusername, clientpldexch_rec.margincode,nvl(clientpldexch_rec.contracttype, '00000000'),clientpldexch_rec.transeri, clientpldexch_rec.munseri,clientpldexch_rec.packnumber, 'D', 'DEMAT',clientpldexch_rec.entrytype,clientpldexch_rec.LinkID, clientpldexch_rec.LinkSecondaryID, tcFirmnumber); \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "RAISE_APPLICATION_ERROR(-20005, 'Error adding Client Pledge for Exchange : ' || SQLCODE || ', ' ||SQLERRM || ' at: ' || SUBSTR(dbms_utility.format_error_backtrace,1,230)); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "END; \n";
                // One PLEDGE row for the pledge itself, built from the parameters rather than from
                // a cursor. The values match the column list by position: 40 columns and 40
                // values.
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid,purposecode, purposename,instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname,pledgedate, execomp,exebranch, exeuserid, exeusername,margincode, Contracttype,transeri, munseri, packnumber,settno,settlementType, entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval, tcFirmnumber, '', '','','0', 'PLDBLE','" + lfSqltext(loLdcommon.gcFirmnumber) + "',\n";
                // tradedate and pledgedate are the pledge date, and growthmargin is the pledge
                // amount, so the row is flagged 1 when the amount is nonzero. It appears in the
                // final result only when the pledge date lies between tdTransactiondate and
                // tdTranplus2date. tcPledgeecode fills pledgeecode, transmode, pledgeeclientid and
                // execomp; exeuserid, exeusername and margincode get it with an O- prefix.
                lcSql = lcSql + "'" + lfSqltext(loLdcommon.gcFirmnumber) + "','','PLEDGE','',0, '" + tdPledgedate.ToString("dd/MMM/yyyy") + "', tcFromdpId,tcFromdpcode,'','" + lfSqltext(tcPledgeecode) + "','','" + lfSqltext(tcPledgeecode) + "', tcPledgeecode, " + tnPledgeamount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", '','',tdPledgedate, tcPledgeecode, '','O-'||tcPledgeecode, 'O-'||tcPledgeecode,'O-'||tcPledgeecode,'','98',\n";
                lcSql = lcSql + "'98', '98','D', 'DEMAT', 'PLEDGE', '1', '1', '" + lfSqltext(loLdcommon.gcFirmnumber) + "' ); \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "RAISE_APPLICATION_ERROR(-20005, 'Error adding Pledge Transaction : ' || SQLCODE || ', ' ||SQLERRM || ' at: ' || SUBSTR(dbms_utility.format_error_backtrace,1,230)); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "BEGIN \n";
                // HYPTH pass with tcSdselection H. Each cursor row stages one row of fixed form.
                lcSql = lcSql + "FOR  hlause_rec in SecurityDet_Cur('KDB','HYPTH','0','SELECT distinct STTYPE FROM CDSLTAXABLEDETAILS@vallelix WHERE firmnumber='''||tcFirmnumber ||''' and userid='''||'" + lfSqltext(loLdcommon.gcUserid) + "'||''' and sourcedpid='''||tcFromdpid||''' and pledgerdpacno='''||tcFromdpcode||''' and entrytype=''CM'' and nvl(CONP,0)=1 and SECURITYGROUP=''EQ'' and TAXQUANTITY>0',tcFromdpid,tcFromdpcode,tdTransactiondate,tdTranplus2date,'H','N','-1') Loop \n";
                lcSql = lcSql + "BEGIN \n";
                lcSql = lcSql + "INSERT INTO XYJDGG (cdsl_seq, companycode, branchcode, userid, username, ptoc_seq, entryno, sourcedpid,shsorempdpid,purposecode, purposename,instrumenttype, prefno, tradedate, pledgerdpid,pledgerdpacno, pledgeename, pledgeecode, pledgeepan,transmode, pledgeeclientid,growthmargin, isin, securityname,pledgedate, execomp,exebranch, exeuserid, exeusername,margincode, Contracttype,transeri, munseri, packnumber, settno, settlementType,entrytype, LinkID, LinkSecondaryID, ATTRIBUTE47) \n";
                // Only branchcode, userid, username, LinkID and LinkSecondaryID come from the
                // cursor row. entryno is HYHTH plus branchcode, and growthmargin is 0, so these
                // rows are always flagged 0.
                lcSql = lcSql + "VALUES(PTOC_SEQ.nextval,tcFirmnumber,hlause_rec.branchcode,hlause_rec.userid, hlause_rec.username,0, 'HYHTH'||hlause_rec.branchcode,'" + lfSqltext(loLdcommon.gcFirmnumber) + "' ,'" + lfSqltext(loLdcommon.gcFirmnumber) + "','','00','00000000', 0,\n";
                // pledgeeclientid keeps a DP id longer than 3 characters and pads a shorter one
                // with eight zeros. For example, a 3-character id ABC becomes ABC00000000, while a
                // 5-character id is stored as it is.
                lcSql = lcSql + "tdTransactiondate, tcFromdpId,tcFromdpcode, 'Hypothecation', 'Hypothecation','98','98',(CASE WHEN LENGTH(tcFromdpId)>3 THEN tcFromdpId ELSE tcFromdpId||'00000000' END), 0,'','',(SELECT DPRECORDDATE FROM DPTRANSACTIONS@VALLELIX WHERE \n";
                // pledgedate takes DPRECORDDATE from the first matching DPTRANSACTIONS row for
                // this DP account, or null when none matches. ROWNUM=1 keeps the subquery to a
                // single row.
                lcSql = lcSql + "COMPANYCODE='" + lfSqltext(loLdcommon.gcFirmnumber) + "' AND DPID=tcFromdpid AND PACCTNUM=tcFromdpcode AND TRANSTYPEREF='ADDLPLD'  AND TAKEINREGN='PLEDGE_CONFIRM' AND CREDIT>0 AND ROWNUM=1 AND DPPURPOSE IN ('ADD')), 'Hypothecation',0,0,0,0,'OLD DAY',0,0,\n";
                lcSql = lcSql + "'NA', 'D', 'DEMAT', 'HYPTHC', hlause_rec.LinkID, hlause_rec.LinkSecondaryID, tcFirmnumber );\n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Error while Clausing Hypothecation,Rollback'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "END LOOP;  \n";
                lcSql = lcSql + "COMMIT; \n";
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20002,'Cannot Inserting Pledge,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                // Numbers the rows whose companycode is the firm number 1, 2, 3 and so on within
                // each trade date, in cdsl_seq order, and flags rows with a nonzero growthmargin,
                // treating null as 0. For example, rows on one date with cdsl_seq 501, 503 and 507
                // become ptoc_sr 1, 2 and 3.
                lcSql = lcSql + "OPEN loResult FOR SELECT row_number() over (partition by tradedate order by cdsl_seq) AS ptoc_sr, tradedate, CASE WHEN NVL(growthmargin,0) != 0 THEN 1 ELSE 0 END AS validate_transaction \n";
                lcSql = lcSql + "FROM XYJDGG WHERE companycode = tcFirmnumber AND tradedate BETWEEN tdTransactiondate AND tdTranplus2date; \n";
                // DBMS_SQL.RETURN_RESULT hands the open cursor back to the client as an implicit
                // result set, which the data adapter then reads into loValidatetable.
                lcSql = lcSql + "DBMS_SQL.RETURN_RESULT(loResult); \n";
                // Catches everything raised anywhere in the body, step errors included, so the
                // message seen in C# for a body failure is always this -20001 text.
                lcSql = lcSql + "EXCEPTION WHEN OTHERS THEN \n";
                lcSql = lcSql + "ROLLBACK; \n";
                lcSql = lcSql + "Raise_application_error(-20001,'Pending Txns,Day Open,Hypo,Benlgmrg,SdCItmtf,BenExPurch,Exch,Pledge,RollBack'); \n";
                lcSql = lcSql + "END; \n";
                lcSql = lcSql + "\n";

                // The adapter is stored on loLdcommon and replaces any earlier one. Fill leaves an
                // already-open connection open, so on success the caller still holds an open
                // connection.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loValidatetable);

                // The composite key lets Rows.Find look up rows by ptoc_sr and tradedate. ptoc_sr
                // restarts at 1 on each trade date, so each pair is unique and setting the key
                // cannot fail on duplicates. Column lookup by name finds the columns whatever case
                // the database returns.
                loValidatetable.PrimaryKey = new DataColumn[] { loValidatetable.Columns["ptoc_sr"], loValidatetable.Columns["tradedate"] };
                DataRow loDatarow = null;
                // Walks the sorted XML rows and copies the database flag onto each match. Rows
                // skipped here keep the 0 set at load.
                for (int i = 0; i <= (loPledgetable.Rows.Count - 1); i++)
                {
                    // Convert.ToString turns DBNull into an empty string, so a row with a null
                    // growthmargin is skipped.
                    if (!string.IsNullOrEmpty(Convert.ToString(loPledgetable.Rows[i]["growthmargin"])))
                    {
                        // A missing tradedate is skipped the same way, since Find needs both key
                        // parts.
                        if (!string.IsNullOrEmpty(Convert.ToString(loPledgetable.Rows[i]["tradedate"])))
                        {
                            // The XML row's ptoc_sr and tradedate must equal a returned pair; the
                            // order of the XML rows plays no part. For example, an XML row with
                            // ptoc_sr 2 on a given date takes the flag of the second staged row on
                            // that date.
                            loDatarow = loValidatetable.Rows.Find(new object[] { loPledgetable.Rows[i]["ptoc_sr"], loPledgetable.Rows[i]["tradedate"] });

                            if (loDatarow != null)
                            {
                                // Copies 1 or 0 into alowexport.
                                loPledgetable.Rows[i]["alowexport"] = loDatarow["validate_transaction"];
                            }
                        }
                    }
                }

                // The final order is sourcedpid then tradedate, applied through a new ToTable copy
                // as before.
                loPledgetable.DefaultView.Sort = "sourcedpid,tradedate";
                loPledgetable = loPledgetable.DefaultView.ToTable();
                // Callers find this table in the DataSet by the name pledetocl.
                loPledgetable.TableName = "pledetocl";
                // A copy of the table, with its rows and schema, is what goes into the DataSet.
                loDataset.Tables.Add(loPledgetable.Copy());

                // The raw result is returned under the name sqlinert, with its key still set.
                loValidatetable.TableName = "sqlinert";
                loDataset.Tables.Add(loValidatetable);

                // The connection stays open on this path.
                return loDataset;
            }
            catch (Exception ex)
            {
                int lnErrorline = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace.ToString(), @"(line\s+)(\d+)(.*)"))
                {
                    // The match must not start at the very beginning of the trace. Groups[2] holds
                    // the digits.
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace.ToString(), @"(line\s+)(\d+)(.*)").Index > 0)
                    {
                        lnErrorline = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace.ToString(), @"(line\s+)(\d+)(.*)").Groups[2].Value);
                    }
                }

                // The message reads Error:- followed by the exception text, a newline, then
                // Method:-bentobenexchangepledgeformula : 42.
                loLdcommon.gcErrormessage = "Error:- " + ex.Message + Environment.NewLine + "Method:-" + MethodBase.GetCurrentMethod().Name + " : " + lnErrorline.ToString();

                // The log call receives the method name, the stack trace, the message, the firm,
                // the user and the SQL text built so far.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                // Every failure that reaches here closes the connection, so the caller must reopen
                // it before another call.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // A null result tells the caller to read gcErrormessage.
                return null;
            }
        }
    }
}
