/*
 * Reads positive-quantity records from an XML file and inserts them into the SDTLT table as
 * batched Oracle rows under a single transaction, reporting the outcome through
 * loLdcommon.gcErrormessage and the bool result. Each qualifying XML row becomes several entries
 * in parallel lists. The entry count and trty values depend on tlProductwiseentry and on how the
 * row's CtrTrtyGroup and TrtyGroup columns compare. Per-row sub-reference numbers come from Oracle
 * sequences during the scan, before any transaction exists. The lists are then bound as arrays to
 * one or two anonymous PL/SQL INSERT blocks and committed together, and any exception rolls back
 * an open transaction and closes the shared connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;

namespace beneficiarytoclient
{
    public partial class bentoclient : BLL.BllDisposable
    {
        
        /// <summary>
        /// Returns true after commit and false on any failed check or exception; every return path
        /// first sets gcErrormessage. Needs loLdcommon.gcConn to be open already. tcExchangecode,
        /// tcBooktypecode and tnSettlement are copied unchanged into every inserted row. The two
        /// dates are written into the SQL text, not bound as parameters. tlProductwiseentry picks
        /// which list group and which INSERT layout every row uses for the whole call.
        /// </summary>
        public bool BentoBenAddition(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFilename, DateTime tdTransactiondate , DateTime tdExecutiondate,string tcReasonfortransfer,string tcExchangecode, string tcBooktypecode, int tnSettlement, bool tlProductwiseentry) 
        {
            // Filled from the XML file by ReadXml; its columns are addressed by name below (qty,
            // srprfrefno, refno, trty, prd, delno, sbkdate, drcr, ctpccdtflg, TrtyGroup,
            // CtrTrtyGroup), so a missing column raises an exception that the catch block reports.
            DataTable loDatatable = new DataTable();
            // Recreated before each sequence query so that Rows[0] is always the value just
            // fetched, never one from an earlier row.
            DataTable loSequence = new DataTable();
            // Holds the most recent sequence SELECT. The catch block passes it to the error log,
            // so the log records the last sequence query run, or an empty string if the failure
            // came before any.
            string lcSqlStatement = string.Empty;

            // Created before the checks so the finally block can dispose it on every path, early
            // returns included; the same command object is reused for each INSERT batch.
            OracleCommand loOraclecommand = loLdcommon.gcConn.CreateCommand();
            // Stays null until the scan of the XML rows has finished, so an exception raised while
            // reading or scanning rows skips the rollback in the catch block.
            OracleTransaction loTransaction = null;
            
            try
            {
                #region  checking condition
               
                // This check does not close anything because the connection is already not open;
                // the later early returns close it themselves.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Please Connect to Data";

                    return false;
                }

                // Only a 32-bit process on a 64-bit OS is refused; on a 32-bit OS the check is
                // skipped entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please uncheck the 'Prefer 32-bit' option from Project Properties";

                        if (loLdcommon.gcConn.State == ConnectionState.Open) 
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return false;
                    }
                }
               

                // From here on, every early failure closes the shared connection before returning
                // false, so the caller must reopen it before calling again.
                if (File.Exists(tcXmlFilename) == false)
                {
                    loLdcommon.gcErrormessage = "Error : Import File  " + tcXmlFilename.Trim() + " does not exist";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) 
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                // Loads every row of the file into loDatatable; malformed XML throws and ends in
                // the catch block.
                loDatatable.ReadXml(tcXmlFilename);

                // An empty file is reported as an error, unlike a file whose rows all fail the
                // filters below, which still commits an empty transaction and returns true.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Error : Import File has no rows";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) 
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                #endregion

                #region [declare]

                // Parallel lists for the non-productwise path. Each qualifying row adds exactly
                // one item to every list in this group, so index k across all of them describes
                // one source row. The array bind later needs them all to be the same length.
                List<string> lcNonproductwiseTrexh = new List<string>();
                List<string> lcNonproductwiseTrbkty = new List<string>();
                List<int> lnNonproductwiseTrset = new List<int>();
                List<int> lnNonproductwiseTrtrty = new List<int>();
                List<int> lnNonproductwiseTrinpt = new List<int>();
                List<string> lcNonproductwiseTrprd = new List<string>();
                List<string> lcNonproductwiseTrrefno = new List<string>();
                List<string> lcNonproductwiseTrextref = new List<string>();
                List<string> lcNonproductwiseTrdelcust = new List<string>();
                List<string> lcNonproductwiseTrsgn = new List<string>();
                List<string> lcNonproductwiseTrdelcust1 = new List<string>();
                List<string> lcNonproductwiseTrsgn1 = new List<string>();
                List<string> lcNonproductwiseTrdt = new List<string>();
                List<double> lnNonproductwiseTrqty = new List<double>();
                // Both filled from a single query per row, so TRSUBREF and TRGLOB for the same
                // source row come from the same fetch.
                List<long> lnNonproductwiseTrsubref = new List<long>();
                List<long> lnNonproductwiseTrglob = new List<long>();
                List<string> lcNonproductwiseTrft2 = new List<string>();
                List<string> lcNonproductwiseTrft = new List<string>();
                List<int> lnNonproductwiseTrproglvl = new List<int>();
                //trdt
                List<string> lcTrdt = new List<string>();
                // Parallel lists for the productwise path; each call to Add on one list is matched
                // by one Add on every other list in this group, keeping all lengths equal to
                // lcTrdt.Count for the array bind.
                List<string> lcTrexh = new List<string>();
                List<string> lcTrbkty = new List<string>();
                List<int> lcTrset = new List<int>();
                List<int> lcTrtrty = new List<int>();
                List<int> lcTrinpt = new List<int>();
                List<string> lcTrprd = new List<string>();
                List<string> lcTrrefno = new List<string>();
                List<string> lcTrextref = new List<string>();
                List<string> lcTrdelcust = new List<string>();
                List<string> lcTrsgn = new List<string>();
                List<double> lcTrqty = new List<double>();
                // Quantity goes either into lcTrqty or into lcTrfqty for a given entry, with 0 in
                // the other, so each SDTLT row carries the amount in exactly one of TRQTY and
                // TRFQTY.
                List<double> lcTrfqty = new List<double>();
                List<string> lcTrft1 = new List<string>();
                List<long> lcTrsubref = new List<long>();
                List<string> lcTrft = new List<string>();
                // Receives CtrTrtyGroup or TrtyGroup depending on the branch, and is bound to
                // TRPROGLVL.
                List<int> lnTrproglvl = new List<int>();

                #endregion

                #region  trdt

                // Rows are visited in file order, and entries are appended in that order, so the
                // inserted batches follow the XML order.
                for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
                {
                    // Rows with zero or negative qty are skipped silently; a null or non-numeric
                    // qty throws and aborts the whole import before any insert.
                    if (Convert.ToDouble(loDatatable.Rows[i]["qty"]) > 0)
                    {

                    
                        // Convert.ToString turns DBNull into an empty string, so rows with a
                        // missing or empty srprfrefno or refno are skipped rather than failing.
                        if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["srprfrefno"])))
                        {
                            if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["refno"])))
                            {
                                // The flag is fixed for the call, so within one call only one of
                                // the two list groups is ever filled.
                                if (tlProductwiseentry)
                                {
                                    // An empty CtrTrtyGroup leads to the two-entry form at the
                                    // bottom of this branch, which uses TrtyGroup for both
                                    // entries.
                                    if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["CtrTrtyGroup"])))
                                    {
                                        // Both values are converted to Int16, so a non-integer or
                                        // out-of-range group value throws here. Differing groups
                                        // produce four entries, equal groups produce two.
                                        if (Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]) != Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]))
                                        {
                                            #region -----------------------Reverse------------------
                                            // Fresh table per row so the fetched sub-reference is
                                            // not mixed with a previous row's result.
                                            loSequence = new DataTable();

                                            
                                            // One sub-reference per source row; all four entries
                                            // added below share it, which ties them together in
                                            // SDTLT.
                                            lcSqlStatement = "SELECT FOOBP_SEQ.NEXTVAL AS subref FROM DUAL";

                                            // Runs outside any transaction, on the shared
                                            // connection; Oracle sequence values drawn here are
                                            // not given back by a later rollback.
                                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                            loLdcommon.moDataadapter.Fill(loSequence);

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            // The trty value is compared as a string. Exactly
                                            // "19999" gives TRTRTY 17 with TRINPT 0; any other
                                            // value, including empty, gives TRTRTY 7 with TRINPT
                                            // 1.
                                            if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                            {

                                                lcTrtrty.Add(17);
                                                lcTrinpt.Add(0);

                                            }
                                            else
                                            {
                                                lcTrtrty.Add(7);
                                                lcTrinpt.Add(1);
                                            }

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            // In this first entry the quantity goes to TRQTY and
                                            // TRFQTY is 0.
                                            lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrfqty.Add(0);
                                            // Only the first two characters are checked,
                                            // case-sensitively: "CREDIT" gives "CR", while "Cr" or
                                            // "DEBIT" give "DR". A value shorter than two
                                            // characters makes Substring throw, which aborts the
                                            // import.
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            // The first two of the four entries take the
                                            // counterpart group CtrTrtyGroup; the last two take
                                            // the row's own TrtyGroup.
                                            lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]));
                                            // Same sub-reference for all four entries of this row.
                                            lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            // Second entry: TRTRTY -8, and the quantity moves to
                                            // TRFQTY while TRQTY is 0. The order of the two Adds
                                            // differs from the first entry, but each list still
                                            // gets exactly one item.
                                            lcTrtrty.Add(-8);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            // Unlike the first entry, TRSGN here takes delno
                                            // rather than sbkdate.
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));



                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            // Third entry: TRTRTY -7, with quantity back in TRQTY,
                                            // and TRSGN again from delno.
                                            lcTrtrty.Add(-7);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));

                                            lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrfqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            // From this entry on, TRPROGLVL switches to the row's
                                            // own TrtyGroup.
                                            lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));




                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            // Fourth entry: TRTRTY 8 with quantity in TRFQTY.
                                            // TRDELCUST and TRSGN are built from srprfrefno and
                                            // refno instead of sbkdate and delno.
                                            lcTrtrty.Add(8);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                            lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));

                                            #endregion
                                        }
                                        else
                                        {
                                            // Equal groups: only the first and last of the four
                                            // entry shapes above are produced, again sharing one
                                            // sub-reference.
                                            loSequence = new DataTable();               

                                            lcSqlStatement = "SELECT FOOBP_SEQ.NEXTVAL AS subref FROM DUAL";

                                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                            loLdcommon.moDataadapter.Fill(loSequence);

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            // Same mapping as the reverse branch: "19999" gives
                                            // 17/0, anything else 7/1.
                                            if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                            {
                                                lcTrtrty.Add(17);
                                                lcTrinpt.Add(0);
                                            }
                                            else
                                            {
                                                lcTrtrty.Add(7);
                                                lcTrinpt.Add(1);
                                            }

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrfqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                            lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            // Because the groups are equal in this branch,
                                            // CtrTrtyGroup and TrtyGroup give the same TRPROGLVL
                                            // on both entries.
                                            lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            // Closing entry with TRTRTY 8, quantity in TRFQTY, and
                                            // refno/srprfrefno in TRSGN/TRDELCUST.
                                            lcTrtrty.Add(8);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                            lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));
                                        }
                                    }
                                    else
                                    {
                                        // No counterpart group: the same two entry shapes as the
                                        // equal-groups case, with TrtyGroup used for TRPROGLVL on
                                        // both.
                                        loSequence = new DataTable();
  
                                        lcSqlStatement = "SELECT FOOBP_SEQ.NEXTVAL AS subref FROM DUAL";

                                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                        loLdcommon.moDataadapter.Fill(loSequence);

                                        //TRDT
                                        lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                        lcTrexh.Add(tcExchangecode);
                                        lcTrbkty.Add(tcBooktypecode);
                                        lcTrset.Add(tnSettlement);

                                        if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                        {
                                            lcTrtrty.Add(17);
                                            lcTrinpt.Add(0);
                                        }
                                        else
                                        {
                                           
                                            lcTrtrty.Add(7);
                                            lcTrinpt.Add(1);
                                        }

                                        lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                        lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                        lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                        lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                        lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                        lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                        lcTrfqty.Add(0);
                                        lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                        lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                        // TrtyGroup here, because CtrTrtyGroup is empty in this
                                        // branch.
                                        lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                        lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));

                                        //TRDT
                                        lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                        lcTrexh.Add(tcExchangecode);
                                        lcTrbkty.Add(tcBooktypecode);
                                        lcTrset.Add(tnSettlement);

                                        // Second entry of the pair, with TRTRTY 8 and the quantity
                                        // in TRFQTY.
                                        lcTrtrty.Add(8);
                                        lcTrinpt.Add(0);

                                        lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                        lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                        lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                        lcTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                        lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                        lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                        lcTrqty.Add(0);
                                        lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                        lcTrft1.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                        lnTrproglvl.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                        lcTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));

                                    }

                                }
                                else                           
                                {
                                    // Non-productwise rows add one item per list here, and each
                                    // item later feeds two INSERTs. The first INSERT uses the
                                    // sbkdate-based TRDELCUST and TRSGN, the second uses the
                                    // srprfrefno/refno pair.
                                    lcNonproductwiseTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                    lcNonproductwiseTrexh.Add(tcExchangecode);
                                    lcNonproductwiseTrbkty.Add(tcBooktypecode);
                                    lnNonproductwiseTrset.Add(tnSettlement);

                                    // Same "19999" test as the productwise path; these two lists
                                    // feed only the first INSERT, which is the only one with
                                    // TRTRTY and TRINPT columns.
                                    if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                    {
                                        lnNonproductwiseTrtrty.Add(17);
                                        lnNonproductwiseTrinpt.Add(0);
                                    }
                                    else
                                    {
                                        lnNonproductwiseTrtrty.Add(7);
                                        lnNonproductwiseTrinpt.Add(1);
                                    }

                                    lcNonproductwiseTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                    lcNonproductwiseTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                    lcNonproductwiseTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                    lcNonproductwiseTrdelcust.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                    lcNonproductwiseTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                    // These two lists hold the TRDELCUST and TRSGN values for the
                                    // second INSERT.
                                    lcNonproductwiseTrdelcust1.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                    lcNonproductwiseTrsgn1.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                    lnNonproductwiseTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                    lcNonproductwiseTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                    // Same CR/DR result as the line above, kept in a separate list
                                    // so the second INSERT can bind it to TRFT1 under its own
                                    // parameter name.
                                    lcNonproductwiseTrft2.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                    // Uses CtrTrtyGroup when present, else TrtyGroup, converted to
                                    // Int32. Example: CtrTrtyGroup empty and TrtyGroup 3 gives 3;
                                    // CtrTrtyGroup 5 gives 5 whatever TrtyGroup holds.
                                    lnNonproductwiseTrproglvl.Add(Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["CtrTrtyGroup"])) ? loDatatable.Rows[i]["TrtyGroup"] : loDatatable.Rows[i]["CtrTrtyGroup"]));

                                    // Unlike the productwise branch, the sequence query here runs
                                    // after the row's other values have been added, but it still
                                    // adds exactly one item per list.
                                    loSequence = new DataTable();
                                    // One SELECT draws a sub-reference and a separate reference
                                    // number together; the second value is used only as TRGLOB in
                                    // the first INSERT.
                                    lcSqlStatement = "select FOOBP_SEQ.NEXTVAL as  subref, ";
                                    lcSqlStatement += "FOODT_REFNO_SEQ.NEXTVAL AS refno  from dual";

                                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                    loLdcommon.moDataadapter.Fill(loSequence);           
                                   
                                    // Both INSERTs for this row bind the same sub-reference,
                                    // linking the pair in SDTLT.
                                    lnNonproductwiseTrsubref.Add(Convert.ToInt64(loSequence.Rows[0]["subref"]));
                                    lnNonproductwiseTrglob.Add(Convert.ToInt64(loSequence.Rows[0]["refno"]));
                                }
                            }
                        }   
                    }
                }

                #endregion
             
                // Written as a literal into TRORIGCD for every batch below.
                string lcTrorigcd = "SDTL";
                loOraclecommand.CommandType = CommandType.Text;

                // The transaction starts only after all sequence values are fetched, so it covers
                // only the INSERT batches.
                loTransaction = loLdcommon.gcConn.BeginTransaction();
                loOraclecommand.Transaction = loTransaction;

                // Parameters are matched by name, not position, so the order of Parameters.Add
                // calls below does not need to follow the placeholders in the SQL text.
                loOraclecommand.BindByName = true;

                // Parameter objects are created once and re-added to each batch after
                // Parameters.Clear; each one's Value is replaced with that batch's array.
                OracleParameter lcTrdtTrexh = new OracleParameter("lcTrdtTrexh", OracleDbType.Char);
                OracleParameter lcTrdtTrbkty = new OracleParameter("lcTrdtTrbkty", OracleDbType.Char);
                OracleParameter lnTrdtTrset = new OracleParameter("lnTrdtTrset", OracleDbType.NChar);
                OracleParameter lnTrdtTrtrty = new OracleParameter("lnTrdtTrtrty", OracleDbType.NChar);
                OracleParameter lnTrdtTrsubref = new OracleParameter("lnTrdtTrsubref", OracleDbType.NChar);
                OracleParameter lnTrdtTrglob = new OracleParameter("lnTrdtTrglob", OracleDbType.NChar);
                OracleParameter lcTrdtTrrefno = new OracleParameter("lcTrdtTrrefno", OracleDbType.Char);
                OracleParameter lcTrdtTrdt = new OracleParameter("lcTrdtTrdt", OracleDbType.Char);
                OracleParameter lcTrdtTrdt1 = new OracleParameter("lcTrdtTrdt1", OracleDbType.Char);
                OracleParameter lcTrdtTrextref = new OracleParameter("lcTrdtTrextref", OracleDbType.Char);
                OracleParameter lcTrdtTrqty = new OracleParameter("lcTrdtTrqty", OracleDbType.Double);
                OracleParameter lcTrdtTrsgn = new OracleParameter("lcTrdtTrsgn", OracleDbType.Char);
                OracleParameter lcTrdtTrdelcust = new OracleParameter("lcTrdtTrdelcust", OracleDbType.Char);
                OracleParameter lcTrdtTrft = new OracleParameter("lcTrdtTrft", OracleDbType.Char);
                OracleParameter lcTrdtTrft1 = new OracleParameter("lcTrdtTrft1", OracleDbType.Char);
                OracleParameter lcTrdtTrft2 = new OracleParameter("lcTrdtTrft2", OracleDbType.Char);
                OracleParameter lcTrdtTrprd = new OracleParameter("lcTrdtTrprd", OracleDbType.Char);
                OracleParameter lcTrdtTrsgn1 = new OracleParameter("lcTrdtTrsgn1", OracleDbType.Char);
                OracleParameter lcTrdtTrdelcust1 = new OracleParameter("lcTrdtTrdelcust1", OracleDbType.Char);
                OracleParameter lnTrdtTrproglvl = new OracleParameter("lnTrdtTrproglvl", OracleDbType.NChar);
                OracleParameter lcTrdtTrfqty = new OracleParameter("lcTrdtTrfqty", OracleDbType.Double);
                OracleParameter lcTrdtTrinpt = new OracleParameter("lcTrdtTrinpt", OracleDbType.NChar);
                // Firm number and reason are constant per call, but array binding needs one value
                // per row, so Enumerable.Repeat expands them below.
                OracleParameter lcTrdtTrfirm = new OracleParameter("lcTrdtTrfirm", OracleDbType.Varchar2);
                OracleParameter lcTrdtTrreason = new OracleParameter("lcTrdtTrreason", OracleDbType.Varchar2);

                // Runs only when the non-productwise path collected rows; productwise calls skip
                // straight to the block below.
                if (lcNonproductwiseTrexh.Count() > 0)
                {
                    // An anonymous PL/SQL block around a single INSERT; with ArrayBindCount set,
                    // the block runs once for each array element.
                    loOraclecommand.CommandText = "BEGIN ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "INSERT INTO SDTLT ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "(TRBRCD, TRDT, TREXH, TRBKTY, TRSET, TRSUBREF, TRREFNO, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRGLOB, TRTRTY, TRINPT, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRTRDT, TREXTREF, TRQTY, TRFT, TRPRD, TRPROGLVL, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRSGN, TRDELCUST, TRFT1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRREFDT, TRORIGKEY, TRSTATUSCD, TRORIGCD, TRSUBBROCD, TRDEALER) VALUES (";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrfirm, :lcTrdtTrdt, :lcTrdtTrexh, :lcTrdtTrbkty, :lnTrdtTrset, :lnTrdtTrsubref, :lcTrdtTrrefno, :lnTrdtTrglob, :lnTrdtTrtrty, :lcTrdtTrinpt, ";
                    // Dates are put into the SQL text as quoted literals: two-digit day,
                    // three-letter month and four-digit year. InvariantCulture keeps the month
                    // names in English whatever the machine's locale.
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tdTransactiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', :lcTrdtTrextref, :lcTrdtTrqty, :lcTrdtTrft, :lcTrdtTrprd, :lnTrdtTrproglvl, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrsgn, :lcTrdtTrdelcust, :lcTrdtTrft1, '" + tdExecutiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'CON', 'AUT', ";
                    // TRSUBBROCD is the fixed text 'BEN-INTO-CLIENT' for this batch, and the
                    // reason is bound into TRDEALER.
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + lcTrorigcd + "', 'BEN-INTO-CLIENT', :lcTrdtTrreason";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "); END;";

                    // Every array bound below must have exactly this many elements; a length
                    // mismatch fails the execute and triggers the rollback.
                    loOraclecommand.ArrayBindCount = lcNonproductwiseTrdt.Count();              

                    // Removes bindings from any earlier use of this command so each batch has
                    // exactly the parameters its SQL names.
                    loOraclecommand.Parameters.Clear();

                    loOraclecommand.Parameters.Add(lcTrdtTrexh).Value = lcNonproductwiseTrexh.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrbkty).Value = lcNonproductwiseTrbkty.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrset).Value = lnNonproductwiseTrset.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrsubref).Value = lnNonproductwiseTrsubref.ToArray();
                    // TRGLOB comes from the second sequence value fetched per row; only this first
                    // INSERT writes it.
                    loOraclecommand.Parameters.Add(lnTrdtTrglob).Value = lnNonproductwiseTrglob.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrrefno).Value = lcNonproductwiseTrrefno.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdt).Value = lcNonproductwiseTrdt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrextref).Value = lcNonproductwiseTrextref.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrqty).Value = lnNonproductwiseTrqty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrsgn).Value = lcNonproductwiseTrsgn.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdelcust).Value = lcNonproductwiseTrdelcust.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft).Value = lcNonproductwiseTrft.ToArray();
                    // TRFT1 in this batch is bound to the same CR/DR list as TRFT.
                    loOraclecommand.Parameters.Add(lcTrdtTrft1).Value = lcNonproductwiseTrft.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrtrty).Value = lnNonproductwiseTrtrty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrprd).Value = lcNonproductwiseTrprd.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrproglvl).Value = lnNonproductwiseTrproglvl.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrinpt).Value = lnNonproductwiseTrinpt.ToArray();
                    // gcFirmnumber is repeated once per row and written into TRBRCD.
                    loOraclecommand.Parameters.Add(lcTrdtTrfirm).Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, lcNonproductwiseTrdt.Count()).ToArray();
                    // The reason is trimmed once and the same value is repeated for every row,
                    // then stored in TRDEALER.
                    loOraclecommand.Parameters.Add(lcTrdtTrreason).Value = Enumerable.Repeat(tcReasonfortransfer.Trim(), lcNonproductwiseTrdt.Count()).ToArray();

                    // Inserts one SDTLT row per collected source row inside the open transaction.
                    loOraclecommand.ExecuteNonQuery();


                    // Second non-productwise batch, inserting one more row per source row with the
                    // same sub-reference as the matching row above.
                    loOraclecommand.CommandText = "BEGIN ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "INSERT INTO SDTLT ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "(TRBRCD, TRDT, TREXH, TRBKTY, TRSET, TRSUBREF, TRREFNO, ";
                    // This layout writes TRRTREF and has no TRGLOB, TRTRTY or TRINPT columns, so
                    // those placeholders and bindings are absent.
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRRTREF, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRTRDT, TREXTREF, TRQTY, TRFT, TRPRD, TRPROGLVL, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRSGN, TRDELCUST, TRFT1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRREFDT, TRORIGKEY, TRSTATUSCD, TRORIGCD, TRSUBBROCD, TRDEALER) VALUES (";
                    // The refno list is bound twice, as TRDT and as TRRTREF, through lcTrdtTrdt
                    // and lcTrdtTrdt1.
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrfirm, :lcTrdtTrdt, :lcTrdtTrexh, :lcTrdtTrbkty, :lnTrdtTrset, :lnTrdtTrsubref, :lcTrdtTrrefno, :lcTrdtTrdt1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tdTransactiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', :lcTrdtTrextref, :lcTrdtTrqty, :lcTrdtTrft, :lcTrdtTrprd, :lnTrdtTrproglvl, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrsgn1, :lcTrdtTrdelcust1, :lcTrdtTrft2, '" + tdExecutiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'CON', 'AUT', ";
                    // This batch marks its rows with 'INTOBEN' in TRSUBBROCD instead of
                    // 'BEN-INTO-CLIENT'.
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + lcTrorigcd + "', 'INTOBEN', :lcTrdtTrreason";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "); END;";

                    // These settings are unchanged since the first batch; setting them again has
                    // no effect on the result.
                    loOraclecommand.CommandType = CommandType.Text;
                    loOraclecommand.BindByName = true;
                    // Same count as the first batch, because both batches are built from the same
                    // lists.
                    loOraclecommand.ArrayBindCount = lcNonproductwiseTrdt.Count();

                    loOraclecommand.Parameters.Clear();

                    loOraclecommand.Parameters.Add(lcTrdtTrexh).Value = lcNonproductwiseTrexh.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrbkty).Value = lcNonproductwiseTrbkty.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrset).Value = lnNonproductwiseTrset.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrsubref).Value = lnNonproductwiseTrsubref.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrrefno).Value = lcNonproductwiseTrrefno.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdt).Value = lcNonproductwiseTrdt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrextref).Value = lcNonproductwiseTrextref.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrqty).Value = lnNonproductwiseTrqty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrsgn1).Value = lcNonproductwiseTrsgn1.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdelcust1).Value = lcNonproductwiseTrdelcust1.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft).Value = lcNonproductwiseTrft.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft2).Value = lcNonproductwiseTrft2.ToArray();
                    // Same array as lcTrdtTrdt, so TRRTREF equals TRDT on each row of this batch.
                    loOraclecommand.Parameters.Add(lcTrdtTrdt1).Value = lcNonproductwiseTrdt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrprd).Value = lcNonproductwiseTrprd.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrproglvl).Value = lnNonproductwiseTrproglvl.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrfirm).Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, lcNonproductwiseTrdt.Count()).ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrreason).Value = Enumerable.Repeat(tcReasonfortransfer.Trim(), lcNonproductwiseTrdt.Count()).ToArray();

                    // If this execute fails, the first batch is undone too, because both share the
                    // transaction that the catch block rolls back.
                    loOraclecommand.ExecuteNonQuery();
                }

                // Productwise batch; it holds two or four entries per qualifying source row,
                // depending on the group comparison.
                if (lcTrdt.Count > 0)
                {
                    loOraclecommand.CommandText = "BEGIN ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "INSERT INTO SDTLT ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "(TRBRCD, TRDT, TREXH, TRBKTY, TRSET, TRSUBREF, TRREFNO, ";
                    // Only this layout writes TRFQTY, which carries the quantity for the entries
                    // with TRTRTY -8 and 8.
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRFQTY, TRTRTY, TRINPT, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRTRDT, TREXTREF, TRQTY, TRFT, TRPRD, TRPROGLVL, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRSGN, TRDELCUST, TRFT1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRREFDT, TRORIGKEY, TRSTATUSCD, TRORIGCD, TRSUBBROCD, TRDEALER) VALUES (";
                    // Same placeholder list as the first non-productwise batch, except that
                    // lcTrdtTrfqty takes the place of lnTrdtTrglob.
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrfirm, :lcTrdtTrdt, :lcTrdtTrexh, :lcTrdtTrbkty, :lnTrdtTrset, :lnTrdtTrsubref, :lcTrdtTrrefno, :lcTrdtTrfqty, :lnTrdtTrtrty, :lcTrdtTrinpt, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tdTransactiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', :lcTrdtTrextref, :lcTrdtTrqty, :lcTrdtTrft, :lcTrdtTrprd, :lnTrdtTrproglvl, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrsgn, :lcTrdtTrdelcust, :lcTrdtTrft1, '" + tdExecutiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'CON', 'AUT', ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + lcTrorigcd + "', 'BEN-INTO-CLIENT', :lcTrdtTrreason";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "); END;";

                    // Equals the number of entries, not the number of XML rows; for example, one
                    // row with differing groups gives 4.
                    loOraclecommand.ArrayBindCount = lcTrdt.Count();

                    loOraclecommand.Parameters.Clear();

                    loOraclecommand.Parameters.Add(lcTrdtTrexh).Value = lcTrexh.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrbkty).Value = lcTrbkty.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrset).Value = lcTrset.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrsubref).Value = lcTrsubref.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrrefno).Value = lcTrrefno.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdt).Value = lcTrdt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrextref).Value = lcTrextref.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrqty).Value = lcTrqty.ToArray();
                    // Matches lcTrqty index for index: for each entry exactly one of the two holds
                    // the quantity, and the other holds 0.
                    loOraclecommand.Parameters.Add(lcTrdtTrfqty).Value = lcTrfqty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrsgn).Value = lcTrsgn.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdelcust).Value = lcTrdelcust.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft).Value = lcTrft.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft1).Value = lcTrft1.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrtrty).Value = lcTrtrty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrprd).Value = lcTrprd.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrproglvl).Value = lnTrproglvl.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrinpt).Value = lcTrinpt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrfirm).Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, lcTrdt.Count()).ToArray();
                    // Unlike the non-productwise batches, the reason is repeated as passed,
                    // without trimming.
                    loOraclecommand.Parameters.Add(lcTrdtTrreason).Value = Enumerable.Repeat(tcReasonfortransfer, lcTrdt.Count()).ToArray();

                    // Inserts all productwise entries in one round trip inside the transaction.
                    loOraclecommand.ExecuteNonQuery();
                }

                // Makes every batch permanent together. If no rows qualified, this commits an
                // empty transaction and the method still reports success.
                loTransaction.Commit();

                // The connection is left open on success, unlike the failure paths.
                loLdcommon.gcErrormessage = "Beneficiary to client done";

                return true;
            }
            catch (Exception loErr)
            {
                // Stays empty when the stack trace has no ":line" marker, for example when no
                // debug symbols are present.
                string lcregexmatch = string.Empty;

                // The marker appears only when file and line information is available in the
                // trace.
                if (System.Text.RegularExpressions.Regex.IsMatch(loErr.StackTrace, ":line"))
                {
                    // Index > 0 excludes a match at the very start of the trace text.
                    if (System.Text.RegularExpressions.Regex.Match(loErr.StackTrace, ":line").Index > 0)
                    {
                        lcregexmatch = loErr.StackTrace.Substring(loErr.StackTrace.IndexOf(":line", 0) + 6);
                    }
                }

                // Builds the message that the caller reads: the exception text, this method's name
                // and the line-number suffix found above.
                loLdcommon.gcErrormessage = "Error : " + loErr.Message + Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + lcregexmatch;

                // Passes this method's name, the stack trace, the message, an empty string, a
                // fixed tag and the last sequence SQL, which is not the failing INSERT text.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loErr.StackTrace, loLdcommon.gcErrormessage, string.Empty, "ValmeDor", lcSqlStatement);

                // Null when the failure happened before the transaction began, for example while
                // reading the XML or fetching sequences; then there is nothing to roll back.
                if (loTransaction != null)
                {
                    // A completed transaction has a null Connection, so this skips rolling back
                    // one that has already finished.
                    if (loTransaction.Connection != null) loTransaction.Rollback();
                }

                // Closes the shared connection on every exception, so callers must reopen it
                // before the next call.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The reason for the failure is in gcErrormessage, which is set above.
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns before the try's checks
                // complete, so the command is always released.
                loOraclecommand?.Dispose();
                // Disposing after Commit or Rollback only releases the object; when the
                // transaction never started it is still null and nothing happens.
                loTransaction?.Dispose();
            }
        }
    }
}
