/*
 * Reads pay rows from an XML file, looks up the pledging client in Oracle, and writes that
 * client's unpledgable units onto the matching pay rows. The shared ldclasslibrary object supplies
 * the open connection, the branch and filter settings, the date format and the error slot, so the
 * caller must open gcConn before calling. The branch id and its sub-branch arrays become IN-list
 * fragments, and one of them is appended to a query restricted by firm, DP id and client code. The
 * query fills a client table keyed by client code and bencode, and each qualifying pay row looks
 * up its units there. Both tables are returned in a DataSet, or null with gcErrormessage set.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using riskdetails;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace beneficiarytoclient
{
    public partial class bentoclient : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a DataSet holding a "pay" table and a "client" table, or null on any failure
        /// with loLdcommon.gcErrormessage set. Callers must test for null. Every null return after
        /// the connection check also closes gcConn, while a successful call leaves it open.
        /// tnIncludebenmargin is matched against nvl(nmargincltamt,0), and tcIncludesebimtf set to
        /// 'Y' turns off the vsebimtf filter.
        /// </summary>
        public DataSet bentobenexchangeunpledgeformula(DateTime tdTransactiondate,
                                                    DateTime tdTranplus2date,
                                                    DateTime tdMarketdate,
                                                    string tcPledgeecode,
                                                    string tcFromdpid,
                                                    string tcFromdpcode,
                                                    double tnPledgeamount,
                                                    Ldcommon.ldclasslibrary loLdcommon,
                                                    string tcXmlFile,
                                                    int tnIncludebenmargin,
                                                    string tcIncludesebimtf,
                                                    DateTime tdPledgedate)

        {
            // Receives the query result; its table and column names come from the SQL select list.
            DataTable dtClient = new DataTable();
            // Holds the XML pay rows. The variable is replaced twice by sorted copies produced
            // from DefaultView.ToTable.
            DataTable dtPay = null;
            DataSet dsResult = new DataSet();
            string lcSqlstatement = string.Empty;

            string lcBenfulllist = string.Empty, lcBenlist = string.Empty, lcDealerlist = string.Empty, lcIntrolist = string.Empty;
            string lcFamilylist = string.Empty, lcSubfamilylist = string.Empty, lcTemllist = string.Empty, lcCurdealerlist = string.Empty;

            try
            {
                // Returns without closing anything, because the connection is not open at this
                // point.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
                }

                // A missing file also closes the shared connection, so the caller has to reopen it
                // before retrying.
                if (!File.Exists(tcXmlFile))
                {
                    loLdcommon.gcErrormessage = "File " + tcXmlFile + " does not exist.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                dtPay = new DataTable();
                XmlReaderSettings loXmlSettings = new XmlReaderSettings();
                // DTDs are prohibited and no resolver is set, so external entities are never
                // fetched; a file that contains a DTD throws an XmlException, which the catch
                // block turns into a null result.
                loXmlSettings.DtdProcessing = DtdProcessing.Prohibit;
                loXmlSettings.XmlResolver = null;
                using (XmlReader loXmlReader = XmlReader.Create(tcXmlFile, loXmlSettings))
                {
                    // The table takes its columns from the XML. The next loop therefore needs an
                    // nunpledopt column in the file; without one, the indexer throws and the catch
                    // returns null.
                    dtPay.ReadXml(loXmlReader);
                }
                // Every row starts at 0, so pay rows that find no client match later report zero
                // unpledgable units.
                for (int lnRow = 0; lnRow <= dtPay.Rows.Count - 1; lnRow++)
                {
                    dtPay.Rows[lnRow]["nunpledopt"] = 0;
                }
                // ToTable builds a new table in view order, so dtPay is rebuilt sorted by
                // vclientcode.
                dtPay.DefaultView.Sort = "vclientcode";
                dtPay = dtPay.DefaultView.ToTable();

                // Branch filtering applies only to branch ids beginning with "C". Any other id, or
                // exactly "CCMP", leaves every list empty, and the query then runs without a
                // branch restriction.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "C")
                {
                    // Sub-HO users (gnSubho == 1) get IN lists built from gaSubbranchho. Other "C"
                    // branches fall to the single-value lists below.
                    if ((loLdcommon.gcBranchid != "CCMP") && (loLdcommon.gnSubho == 1))
                    {
                        int i = 1;
                        lcSubfamilylist = "and vsubbrokername in (";
                        lcFamilylist = "and vbroname in (";
                        lcBenlist = "and vbrancode in (";
                        lcDealerlist = "and vfamilyname in (";
                        lcIntrolist = "and vsubfamilyname in (";
                        lcTemllist = "and vtreassist in (";
                        lcCurdealerlist = "and vcurdealer in (";
                        // Each entry is appended as " 'X',". A blank next entry ends the list
                        // early with "'')", where the empty literal absorbs the trailing comma.
                        // For {"A","B",""} the result is "and vbrancode in ( 'A', 'B','')".
                        for (i = 0; i <= (loLdcommon.gaSubbranchho.Length - 1); i++)
                        {
                            lcSubfamilylist = lcSubfamilylist + " '" + loLdcommon.gaSubbranchho[i] + "',";
                            lcFamilylist = lcFamilylist + " '" + loLdcommon.gaSubbranchho[i] + "',";
                            lcBenlist = lcBenlist + " '" + loLdcommon.gaSubbranchho[i] + "',";
                            lcDealerlist = lcDealerlist + " '" + loLdcommon.gaSubbranchho[i] + "',";
                            lcIntrolist = lcIntrolist + " '" + loLdcommon.gaSubbranchho[i] + "',";
                            lcTemllist = lcTemllist + " '" + loLdcommon.gaSubbranchho[i] + "',";
                            lcCurdealerlist = lcCurdealerlist + " '" + loLdcommon.gaSubbranchho[i] + "',";
                            // This guard keeps the look-ahead at i + 1 within the array bounds.
                            if ((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                            {
                                if (loLdcommon.gaSubbranchho[(i + 1)].Trim() != string.Empty)
                                {
                                    lcSubfamilylist = lcSubfamilylist + "";
                                    lcFamilylist = lcFamilylist + "";
                                    lcBenlist = lcBenlist + "";
                                    lcDealerlist = lcDealerlist + "";
                                    lcIntrolist = lcIntrolist + "";
                                    lcTemllist = lcTemllist + "";
                                    lcCurdealerlist = lcCurdealerlist + "";
                                }
                                else
                                {
                                    // This is the early close, used when the next slot is blank;
                                    // break leaves i at the last real entry, so the check after
                                    // the loop adds nothing.
                                    lcSubfamilylist = lcSubfamilylist + "'')";
                                    lcFamilylist = lcFamilylist + "'')";
                                    lcBenlist = lcBenlist + "'')";
                                    lcDealerlist = lcDealerlist + "'')";
                                    lcIntrolist = lcIntrolist + "'')";
                                    lcTemllist = lcTemllist + "'')";
                                    lcCurdealerlist = lcCurdealerlist + "'')";
                                    break;
                                }
                            }
                        }
                        // When the loop runs to the end with no blank entry, i equals Length. Only
                        // lcBenlist is then closed: for {"A","B"} it becomes "and vbrancode in (
                        // 'A', 'B','')", and an empty array gives "in ('')".
                        if (i > (loLdcommon.gaSubbranchho.Length - 1))
                        {
                            lcBenlist = lcBenlist + "'')";
                        }
                        // this condition is added branchcode filter 
                        if ((loLdcommon.gnFamilyfilter == 1) | (loLdcommon.gnSubFamilyfilter == 1) | (loLdcommon.gnDealerfilter == 1) | (loLdcommon.gnTeamleaderfilter == 1) | (loLdcommon.gnIntroducerfilter == 1) | (loLdcommon.gnRelationshipfilter == 1) | (loLdcommon.gnCurDealerfilter == 1))
                        {
                            // lcBenfulllist is built only when at least one of the seven filter
                            // flags is 1. It lists gaSubbranchcode against vbranchcode, and every
                            // branch of the chain below appends the same entry.
                            i = 0;
                            lcBenfulllist = lcBenfulllist + " and vbranchcode in (";
                            for (i = 0; i <= (loLdcommon.gaSubbranchcode.Length - 1); i++)
                            {
                                if (loLdcommon.gnFamilyfilter == 1)
                                {
                                    lcBenfulllist = lcBenfulllist + " '" + loLdcommon.gaSubbranchcode[i] + "',";
                                }
                                else if (loLdcommon.gnSubFamilyfilter == 1)
                                {
                                    lcBenfulllist = lcBenfulllist + " '" + loLdcommon.gaSubbranchcode[i] + "',";
                                }
                                else if (loLdcommon.gnDealerfilter == 1)
                                {
                                    lcBenfulllist = lcBenfulllist + " '" + loLdcommon.gaSubbranchcode[i] + "',";
                                }
                                else if (loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcBenfulllist = lcBenfulllist + " '" + loLdcommon.gaSubbranchcode[i] + "',";
                                }
                                else if (loLdcommon.gnTeamleaderfilter == 1)
                                {
                                    lcBenfulllist = lcBenfulllist + " '" + loLdcommon.gaSubbranchcode[i] + "',";
                                }
                                else if (loLdcommon.gnIntroducerfilter == 1)
                                {
                                    lcBenfulllist = lcBenfulllist + " '" + loLdcommon.gaSubbranchcode[i] + "',";
                                }
                                else
                                {
                                    lcBenfulllist = lcBenfulllist + " '" + loLdcommon.gaSubbranchcode[i] + "',";
                                }
                                // Same look-ahead rule as above: a blank next code ends the list
                                // with "''", while a full pass gets "''" after the loop, and the
                                // closing parenthesis is always added last.
                                if ((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                {
                                    if (loLdcommon.gaSubbranchcode[(i + 1)].Trim() != string.Empty)
                                    {
                                        lcBenfulllist = lcBenfulllist + "";
                                    }
                                    else
                                    {
                                        lcBenfulllist = lcBenfulllist + "''";
                                        break;
                                    }
                                }
                            }
                            if (i > (loLdcommon.gaSubbranchcode.Length - 1))
                            {
                                lcBenfulllist = lcBenfulllist + "''";
                            }
                            lcBenfulllist = lcBenfulllist + ")";
                        }
                    }
                    else if (loLdcommon.gcBranchid != "CCMP")
                    {
                        // A non-sub-HO branch restricts the query to its own gcBranchcode. The
                        // code is concatenated into the SQL as text, unlike the bound parameters
                        // further down.
                        lcSubfamilylist = "and vsubbrokername in ('" + loLdcommon.gcBranchcode + "')";
                        lcFamilylist = "and vbroname in ('" + loLdcommon.gcBranchcode + "')";
                        lcBenlist = "and vbrancode in ('" + loLdcommon.gcBranchcode + "')";
                        lcDealerlist = "and vfamilyname in ('" + loLdcommon.gcBranchcode + "')";
                        lcIntrolist = "and vsubfamilyname in ('" + loLdcommon.gcBranchcode + "')";
                        lcTemllist = "and vtreassist in ('" + loLdcommon.gcBranchcode + "')";
                        lcCurdealerlist = "and vcurdealer in ('" + loLdcommon.gcBranchcode + "')";
                    }
                }

                lcSqlstatement = "";
                // The trim calls and aliases here fix the column names that the primary key and
                // the Find lookup below depend on, namely vcltidcode, venbencode and
                // unpledgableunits.
                lcSqlstatement += "select rowtype,holdingid,segment,trim(trim(venbencode)) venbencode,trim(trim(vdpid)) vdpid,trim(trim(vcltidcode)) vcltidcode, ";

                //adding client attributes
                lcSqlstatement += "vcltnameminor,vcltmdname,vcltmdpan,esigncardno, ";
                // REPLACE strips commas out of the address columns in the result.
                lcSqlstatement += "REPLACE(vala1,',','') vala1,REPLACE(vala2,',','') vala2,REPLACE(vala3,',','') vala3,vemail,vpan,trim(UID_NO) uidno,trim(RNRFI_NO) rnrfino,vnominee_name,trim(NOMINEE_PAN) nomineepan,trim(DEPOSITORY) depository,vbirth_proof,vrelation_type,renewingparticipant, ";

                lcSqlstatement += "unitdesc,parunitdesc,isin,unplguniquecode,is_serialnum,trunc(balanceunits) balanceunits,trunc(free_unpledgableunits) free_unpledgableunits, ";
                lcSqlstatement += "isin,vdptype,nvl(trunc(unpledgableunits),0) unpledgableunits,trunc(pledgdunits) pledgdunits,trunc(ubalanceunits) ubalanceunits,trunc(lockedunits) lockedunits,unbalanceunits,uunpblkunits,unpledgableunits, ";
                lcSqlstatement += "unplguniquecode,parishid,is_serialnum,uc_formula_type,isin,uc_unpledge_formula,trunc(pe_unpledgableunits) as pe_unpledgableunits ";
                lcSqlstatement += "from  ";
                // Only the scrips rows with this fixed isin and rowtype 'F' drive the query. The
                // lateral subquery runs once per such row and uses scripscursor.id to match
                // cds_clientpledge.dpid.
                lcSqlstatement += "(select * from scrips where isin = '11111' and rowtype='F')  scripscursor,  ";
                lcSqlstatement += "lateral (select trim(vdpid) as vdpid,trim(vcltidcode) as vcltidcode,trim(vbrancode) as vbrancode,trim(vbenfirmnumber) as vbenfirmnumber, ";
                lcSqlstatement += "vcltnumber,vbencode,vtrantype,nidrow,nmargincltamt,tempdptype,dpmaindptype,vcdslexempted,vdptype,ngroupcode,vngroupflag,vsurplusflagexcludestype,vcdslvoiregingrp,ngrprato, ";
                lcSqlstatement += "cdp_family.vsubbrokername as vsubbrokername,cdp_family.vbroname as vbroname,cdp_family.vfamilyname as vfamilyname,cdp_family.vsubfamilyname as vsubfamilyname,cdp_family.tmobtelno,cdp_family.semailid,cdp_family.prcardno,cdp_family.npanno,cdp_family.vflag,twhopened,tclosed,vcltnameminor,vcltmdname,vcltmdpan,esigncardno,vala1,vala2,vala3,vemail,vpan,UID_NO,RNRFI_NO,vnominee_name,NOMINEE_PAN,DEPOSITORY,vbirth_proof,vrelation_type,renewingparticipant";
                lcSqlstatement += " from cdsl_benfile_family cdp_family  ";
                // This excludes client ids listed under the named dummy-account parameter,
                // CDSL-exempt rows, bencodes 'O' and 'T', and any transaction type other than 'C'.
                lcSqlstatement += " where cdp_family.vcltidcode not in(select vbenbenorpl as vcovalue from cds_scheduleparameter where vconame = 'Dummy down load account the demat name does not start with-') ";
                lcSqlstatement += "and cdp_family.vcdslexempted <> 'Y' and vbencode not in ('O', 'T') and  upper(trim(vtrantype))='C'";

                // The integer is concatenated straight into the text, so only clients whose margin
                // amount (null counted as 0) equals tnIncludebenmargin are returned.
                lcSqlstatement = lcSqlstatement + "  and nvl(nmargincltamt,0) = " + tnIncludebenmargin + " ";
                lcSqlstatement = lcSqlstatement + " and cdp_family.vbenfirmnumber = :firmnumber";
                // Both fragments are empty unless the branch logic above built them; at most
                // lcBenlist and lcBenfulllist reach the SQL.
                lcSqlstatement = lcSqlstatement + " " + lcBenlist + lcBenfulllist;

                // The date is inlined as a string literal and compared with a truncated date, so
                // gcDateFormat must produce text that the database session can convert to a date.
                lcSqlstatement = lcSqlstatement + " and trunc(cdp_family.twhopened) <= ('" + tdTransactiondate.ToString(loLdcommon.gcDateFormat) + "') ";

                lcSqlstatement = lcSqlstatement + " and trim(trim(vdpid)) = :fromdpid";
                lcSqlstatement = lcSqlstatement + " and trim(trim(vcltidcode)) = :fromdpcode";
                lcSqlstatement = lcSqlstatement + " and vcltidcode in (select vclientcode from cds_clientpledge where dpid = scripscursor.id and vunpledgescripcd = 'N' and vcollstatus = 'Y' and vbenfirmnumber = cdp_family.vbenfirmnumber)";
                // A client qualifies only if it has at least one contact or identity field: an
                // e-sign card, a non-zero PAN number, a PR card or an email.
                lcSqlstatement = lcSqlstatement + " and (esigncardno is not null or (nvl(npanno,0))<> 0 or (prcardno is not null) or (vemail is not null))";
                // A null vsebimtf counts as 'N'. The value 'Y' for the parameter keeps every row,
                // and any other value keeps only rows whose flag equals it.
                lcSqlstatement = lcSqlstatement + " and (nvl(vsebimtf,'N') = :includesebimtf";
                lcSqlstatement = lcSqlstatement + " or :includesebimtf = 'Y')";

                // The grouping list repeats the inner select columns so that the HAVING clause can
                // filter on vcltidcode after grouping.
                lcSqlstatement = lcSqlstatement + " group by vdpid,vcltidcode,vbrancode,vbenfirmnumber,vcltnumber,vbencode,vtrantype,nidrow,nmargincltamt,tempdptype,dpmaindptype,vcdslexempted,vdptype,ngroupcode,vngroupflag,vsurplusflagexcludestype,vcdslvoiregingrp,ngrprato,vsubbrokername,vbroname,vfamilyname,vsubfamilyname,vcltnameminor,vcltmdname ,";

                //adding the attributes while considering client
                lcSqlstatement += "vcltmdpan,esigncardno,vala1,vala2,vala3,vemail,vpan,UID_NO,RNRFI_NO,vnominee_name,NOMINEE_PAN,DEPOSITORY,vbirth_proof,vrelation_type,renewingparticipant,tmobtelno,semailid,prcardno,npanno,cdp_family.vflag,twhopened,tclosed ";
                // The HAVING clause requires a pledge for the same firm, DP id and client code
                // that was made on or before tdPledgedate.
                lcSqlstatement = lcSqlstatement + " having vcltidcode in (select vclientcode from cds_clientpledge where vbenfirmnumber = :firmnumber";
                lcSqlstatement = lcSqlstatement + " and trim(dpid) = :fromdpid";
                lcSqlstatement = lcSqlstatement + " and trim(vclientcode) = :fromdpcode";
                lcSqlstatement = lcSqlstatement + " and trunc(dpledgedate) <= ('" + tdPledgedate.ToString(loLdcommon.gcDateFormat) + "'))) familycursor ";
                lcSqlstatement += " order by vbenfirmnumber,vdpid, vcltidcode , nidrow ";

                OracleDataAdapter loAdapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                // BindByName lets :firmnumber, :fromdpid, :fromdpcode and :includesebimtf each
                // appear twice in the text and still bind once by name.
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("fromdpid", (object)tcFromdpid ?? DBNull.Value));
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("fromdpcode", (object)tcFromdpcode ?? DBNull.Value));
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("includesebimtf", (object)tcIncludesebimtf ?? DBNull.Value));
                // The adapter is kept on the shared object, where it remains after the call
                // returns.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(dtClient);
                // Setting the key enforces uniqueness. Two rows with the same vcltidcode and
                // venbencode, or a null in either column, make this throw, and the method then
                // returns null.
                dtClient.PrimaryKey = new DataColumn[] { dtClient.Columns["vcltidcode"], dtClient.Columns["venbencode"] };
                DataRow dtrowfind = null;
                for (int lnRow = 0; lnRow <= dtPay.Rows.Count - 1; lnRow++)
                {
                    // Convert.ToString turns DBNull into an empty string, so a null scrip code or
                    // possession value skips the row and its nunpledopt stays 0.
                    if (!string.IsNullOrEmpty(Convert.ToString(dtPay.Rows[lnRow]["vunpledgescripcd"])))
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(dtPay.Rows[lnRow]["vbenpossess"])))
                        {
                            // The key order must match the primary key: the pay row's vclientcode
                            // goes against vcltidcode, and vbenbenorpl against venbencode. A row
                            // with values ("C1","B") finds client row (vcltidcode "C1", venbencode
                            // "B").
                            dtrowfind = dtClient.Rows.Find(new object[] { dtPay.Rows[lnRow]["vclientcode"], dtPay.Rows[lnRow]["vbenbenorpl"] });
                            if (dtrowfind != null)
                            {
                                // The untruncated unpledgableunits value is copied here, because
                                // the select list also returns that column without trunc.
                                dtPay.Rows[lnRow]["nunpledopt"] = dtrowfind["unpledgableunits"];
                            }
                        }
                    }
                }
                // The final pay order is scrip list code, then nidrow, then unpledge bencode,
                // again rebuilt as a new table.
                dtPay.DefaultView.Sort = "vcolistcode,nidrow,vunpledgebencode";
                dtPay = dtPay.DefaultView.ToTable();
                dtPay.TableName = "pay";
                // The pay table goes in as a copy, while the client table is added as-is.
                dsResult.Tables.Add(dtPay.Copy());
                dtClient.TableName = "client";
                dsResult.Tables.Add(dtClient);
                return dsResult;
            }
            catch (Exception ex)
            {
                // lnLine stays 0 when the stack trace carries no ":line" markers.
                int lnLine = 0;
                if (Regex.IsMatch(ex.StackTrace, ":line"))
                {
                    if (Regex.Match(ex.StackTrace, ":line").Index > 0)
                    {
                        // The text after the last ":line " marker is parsed as the line number,
                        // and that marker belongs to the final frame in the trace.
                        lnLine = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line ") + 6));
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method : " + MethodBase.GetCurrentMethod().Name + " Line : " + lnLine.ToString();
                // The SQL text built so far is logged with the error, so a failure during the
                // query can be matched to the exact statement.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstatement);
                // The shared connection is closed on any exception, so the caller's next use of
                // gcConn needs a reopen.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
        }
    }
}
