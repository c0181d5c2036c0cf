/*
 * Builds and runs one Oracle query that returns a client's transactions for a single transaction
 * date, wrapped in a DataSet. It first checks that the caller's connection is open and that a
 * 32-bit process is not running on a 64-bit OS. It then turns the login state held on loLdcommon
 * into SQL filter text for branches and sub-branches. Next it confirms the firm has feed-type rows
 * and the client is not blocked, and only then runs the main query. Failures return null with the
 * reason in loLdcommon.gcErrormessage. Every path ends by closing, disposing and nulling
 * loLdcommon.gcConn and the shared data adapter.
 */
using System;
using System.Reflection;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;
using BLL;


namespace beneficiarytoclient
{
    public partial class bentoclient: BLL.BllDisposable
    {

        /// <summary>
        /// Returns a DataSet holding one table named tmp_plgdata_tocv6_update, or null on any
        /// failure. When tnEntirerefno is 0, only rows with tcReferencenumber are taken; any other
        /// value takes every reference number for the client and date.
        /// </summary>
        public System.Data.DataSet Stockrelease(System.DateTime tdTransactiondate, string tcClientcode, Ldcommon.ldclasslibrary loLdcommon,   int tnDatasessionid, int tnEntirerefno, string tcReferencenumber)
        {

            // Declared outside the try so the catch can pass the last SQL text to the error log;
            // it stays null if the failure comes before the first query is built.
            string lcSqlStatement = null;
            

            try
            { //-------------<<< Verify Connection Open >>->-------------
                // The caller must open the connection first; even on this early return the finally
                // block still disposes and nulls gcConn.
                if(loLdcommon.gcConn.State!=System.Data.ConnectionState.Open)
                {
                    //--Display Error Message
                    loLdcommon.gcErrormessage = "Topmost Connection Close, Terminating Operation.";
                    return null;
                }


                // A 32-bit process on a 64-bit OS is rejected before any query runs, and the
                // connection is closed first.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Calling the 32 Bit DLL from 64 Bit Application. Not Allowed";


                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                //-------------<<< Define Variables >>->-------------
                string lcSubbranchfilter="";
                string lcBranchfilter="";
                short cp_nFeedtype;

                DataSet loDSPledgeToClient;
                // Only returned on success, holding just the client transaction table.
                loDSPledgeToClient = new DataSet();

                DataTable ltblFeedtypemaster;
                DataTable ltblBlockedclient=null; 
                DataTable ltblClienttransactionNew;
                
                //Branch
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    // Branch filters are built only for ids that start with "A" and are not
                    // "A9999". Any other id leaves both filters empty, so the queries are limited
                    // by firm, client and date alone. An empty gcBranchid makes Substring throw,
                    // which leads to the catch and a null result.
                    if (loLdcommon.gcBranchid != "A9999")
                    {
                        // for the branch whose id starts with A

                        if (loLdcommon.gnSubho == 1)
                        {   // for the ho users

                            int i = 1;


                            // A list of at most 75 branch codes, or an individual login, gets an
                            // explicit OR list of branch codes; a longer list falls back to the
                            // broader filter built in the else branch.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {     // if the no. of sub branch more than 75 entries to query it is not allowed by operations

                                lcBranchfilter = "  and  ((";
                                i = 0;
                                // Codes are joined with "or", and the loop stops at the first
                                // blank code after the current one. For example,
                                // ["B1","B2","","B3"] gives "and (( btz.tcbranchcode ='B1' or
                                // btz.tcbranchcode ='B2' ))"; B3 is never reached.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranchfilter = lcBranchfilter + " btz.tcbranchcode ='" + Sqlvalue(loLdcommon.gaSubbranchho[i]) + "'";
                                    if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchfilter = lcBranchfilter + " or ";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                lcBranchfilter = lcBranchfilter + " ))";

                                // Each code in gaSubbranchcode is matched against one column,
                                // chosen by flag precedence: family, sub-family, dealer, current
                                // dealer, cross dealer, team leader, then introducer. Because this
                                // block needs one of these flags set, the final sub-branch column
                                // is used only when gnRelationshipfilter is 1 and no earlier flag
                                // is set.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    i = 0;
                                    lcSubbranchfilter = lcSubbranchfilter + "  and  ((";
                                    // Uses the same join-with-or and stop-at-first-blank rule as
                                    // the branch loop above.
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + " ctz.tcFamilycode ='" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + "ctz.tcSubfamilycode='" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }

                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + "  btz.tcDealercode  = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + "  btz.tcCurdealercode  = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1) 
                                        {
                                            // For a cross dealer, the same code may match either
                                            // the dealer column or the current dealer column.
                                            lcSubbranchfilter = lcSubbranchfilter + "  btz.tcDealercode  = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' or btz.tcCurdealercode = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }

                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + "  ctz.tcTeamleadercode= '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubbranchfilter = lcSubbranchfilter + " ctz.tcIntroducercode = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }

                                        else
                                        {  // sub branch code filter
                                            lcSubbranchfilter = lcSubbranchfilter + "  btz.tcSubbranchcode='" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";

                                        }

                                        if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {

                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcSubbranchfilter = lcSubbranchfilter + " or ";

                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    lcSubbranchfilter = lcSubbranchfilter + " ))";

                                }


                            }
                            else
                            {   // super HO's, HO's 

                                // Used when there are more than 75 codes: matches rows of branch
                                // A9999, or rows whose firm matches and whose back-office code
                                // equals the user id.
                                lcBranchfilter = " and  ((btz.tcbranchcode='A9999')";
                                lcBranchfilter = lcBranchfilter + " or (btz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "' and btz.tcBackofficecode='" + Sqlvalue(loLdcommon.gcUserid) + "'";
                                lcBranchfilter = lcBranchfilter + "))";
                            }

                        }
                        else
                        {   //--if individual Login is tcBranchcode
                            // For logins other than sub-HO, the filter is the user's own branch
                            // code alone.
                            lcBranchfilter = " and btz.tcbranchcode='" + Sqlvalue(loLdcommon.gcBranchcode) + "'";

                        }
                    }
                }             
                //--------------------------------------
                ltblFeedtypemaster = new DataTable();
                // Reads feed-type master rows for the firm; an empty result stops the operation
                // before the client checks run.
                lcSqlStatement = string.Empty;
                lcSqlStatement += " Select ";
                lcSqlStatement += " jft.tnFeedsrno, ";
                lcSqlStatement += " tnLogicused ";
                lcSqlStatement += " From ";
                lcSqlStatement += " irdt_feedtypemaster jft ";
                lcSqlStatement += " Where jft.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "' ";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ltblFeedtypemaster);
                if (ltblFeedtypemaster.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "FeedType master table not available for Firm number:'" + loLdcommon.gcFirmnumber + "',terminating operation";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    if (ltblFeedtypemaster != null)
                    {
                        ltblFeedtypemaster.Dispose();
                        ltblFeedtypemaster = null;
                    }
                    return null;
                }
                // Takes the first column of the first returned row. The query has no ORDER BY, so
                // which row comes first is whatever order the database returns.
                cp_nFeedtype = Convert.ToInt16(ltblFeedtypemaster.Rows[0].ItemArray[0]);
                ltblBlockedclient = new DataTable();
                // Checks whether the client is blocked in this firm. In Oracle, rownum = 1 limits
                // the result to one row, since only whether a row exists matters.
                lcSqlStatement = "Select itz.tcClientcode From irm_clientmaster itz ";
                lcSqlStatement += " Where itz.tnIsblocked = 1 ";
                lcSqlStatement += " and itz.tcFirmnumber = '" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and itz.tcClientcode = '" + Sqlvalue(tcClientcode) + "'";
                lcSqlStatement += " and rownum = 1 ";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ltblBlockedclient);

                // Any returned row means the client is blocked, so no transactions are fetched.
                if (ltblBlockedclient.Rows.Count != 0)
                {
                    loLdcommon.gcErrormessage = "Client : '" + tcClientcode + "' not eligible for stock release, terminating operation";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    if (ltblBlockedclient != null)
                    {
                        ltblBlockedclient.Dispose();
                        ltblBlockedclient = null;
                    }
                    if (ltblFeedtypemaster != null)
                    {
                        ltblFeedtypemaster.Dispose();
                        ltblFeedtypemaster = null;
                    }
                    return null;
                }
                //-------------<<< Retrieve Client Transactions >>->-------------
                ltblClienttransactionNew = new DataTable();

                // The inner ctz subquery picks the client's module 13 rows for the date, with the
                // branch filter, the sub-branch filter and the optional reference filter. Each row
                // is joined to the client master btz. It also joins to D, which holds same-date
                // module 13 rows matched on client and ISIN, so each matching D row gives a
                // separate output row. C gives the latest calculation date and entry date across
                // all of the client's transactions. Further joins add the latest branch master row
                // and the feed-type, transaction and client-type lookups.
                lcSqlStatement = "Select ";
                lcSqlStatement += " btz.tcBranchcode,btz.tcClientcode, ";
                lcSqlStatement += " ctz.tcisinnumber,ctz.tcDpid,ctz.tcQuantity, ";
                lcSqlStatement += " D.tcisinnumber,D.tcissuenumber,D.tcAnnouncement, D.tdBenefdate, D.nConstantfactor, ";
                lcSqlStatement += " bmt.tcBranchname, C.tldateofcalc, D.nBalanceQty, D.nBenefDays, D.nFeedTypeId ";
                lcSqlStatement += " , C.tdentrydate , jet.tcDescription AS tcdescription , efj.tcDescription as tctransactiondesc";
                lcSqlStatement += " From ( Select ctz.* From irt_clienttransactions ctz ";
                lcSqlStatement += " left outer join irm_clientmaster btz on ctz.tcFirmnumber =btz.tcFirmnumber and ctz.tcclientcode = btz.tcclientcode ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                // The branch filter is rewritten from the btz alias to the ctz alias, so it is
                // tested against irt_clienttransactions columns. The sub-branch filter is appended
                // as built.
                lcSqlStatement += " " + lcBranchfilter.Replace("btz." , "ctz.");
                if ( tnEntirerefno == 0)
                {
                    // Single quotes are doubled here just as Sqlvalue does; this is the only
                    // filter that depends on tnEntirerefno.
                    lcSqlStatement += " and ctz.tcreferenceno  = '" + tcReferencenumber.Replace("'", "''") + "' " ;
                }
                lcSqlStatement += lcSubbranchfilter;
                lcSqlStatement += " and btz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                // The date is sent as text in dd/MMM/yyyy form. No culture is passed, so the month
                // abbreviation follows the current culture, and the query relies on the database
                // reading that text as a date.
                lcSqlStatement += " and ctz.tdTransactiondate='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "' ";
                lcSqlStatement += " and ctz.tnModuleid=" + 13 + " ";
                lcSqlStatement += " and ctz.tcclientcode='" + Sqlvalue(tcClientcode) + "' ) ctz ";
                lcSqlStatement += " left outer join irm_clientmaster btz on btz.tcFirmnumber=ctz.tcFirmnumber and btz.tcclientcode=ctz.tcclientcode ";
                lcSqlStatement += " left outer join ( Select ctz.tcclientcode, ctz.tcisinnumber, ctz.tcissuenumber, ctz.tcAnnouncement, ctz.tdBenefdate, ctz.nConstantfactor, ";
                lcSqlStatement += " ctz.nBalanceQty, ctz.nBenefDays, ctz.nFeedTypeId From irt_clienttransactions ctz ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and ctz.tnModuleid=" + 13 + " ";
                lcSqlStatement += " and exists ( Select 1 From irm_clientmaster btz ";
                lcSqlStatement += " Where btz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                // The EXISTS test is linked to the D rows only through the filter text; its own
                // direct conditions are the firm and the requested client code.
                lcSqlStatement += " and btz.tcclientcode='" + Sqlvalue(tcClientcode) + "'" + lcBranchfilter.Replace("btz." , "ctz.") + lcSubbranchfilter;
                lcSqlStatement += " ) and ctz.tdTransactiondate='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "' ";
                lcSqlStatement += " ) D on D.tcclientcode = ctz.tcclientcode and D.tcisinnumber = ctz.tcisinnumber ";
                // C groups all of the client's transactions without a module or date filter, so
                // its maximum dates may come from other days.
                lcSqlStatement += " left outer join ( Select ctz.tcclientcode, max(ctz.tldateofcalc) tldateofcalc, max(ctz.tdentrydate) tdentrydate ";
                lcSqlStatement += " From irt_clienttransactions ctz ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and ctz.tcclientcode='" + Sqlvalue(tcClientcode) + "'";
                lcSqlStatement += " group by ctz.tcclientcode ) C on C.tcclientcode = ctz.tcclientcode ";
                lcSqlStatement += " left outer Join irm_branchmaster bmt on bmt.tcfirmnumber=btz.tcfirmnumber And bmt.tcBranchcode=btz.tcBranchcode ";
                // When a branch has several start dates, only the master row with the latest
                // tdstartdate is joined.
                lcSqlStatement += " And bmt.tdstartdate = (select max(x.tdstartdate) as tdstartdate from irm_branchmaster x where x.tcfirmnumber=btz.tcfirmnumber And x.tcBranchcode=btz.tcBranchcode) ";
                lcSqlStatement += " left outer join irdt_feedtypemaster jet on jet.tcfirmnumber=ctz.tcfirmnumber and jet.tcFeedsrno=ctz.tcFeedsrno ";
                lcSqlStatement += " left outer join irdt_transactionmaster efj on efj.tcfirmnumber=ctz.tcfirmnumber and efj.tctransactioncode=ctz.tctransactioncode ";
                lcSqlStatement += " left outer join irm_clienttypemaster cvt on cvt.tcfirmnumber = ctz.tcfirmnumber and cvt.tcclienttypecode = btz.tcclienttypecode ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " order by btz.tcBranchcode, btz.tcClientcode ";


                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ltblClienttransactionNew);
                // Callers can look up the result table by this name in the returned DataSet.
                ltblClienttransactionNew.TableName = "tmp_plgdata_tocv6_update";
                // On success gcErrormessage holds a row-count message, not an error. Callers
                // should judge success by the return value not being null.
                loLdcommon.gcErrormessage = "No. of Rows in the Temp_Plg_Pledged_Shares Table are : " + ltblClienttransactionNew.Rows.Count.ToString();
                // The table is already filled, so the connection is no longer needed before
                // returning.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlStatement = null;
                // The transaction table now belongs to the returned DataSet, so unlike the two
                // lookup tables it is not disposed here.
                loDSPledgeToClient.Tables.Add(ltblClienttransactionNew);

                if (ltblBlockedclient != null)
                {
                    ltblBlockedclient.Dispose();
                    ltblBlockedclient = null;
                }
                if (ltblFeedtypemaster != null)
                {
                    ltblFeedtypemaster.Dispose();
                    ltblFeedtypemaster = null;
                }
                return loDSPledgeToClient;                

            }// end of try
            catch (Exception ex)
            {//--catch(Exception ex)
                // Holds whatever text follows the line marker in the stack trace, added to the
                // error message.
                string lcLineno = string.Empty;

                //--Update the Error Log
                if (Regex.IsMatch(ex.StackTrace, @"\d+$"))
                {
                    // Only when the trace ends in digits that are not at its very start, the text
                    // six characters past the first "Line" is taken. For example, "Line: 240"
                    // yields "240".
                    if (Regex.Match(ex.StackTrace, @"\d+$").Index > 0)
                        lcLineno = ex.StackTrace.Substring(ex.StackTrace.IndexOf("Line", 0) + 6);
                }

               //--Display Error Message
                loLdcommon.gcErrormessage = "Unable to Excecute " + ex.Message + System.Environment.NewLine + "The error is occurred in the method :" + MethodBase.GetCurrentMethod().Name + "Line No. " + lcLineno;
                

                //--Updating Error Log
                loLdcommon.WriteToErrorLog("pledgetoclient-Stockrelease", ex.StackTrace, loLdcommon.gcErrormessage, "", "pledgetoclient", lcSqlStatement);

                // Closes the connection here so it is not left open on the failure path before the
                // finally disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
				return null;
            }//--catch(Exception ex)
            finally
            {
                // Runs after every return, including the early ones. After this call loLdcommon
                // has no connection or adapter, so it needs a new connection before any further
                // use.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its SQL literal: a'b becomes a''b. A
        /// null input returns null, which string concatenation turns into empty text, giving ''.
        /// </summary>
        private static string Sqlvalue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

    }

}
