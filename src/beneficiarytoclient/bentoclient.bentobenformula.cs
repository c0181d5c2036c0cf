/*
 * Builds a dataset of beneficiary holdings that can be pledged. The holdings are read from an XML
 * file, and each one is capped by the pledgeable quantity held in the Oracle table
 * kyctmp.tmp_short_open_debit_1. The caller's ldclasslibrary object supplies the open connection,
 * firm number, branch identity and sub-branch lists, and it receives the error text and the data
 * adapter. Branch data narrows the Oracle query through named bind parameters. Oracle rows are
 * matched to holdings on beneficiary account and DP id, and both tables go back in one DataSet.
 * Any failure returns null with gcErrormessage set, and the missing-file and exception paths close
 * the shared connection.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Reflection;
using System.Globalization;

namespace beneficiarytoclient
{
    public partial class bentoclient : BLL.BllDisposable
    {
       

        /// <summary>
        /// Returns a DataSet with two tables: "benpledge" holds the XML holdings, capped and
        /// sorted, and "benpledgehold" holds the matching Oracle rows. It returns null on failure,
        /// so callers must test for null and read loLdcommon.gcErrormessage for the reason.
        /// </summary>
        public DataSet bentobenformula(System.DateTime tdTransactiondate, System.DateTime tdTranplus2date, int tnIncludemargin, int tnClearbalance, System.DateTime tdSpandate, int tnIncludecashvar, System.DateTime tdMarketdate, string tcPledgeecode, string tcFromdpid, string tcFromdpcode, double tnPledgeamount,Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile, System.DateTime tdFinupto,double tnMinimumamount,int tnIncludebenmargin,string tcIncludesebimtf)
        {
            // Filled by the Oracle query and keyed for lookups, then returned as the second table.
            DataTable dtAvailBalance = new DataTable();
            DataSet dsReturn = new DataSet();
            // Declared outside the try so the catch block can log whatever SQL text had been built
            // when the failure happened.
            string sSql = string.Empty;

            try
            {
                // Nothing is opened here; the connection must already be open on loLdcommon,
                // otherwise the method stops before touching the file or the database.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "The Connection is not Open,Hence Unable to Proceed,Pl.Contact DataCenter";
                    return null;
                }

                // Checked up front so a missing holdings file gives a readable message instead of
                // an exception from ReadXml.
                if (File.Exists(tcXmlFile) == false)
                {
                    loLdcommon.gcErrormessage = "Unable to Locate File " + tcXmlFile + ". Unable to Proceed Further,Pl.Contact DataCenter";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        // Closes the shared connection on this path, so a caller that retries must
                        // reopen it first.
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                DataTable dtBenholding = new DataTable();

                // The XML must supply the columns used later: fcpartyname, ispledgeable, fnamount,
                // fcbenacccode, fcbendpid, fnclosing_balance and fnpledged. If one is missing, a
                // later step can throw and land in the catch block.
                dtBenholding.ReadXml(tcXmlFile);

                for (int i = 0; i <= dtBenholding.Rows.Count - 1; i++)
                {
                }


                // ToTable copies the rows in view order, so the holdings table is physically
                // ordered by party name before the pledge caps are applied.
                dtBenholding.DefaultView.Sort = "fcpartyname";

                dtBenholding=dtBenholding.DefaultView.ToTable();

                // Both filters default to the always-true " 1=1 ". Users whose branch id does not
                // start with "H", or is exactly "H00", get no branch restriction and bind no
                // branch parameters.
                string introtxt = " 1=1 ";
                string introtxtnew = " 1=1 ";
                string introtxtdisp = string.Empty;
                string gdealertxt = string.Empty;
                string gteamleadertxt = string.Empty;
                string gfamilytxt = string.Empty;
                string gfamilytxtnew = string.Empty;
                string introfiltertxt = string.Empty;
                List<string> loBranchfilterValues = new List<string>();

                // Branch ids that start with "H", other than "H00", are limited. When gnSubho is 1
                // they are limited to the listed sub-branches, otherwise to the single branch
                // code.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H00")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1; 
                            // Starting from the always-false " 1=0 " lets each sub-branch be
                            // appended as " or column=:param". The filter then matches only the
                            // listed sub-branches, and matches nothing if the list yields none.
                            introtxt = " 1=0 ";
                            introtxtnew = " 1=0 ";
                            introtxtdisp = " 1=0 ";
                            gdealertxt = " 1=0 ";
                            gfamilytxt = " 1=0 ";
                            gfamilytxtnew = " 1=0 ";
                            gteamleadertxt = " 1=0 ";
                            i = 0;
                            for (; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                // Each value gets its own bind name built from the current list
                                // count, so names run :branchfilter0, :branchfilter1 and so on.
                                // These match the parameters added after the SQL is built.
                                string lcBranchParam = ":branchfilter" + loBranchfilterValues.Count.ToString();
                                loBranchfilterValues.Add(loLdcommon.gaSubbranchho[i]);
                                introtxt = introtxt + " or fcintroducer=" + lcBranchParam + " ";
                                introtxtnew = introtxtnew + " or lead_inside_id =" + lcBranchParam + " ";
                                introtxtdisp = introtxtdisp + " or lead_inside_id =" + lcBranchParam + " ";
                                gdealertxt = gdealertxt + " or a.fcdealercode=" + lcBranchParam + " ";
                                gteamleadertxt = gteamleadertxt + " or a.fcgroupteamcode=" + lcBranchParam + " ";
                                gfamilytxt = gfamilytxt + " or a.fcgroupcode=" + lcBranchParam + " ";
                                gfamilytxtnew = gfamilytxtnew + " or e.sb_cod_start_branch=" + lcBranchParam + " ";

                                // A blank entry ends the list: if the next element trims to empty,
                                // the loop stops. Example: gaSubbranchho {"B1","B2",""} binds B1
                                // as branchfilter0 and B2 as branchfilter1, giving introtxt " 1=0
                                // or fcintroducer=:branchfilter0 or fcintroducer=:branchfilter1"
                                // (spacing aside). The blank third entry is never added to the
                                // filter.
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        introtxt = introtxt + " ";
                                        introtxtnew = introtxtnew + " ";
                                        introtxtdisp = introtxtdisp + " or ";
                                        gfamilytxt = gfamilytxt + " or ";
                                        gfamilytxtnew = gfamilytxtnew + " or ";
                                        gdealertxt = gdealertxt + " or ";
                                        gteamleadertxt = gteamleadertxt + " or ";
                                    }
                                    else
                                    {
                                        introtxt = introtxt + " ";
                                        introtxtnew = introtxtnew + " ";
                                        introtxtdisp = introtxtdisp + " ";
                                        gdealertxt = gdealertxt + " ";
                                        gteamleadertxt = gteamleadertxt + " ";
                                        gfamilytxt = gfamilytxt + " ";
                                        gfamilytxtnew = gfamilytxtnew + " ";
                                        break;
                                    }
                                }
                            }
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                introfiltertxt = introfiltertxt + " 1=0 ";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        introfiltertxt = introfiltertxt + " or a.fcgroupcode='" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        introfiltertxt = introfiltertxt + " or a.fcsubcode='" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        introfiltertxt = introfiltertxt + " or a.fcdealercode='" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        introfiltertxt = introfiltertxt + " or a.fccurdealegentcode='" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        introfiltertxt = introfiltertxt + " or a.fcgroupteamcode='" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        introfiltertxt = introfiltertxt + " or a.fcintroducer='" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }
                                    else
                                    {
                                        introfiltertxt = introfiltertxt + " or a.fcrelationshipno='" + loLdcommon.gaSubbranchcode[i] + "' ";
                                    }


                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {

                                            introfiltertxt = introfiltertxt + " or ";
                                        }
                                        else
                                        {
                                            introfiltertxt = introfiltertxt + " ";

                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            // Outside sub-branch mode, a single parameter, :branchfilter0, carries
                            // gcBranchcode into every filter.
                            string lcBranchParam = ":branchfilter" + loBranchfilterValues.Count.ToString();
                            loBranchfilterValues.Add(loLdcommon.gcBranchcode);
                            introtxt = " fcintroducer=" + lcBranchParam + " ";
                            introtxtnew = " lead_inside_id=" + lcBranchParam + " ";
                            introtxtdisp = " lead_inside_id=" + lcBranchParam + " ";
                            gdealertxt = " a.fcdealercode=" + lcBranchParam + " ";
                            gfamilytxt = " a.fcgroupcode=" + lcBranchParam + " ";
                            gfamilytxtnew = " e.sb_cod_start_branch=" + lcBranchParam + " ";
                            gteamleadertxt = " a.fcgroupteamcode=" + lcBranchParam + " ";
                        }
                    }
                }

                // The query is a UNION of SELECT * blocks over the same table, each tied to the
                // firm, the transaction date and the T+2 cutoff. UNION drops rows returned by more
                // than one block, so each row appears once.
                sSql = string.Empty;

                sSql = sSql + " select ";
                sSql = sSql + "*";
                sSql = sSql + "            from ";
                sSql = sSql + " kyctmp.tmp_short_open_debit_1 ";
                sSql = sSql + " where ";
                sSql = sSql + " firmnumber=:firmnumber ";
                // Dates are formatted with the invariant culture so month abbreviations are
                // English whatever the server culture, matching Oracle's 'mon' mask. Dates are
                // embedded as literals, while the codes go through bind parameters.
                sSql = sSql + " and fdtransactiondate=to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy') ";
                sSql = sSql + " and ldt_sebitrandatetime <= ";
                sSql = sSql + " to_date('" + tdTranplus2date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy hh24mi') ";
                // The first block takes only the pledgee's own rows, filtered on lead_inside_id
                // through introtxtnew.
                sSql = sSql + " and fcintroducer=:pledgeecode";
                sSql = sSql + " and (" + introtxtnew + ")";


                sSql = sSql + " union";


                sSql = sSql + " select ";
                sSql = sSql + "*";
                sSql = sSql + "            from ";
                sSql = sSql + " kyctmp.tmp_short_open_debit_1 ";
                sSql = sSql + " where ";
                sSql = sSql + " firmnumber=:firmnumber ";
                sSql = sSql + " and fdtransactiondate=to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy') ";
                sSql = sSql + " and ldt_sebitrandatetime <= ";
                sSql = sSql + " to_date('" + tdTranplus2date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy hh24mi') ";
                // Later blocks widen the match to the source DP account (DP id and client code
                // together) or to the pledgee. They are filtered either on fcintroducer through
                // introtxt or on lead_inside_id through introtxtnew.
                sSql = sSql + " and ((fcdpid=:fromdpid and fcclientcode=:fromdpcode)";
                sSql = sSql + "  or";
                sSql = sSql + "  (fcintroducer=:pledgeecode))";
                sSql = sSql + " and ("+introtxt + ")";
                sSql = sSql + " union ";

                sSql = sSql + " select ";
                sSql = sSql + "*";
                sSql = sSql + "            from ";
                sSql = sSql + " kyctmp.tmp_short_open_debit_1 ";
                sSql = sSql + " where ";
                sSql = sSql + " firmnumber=:firmnumber ";
                sSql = sSql + " and fdtransactiondate=to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy') ";
                sSql = sSql + " and ldt_sebitrandatetime <= ";
                sSql = sSql + " to_date('" + tdTranplus2date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy hh24mi') ";
                sSql = sSql + " and ((fcdpid=:fromdpid and fcclientcode=:fromdpcode)";
                sSql = sSql + "  or";
                sSql = sSql + "  (fcintroducer=:pledgeecode))";
                sSql = sSql + " and (" + introtxt + ")";
                sSql = sSql + " union ";
                sSql = sSql + " select ";
                sSql = sSql + "*";
                sSql = sSql + "            from ";
                sSql = sSql + " kyctmp.tmp_short_open_debit_1 ";
                sSql = sSql + " where ";
                sSql = sSql + " firmnumber=:firmnumber ";
                sSql = sSql + " and fdtransactiondate=to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy') ";
                sSql = sSql + " and ldt_sebitrandatetime <= ";
                sSql = sSql + " to_date('" + tdTranplus2date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy hh24mi') ";
                sSql = sSql + " and ((fcdpid=:fromdpid and fcclientcode=:fromdpcode)";
                sSql = sSql + "  or";
                sSql = sSql + "  (fcintroducer=:pledgeecode))";
                
                sSql = sSql + " and (" + introtxtnew + ")";

                sSql = sSql + " union ";
                
                sSql = sSql + " select ";
                sSql = sSql + "*";
                sSql = sSql + "            from ";
                sSql = sSql + " kyctmp.tmp_short_open_debit_1 ";
                sSql = sSql + " where ";
                sSql = sSql + " firmnumber=:firmnumber ";
                sSql = sSql + " and fdtransactiondate=to_date('" + tdTransactiondate.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy') ";
                sSql = sSql + " and ldt_sebitrandatetime <= ";
                sSql = sSql + " to_date('" + tdTranplus2date.ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture) + "','dd/mon/yyyy hh24mi') ";
                sSql = sSql + " and ((fcdpid=:fromdpid and fcclientcode=:fromdpcode)";
                sSql = sSql + "  or";
                sSql = sSql + "  (fcintroducer=:pledgeecode))";
                sSql = sSql + " and (" + introtxtnew + ")";

                OracleCommand loCommand = new OracleCommand(sSql, loLdcommon.gcConn);
                // Names such as :firmnumber appear in every UNION block. Binding by name lets one
                // parameter per name serve all of them, whereas ODP.NET's default positional
                // binding would need one parameter per placeholder.
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                loCommand.Parameters.Add("pledgeecode", tcPledgeecode);
                loCommand.Parameters.Add("fromdpid", tcFromdpid);
                loCommand.Parameters.Add("fromdpcode", tcFromdpcode);
                // Adds exactly as many branch parameters as were recorded, so the indices here
                // match the :branchfilterN names built into the filters.
                for (int k = 0; k < loBranchfilterValues.Count; k++)
                {
                    loCommand.Parameters.Add("branchfilter" + k.ToString(), loBranchfilterValues[k]);
                }

                // The adapter is stored on loLdcommon, so it stays reachable from the shared
                // object after this call returns.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(dtAvailBalance);
                // The key is the beneficiary account plus DP id. Setting it fails if the query
                // returned two rows with the same pair, which sends control to the catch block.
                dtAvailBalance.PrimaryKey = new DataColumn[] { dtAvailBalance.Columns["fcbenacccode"], dtAvailBalance.Columns["fcdpid"] };

                DataRow r = null;

                // Caps each pledgeable holding at the quantity the Oracle row allows. A row keeps
                // its closing balance if its ispledgeable or fnamount is empty, or if no Oracle
                // row exists for its account and DP id.
                for (int i = 0; i <= dtBenholding.Rows.Count - 1; i++)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(dtBenholding.Rows[i]["ispledgeable"])))
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(dtBenholding.Rows[i]["fnamount"])))
                        {
                            r = dtAvailBalance.Rows.Find(new object[] { dtBenholding.Rows[i]["fcbenacccode"], dtBenholding.Rows[i]["fcbendpid"] });
                            if(r!=null)
                            {
                                // Free quantity is closing balance minus already pledged. Example:
                                // closing 100, pledged 20 and pledgeable 50 gives 80 >= 50, so the
                                // closing balance becomes 50; with pledgeable 90, 80 < 90 and the
                                // balance stays 100. A null or non-numeric value here throws and
                                // is reported through the catch block.
                                if (Convert.ToDouble(dtBenholding.Rows[i]["fnclosing_balance"]) - Convert.ToDouble(dtBenholding.Rows[i]["fnpledged"]) >= Convert.ToDouble(r["fnpledgableqty"]))
                                {
                                    dtBenholding.Rows[i]["fnclosing_balance"] = r["fnpledgableqty"];
                                }                             
                            }
                        }
                    }
                }

                // Sorting on ispledgeable descending puts pledgeable holdings first, and ToTable
                // again materialises that order. Callers look up the renamed tables in the DataSet
                // by these names.
                dtBenholding.DefaultView.Sort = "ispledgeable desc";

                dtBenholding = dtBenholding.DefaultView.ToTable();
                dtBenholding.TableName = "benpledge";
                // The holdings table goes into the DataSet as a copy, while the Oracle table is
                // added as it is.
                dsReturn.Tables.Add(dtBenholding.Copy());
                dtAvailBalance.TableName = "benpledgehold";
                dsReturn.Tables.Add(dtAvailBalance);

                return dsReturn;
            }
            catch (Exception ex)
            {
                int lnErrorline;
                lnErrorline = 0;
                // The line number is taken from the last ":line N" only when the stack trace ends
                // with one. .NET writes that only when debug symbols are available; otherwise the
                // number stays 0.
                if (Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                    {
                        lnErrorline = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf(":line ") + 6));
                    }
                }

                // The "###" separator and the method name, reported here as the class name, form
                // the message callers read from gcErrormessage.
                loLdcommon.gcErrormessage = "Error in beneficiary Balance Function.###" + ex.Message + Environment.NewLine + "Class Name is " + MethodBase.GetCurrentMethod().Name + " and Line No is " + lnErrorline.ToString();

                // The SQL text, which may be only partly built, is logged with the firm and user
                // so the failing statement can be seen.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, sSql);

                // Closes the shared connection before returning null, as on the missing-file path.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;

            }
        }  

    }
}
