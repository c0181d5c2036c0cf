/*
 * Works out how much of each beneficiary's holdings can be allotted against a margin limit. It
 * reads two XML files: the holding rows, and a per-beneficiary, per-scrip request table. It
 * array-inserts the distinct beneficiary codes into an Oracle temp table, calls one of two
 * riskinfo margin routines, then deletes those rows and closes the connection. Each beneficiary's
 * rows are then walked in code order, allotting quantity until the quantity times ENCUMBERVAL
 * reaches the limit. The result is a DataSet of three tables, or null with the reason left in
 * gcErrormessage. The finally block disposes the shared connection and sets it to null on every
 * exit.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Ldcommon;
using riskdetails;


namespace beneficiarytoclient
{
    public partial class bentoclient : BllDisposable
    {
        /// <summary>
        /// Returns the allocation DataSet, or null on any failure; in both cases gcErrormessage
        /// carries the status. Most parameters are only forwarded to the risk routine. The ones
        /// this method reads itself are tcXmlFile, tcReqXmlfile, tnProductgroup, tnIgnoremaxlogic,
        /// tnMembernetMargin, tnIgnoreamount, tnAdditionalfinper, tlRequested and tcFirmnumber. The
        /// caller must pass loLdcommon with gcConn already open, and cannot reuse that connection
        /// afterwards.
        /// </summary>
        public DataSet bentoclimarginformula(string tcBackend, int tnDatasessionid, string tcDbfalias, double tnHaircut, DateTime tdStartdate,
           double tnlosspercentage, double tnProfitpercentage, int tnExcludevb, int tnAngleselection, DateTime tdCashpayindate, DateTime tdFopayindate,
           string tcMainstring, string tcSubstring, bool tlCategoryclient, int tnIgnorespan, int tnClearbalance, double tnOssalesper, int tnClearStocks,
           string tcFirmFilter, string tcExchangeFilter, string tcDatacriteria, string tcFirmnumber, int tnBalancemargin, int tnProductgroup,
           ldclasslibrary loLdcommon, int tnLoginfirm, string tcSeries, int tnClitypeusd, int tnProdtypeusd, int tnBdrcodeusd, int tnClicatusd,
           int tnChargeInterest, int tnCreditInterest, DateTime tdIntstartdate, DateTime tdIntenddate, int tnExcludefo, int tnSetoff, string tcExchangecode,
           double tnChargeabove, int tnIncludemargin, DateTime tdCommoditydate, string tcComFirmnumber, double tnSchemeper, int tnDelayedpaycharges,
           int tnDpcharges, DateTime tdDpstartdate, DateTime tdDpenddate, double tnBentopoolcharge, double tnIntercharge, double tnOffmarket, DateTime tdMarketdate,
           int tnInpercentage, int tnBothside, int tnPerscriponlyonce, string tcDematfilter, int tnIgnoremaxlogic, int tnExcludepoa, string tcXmlFile,
           string tcReqXmlfile, bool tlRequested, int tnSpanchargecode, int tnFuturereceipt, int tnExcludeSuspendedscrip, DateTime tdSpandate,
           int tnIgnorePoabenefitflag, int tnTransfermodeclearance, int tnIgnorecusaaccount, int tnAboveage, int tnIgnorePoavaluation, int tnDeducttodayqty,
           DateTime tdPoadate, int tnIgnoreFundedstocks, int tnExcludeSebimtfledgerbalance, int tnFastmethod, int tnIntradaymargin, int tnMembernetMargin,
           double tnAdditionalfinper, double tnIgnoreamount, int tnInterestNetMethod, int tnInterest5050mtf)


        {
            // Holds the SQL text of the temp-table insert. The catch block passes it to
            // WriteToErrorLog, so a failure logs the statement last stored here.
            string lcSplit = string.Empty;

            System.Data.DataTable loPageinfo = new System.Data.DataTable();
            System.Data.DataTable loMargininfo = new System.Data.DataTable();
            DataSet loData = new DataSet();
            riskdetails.riskinfo loriskdetail = new riskdetails.riskinfo();
            // Created before the try so that the finally block can dispose it whichever way the
            // method exits.
            OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();

            try
            {
                // The caller owns opening the connection. This early return still runs the finally
                // block, which disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection is not open";
                    return null;
                }

                // Rejects a 32-bit process running on a 64-bit OS. A 32-bit process on a 32-bit OS
                // passes this check.
                if (Environment.Is64BitOperatingSystem && !(Environment.Is64BitProcess))
                {
                    loLdcommon.gcErrormessage = "Please run with 64 Bit version from client system!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Only product group 0 is accepted here, and that same value is then forwarded to
                // the risk routine.
                if (tnProductgroup != 0)
                {
                    loLdcommon.gcErrormessage = "Product group value must be zero for beneficiary to client";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Both XML inputs must exist before anything is read; a missing file returns null
                // with the path in the message.
                if (!File.Exists(tcXmlFile))
                {
                    loLdcommon.gcErrormessage = "File : " + tcXmlFile + " is not exists at specified path";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;

                }

                if (!File.Exists(tcReqXmlfile))
                {
                    loLdcommon.gcErrormessage = "File : " + tcReqXmlfile + " is not exists at specified path";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;

                }

                loPageinfo = new DataTable();
                // Holding rows are read here. Later steps use its BENCODE, SCRIP_CD, ALLOTQTY,
                // QTYEDIT, QTYTOBERET, ENCUMBERID, ENCUMBERDESC, ENCUMBERVAL, FINANCIALSECURITY
                // and BAL_QTY columns.
                loPageinfo.ReadXml(tcXmlFile);

                // Collects distinct beneficiary codes in first-seen order; rows with codes A, B, A
                // give the list [A, B].
                System.Collections.Generic.List<string> bencode = new System.Collections.Generic.List<string>();

                DataTable loReqPageInfo = new DataTable();
                // Request table, read here. CHKSTATUS, ALLOTMRGN, CLAUSENO and COMMENTS are read
                // from it, and BENEALLOT is written back to it during allocation.
                loReqPageInfo.ReadXml(tcReqXmlfile);

                try
                {
                    // The composite key on BENCODE plus SCRIP_CD lets Rows.Find locate the request
                    // row for a holding. Setting the key throws if any pair repeats, and the catch
                    // below reports that as duplicate input.
                    loReqPageInfo.PrimaryKey = new DataColumn[] { loReqPageInfo.Columns["BENCODE"], loReqPageInfo.Columns["SCRIP_CD"] };
                }
                catch (Exception bex)
                {
                    String lcLine = String.Empty;
                    if (Regex.IsMatch(bex.StackTrace, "\\d+"))
                    {
                        if (Regex.Match(bex.StackTrace, "\\d+").Index > 0)
                        {
                            String HaveLinenumber = Convert.ToString(bex.StackTrace.Substring(bex.StackTrace.IndexOf("at :", 0) + 6));

                        }
                    }
                    // The message is set before logging, so the error log and the caller see the
                    // same text.
                    loLdcommon.gcErrormessage = "Exception From Duplicate Records. Please Check The Input Dataset.";
                    // The routine name and firm number are passed along with the stack trace so
                    // the log entry can be traced back to this method.
                    loLdcommon.WriteToErrorLog("POHELPER", bex.StackTrace, loLdcommon.gcErrormessage, tcFirmnumber, "bentoclimarginformula", lcLine);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Each row's ALLOTQTY is set to 0 so allocation starts from nothing, whatever the
                // file held. This also means QTYEDIT minus ALLOTQTY equals QTYEDIT when a row is
                // later visited.
                int lnloop = 0;
                for (lnloop = 0; lnloop <= loPageinfo.Rows.Count - 1; lnloop += 1)
                {
                    loPageinfo.Rows[lnloop]["ALLOTQTY"] = 0;
                    // Linear lookup keeps the list free of duplicates. A row with a null BENCODE
                    // contributes an empty string.
                    if (bencode.IndexOf(Convert.ToString(loPageinfo.Rows[lnloop]["BENCODE"])) < 0)
                    {
                        bencode.Add(Convert.ToString(loPageinfo.Rows[lnloop]["BENCODE"]));
                    }
                }

                // An empty holding file, or one with no rows, ends here with null.
                if ((from loitem in bencode select loitem).Count() == 0)
                {
                    loLdcommon.gcErrormessage = "No beneficiary records found for this criteria";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Sorting by BENCODE makes each beneficiary's rows contiguous. The allocation loop
                // loads a new limit and resets the consumed amount only when the code changes, so
                // unsorted rows would let a beneficiary that appears again draw a second full
                // limit.
                loPageinfo.DefaultView.Sort = "BENCODE ASC";
                loPageinfo = loPageinfo.DefaultView.ToTable();

                // Always true at this point, because an empty list has already returned.
                if (bencode.Count != 0)
                {
                    // Each code is bound as a CHAR of length 10 for the array insert.
                    OracleParameter loClicodeparam = new OracleParameter("polist_clicode", OracleDbType.Char, 10, ParameterDirection.Input);
                    lcSplit = @"Insert Into mgrtrans.pon_pedgeto_bentomrgn_code_tmp (bentomrgn_code) values (:polist_clicode)";
                    loCmd.CommandText = lcSplit;
                    loCmd.CommandType = CommandType.Text;
                    loCmd.BindByName = true;
                    // Array binding with a count equal to the number of codes makes the single
                    // ExecuteNonQuery below insert one temp row per code. The value array's length
                    // must match this count.
                    loCmd.ArrayBindCount = (from loitem in bencode select loitem).Count();
                    loClicodeparam.Value = bencode.ToArray();
                    loCmd.Parameters.Clear();
                    loCmd.Parameters.Add(loClicodeparam);

                    loCmd.ExecuteNonQuery();
                    loClicodeparam.Dispose();
                    loClicodeparam = null;
                }

                // A value of 1 calls MarginFundingriskfactor with the caller's backend, session
                // and alias. Any other value calls RelMarginFundingriskfactor with fixed
                // "risk.dll", 0 and "riskmaster". The choice also decides which margin column is
                // read later: BENMARGIN or CURMARGIN for 1, REMMARGIN otherwise.
                if (tnIgnoremaxlogic == 1)
                {
                    loMargininfo = loriskdetail.MarginFundingriskfactor(tcBackend, tnDatasessionid, tcDbfalias, tnHaircut, tdStartdate,
                         tnlosspercentage, tnProfitpercentage, tnExcludevb, tnAngleselection, tdCashpayindate, tdFopayindate, tcMainstring,
                         tcSubstring, tlCategoryclient, tnIgnorespan, tnClearbalance, tnOssalesper, tnClearStocks, tcFirmFilter, tcExchangeFilter, tcDatacriteria, tcFirmnumber,
                         tnBalancemargin, tnProductgroup, loLdcommon, tnLoginfirm, 0, tnFuturereceipt, tnExcludeSuspendedscrip, tdSpandate,
                         tnIgnorePoabenefitflag, tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate, tnExcludefo, tnSetoff, tcExchangecode,
                         tnChargeabove, tnIncludemargin, tnTransfermodeclearance, true, 0, 0, false, "", tnIgnorecusaaccount, tnAboveage,
                         tnIgnorePoavaluation, tnDeducttodayqty, tdPoadate, 0, tnExcludeSebimtfledgerbalance, tnFastmethod, tnIgnoreFundedstocks, tnIntradaymargin, 1, 1, 1, 1,
                         tnInterestNetMethod, false, tnInterest5050mtf);
                }
                else
                {
                    loMargininfo = loriskdetail.RelMarginFundingriskfactor("risk.dll", 0, "riskmaster", tnHaircut, tdStartdate,
                        tnlosspercentage, tnProfitpercentage, tnExcludevb, 1, tdCashpayindate, tdFopayindate, "", tcMainstring, false, tnIgnorespan, tnClearbalance, tnOssalesper, tnClearStocks,
                        tcFirmFilter, "", "", loLdcommon.gcFirmnumber, tnBalancemargin, tnProductgroup, tnClitypeusd, tnProdtypeusd, tnBdrcodeusd, tnClicatusd,
                        tnChargeInterest, tnCreditInterest, tdIntstartdate, tdIntenddate, tnExcludefo, tnSetoff, tcExchangecode, tnChargeabove, tnIncludemargin, tdCommoditydate,
                        tcComFirmnumber, tnSchemeper, loLdcommon, tnDelayedpaycharges, tnDpcharges, tdDpstartdate, tdDpenddate, tnBentopoolcharge, tnIntercharge, tnOffmarket, tdMarketdate,
                        tnInpercentage, tnBothside, tnPerscriponlyonce, tcDematfilter, tnExcludepoa, 0, tnLoginfirm, true, tnSpanchargecode, tnFuturereceipt, tdSpandate, "", tnIgnorecusaaccount,
                        tnIgnorePoabenefitflag, tnAboveage, tnDeducttodayqty, tdPoadate, tnIgnoreFundedstocks, tnExcludeSebimtfledgerbalance, tnFastmethod, tnIntradaymargin);
                }
                // Removes the temp rows inserted above, after the risk call. Parameters are
                // cleared and ArrayBindCount is reset to 0 so the delete runs once, with no
                // leftover array binding.
                loCmd.CommandText = "delete mgrtrans.pon_pedgeto_bentomrgn_code_tmp";
                loCmd.Parameters.Clear();
                loCmd.ArrayBindCount = 0;
                loCmd.CommandType = CommandType.Text;
                loCmd.ExecuteNonQuery();


                // The connection is closed before allocation; everything after this point works on
                // in-memory tables only.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The risk routine signals success through gcErrormessage starting with "OK".
                // Otherwise null is returned and its message is kept for the caller.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    return null;
                }


                // Keys the margin table by BENCODE so each beneficiary's limit can be found with
                // Rows.Find. A repeated code throws and lands in the catch.
                loMargininfo.PrimaryKey = new DataColumn[] { loMargininfo.Columns["BENCODE"] };

                // lcBencode tracks the beneficiary being processed. lnCurmargin is its value
                // limit, and lnTotalMargin is the value already allotted against that limit.
                string lcBencode = string.Empty;
                double lnCurmargin = 0, lnTotalMargin = 0;

                DataRow loPrediction = null;
                for (int item = 0; item <= loPageinfo.Rows.Count - 1; item++)
                {
                    // Rows with an empty ENCUMBERID or ENCUMBERDESC are skipped entirely and keep
                    // ALLOTQTY 0. They also never trigger loading a new beneficiary's limit.
                    if (!string.IsNullOrEmpty(Convert.ToString(loPageinfo.Rows[item]["ENCUMBERID"])) && !string.IsNullOrEmpty(Convert.ToString(loPageinfo.Rows[item]["ENCUMBERDESC"])))
                    {
                        // On the first qualifying row of a new beneficiary, its limit is loaded
                        // and the consumed amount is reset.
                        if (lcBencode != Convert.ToString(loPageinfo.Rows[item]["BENCODE"]))
                        {
                            lcBencode = Convert.ToString(loPageinfo.Rows[item]["BENCODE"]);
                            loPrediction = loMargininfo.Rows.Find(new object[] { lcBencode });
                            if (loPrediction != null)
                            {
                                if (tnIgnoremaxlogic == 1)
                                {
                                    // Net-member mode derives the limit from BENMARGIN and the
                                    // beneficiary's FINANCIALSECURITY instead of using a
                                    // precomputed margin column.
                                    if (tnMembernetMargin == 1)
                                    {
                                        lnCurmargin = Convert.ToDouble(loPrediction["BENMARGIN"]);
                                        // A margin below tnIgnoreamount is adjusted by
                                        // tnAdditionalfinper percent, rounded to 2 decimals. For
                                        // example, BENMARGIN -1000 with percent 10 becomes -1000 +
                                        // (-100) = -1100.
                                        if (lnCurmargin < tnIgnoreamount)
                                        {
                                            lnCurmargin += Math.Round((lnCurmargin * tnAdditionalfinper) / 100, 2);
                                        }
                                        // A negative margin is offset by FINANCIALSECURITY from
                                        // this first qualifying row and floored at 0. For example,
                                        // security 5000 and margin -1100 give a limit of 3900,
                                        // while security 800 gives -300, which becomes 0 and
                                        // allows no allotment.
                                        if (lnCurmargin < 0)
                                        {
                                            lnCurmargin = Convert.ToDouble(loPageinfo.Rows[item]["FINANCIALSECURITY"]) + lnCurmargin;
                                            lnCurmargin = lnCurmargin < 0 ? 0 : lnCurmargin;
                                        }
                                        else
                                        {
                                            // A margin of zero or more sets the limit to
                                            // 9999999999999, so rows are allotted their full free
                                            // quantity unless their combined value passes that
                                            // figure.
                                            lnCurmargin = 9999999999999;
                                        }
                                    }


                                    else
                                    {
                                        lnCurmargin = Convert.ToDouble(loPrediction["CURMARGIN"]);
                                    }
                                }
                                else
                                {
                                    lnCurmargin = Convert.ToDouble(loPrediction["REMMARGIN"]);
                                }
                            }
                            else
                            {
                                // A beneficiary missing from the margin table gets limit 0, so
                                // none of its rows receive any allotment.
                                lnCurmargin = 0;
                            }
                            lnTotalMargin = 0;
                        }

                        // Non-requested mode: the free quantity is QTYEDIT minus ALLOTQTY, and a
                        // row is considered only while the limit is positive. RESTRICTED rows are
                        // never allotted.
                        if (tlRequested == false)
                        {
                            if (lnCurmargin > 0)
                            {
                                if (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) > 0)
                                {
                                    if (Convert.ToString(loPageinfo.Rows[item]["ENCUMBERID"]) != "RESTRICTED")
                                    {
                                        // ENCUMBERVAL is the per-unit value used to convert
                                        // quantity into margin consumed.
                                        double lnMargin = Convert.ToDouble(loPageinfo.Rows[item]["ENCUMBERVAL"]);

                                        // Once the consumed amount reaches the limit, the
                                        // remaining rows of this beneficiary are left at 0.
                                        if (lnTotalMargin < lnCurmargin)
                                        {
                                            // This is the value of the whole free quantity,
                                            // compared after rounding both sides to 2 decimals.
                                            // For example, limit 1000, consumed 400, free 5 and
                                            // unit value 100 give 400 + 500 = 900, which is within
                                            // 1000, so the full 5 can be allotted.
                                            double lnCurrent = (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"])) * lnMargin;
                                            if (Math.Round((lnTotalMargin + lnCurrent), 2) <= Math.Round(lnCurmargin, 2))
                                            {
                                                double lnScripMargin = 0;
                                                // The request row for this beneficiary and scrip may
                                                // override the quantity. Its ALLOTMRGN is used only
                                                // when CHKSTATUS is not "NOK" and the value is
                                                // positive, and in that case the row's ENCUMBERID
                                                // and ENCUMBERDESC are replaced by CLAUSENO and
                                                // COMMENTS.
                                                DataRow loScrip = loReqPageInfo.Rows.Find(new object[] { loPageinfo.Rows[item]["BENCODE"], loPageinfo.Rows[item]["SCRIP_CD"] });
                                                if (loScrip != null)
                                                {
                                                    if (Convert.ToString(loScrip["CHKSTATUS"]) != "NOK")
                                                    {
                                                        if (Convert.ToDouble(loScrip["ALLOTMRGN"]) > 0)
                                                        {
                                                            lnScripMargin = Convert.ToDouble(loScrip["ALLOTMRGN"]);
                                                            loPageinfo.Rows[item]["ENCUMBERID"] = loScrip["CLAUSENO"];
                                                            loPageinfo.Rows[item]["ENCUMBERDESC"] = loScrip["COMMENTS"];
                                                        }
                                                    }
                                                }

                                                // The override quantity is used only when the free
                                                // quantity can cover it; otherwise the full free
                                                // quantity is allotted. The replaced ENCUMBERID and
                                                // ENCUMBERDESC stay in either case.
                                                if (lnScripMargin > 0 && (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"])) >= lnScripMargin)
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] = lnScripMargin;
                                                }
                                                else
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] =
                                                        (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]));
                                                }

                                                if (loScrip != null)
                                                {
                                                    // Copies the allotted quantity back to the request
                                                    // row, so dt_Results shows what was given per scrip.
                                                    loScrip["BENEALLOT"] = loPageinfo.Rows[item]["ALLOTQTY"];
                                                }
                                                // Consumed value grows by the allotted quantity
                                                // times the unit value. With an override of 2 units
                                                // at 100, that is 200, not the value of the whole
                                                // free quantity.
                                                lnTotalMargin = lnTotalMargin + (Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) * lnMargin);

                                            }
                                            else
                                            {

                                                // The row does not fully fit, so only the remaining
                                                // value is used. The consumed amount is set to the
                                                // limit, so later rows of this beneficiary get
                                                // nothing. For example, limit 1000, consumed 400,
                                                // free 10 and unit value 100 give a remainder of
                                                // 600, so 6 units.
                                                double lnremmargin = lnCurmargin - lnTotalMargin;
                                                lnTotalMargin = lnCurmargin;
                                                // Flooring keeps whole units. A remainder of 100
                                                // against a unit value of 300 yields 0 units.
                                                double lnNewQty = Math.Floor(lnremmargin / lnMargin);

                                                double lnScripMargin = 0;
                                                DataRow loScrip = loReqPageInfo.Rows.Find(new object[] { loPageinfo.Rows[item]["BENCODE"], loPageinfo.Rows[item]["SCRIP_CD"] });
                                                if (loScrip != null)
                                                {
                                                    if (Convert.ToString(loScrip["CHKSTATUS"]) != "NOK")
                                                    {
                                                        if (Convert.ToDouble(loScrip["ALLOTMRGN"]) > 0)
                                                        {
                                                            lnScripMargin = Convert.ToDouble(loScrip["ALLOTMRGN"]);
                                                            loPageinfo.Rows[item]["ENCUMBERID"] = loScrip["CLAUSENO"];
                                                            loPageinfo.Rows[item]["ENCUMBERDESC"] = loScrip["COMMENTS"];
                                                        }
                                                    }
                                                }

                                                // Same override rule as the full-fit branch: the
                                                // request's ALLOTMRGN is compared with the free
                                                // quantity, and otherwise the floored remainder
                                                // quantity is used.
                                                if (lnScripMargin > 0 && (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"])) >= lnScripMargin)
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] = lnScripMargin;
                                                }
                                                else
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] = lnNewQty;
                                                }

                                                if (loScrip != null)
                                                {
                                                    loScrip["BENEALLOT"] = loPageinfo.Rows[item]["ALLOTQTY"];
                                                }

                                            }
                                        }
                                    }
                                }
                            }

                        }

                        else if (tlRequested == true)
                        {
                            // Requested mode subtracts QTYTOBERET from the free quantity as well.
                            // For example, QTYEDIT 10 with QTYTOBERET 4 leaves 6 to allot. A limit
                            // of 0 or less still blocks allotment through the consumed-below-limit
                            // check.
                            if (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) - Convert.ToDouble(loPageinfo.Rows[item]["QTYTOBERET"]) > 0)
                            {
                                if (Convert.ToString(loPageinfo.Rows[item]["ENCUMBERID"]) != "RESTRICTED")
                                {
                                    double lnMargin = Convert.ToDouble(loPageinfo.Rows[item]["ENCUMBERVAL"]);

                                    // As in the other mode, rows are considered only while the
                                    // consumed value is below this beneficiary's limit.
                                    if (lnTotalMargin < lnCurmargin)
                                    {
                                        // Value of the quantity left after returns, tested against
                                        // the limit with 2-decimal rounding.
                                        double lnCurrent = (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) - Convert.ToDouble(loPageinfo.Rows[item]["QTYTOBERET"])) * lnMargin;
                                        if (Math.Round((lnTotalMargin + lnCurrent), 2) <= Math.Round(lnCurmargin, 2))
                                        {
                                            double lnScripMargin = 0;
                                            DataRow loScrip = loReqPageInfo.Rows.Find(new object[] { loPageinfo.Rows[item]["BENCODE"], loPageinfo.Rows[item]["SCRIP_CD"] });
                                            if (loScrip != null)
                                            {
                                                if (Convert.ToString(loScrip["CHKSTATUS"]) != "NOK")
                                                {
                                                    if (Convert.ToDouble(loScrip["ALLOTMRGN"]) > 0)
                                                    {
                                                        lnScripMargin = Convert.ToDouble(loScrip["ALLOTMRGN"]);
                                                        loPageinfo.Rows[item]["ENCUMBERID"] = loScrip["CLAUSENO"];
                                                        loPageinfo.Rows[item]["ENCUMBERDESC"] = loScrip["COMMENTS"];
                                                    }
                                                }
                                            }

                                            // The override must fit within the quantity left after
                                            // returns; otherwise that whole remaining quantity is
                                            // allotted.
                                            if (lnScripMargin > 0 && (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) - Convert.ToDouble(loPageinfo.Rows[item]["QTYTOBERET"])) >= lnScripMargin)
                                            {
                                                loPageinfo.Rows[item]["ALLOTQTY"] = lnScripMargin;
                                            }
                                            else
                                            {
                                                loPageinfo.Rows[item]["ALLOTQTY"] = (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"])
                                                    - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) - Convert.ToDouble(loPageinfo.Rows[item]["QTYTOBERET"]));
                                            }

                                            if (loScrip != null)
                                            {
                                                loScrip["BENEALLOT"] = loPageinfo.Rows[item]["ALLOTQTY"];
                                            }
                                            // Only what was actually allotted counts against the
                                            // limit for this beneficiary's next rows.
                                            lnTotalMargin = lnTotalMargin + (Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) * lnMargin);

                                        }
                                        else
                                        {

                                            // Partial fit: the floored remainder quantity is used
                                            // and the limit is treated as fully used.
                                            double lnremmargin = lnCurmargin - lnTotalMargin;
                                            lnTotalMargin = lnCurmargin;
                                            double lnNewQty = Math.Floor(lnremmargin / lnMargin);

                                            double lnScripMargin = 0;
                                            DataRow loScrip = loReqPageInfo.Rows.Find(new object[] { loPageinfo.Rows[item]["BENCODE"], loPageinfo.Rows[item]["SCRIP_CD"] });
                                            if (loScrip != null)
                                            {
                                                if (Convert.ToString(loScrip["CHKSTATUS"]) != "NOK")
                                                {
                                                    if (Convert.ToDouble(loScrip["ALLOTMRGN"]) > 0)
                                                    {
                                                        lnScripMargin = Convert.ToDouble(loScrip["ALLOTMRGN"]);
                                                        loPageinfo.Rows[item]["ENCUMBERID"] = loScrip["CLAUSENO"];
                                                        loPageinfo.Rows[item]["ENCUMBERDESC"] = loScrip["COMMENTS"];
                                                    }
                                                }
                                            }

                                            // The override is compared with the quantity after
                                            // returns, not with the remaining margin value.
                                            if (lnScripMargin > 0 && (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) - Convert.ToDouble(loPageinfo.Rows[item]["QTYTOBERET"])) >= lnScripMargin)
                                            {
                                                loPageinfo.Rows[item]["ALLOTQTY"] = lnScripMargin;
                                            }
                                            else
                                            {
                                                loPageinfo.Rows[item]["ALLOTQTY"] = lnNewQty;
                                            }

                                            if (loScrip != null)
                                            {
                                                loScrip["BENEALLOT"] = loPageinfo.Rows[item]["ALLOTQTY"];
                                            }

                                        }
                                    }
                                }
                            }

                            else if (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) > 0)
                            {
                                // This branch runs when returns cover all the free quantity but
                                // QTYEDIT still exceeds ALLOTQTY. Here QTYTOBERET is ignored and
                                // QTYEDIT minus ALLOTQTY is allotted. For example, QTYEDIT 5 and
                                // QTYTOBERET 5 fail the first test (0) but are allotted against 5
                                // units here.
                                if (Convert.ToDouble(loPageinfo.Rows[item]["QTYTOBERET"]) > 0)
                                {
                                    if (Convert.ToString(loPageinfo.Rows[item]["ENCUMBERID"]) != "RESTRICTED")
                                    {
                                        double lnMargin = Convert.ToDouble(loPageinfo.Rows[item]["ENCUMBERVAL"]);

                                        if (lnTotalMargin < lnCurmargin)
                                        {
                                            // The value is measured without subtracting
                                            // QTYTOBERET, matching the quantity this branch
                                            // allots.
                                            double lnCurrent = (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"])) * lnMargin;
                                            if (Math.Round((lnTotalMargin + lnCurrent), 2) <= Math.Round(lnCurmargin, 2))
                                            {
                                                double lnScripMargin = 0;
                                                DataRow loScrip = loReqPageInfo.Rows.Find(new object[] { loPageinfo.Rows[item]["BENCODE"], loPageinfo.Rows[item]["SCRIP_CD"] });
                                                if (loScrip != null)
                                                {
                                                    if (Convert.ToString(loScrip["CHKSTATUS"]) != "NOK")
                                                    {
                                                        if (Convert.ToDouble(loScrip["ALLOTMRGN"]) > 0)
                                                        {
                                                            lnScripMargin = Convert.ToDouble(loScrip["ALLOTMRGN"]);
                                                            loPageinfo.Rows[item]["ENCUMBERID"] = loScrip["CLAUSENO"];
                                                            loPageinfo.Rows[item]["ENCUMBERDESC"] = loScrip["COMMENTS"];
                                                        }
                                                    }
                                                }

                                                // The override applies when the quantity before
                                                // returns can cover it.
                                                if (lnScripMargin > 0 && (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"])) >= lnScripMargin)
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] = lnScripMargin;
                                                }
                                                else
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] =
                                                        (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]));
                                                }

                                                if (loScrip != null)
                                                {
                                                    loScrip["BENEALLOT"] = loPageinfo.Rows[item]["ALLOTQTY"];
                                                }

                                                // Adds this row's allotted value so the
                                                // beneficiary's later rows see less room.
                                                lnTotalMargin = lnTotalMargin + (Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"]) * lnMargin);

                                            }
                                            else
                                            {

                                                // The remainder is converted to whole units, and the
                                                // beneficiary's limit is marked as used up.
                                                double lnremmargin = lnCurmargin - lnTotalMargin;
                                                lnTotalMargin = lnCurmargin;
                                                double lnNewQty = Math.Floor(lnremmargin / lnMargin);

                                                double lnScripMargin = 0;
                                                DataRow loScrip = loReqPageInfo.Rows.Find(new object[] { loPageinfo.Rows[item]["BENCODE"], loPageinfo.Rows[item]["SCRIP_CD"] });
                                                if (loScrip != null)
                                                {
                                                    if (Convert.ToString(loScrip["CHKSTATUS"]) != "NOK")
                                                    {
                                                        if (Convert.ToDouble(loScrip["ALLOTMRGN"]) > 0)
                                                        {
                                                            lnScripMargin = Convert.ToDouble(loScrip["ALLOTMRGN"]);
                                                            loPageinfo.Rows[item]["ENCUMBERID"] = loScrip["CLAUSENO"];
                                                            loPageinfo.Rows[item]["ENCUMBERDESC"] = loScrip["COMMENTS"];
                                                        }
                                                    }
                                                }

                                                // The override takes precedence over the floored
                                                // remainder when the quantity can cover it.
                                                if (lnScripMargin > 0 && (Convert.ToDouble(loPageinfo.Rows[item]["QTYEDIT"]) - Convert.ToDouble(loPageinfo.Rows[item]["ALLOTQTY"])) >= lnScripMargin)
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] = lnScripMargin;
                                                }
                                                else
                                                {
                                                    loPageinfo.Rows[item]["ALLOTQTY"] = lnNewQty;
                                                }

                                                if (loScrip != null)
                                                {
                                                    loScrip["BENEALLOT"] = loPageinfo.Rows[item]["ALLOTQTY"];
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // Output order groups scrips within each beneficiary, with larger BAL_QTY first.
                // Sorting throws if BAL_QTY is not a column of the holding file.
                loPageinfo.DefaultView.Sort = "BENCODE ASC,SCRIP_CD ASC,BAL_QTY DESC";
                loPageinfo = loPageinfo.DefaultView.ToTable();

                loPageinfo.TableName = "dt_Allocate";
                // Copies are added under fixed table names, which the caller uses to pick out the
                // allocation and request results.
                loData.Tables.Add(loPageinfo.Copy());

                loReqPageInfo.TableName = "dt_Results";
                loData.Tables.Add(loReqPageInfo.Copy());

                loMargininfo.TableName = "dt_HaircutMargin";
                // The margin table is added as returned, giving the caller each beneficiary's
                // margin figures.
                loData.Tables.Add(loMargininfo);

                lcSplit = null;

                // The command is disposed and set to null here, so the finally block's
                // null-conditional dispose does nothing on this path.
                loCmd?.Parameters.Clear();

                loCmd?.Dispose();
                loCmd = null;

                // Success is reported as "OK" followed by the margin row count; 12 beneficiaries
                // give "OK12".
                loLdcommon.gcErrormessage = "OK" + loMargininfo.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return loData;

            }
            catch (Exception ex)
            {
                // Line text is taken from the stack trace only when it contains a digit past the
                // start and the "at :" marker. The text starts six characters after that marker;
                // otherwise it stays empty.
                String lcLine = String.Empty;
                if (Regex.IsMatch(ex.StackTrace, "\\d+"))
                {
                    if (Regex.Match(ex.StackTrace, "\\d+").Index > 0 && ex.StackTrace.IndexOf("at :", 0) >= 0)
                    {
                        lcLine = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("at :", 0) + 6));
                    }
                }

                // The message combines the exception text, the method name obtained by reflection,
                // and any extracted line text.
                loLdcommon.gcErrormessage = "Exception From : " + ex.Message + System.Environment.NewLine + "POHELPER::"
                    + MethodBase.GetCurrentMethod().Name + " -- Line No -- " + lcLine;

                // lcSplit is passed as the last argument, so the log records the insert SQL text.
                loLdcommon.WriteToErrorLog("POHELPER", ex.StackTrace, loLdcommon.gcErrormessage, tcFirmnumber, "bentoclimarginformula", lcSplit);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;

            }
            finally
            {
                // Runs after every return, including the early validation exits.
                loCmd?.Dispose();
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Every exit leaves loLdcommon with gcConn and moDataadapter set to null, so the
                // caller must assign a new connection before calling this method or the risk
                // routines again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }


        }



    }

}
