/*
 * Validates a beneficiary-to-client transfer request and returns the client and beneficiary
 * positions that can be moved, plus the matching obligation quantities. The single method checks
 * its inputs in a fixed order, each check ending the call with null and a message in
 * loLdcommon.gcErrormessage. When an XML selection file exists, it stages the file's rows into the
 * setclient table. It then assembles one large WITH query from about twenty named sub-queries and
 * fills a result table, sorted by a key that depends on tnAngleselection. A second query reads buy
 * or margin obligations and can trim the result. The returned DataSet holds the result table first
 * and the obligation table second.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
namespace beneficiarytoclient
{
    public partial class bentoclient : BLL.BllDisposable
    {
        /// <summary>
        /// Returns null on any failure and a two-table DataSet on success, with gcErrormessage set
        /// to "OK " followed by the row count. loLdcommon must arrive with gcConn open. Every
        /// return inside the try passes through the finally block, which disposes gcConn and sets
        /// it to null, so the caller has to supply a new connection before the next call. The three
        /// early returns before the try leave gcConn in place. tnAngleselection picks the holdings
        /// source and the sort order, and tnProcessrequest decides whether the obligation table
        /// filters the result.
        /// </summary>
        public DataSet beneficiarytoclient(int tnDatasessionid, string tcExchangecode, string tcBooktypecode, int tnSettlement, int tnAngleselection, DateTime tdEffectivedate, DateTime tdFinupto, int tnIgnoreamount, int tnHaircut, DateTime tdTransferdate, DateTime tdPayoutdate, DateTime tdTodaydate, DateTime tdHoldingupto, DateTime tdExecutiondate, string tcBendetails, string tcBackend, short tnDisplayledgerbalances, short tnClearbalance, short tnIgnorefirmnumber, short tnIncludefobal, string tcBranchFilter, string tcStatus, short tnProcessrequest, Ldcommon.ldclasslibrary loLdcommon, string tcDematdetails, string tcDpid, string tcBencolldetails, string tcGrossdetails, int tnIncludemargin, string tcFirmfilter, int tnMarformula, LdAddon.ldclasslibrary loLdAddon, Ldmasters.ldclasslibrary loLdmasters, int tnIsincheck, DateTime tdPledgedate, int tnTransfermodeclearance, string tcBenidxmlfile, int tnDonotSquareoff, int tnShortageacrossproduct)
        {
            // Only a 32-bit process running on a 64-bit OS is rejected. On a 32-bit OS this whole
            // check is skipped.
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Run this exe in a 64 bit system!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            // The method never opens the connection itself. A closed connection is reported
            // without closing anything.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection is not open!";
                return null;
            }
            // tnIgnorefirmnumber = 1 makes the ledger-balance filter built later use tcFirmfilter
            // in place of the firm number. That step calls Replace on it, so an empty or null
            // filter is refused here.
            if (tnIgnorefirmnumber == 1)
            {
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    loLdcommon.gcErrormessage = "Firmfilter required";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            // Retdataset gets its two tables only at the very end. foResult is replaced later by
            // its sorted copy.
            DataSet Retdataset = new DataSet();
            DataTable foResult = new DataTable();
            // Declared outside the try so the catch block can pass the last SQL text it held to
            // the error log.
            string lcSQLStatement = string.Empty;
            try
            {
                // Passed unchanged as an argument to getSettlementmaster.
                int mLnExchAcc = 5;
                DataTable aRSettlementmaster = loLdAddon.getSettlementmaster(tnDatasessionid, mLnExchAcc, tcExchangecode, tcBooktypecode, tnSettlement, DateTime.Now, loLdcommon);
                // Each loader called with loLdcommon reports success by starting gcErrormessage
                // with "OK". Anything else is passed straight back to the caller with the message
                // left as the loader set it.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Row 0 of this table supplies the settlement window used for the transfer-date
                // check below.
                if (aRSettlementmaster.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Settlement does not exist!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Compares the full DateTime values, times included. A from-date one second after
                // the upto-date is rejected.
                if (tdEffectivedate > tdFinupto)
                {
                    loLdcommon.gcErrormessage = "Effective from date should not be greater than effective upto date!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Only the date part of tdTransferdate is compared, and both bounds are inclusive.
                // With pertono_s 05-Mar and perfono_s 09-Mar, a transfer on 09-Mar passes and one
                // on 10-Mar fails.
                if (tdTransferdate.Date < Convert.ToDateTime(aRSettlementmaster.Rows[0]["pertono_s"]) || tdTransferdate.Date > Convert.ToDateTime(aRSettlementmaster.Rows[0]["perfono_s"]))
                {
                    loLdcommon.gcErrormessage = "Transfer date is not within the settlement date!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Allows a payout date up to three days before today. With tdTodaydate 10-Mar
                // 00:00, a payout of 07-Mar 00:00 passes and 06-Mar fails. The comparison includes
                // the time part.
                if (tdPayoutdate < tdTodaydate.AddDays(-3))
                {
                    loLdcommon.gcErrormessage = "Payout date should be greater than equal to todays date - 3!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Row 0 of the setup parameters is read for two ranges. frdt_s–todt_s bounds the
                // financial year, and lodt_s–hidt_s bounds the allowed execution and payout dates.
                DataTable aRsetupparameters = loLdcommon.getsetupparameters(tnDatasessionid, 1);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Both the fin-upto date and the holding-upto date must lie inside the financial
                // year, bounds included. They later cap the ledger-balance and holding dates in
                // the query.
                if (tdFinupto.Date < Convert.ToDateTime(aRsetupparameters.Rows[0]["frdt_s"]) || tdFinupto.Date > Convert.ToDateTime(aRsetupparameters.Rows[0]["todt_s"]))
                {
                    loLdcommon.gcErrormessage = "Fin upto date should be within the financial year!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                if (tdHoldingupto.Date < Convert.ToDateTime(aRsetupparameters.Rows[0]["frdt_s"]) || tdHoldingupto.Date > Convert.ToDateTime(aRsetupparameters.Rows[0]["todt_s"]))
                {
                    loLdcommon.gcErrormessage = "Holding upto date should be within the financial year!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // The execution date is checked by its date part. The payout date below is
                // compared with its time, so a payout of hidt_s plus a few hours is rejected.
                if (tdExecutiondate.Date < Convert.ToDateTime(aRsetupparameters.Rows[0]["lodt_s"]) || tdExecutiondate.Date > Convert.ToDateTime(aRsetupparameters.Rows[0]["hidt_s"]))
                {
                    loLdcommon.gcErrormessage = "Execution date should be within the allowed date range!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                if (tdPayoutdate < Convert.ToDateTime(aRsetupparameters.Rows[0]["lodt_s"]) || tdPayoutdate > Convert.ToDateTime(aRsetupparameters.Rows[0]["hidt_s"]))
                {
                    loLdcommon.gcErrormessage = "Payout date should be within the allowed date range!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // Zero is accepted for both the ignore amount and the haircut. Only negative
                // values stop the call.
                if (tnIgnoreamount < 0)
                {
                    loLdcommon.gcErrormessage = "Ignore amount should be greater than equal to 0!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                if (tnHaircut < 0)
                {
                    loLdcommon.gcErrormessage = "Haircut should be greater than equal to 0!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // A checklockstatus result of 0 ends the call without this method writing a
                // message of its own.
                if (loLdcommon.checklockstatus("PROCLOCK", tcExchangecode, tcBooktypecode, tnSettlement, "", System.DateTime.Now, false) == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // These are compared with string.Empty only, so a null value passes this check.
                // Each of the three strings is later spliced into SQL or passed to a loader as a
                // filter.
                if (tcBendetails == string.Empty || tcDematdetails == string.Empty || tcBencolldetails == string.Empty)
                {
                    loLdcommon.gcErrormessage = "Select atleast one Beneficiary for Demat & collateral details!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // The DP id is embedded as a literal with each single quote doubled, so a value
                // such as O'X becomes 'O''X' in the filter text.
                DataTable aRdpmaster = loLdmasters.getdpmaster(1, tnDatasessionid, "ALL", "AND dp_id='" + (tcDpid ?? string.Empty).Replace("'", "''") + "'", "", tcBackend, loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // An empty DP master result stops the call, and the message names the DP id that
                // was asked for.
                if (aRdpmaster.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "DPID " + tcDpid + " does not exist in the client server please check!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                // tcBendetails is handed to getBenmaster as its filter. The rows are used only to
                // confirm that at least one beneficiary matched.
                DataTable aRBenmaster = loLdAddon.getBenmaster(1, tnDatasessionid, "ALL", tcBendetails, "", tcBackend, loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }
                if (aRBenmaster.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Benmaster record not selected!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    return null;
                }


                // Becomes true only when the XML file exists. It then makes the selected sub-query
                // read from setclient and adds an EXISTS test against setclient to the final WHERE
                // clause.
                bool mxmlfileexists = false;
                if (File.Exists(tcBenidxmlfile))
                {
                    mxmlfileexists = true;
                    // The insert below runs inside this transaction on the shared connection. The
                    // later queries run on the same connection and read setclient.
                    OracleCommand loComm = loLdcommon.gcConn.CreateCommand();
                    OracleTransaction loTran = loLdcommon.gcConn.BeginTransaction();
                    loComm.Transaction = loTran;

                    DataTable aRBenidxml = new DataTable();
                    // ReadXml loads the file's table into aRBenidxml. Its columns must include
                    // code, bencode, procflag, scripcode, qty and transfermode, and also
                    // payoutscripwise and nsecashsymbol when tnAngleselection is 50.
                    if (!string.IsNullOrWhiteSpace(tcBenidxmlfile))
                    {
                        aRBenidxml.ReadXml(tcBenidxmlfile);
                    }
                    // Holds one pipe-joined key per row already taken, for example "C1|B1|P|S1". A
                    // later row with the same key is skipped, so only the first row's qty and
                    // transfermode are kept.
                    List<string> ldeleteprimarykey = new System.Collections.Generic.List<string>();

                    // These eight lists stay parallel. Index n in each describes the same
                    // setclient row, which array binding below relies on.
                    List<string> mcode = new System.Collections.Generic.List<string>();
                    List<string> mbencode = new System.Collections.Generic.List<string>();
                    List<string> mprocflag = new System.Collections.Generic.List<string>();
                    List<string> mscripcode = new System.Collections.Generic.List<string>();
                    List<double> mqty = new System.Collections.Generic.List<double>();
                    List<int> mpayoutscripwise = new System.Collections.Generic.List<int>();
                    List<string> mnsecashsymbol = new System.Collections.Generic.List<string>();
                    List<int> mtransfermode = new System.Collections.Generic.List<int>();

                    int lnXmlrow = 0;
                    // Walks every row of the XML table in order. Because of the duplicate check,
                    // the first occurrence of a key always wins.
                    while (lnXmlrow <= aRBenidxml.Rows.Count - 1)
                    {
                        // When tnAngleselection is 50, the key also covers payoutscripwise and
                        // nsecashsymbol. Two rows that differ only in those fields are then both
                        // kept.
                        if (tnAngleselection == 50)
                        {
                            // IndexOf scans the whole list for each row, so the work grows with
                            // the square of the row count.
                            if (ldeleteprimarykey.IndexOf(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["code"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["bencode"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["procflag"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["scripcode"]) + "|" + Convert.ToInt32(aRBenidxml.Rows[lnXmlrow]["payoutscripwise"]).ToString() + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["nsecashsymbol"])) < 0)
                            {
                                ldeleteprimarykey.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["code"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["bencode"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["procflag"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["scripcode"]) + "|" + Convert.ToInt32(aRBenidxml.Rows[lnXmlrow]["payoutscripwise"]).ToString() + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["nsecashsymbol"]));

                                mcode.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["code"]));
                                mbencode.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["bencode"]));
                                mprocflag.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["procflag"]));
                                mscripcode.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["scripcode"]));
                                mqty.Add(Convert.ToDouble(aRBenidxml.Rows[lnXmlrow]["qty"]));
                                mpayoutscripwise.Add(Convert.ToInt32(aRBenidxml.Rows[lnXmlrow]["payoutscripwise"]));
                                mnsecashsymbol.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["nsecashsymbol"]));
                                mtransfermode.Add(Convert.ToInt32(aRBenidxml.Rows[lnXmlrow]["transfermode"]));
                            }
                        }
                        else
                        {
                            // In every other mode the key has four parts only. Rows that differ
                            // just in payoutscripwise or nsecashsymbol collapse into one.
                            if (ldeleteprimarykey.IndexOf(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["code"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["bencode"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["procflag"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["scripcode"])) < 0)
                            {
                                ldeleteprimarykey.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["code"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["bencode"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["procflag"]) + "|" + Convert.ToString(aRBenidxml.Rows[lnXmlrow]["scripcode"]));

                                mcode.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["code"]));
                                mbencode.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["bencode"]));
                                mprocflag.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["procflag"]));
                                mscripcode.Add(Convert.ToString(aRBenidxml.Rows[lnXmlrow]["scripcode"]));
                                mqty.Add(Convert.ToDouble(aRBenidxml.Rows[lnXmlrow]["qty"]));
                                // Outside mode 50 these columns are not read from the XML. They
                                // are stored as 0 and an empty string.
                                mpayoutscripwise.Add(0);
                                mnsecashsymbol.Add("");
                                mtransfermode.Add(Convert.ToInt32(aRBenidxml.Rows[lnXmlrow]["transfermode"]));
                            }
                        }
                        lnXmlrow = lnXmlrow + 1;
                    }

                    // An XML file with no rows inserts nothing, but mxmlfileexists stays true, so
                    // the selected sub-query reads setclient as it stands.
                    if (mcode.Count != 0)
                    {
                        // The Char parameters are sized 10, and 2 for nsecashsymbol. Longer values
                        // must fit the setclient columns for the insert to succeed.
                        OracleParameter code = new OracleParameter("code", OracleDbType.Char, 10, ParameterDirection.Input);
                        OracleParameter bencode = new OracleParameter("bencode", OracleDbType.Char, 10, ParameterDirection.Input);
                        OracleParameter procflag = new OracleParameter("procflag", OracleDbType.Char, 10, ParameterDirection.Input);
                        OracleParameter scripcode = new OracleParameter("scripcode", OracleDbType.Char, 10, ParameterDirection.Input);
                        OracleParameter qty = new OracleParameter("qty", OracleDbType.Double);
                        OracleParameter payoutscripwise = new OracleParameter("payoutscripwise", OracleDbType.Int32);
                        OracleParameter nsecashsymbol = new OracleParameter("nsecashsymbol", OracleDbType.Char, 2, ParameterDirection.Input);
                        OracleParameter transfermode = new OracleParameter("transfermode", OracleDbType.Int32);
                        lcSQLStatement = "INSERT INTO setclient";
                        lcSQLStatement += " (code, bencode, procflag, scripcode, qty, payoutscripwise, nsecashsymbol, transfermode)";
                        lcSQLStatement += " VALUES (:code, :bencode, :procflag, :scripcode, :qty, :payoutscripwise, :nsecashsymbol, :transfermode)";
                        loComm.CommandText = lcSQLStatement;
                        loComm.CommandType = CommandType.Text;
                        // Array binding runs the single INSERT once per element. ArrayBindCount =
                        // mcode.Count matches every parameter array, since the lists were filled
                        // together.
                        loComm.BindByName = true;
                        loComm.ArrayBindCount = mcode.Count();
                        code.Value = mcode.ToArray();
                        bencode.Value = mbencode.ToArray();
                        procflag.Value = mprocflag.ToArray();
                        scripcode.Value = mscripcode.ToArray();
                        qty.Value = mqty.ToArray();
                        payoutscripwise.Value = mpayoutscripwise.ToArray();
                        nsecashsymbol.Value = mnsecashsymbol.ToArray();
                        transfermode.Value = mtransfermode.ToArray();
                        // Clears anything left on the command before the eight array parameters
                        // are added by name.
                        loComm.Parameters.Clear();
                        loComm.Parameters.Add(code);
                        loComm.Parameters.Add(bencode);
                        loComm.Parameters.Add(procflag);
                        loComm.Parameters.Add(scripcode);
                        loComm.Parameters.Add(qty);
                        loComm.Parameters.Add(payoutscripwise);
                        loComm.Parameters.Add(nsecashsymbol);
                        loComm.Parameters.Add(transfermode);
                        // One round trip inserts all staged rows. With three unique XML keys,
                        // setclient receives three rows.
                        loComm.ExecuteNonQuery();
                    }
                }




                // A row in transfermode whose no_clearence trims to "T" sets mNoclearence. That
                // switches the dematbal sub-query, the clearflag columns and the final WHERE
                // clause to their no-clearance forms.
                bool mNoclearence = false;
                DataTable aRTransfermode = new DataTable();
                lcSQLStatement = "SELECT no_clearence";
                lcSQLStatement += " FROM transfermode";
                lcSQLStatement += " WHERE clearing = 'T'";
                lcSQLStatement += " AND acc_type = '" + loLdcommon.gcFirmnumber + "'";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQLStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(aRTransfermode);
                // Only the first returned row is consulted. With no rows, clearance stays in
                // force.
                if (aRTransfermode.Rows.Count != 0)
                {
                    if (Convert.ToString(aRTransfermode.Rows[0]["no_clearence"]).Trim() == "T")
                    {
                        mNoclearence = true;
                    }
                }

                // tcBranchFilter holds SQL conditions separated by "|". For example "a=1|b=2"
                // becomes " AND (a=1 OR b=2)" and is appended to several sub-queries.
                string mBranchFilter = string.Empty;
                if (!string.IsNullOrEmpty(tcBranchFilter))
                {
                    mBranchFilter = " AND (" + tcBranchFilter.Replace("|", " OR ") + ")";
                }

                // Branch restrictions appended to different sub-queries. Codes 1, 2, 4, 5 and 6
                // always receive the same text, while mBranchCode3 is built from a separate list
                // of sub-branch codes.
                string mBranchCode1 = string.Empty;
                string mBranchCode2 = string.Empty;
                string mBranchCode3 = string.Empty;
                string mBranchCode4 = string.Empty;
                string mBranchCode5 = string.Empty;
                string mBranchCode6 = string.Empty;
                // Branch restrictions are built only when gcBranchid starts with "B" and is not
                // "BOIMH". Any other branch id leaves all six strings empty.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loLdcommon.gcBranchid != "BOIMH")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            // Each IN list starts with the literal 'NONAME' so a value always
                            // precedes the first comma. For gaSubbranchho {"X","Y",""} the loop
                            // yields "AND acctable.branchcode IN ('NONAME','X','Y')".
                            int i = 1;
                            mBranchCode6 = "AND acctable.branchcode IN ('NONAME',";
                            mBranchCode2 = "AND acctable.branchcode IN ('NONAME',";
                            mBranchCode1 = "AND acctable.branchcode IN ('NONAME',";
                            mBranchCode5 = "AND acctable.branchcode IN ('NONAME',";
                            mBranchCode4 = "AND acctable.branchcode IN ('NONAME',";
                            // Always appends the current element. A comma follows only when the
                            // next element is non-blank, and the first blank element after it ends
                            // the loop.
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                mBranchCode6 = mBranchCode6 + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                mBranchCode2 = mBranchCode2 + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                mBranchCode1 = mBranchCode1 + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                mBranchCode5 = mBranchCode5 + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                mBranchCode4 = mBranchCode4 + "'" + loLdcommon.gaSubbranchho[i] + "'";
                                // The last array element never receives a trailing comma because
                                // there is no next element to test.
                                if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        mBranchCode6 = mBranchCode6 + ",";
                                        mBranchCode2 = mBranchCode2 + ",";
                                        mBranchCode1 = mBranchCode1 + ",";
                                        mBranchCode5 = mBranchCode5 + ",";
                                        mBranchCode4 = mBranchCode4 + ",";
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            mBranchCode6 = mBranchCode6 + ")";
                            mBranchCode2 = mBranchCode2 + ")";
                            mBranchCode1 = mBranchCode1 + ")";
                            mBranchCode5 = mBranchCode5 + ")";
                            mBranchCode4 = mBranchCode4 + ")";
                            // mBranchCode3 is built only when at least one of the seven filter
                            // flags is set. Otherwise it stays empty and adds nothing to the
                            // queries.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                mBranchCode3 = mBranchCode3 + "AND acctable.branchcode IN ('NONAME',";
                                // Every flag branch appends the element the same way, so the list
                                // holds gaSubbranchcode up to its first blank entry. The comma
                                // rules match those of the loop above.
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        mBranchCode3 = mBranchCode3 + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        mBranchCode3 = mBranchCode3 + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        mBranchCode3 = mBranchCode3 + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        mBranchCode3 = mBranchCode3 + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        mBranchCode3 = mBranchCode3 + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        mBranchCode3 = mBranchCode3 + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    else
                                    {
                                        mBranchCode3 = mBranchCode3 + "'" + loLdcommon.gaSubbranchcode[i] + "'";
                                    }
                                    if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            mBranchCode3 = mBranchCode3 + ",";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                mBranchCode3 = mBranchCode3 + ")";
                            }
                        }
                        else
                        {
                            // A branch user without the gnSubho flag is restricted to their own
                            // gcBranchcode by an equality test.
                            mBranchCode6 = "AND acctable.branchcode = '" + loLdcommon.gcBranchcode + "'";
                            mBranchCode2 = "AND acctable.branchcode = '" + loLdcommon.gcBranchcode + "'";
                            mBranchCode1 = "AND acctable.branchcode = '" + loLdcommon.gcBranchcode + "'";
                            mBranchCode5 = "AND acctable.branchcode = '" + loLdcommon.gcBranchcode + "'";
                            mBranchCode4 = "AND acctable.branchcode = '" + loLdcommon.gcBranchcode + "'";
                        }
                    }
                }



                // The main query is a chain of named sub-queries, each ending with "), ". The
                // final SELECT after them joins the pieces, and every name it uses must have been
                // defined earlier in the chain.
                lcSQLStatement = string.Empty;
                lcSQLStatement += "WITH clientbal AS (SELECT acctable.acccode code";
                lcSQLStatement += ", acctable.scripcode";
                lcSQLStatement += ", SUM(acctable.qty) qty";
                lcSQLStatement += " FROM clientledger acctable";
                lcSQLStatement += " WHERE acctable.vouchertype = 6";
                lcSQLStatement += " AND acctable.assocoftable != 'OPBAL'";
                lcSQLStatement += " AND acctable.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                // clientbal sums voucher-type-6 ledger quantities per client and scrip, leaving
                // out OPBAL entries and zero rows. Both branch filters apply to it.
                lcSQLStatement = lcSQLStatement + " AND acctable.qty <> 0 " + mBranchFilter + mBranchCode1 + mBranchCode3;
                lcSQLStatement += " GROUP BY acctable.acccode, acctable.scripcode";
                lcSQLStatement += "), ";
                // Built like mBranchFilter but with lowercase OR. It is used only in the ledbal
                // sub-query.
                string mBranchFilter1 = string.Empty;
                if (!string.IsNullOrEmpty(tcBranchFilter))
                {
                    mBranchFilter1 = " and (" + tcBranchFilter.Replace("|", " or ") + ")";
                }
                // Real ledger balances are read only when tnDisplayledgerbalances is 1. Otherwise
                // ledbal is an empty row set, so the outer join in netpos yields 0.
                if (tnDisplayledgerbalances == 1)
                {
                    string mFirmfilter = string.Empty;
                    if (tnClearbalance == 0)
                    {
                        // When tnIgnorefirmnumber is 0, rows are limited to the current firm. When
                        // it is 1, the "|"-separated tcFirmfilter conditions are OR-ed together
                        // instead.
                        mFirmfilter = (tnIgnorefirmnumber == 0 ? "AND acc_firm = '" + loLdcommon.gcFirmnumber + "'" : "AND (" + tcFirmfilter.Replace("|", " OR ") + ")");
                    }
                    else
                    {
                        mFirmfilter = (tnIgnorefirmnumber == 0 ? "AND settclearbalance = 'Y' AND acc_firm = '" + loLdcommon.gcFirmnumber + "'" : "AND (" + tcFirmfilter.Replace("|", " OR ") + ")");
                        // When tnTransfermodeclearance is 0, only branchgroup–client–scrip triples
                        // whose transfer mode has no_clearence 'F' are kept. When it is 1, any
                        // clearing transfer mode qualifies, and the NOT EXISTS below removes the
                        // 'T' ones.
                        if (tnTransfermodeclearance == 0)
                        {
                            mFirmfilter += " AND (branchgroup || acccode || scripcode) IN (SELECT format_gr || mem_code || scrip_cd FROM bl_transfer_mode WHERE clearing = 'T' AND no_clearence = 'F')";
                        }
                        else
                        {
                            mFirmfilter += " AND (branchgroup || acccode || scripcode) IN (SELECT format_gr || mem_code || scrip_cd FROM bl_transfer_mode WHERE clearing = 'T')";
                        }
                    }

                    string mFoBal = string.Empty;
                    // Unless tnIncludefobal is 1, the FOBAL and CASHEQT scrips and cash rows are
                    // kept out of the ledger balance.
                    if (tnIncludefobal == 0)
                    {
                        mFoBal = " AND scripcode != 'FOBAL' AND scripcode != 'CASHEQT' AND cashnoncash != 'cash'";
                    }
                    else
                    {
                        mFoBal = "";
                    }
                    lcSQLStatement += " ledbal AS (SELECT acccode code";
                    lcSQLStatement += ", scripcode";
                    lcSQLStatement += ", SUM(qty) balance";
                    lcSQLStatement += " FROM clearbalance acctable";
                    lcSQLStatement += " WHERE qty <> 0";
                    lcSQLStatement += " AND vouchertype = 6";
                    lcSQLStatement += " AND assocoftable != 'OPBAL'";
                    // With tnTransfermodeclearance set, client–scrip pairs whose transfer mode is
                    // marked no_clearence 'T' drop out of ledbal.
                    if (tnTransfermodeclearance == 1)
                    {
                        lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM bl_transfer_mode tm";
                        lcSQLStatement += " WHERE tm.mem_code = acctable.acccode";
                        lcSQLStatement += " AND tm.scrip_cd = acctable.scripcode";
                        lcSQLStatement += " AND tm.no_clearence = 'T')";
                    }
                    lcSQLStatement += " AND qty IS NOT NULL ";
                    lcSQLStatement = lcSQLStatement + mFirmfilter + mFoBal + mBranchFilter1 + " ";
                    lcSQLStatement += " AND acctable.status = 'A'";
                    lcSQLStatement = lcSQLStatement + " AND fin_year = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    // Ledger rows are limited to the current financial year and to dates on or
                    // before tdFinupto, passed as dd/MM/yyyy text to TO_DATE.
                    lcSQLStatement = lcSQLStatement + " AND datepart <= TO_DATE('" + tdFinupto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') " + mBranchCode5;
                    lcSQLStatement += " GROUP BY acccode, scripcode";
                    lcSQLStatement += "), ";
                }
                else
                {
                    // WHERE 1 = 2 returns no rows but keeps the code, scripcode and balance
                    // columns, so netpos can refer to ledbal either way.
                    lcSQLStatement += " ledbal AS (SELECT NULL code, NULL scripcode, 0 balance FROM dual WHERE 1 = 2), ";
                }
                // benpos totals each beneficiary's free quantity per scrip and ISIN for the
                // requested DP id. Only positive free quantities are counted, and :dpid is bound
                // by name later.
                lcSQLStatement += " benpos AS (SELECT bm.bencode";
                lcSQLStatement += ", bm.code";
                lcSQLStatement += ", bh.scripcode";
                lcSQLStatement += ", bh.isin";
                lcSQLStatement += ", SUM(bh.freeqty) freeqty";
                lcSQLStatement += " FROM benholding bh, benmaster bm";
                lcSQLStatement += " WHERE bh.bencode = bm.bencode";
                lcSQLStatement += " AND bh.acc_type = bm.acc_type";
                lcSQLStatement += " AND bh.freeqty > 0";
                lcSQLStatement += " AND bm.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += " AND bm.dp_id = :dpid";
                lcSQLStatement += " GROUP BY bm.bencode, bm.code, bh.scripcode, bh.isin";
                // pledge sums quantities in status 'P' with a pledge date on or before
                // tdPledgedate. The final WHERE keeps a row only while this total is below the
                // beneficiary's free quantity.
                lcSQLStatement += "), pledge AS (SELECT pl.bencode";
                lcSQLStatement += ", pl.scripcode";
                lcSQLStatement += ", SUM(pl.qty) pledgeqty";
                lcSQLStatement += " FROM pledgedetail pl, benmaster bm";
                lcSQLStatement += " WHERE pl.bencode = bm.bencode";
                lcSQLStatement += " AND pl.acc_type = bm.acc_type";
                lcSQLStatement += " AND pl.status = 'P'";
                lcSQLStatement += " AND bm.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += " AND bm.dp_id = :dpid";
                lcSQLStatement += " AND pl.pledgedate <= TO_DATE('" + tdPledgedate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSQLStatement += " GROUP BY pl.bencode, pl.scripcode";
                // scripmst cuts the company name to 35 characters and renames cd_demat to
                // procflag. Rows with a null procflag are dropped in the final WHERE.
                lcSQLStatement += "), scripmst AS (SELECT scrip.scripcode";
                lcSQLStatement += ", SUBSTR(scrip.company_nm, 1, 35) scripname";
                lcSQLStatement += ", scrip.nsecashsymbol";
                lcSQLStatement += ", scrip.cd_demat procflag";
                lcSQLStatement += ", scrip.isin";
                lcSQLStatement += " FROM scrip";
                lcSQLStatement += " WHERE scrip.acc_type = '" + loLdcommon.gcFirmnumber + "')";
                // trmode gives the clearing transfer mode per segment, client and scrip. It is the
                // fallback when the selected row carries no transfermode.
                lcSQLStatement += ", trmode AS (SELECT tm.ac_type";
                lcSQLStatement += ", tm.mem_code";
                lcSQLStatement += ", tm.scrip_cd";
                lcSQLStatement += ", tm.transfermode";
                lcSQLStatement += " FROM bl_transfer_mode tm";
                lcSQLStatement += " WHERE tm.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                lcSQLStatement += " tm.clearing = 'T'";
                // clientmst covers accounts of ac_type '2' and '50'. The inner join on it removes
                // positions of other account types.
                lcSQLStatement += "), clientmst AS (SELECT acctable.acccode";
                lcSQLStatement += ", acctable.branchcode";
                lcSQLStatement += ", acctable.status";
                lcSQLStatement += " FROM account acctable";
                lcSQLStatement += " WHERE acctable.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                lcSQLStatement += " acctable.ac_type = '2'";
                lcSQLStatement += " UNION ALL";
                lcSQLStatement += " SELECT acctable.acccode, acctable.branchcode, acctable.status";
                lcSQLStatement += " FROM account acctable";
                lcSQLStatement += " WHERE acctable.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                lcSQLStatement += " acctable.ac_type = '50'";
                // lockacc lists each account code with a lock in status 'L' once. netpos and the
                // final WHERE both exclude these accounts.
                lcSQLStatement += "), lockacc AS (SELECT ac_code";
                lcSQLStatement += " FROM locksett";
                lcSQLStatement += " WHERE acc_type = '" + loLdcommon.gcFirmnumber + "' AND status = 'L'";
                lcSQLStatement += " GROUP BY ac_code";
                lcSQLStatement += "), ";
                // With clearance in force, only holdings of holdtype 'F' count toward dematqty,
                // and the final WHERE requires dematqty above zero.
                if (!mNoclearence)
                {
                    lcSQLStatement += " dematbal AS (SELECT dh.bencode";
                    lcSQLStatement += ", dh.scripcode";
                    lcSQLStatement += ", SUM(dh.qty) dematqty";
                    lcSQLStatement += " FROM demat_holding dh";
                    lcSQLStatement += " WHERE dh.qty > 0";
                    lcSQLStatement += " AND dh.holdtype = 'F'";
                    lcSQLStatement += " AND dh.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                    lcSQLStatement += " AND dh.holdingdate <= TO_DATE('" + tdHoldingupto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                    lcSQLStatement += " GROUP BY dh.bencode, dh.scripcode), ";
                }
                else
                {
                    // In no-clearance mode every holdtype counts. Holdings with a pending clearing
                    // obligation are left out, and dematqty is not required.
                    lcSQLStatement += " dematbal AS (SELECT dh.bencode";
                    lcSQLStatement += ", dh.scripcode";
                    lcSQLStatement += ", SUM(dh.qty) dematqty";
                    lcSQLStatement += " FROM demat_holding dh";
                    lcSQLStatement += " WHERE dh.qty > 0";
                    lcSQLStatement += " AND dh.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                    lcSQLStatement += " AND dh.holdingdate <= TO_DATE('" + tdHoldingupto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                    lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM clearing_obligation co";
                    lcSQLStatement += " WHERE co.bencode = dh.bencode";
                    lcSQLStatement += " AND co.scripcode = dh.scripcode";
                    lcSQLStatement += " AND co.status = 'P')";
                    lcSQLStatement += " GROUP BY dh.bencode, dh.scripcode), ";
                }
                // oblig adds the positive NSE, BSE and MF obligation quantities per client and
                // scrip. netpos subtracts this total from the holding.
                lcSQLStatement += " oblig AS (SELECT code, scripcode, SUM(qty) obligqty";
                lcSQLStatement += " FROM (SELECT code, scripcode, qty FROM nse_obligation WHERE qty > 0";
                lcSQLStatement += " UNION ALL";
                lcSQLStatement += " SELECT code, scripcode, qty FROM bse_obligation WHERE qty > 0";
                lcSQLStatement += " UNION ALL";
                lcSQLStatement += " SELECT code, scripcode, qty FROM mf_obligation WHERE qty > 0)";
                lcSQLStatement += " GROUP BY code, scripcode), ";
                // Mode 50 takes units from mf_holding for ac_type '50' accounts and keeps
                // nsecashsymbol. Every other mode takes client_holding for ac_type '2' with a
                // blank symbol.
                if (tnAngleselection == 50)
                {
                    lcSQLStatement += " clienthold AS (SELECT acctable.acccode code";
                    lcSQLStatement += ", hl.scripcode";
                    lcSQLStatement += ", hl.nsecashsymbol";
                    lcSQLStatement += ", SUM(hl.units) qty";
                    lcSQLStatement += " FROM mf_holding hl, account acctable";
                    lcSQLStatement += " WHERE hl.acccode = acctable.acccode";
                    lcSQLStatement += " AND hl.acc_type = acctable.acc_type";
                    lcSQLStatement += " AND hl.units > 0";
                    lcSQLStatement += " AND hl.scripcode != 'CASHEQT'";
                    lcSQLStatement += " AND hl.nsecashsymbol IS NOT NULL";
                    lcSQLStatement += " AND hl.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                    lcSQLStatement += " AND acctable.ac_type = '50'";
                    lcSQLStatement += " AND acctable.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                    lcSQLStatement += " AND hl.status = 'A'";
                    lcSQLStatement += " AND hl.acc_firm = '" + loLdcommon.gcFirmnumber + "'";
                    // tcDematdetails is appended as raw SQL text, so it must start with its own
                    // AND.
                    lcSQLStatement = lcSQLStatement + " " + tcDematdetails;
                    lcSQLStatement += " AND hl.holdingdate <= TO_DATE('" + tdHoldingupto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                    lcSQLStatement = lcSQLStatement + " " + mBranchFilter + mBranchCode2 + mBranchCode1 + mBranchCode3;
                    lcSQLStatement += " GROUP BY acctable.acccode, hl.scripcode, hl.nsecashsymbol), ";
                }
                else
                {
                    // Rebuilds mBranchFilter with the same text as before. The clienthold
                    // sub-query then ends with "1 = 1" so the appended filters can begin with AND.
                    lcSQLStatement += " ";
                    if (!string.IsNullOrEmpty(tcBranchFilter))
                    {
                        mBranchFilter = " AND (" + tcBranchFilter.Replace("|", " OR ") + ")";
                    }
                    lcSQLStatement += " clienthold AS (SELECT acctable.acccode code";
                    lcSQLStatement += ", hl.scripcode";
                    lcSQLStatement += ", ' ' nsecashsymbol";
                    lcSQLStatement += ", SUM(hl.qty) qty";
                    lcSQLStatement += " FROM client_holding hl, account acctable";
                    lcSQLStatement += " WHERE hl.acccode = acctable.acccode";
                    lcSQLStatement += " AND hl.acc_type = acctable.acc_type";
                    lcSQLStatement += " AND hl.qty > 0";
                    lcSQLStatement += " AND hl.scripcode != 'CASHEQT'";
                    lcSQLStatement += " AND hl.scripcode != 'FOBAL'";
                    lcSQLStatement += " AND hl.acc_type = '" + loLdcommon.gcFirmnumber + "' ";
                    lcSQLStatement = lcSQLStatement + tcDematdetails + " ";
                    lcSQLStatement += " AND hl.holdingdate <= TO_DATE('" + tdHoldingupto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                    lcSQLStatement += " AND acctable.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement += " acctable.ac_type = '2'";
                    lcSQLStatement += " AND acctable.status != 'C'";
                    lcSQLStatement += " AND hl.status = 'A'";
                    lcSQLStatement += " AND hl.acc_firm = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement = lcSQLStatement + " 1 = 1 " + mBranchFilter + mBranchCode2 + mBranchCode1 + mBranchCode3;
                    lcSQLStatement += " GROUP BY acctable.acccode, hl.scripcode), ";
                }
                // netpos joins each holding to its ledger, balance and obligation totals, using 0
                // where none exists, and drops locked accounts.
                lcSQLStatement += " netpos AS (SELECT ch.code";
                lcSQLStatement += ", ch.scripcode";
                lcSQLStatement += ", ch.nsecashsymbol";
                lcSQLStatement += ", ch.qty";
                lcSQLStatement += ", NVL(cb.qty, 0) ledgerqty";
                lcSQLStatement += ", NVL(lb.balance, 0) ledgerbalance";
                lcSQLStatement += ", NVL(ob.obligqty, 0) obligqty";
                // The free quantity is the holding minus obligations, never below zero. A holding
                // of 100 with 30 obligated gives 70, while 100 with 120 obligated gives 0.
                lcSQLStatement += ", (CASE WHEN ch.qty - NVL(ob.obligqty, 0) > 0 THEN ch.qty - NVL(ob.obligqty, 0) ELSE 0 END) freeqty";
                lcSQLStatement += " FROM clienthold ch";
                lcSQLStatement += " LEFT OUTER JOIN clientbal cb ON cb.code = ch.code AND cb.scripcode = ch.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN ledbal lb ON lb.code = ch.code AND lb.scripcode = ch.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN oblig ob ON ob.code = ch.code AND ob.scripcode = ch.scripcode";
                lcSQLStatement += " WHERE ch.code NOT IN (SELECT ac_code FROM lockacc)";
                lcSQLStatement += "), ";
                // Payouts count from tdPayoutdate through seven days later, both ends inclusive. A
                // payout date of 10-Mar covers 10-Mar to 17-Mar.
                DateTime mPayoutfrom = tdPayoutdate;
                DateTime mPayoutto = tdPayoutdate.AddDays(7);
                if (!string.IsNullOrEmpty(tcBranchFilter))
                {
                    mBranchFilter = " AND (" + tcBranchFilter.Replace("|", " OR ") + ")";
                }
                // payout merges trade buys as payout quantity, auctions as payin quantity and
                // shortages as negative payin quantity. The three parts are then grouped per
                // client and scrip.
                lcSQLStatement += " payout AS (SELECT po.code";
                lcSQLStatement += ", po.scripcode";
                // When tnShortageacrossproduct is 0, rows are kept per segment. Otherwise every
                // row is labelled 'ALL' and segments are merged in the GROUP BY below.
                if (tnShortageacrossproduct == 0)
                {
                    lcSQLStatement += ", po.segment";
                }
                else
                {
                    lcSQLStatement += ", 'ALL' segment";
                }
                lcSQLStatement += ", MAX(po.settno) settno";
                lcSQLStatement += ", SUM(po.payoutqty) payoutqty";
                lcSQLStatement += ", SUM(po.payinqty) payinqty";
                // With tnDonotSquareoff set, square-off quantities are ignored and netqty equals
                // the payout quantity. Otherwise a payout of 100 with 20 squared off gives a
                // netqty of 80.
                if (tnDonotSquareoff == 0)
                {
                    lcSQLStatement += ", SUM(po.sqoffqty) sqoffqty";
                    lcSQLStatement += ", SUM(po.payoutqty - po.sqoffqty) netqty";
                }
                else
                {
                    lcSQLStatement += ", 0 sqoffqty";
                    lcSQLStatement += ", SUM(po.payoutqty) netqty";
                }
                // Only open ('O') buy trades with a positive quantity, outside CASHEQT and within
                // the payout window are read. The branch filter and mBranchCode6 apply to them.
                lcSQLStatement += " FROM (SELECT tr.code";
                lcSQLStatement += ", tr.scripcode";
                lcSQLStatement += ", tr.segment";
                lcSQLStatement += ", tr.settno";
                lcSQLStatement += ", tr.qty payoutqty, 0 payinqty, tr.sqoffqty";
                lcSQLStatement += " FROM trade_obligation tr, account acctable";
                lcSQLStatement += " WHERE tr.code = acctable.acccode AND tr.acc_type = acctable.acc_type";
                lcSQLStatement += " AND tr.buysell = 'B'";
                lcSQLStatement += " AND tr.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                lcSQLStatement += " tr.qty > 0";
                lcSQLStatement += " AND tr.scripcode != 'CASHEQT'";
                lcSQLStatement += " AND tr.payoutdate >= TO_DATE('" + mPayoutfrom.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                lcSQLStatement += " AND tr.payoutdate <= TO_DATE('" + mPayoutto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                lcSQLStatement += " AND tr.status = 'O'";
                lcSQLStatement = lcSQLStatement + " AND 1 = 1" + mBranchFilter + " " + mBranchCode6;
                lcSQLStatement += " UNION ALL";
                // Auction rows carry their quantity as payin and take no branch filter. Their
                // square-off quantity is zeroed when tnDonotSquareoff is 1.
                lcSQLStatement += " SELECT au.code";
                lcSQLStatement += ", au.scripcode";
                lcSQLStatement += ", au.segment";
                lcSQLStatement += ", au.settno";
                lcSQLStatement += ", 0 payoutqty, au.qty payinqty";
                if (tnDonotSquareoff == 1)
                {
                    lcSQLStatement += ", 0 sqoffqty";
                    lcSQLStatement += " FROM auction_obligation au, account acctable";
                }
                else
                {
                    lcSQLStatement += ", au.sqoffqty";
                    lcSQLStatement += " FROM auction_obligation au, account acctable";
                }
                lcSQLStatement += " WHERE au.code = acctable.acccode AND au.acc_type = acctable.acc_type";
                lcSQLStatement += " AND au.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                lcSQLStatement += " au.qty > 0";
                lcSQLStatement += " AND au.payoutdate >= TO_DATE('" + mPayoutfrom.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                lcSQLStatement += " AND au.payoutdate <= TO_DATE('" + mPayoutto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                lcSQLStatement += " AND au.scripcode != 'CASHEQT'";
                lcSQLStatement += " UNION ALL";
                // Shortages enter as negative payin. For example, a shortage of 15 adds -15 to
                // payinqty and nothing to payoutqty or sqoffqty.
                lcSQLStatement += " SELECT sh.code";
                lcSQLStatement += ", sh.scripcode";
                lcSQLStatement += ", sh.segment";
                lcSQLStatement += ", sh.settno";
                if (!string.IsNullOrEmpty(tcBranchFilter))
                {
                    mBranchFilter = " AND (" + tcBranchFilter.Replace("|", " OR ") + ")";
                }
                lcSQLStatement += ", 0 payoutqty, -1 * sh.qty payinqty, 0 sqoffqty";
                lcSQLStatement += " FROM shortage_obligation sh, account acctable";
                lcSQLStatement += " WHERE sh.code = acctable.acccode AND sh.acc_type = acctable.acc_type";
                lcSQLStatement += " AND sh.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                lcSQLStatement += " sh.qty > 0";
                lcSQLStatement += " AND sh.payoutdate >= TO_DATE('" + mPayoutfrom.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                lcSQLStatement += " AND sh.payoutdate <= TO_DATE('" + mPayoutto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY') ";
                lcSQLStatement += " AND sh.scripcode != 'CASHEQT'";
                lcSQLStatement = lcSQLStatement + " AND 1 = 1" + mBranchFilter + " " + mBranchCode2;
                // The inner union is closed and aliased po, so the GROUP BY below can name its
                // columns.
                lcSQLStatement += ") po";
                if (tnShortageacrossproduct == 0)
                {
                    lcSQLStatement += " GROUP BY po.code";
                    lcSQLStatement += ", po.scripcode";
                    lcSQLStatement += ", po.segment";
                }
                else
                {
                    lcSQLStatement += " GROUP BY po.code";
                    lcSQLStatement += ", po.scripcode";
                }
                lcSQLStatement += "), ";
                // sqoff totals square-off quantity per client and scrip across all segments of
                // payout. With tnDonotSquareoff set, it reports 0 for each pair.
                if (tnDonotSquareoff == 0)
                {
                    lcSQLStatement += " sqoff AS (SELECT code, scripcode, SUM(sqoffqty) sqoffqty";
                    lcSQLStatement += " FROM payout GROUP BY code, scripcode), ";
                }
                else
                {
                    lcSQLStatement += " sqoff AS (SELECT code";
                    lcSQLStatement += ", scripcode";
                    lcSQLStatement += ", 0 sqoffqty";
                    lcSQLStatement += " FROM payout GROUP BY code, scripcode), ";
                }
                // exchpos is open settlement trades minus deliveries for the bound exchange code.
                // For example, a trade of 50 and a delivery of 20 give an exchqty of 30.
                lcSQLStatement += " exchpos AS (SELECT es.code";
                lcSQLStatement += ", es.scripcode";
                lcSQLStatement += ", SUM(es.qty) exchqty";
                lcSQLStatement += " FROM (SELECT st.code, st.scripcode, st.qty";
                lcSQLStatement += " FROM settlement_trade st WHERE st.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                lcSQLStatement += " st.qty > 0";
                lcSQLStatement += " AND st.status = 'O'";
                lcSQLStatement += " AND st.scripcode IN (SELECT scripcode FROM scrip WHERE scrip.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND st.code IN (SELECT acccode FROM account WHERE account.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND st.exchangecode = :exchangecode";
                lcSQLStatement += " UNION ALL";
                lcSQLStatement += " SELECT sd.code, sd.scripcode, -1 * sd.qty";
                lcSQLStatement += " FROM settlement_delivery sd";
                lcSQLStatement += " WHERE sd.exchangecode = :exchangecode";
                lcSQLStatement += " AND sd.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += " AND sd.qty > 0";
                lcSQLStatement += " AND sd.scripcode IN (SELECT scripcode FROM scrip WHERE scrip.acc_type = '" + loLdcommon.gcFirmnumber + "')";
                lcSQLStatement += ") es";
                lcSQLStatement += " GROUP BY es.code, es.scripcode), ";
                // Picks the source of the client–beneficiary–scrip selection. The staged setclient
                // rows come first, then approved client requests when tnAngleselection is 2, and
                // otherwise every free beneficiary position.
                if (mxmlfileexists)
                {
                    lcSQLStatement += " selected AS (SELECT code";
                    lcSQLStatement += ", bencode";
                    lcSQLStatement += ", procflag";
                    lcSQLStatement += ", scripcode";
                    lcSQLStatement += ", qty";
                    lcSQLStatement += ", payoutscripwise, nsecashsymbol, transfermode";
                    lcSQLStatement += " FROM setclient)";
                }
                else if (tnAngleselection == 2)
                {
                    lcSQLStatement += " selected AS (SELECT rq.code";
                    lcSQLStatement += ", bm.bencode";
                    lcSQLStatement += ", sm.procflag";
                    lcSQLStatement += ", rq.scripcode";
                    lcSQLStatement += ", SUM(rq.qty) qty";
                    lcSQLStatement += ", 0 payoutscripwise, ' ' nsecashsymbol, TO_NUMBER(NULL) transfermode";
                    lcSQLStatement += " FROM client_request rq, benmaster bm, scripmst sm";
                    lcSQLStatement += " WHERE rq.bencode = bm.bencode";
                    lcSQLStatement += " AND rq.scripcode = sm.scripcode";
                    lcSQLStatement += " AND rq.status = 'P'";
                    lcSQLStatement += " GROUP BY rq.code, bm.bencode, sm.procflag, rq.scripcode)";
                }
                else
                {
                    lcSQLStatement += " selected AS (SELECT bp.code";
                    lcSQLStatement += ", bp.bencode";
                    lcSQLStatement += ", sm.procflag";
                    lcSQLStatement += ", bp.scripcode";
                    lcSQLStatement += ", bp.freeqty qty";
                    lcSQLStatement += ", 0 payoutscripwise, ' ' nsecashsymbol, TO_NUMBER(NULL) transfermode";
                    lcSQLStatement += " FROM benpos bp, scripmst sm";
                    lcSQLStatement += " WHERE bp.scripcode = sm.scripcode)";
                }
                // Each output row starts unselected ('N') in select_scrip. tpqty starts at 0 and
                // may be filled from obligations later.
                lcSQLStatement += " SELECT 'N' AS select_scrip";
                lcSQLStatement += ", np.code";
                lcSQLStatement += ", bp.bencode";
                lcSQLStatement += ", np.scripcode";
                lcSQLStatement += ", np.nsecashsymbol";
                lcSQLStatement += ", sm.scripname";
                lcSQLStatement += ", sm.procflag";
                lcSQLStatement += ", po.settno";
                lcSQLStatement += ", NVL(bp.isin, sm.isin) isin";
                // tnIsincheck is written into the SQL as a number. When it is 1, a beneficiary
                // ISIN that differs from the scrip ISIN gives isinmatch 'N', and a blank scrip
                // ISIN gives isinexists 'N'.
                lcSQLStatement = lcSQLStatement + ", (CASE WHEN " + tnIsincheck.ToString() + " = 1 AND bp.isin != sm.isin THEN 'N' ELSE 'Y' END) isinmatch";
                lcSQLStatement = lcSQLStatement + ", (CASE WHEN " + tnIsincheck.ToString() + " = 1 AND NVL(sm.isin, ' ') = ' ' THEN 'N' ELSE 'Y' END) isinexists";
                lcSQLStatement += ", np.qty holdingqty";
                lcSQLStatement += ", np.freeqty";
                lcSQLStatement += ", NVL(po.payoutqty, 0) payoutqty";
                lcSQLStatement += ", NVL(po.netqty, 0) netqty";
                lcSQLStatement += ", NVL(sq.sqoffqty, 0) sqoffqty";
                if (tnAngleselection == 2)
                {
                    lcSQLStatement += ", NVL(rq.qty, 0) reqqty";
                    lcSQLStatement += ", rq.reqno";
                    lcSQLStatement += ", rq.reqdate";
                }
                lcSQLStatement += ", NVL(ep.exchqty, 0) exchqty";
                lcSQLStatement += ", NVL(db.dematqty, 0) dematqty";
                lcSQLStatement += ", NVL(pl.pledgeqty, 0) pledgeqty";
                lcSQLStatement += ", np.ledgerbalance";
                // The transfer mode comes from the selection first, then from trmode, and is 0
                // when neither has one.
                lcSQLStatement += ", NVL(sc.transfermode, NVL(tm.transfermode, 0)) transfermode";
                lcSQLStatement += ", NVL(sc.payoutscripwise, 0) payoutscripwise";
                // The proposed quantity is the smaller of the client's free quantity and the
                // beneficiary's free quantity. A client free quantity of 70 against a beneficiary
                // free quantity of 40 gives 40.
                lcSQLStatement += ", (CASE WHEN np.freeqty > bp.freeqty THEN bp.freeqty ELSE np.freeqty END) qty";
                lcSQLStatement += ", 0 tpqty";
                // With clearance in force, clearflag is 'Y' only when the demat quantity covers
                // the client's free quantity. In no-clearance mode both flags are always 'Y'.
                if (!mNoclearence)
                {
                    lcSQLStatement += ", (CASE WHEN NVL(db.dematqty, 0) >= np.freeqty THEN 'Y' ELSE 'N' END) clearflag";
                    lcSQLStatement += ", 'N' noclearance";
                }
                else
                {
                    lcSQLStatement += ", 'Y' clearflag";
                    lcSQLStatement += ", 'Y' noclearance";
                }
                // netpos drives the result. The inner joins to scripmst, clientmst, selected and
                // benpos remove any position without a scrip, account, selection or beneficiary
                // holding.
                lcSQLStatement += " FROM netpos np";
                lcSQLStatement += " JOIN scripmst sm ON sm.scripcode = np.scripcode";
                lcSQLStatement += " JOIN clientmst cm ON cm.acccode = np.code";
                // The selection decides which beneficiary is paired with each client position, and
                // benpos must hold that same scrip.
                lcSQLStatement += " JOIN selected sc ON sc.code = np.code AND sc.scripcode = np.scripcode";
                lcSQLStatement += " JOIN benpos bp ON bp.bencode = sc.bencode AND bp.scripcode = np.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN payout po ON po.code = np.code AND po.scripcode = np.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN sqoff sq ON sq.code = np.code AND sq.scripcode = np.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN exchpos ep ON ep.code = np.code AND ep.scripcode = np.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN dematbal db ON db.bencode = bp.bencode AND db.scripcode = np.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN pledge pl ON pl.bencode = bp.bencode AND pl.scripcode = np.scripcode";
                lcSQLStatement += " LEFT OUTER JOIN trmode tm ON tm.mem_code = np.code AND tm.scrip_cd = np.scripcode";
                // When segments are kept apart, the transfer mode must also match the payout row's
                // segment.
                if (tnShortageacrossproduct == 0)
                {
                    lcSQLStatement += " AND tm.ac_type = po.segment";
                }
                // In request mode the pending request's quantity, number and date are joined in.
                // The request must be approved, not cancelled, still valid and due by tdTodaydate.
                if (tnAngleselection == 2)
                {
                    lcSQLStatement += " LEFT OUTER JOIN client_request rq ON rq.code = np.code AND rq.scripcode = np.scripcode";
                    lcSQLStatement += " AND rq.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                    lcSQLStatement += " AND rq.status = 'P'";
                    lcSQLStatement += " AND rq.bencode = bp.bencode";
                    lcSQLStatement += " AND rq.qty > 0";
                    lcSQLStatement += " AND rq.reqtype = 'T'";
                    lcSQLStatement += " AND rq.reqdate <= TO_DATE('" + tdTodaydate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                    lcSQLStatement += " AND rq.cancelled = 'N'";
                    lcSQLStatement += " AND rq.approved = 'Y'";
                    lcSQLStatement += " AND rq.acc_firm = '" + loLdcommon.gcFirmnumber + "'";
                    lcSQLStatement += " AND rq.dp_id IS NOT NULL";
                    lcSQLStatement += " AND rq.validupto >= TO_DATE('" + tdTodaydate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                    lcSQLStatement += " AND rq.execdate <= TO_DATE('" + tdTodaydate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                }
                // Both forms of the WHERE clause require positive client and beneficiary free
                // quantities, a pledge total below the beneficiary's free quantity, an account
                // that is not closed, a non-null procflag and no lock. Only the clearance form
                // also requires demat quantity.
                if (!mNoclearence)
                {
                    lcSQLStatement += " WHERE np.freeqty > 0";
                    lcSQLStatement += " AND bp.freeqty > 0";
                    lcSQLStatement += " AND NVL(pl.pledgeqty, 0) < bp.freeqty";
                    lcSQLStatement += " AND NVL(db.dematqty, 0) > 0";
                    lcSQLStatement += " AND cm.status != 'C'";
                    lcSQLStatement += " AND sm.procflag IS NOT NULL";
                    lcSQLStatement += " AND np.code NOT IN (SELECT ac_code FROM lockacc)";
                }
                else
                {
                    lcSQLStatement += " WHERE np.freeqty > 0";
                    lcSQLStatement += " AND bp.freeqty > 0";
                    lcSQLStatement += " AND NVL(pl.pledgeqty, 0) < bp.freeqty";
                    lcSQLStatement += " AND cm.status != 'C'";
                    lcSQLStatement += " AND sm.procflag IS NOT NULL";
                    lcSQLStatement += " AND np.code NOT IN (SELECT ac_code FROM lockacc)";
                }
                // CASHEQT and FOBAL scrips are never offered for transfer.
                lcSQLStatement += " AND np.scripcode != 'CASHEQT'";
                lcSQLStatement += " AND np.scripcode != 'FOBAL'";
                // With staged XML rows, a position is kept only if setclient holds its client,
                // beneficiary and scrip. In mode 50, the symbol and payout flag must match as
                // well.
                if (mxmlfileexists)
                {
                    if (tnAngleselection == 50)
                    {
                        lcSQLStatement += " AND EXISTS (SELECT 1 FROM setclient st";
                        lcSQLStatement += " WHERE st.code = np.code";
                        lcSQLStatement += " AND st.bencode = bp.bencode";
                        lcSQLStatement += " AND st.nsecashsymbol = np.nsecashsymbol";
                        lcSQLStatement += " AND st.payoutscripwise = NVL(sc.payoutscripwise, 0)";
                        lcSQLStatement += " AND st.scripcode = np.scripcode)";
                    }
                    else
                    {
                        lcSQLStatement += " AND EXISTS (SELECT 1 FROM setclient st";
                        lcSQLStatement += " WHERE st.code = np.code";
                        lcSQLStatement += " AND st.bencode = bp.bencode";
                        lcSQLStatement += " AND st.scripcode = np.scripcode)";
                    }
                }
                else
                {
                    lcSQLStatement += " AND EXISTS (SELECT 1 FROM benpos st";
                    lcSQLStatement += " WHERE st.code = np.code";
                    lcSQLStatement += " AND st.bencode = bp.bencode";
                    lcSQLStatement += " AND st.scripcode = np.scripcode)";
                }
                // The remaining NOT EXISTS tests drop a position whose scrip is locked for the
                // account, whose account or beneficiary is frozen, whose scrip is suspended, that
                // has a pending transfer, a DP freeze or a client block.
                lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM locksett ls";
                lcSQLStatement += " WHERE ls.ac_code = np.code";
                lcSQLStatement += " AND ls.scripcode = np.scripcode";
                lcSQLStatement += " AND ls.status = 'L'";
                lcSQLStatement += " AND ls.so_ftype = 'S'";
                lcSQLStatement += " AND ls.pertono_s IS NOT NULL";
                lcSQLStatement += " AND ls.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM freeze_account fa";
                lcSQLStatement += " WHERE fa.acccode = np.code";
                lcSQLStatement += " AND fa.status = 'F'";
                lcSQLStatement += " AND fa.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM freeze_account fb WHERE fb.acccode = bp.bencode";
                lcSQLStatement += " AND fb.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM scrip_suspension ss WHERE ss.scripcode = np.scripcode";
                lcSQLStatement += " AND ss.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM pending_transfer pt WHERE pt.code = np.code AND pt.scripcode = np.scripcode";
                lcSQLStatement += " AND pt.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM dp_freeze df WHERE df.bencode = bp.bencode AND df.scripcode = np.scripcode";
                lcSQLStatement += " AND df.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND NOT EXISTS (SELECT 1 FROM client_block cbk WHERE cbk.acccode = np.code";
                lcSQLStatement += " AND cbk.acc_type = '" + loLdcommon.gcFirmnumber + "'";
                lcSQLStatement += ")";
                lcSQLStatement += " AND cm.acccode IS NOT NULL";
                // Stays empty when tcStatus is "ALL", so no status parameters are bound.
                string[] laStatus = new string[0];
                if (tcStatus != "ALL")
                {
                    // "A|B" produces " AND (cm.status = :status0 OR cm.status = :status1)".
                    // Enumerable.Range numbers the placeholders, and the loop below binds the
                    // values.
                    laStatus = tcStatus.Split('|');
                    lcSQLStatement = lcSQLStatement + " AND (cm.status = :status" + string.Join(" OR cm.status = :status", Enumerable.Range(0, laStatus.Length)) + ")";
                }

                // A fresh adapter is built for the main query so its parameters do not mix with
                // those of earlier commands.
                OracleDataAdapter loResultadapter = new OracleDataAdapter(lcSQLStatement, loLdcommon.gcConn);
                // Binding by name is required because :dpid and :exchangecode each appear twice in
                // the text.
                loResultadapter.SelectCommand.BindByName = true;
                loResultadapter.SelectCommand.Parameters.Add("dpid", OracleDbType.Varchar2).Value = tcDpid;
                loResultadapter.SelectCommand.Parameters.Add("exchangecode", OracleDbType.Varchar2).Value = tcExchangecode;
                for (int lnS = 0; lnS < laStatus.Length; lnS++)
                {
                    // Spaces and single quotes are stripped from each status, so "'A'" binds as A.
                    loResultadapter.SelectCommand.Parameters.Add("status" + lnS.ToString(), OracleDbType.Varchar2).Value = laStatus[lnS].Trim().Trim('\'');
                }
                // Disposes the adapter left from the transfermode lookup before the new one is
                // stored on loLdcommon.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = loResultadapter;
                loLdcommon.moDataadapter.Fill(foResult);
                // DefaultView.ToTable returns a new table in the sorted order. Mode 50 sorts by
                // ISIN first, and the others sort by scrip name first.
                if (tnAngleselection == 50)
                {
                    foResult.DefaultView.Sort = "isin,bencode, settno, code, nsecashsymbol";
                    foResult = foResult.DefaultView.ToTable();
                }
                else
                {
                    foResult.DefaultView.Sort = "scripname,isin,bencode, settno, code";
                    foResult = foResult.DefaultView.ToTable();
                }
                // An empty result is reported as "Nothing to transfer" rather than returned as an
                // empty DataSet.
                if (foResult.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loLdcommon.gcErrormessage = "Nothing to transfer";
                    return null;
                }

                // The second returned table. In request-processing mode it also decides which
                // result rows survive.
                DataTable foObligresult = new DataTable();
                lcSQLStatement = string.Empty;
                // When tnMarformula is 0, open buy obligations are read for the bound exchange,
                // book type and settlement. Otherwise margin obligations are read with no exchange
                // filter.
                if (tnMarformula == 0)
                {
                    lcSQLStatement += "SELECT acctable.acccode Acccode";
                    lcSQLStatement += ", ob.code";
                    lcSQLStatement += ", ob.scripcode";
                    lcSQLStatement += ", scrip.cd_demat procflag";
                    lcSQLStatement += ", SUM(ob.qty) qty";
                    lcSQLStatement += " FROM obligation ob, scrip, account acctable";
                    lcSQLStatement += " WHERE ob.scripcode = scrip.scripcode";
                    lcSQLStatement += " AND ob.code = acctable.acccode";
                    lcSQLStatement += " AND ob.acc_type = scrip.acc_type";
                    lcSQLStatement += " AND ob.acc_type = acctable.acc_type";
                    lcSQLStatement += " AND ob.buysell = 'B'";
                    lcSQLStatement += " AND ob.qty > 0";
                    lcSQLStatement += " AND scrip.scripcode != 'CASHEQT'";
                    lcSQLStatement += " AND ob.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement += " scrip.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement += " ob.status = 'O'";
                    lcSQLStatement += " AND acctable.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement += " acctable.status != 'C'";
                    lcSQLStatement += " AND ob.exchangecode = :exchangecode AND ";
                    lcSQLStatement += " ob.booktypecode = :booktypecode AND ";
                    lcSQLStatement = lcSQLStatement + " ob.settlement = " + tnSettlement.ToString() + " " + mBranchCode1 + mBranchCode3;
                    // tcGrossdetails is appended after its ledger.acccode and ledger.scripcode
                    // references are renamed to the acctable and ob aliases used in this query.
                    lcSQLStatement += tcGrossdetails.Replace("ledger.acccode", "acctable.acccode").Replace("ledger.scripcode", "ob.scripcode");
                }
                else
                {
                    // This form selects ob.code twice. The margin sub-query below supplies the
                    // qty.
                    lcSQLStatement += "SELECT acctable.acccode Acccode, ob.code, ob.scripcode, scrip.cd_demat procflag";
                    lcSQLStatement += ", ob.code";
                    lcSQLStatement += ", SUM(ob.qty) qty";
                    lcSQLStatement += " FROM (SELECT mg.code";
                    lcSQLStatement += ", mg.scripcode";
                    lcSQLStatement += ", mg.acc_type";
                    // Each margin row counts the smaller of its margin and holding quantities. A
                    // margin of 50 against a holding of 30 gives 30.
                    lcSQLStatement += ", (CASE WHEN mg.marginqty > mg.holdqty THEN mg.holdqty ELSE mg.marginqty END) qty";
                    lcSQLStatement += " FROM margin_obligation mg";
                    lcSQLStatement += " WHERE mg.marginqty > 0) ob, scrip, account acctable";
                    lcSQLStatement += " WHERE ob.scripcode = scrip.scripcode";
                    lcSQLStatement += " AND ob.code = acctable.acccode";
                    lcSQLStatement += " AND ob.acc_type = scrip.acc_type";
                    lcSQLStatement += " AND ob.acc_type = acctable.acc_type";
                    lcSQLStatement += " AND ob.qty > 0";
                    lcSQLStatement += " AND scrip.scripcode != 'CASHEQT'";
                    lcSQLStatement += " AND ob.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement += " scrip.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement += " acctable.status != 'C'";
                    lcSQLStatement += " AND acctable.acc_type = '" + loLdcommon.gcFirmnumber + "' AND ";
                    lcSQLStatement += " 1 = 1";
                    lcSQLStatement += " ";
                    lcSQLStatement = lcSQLStatement + " " + mBranchCode1 + mBranchCode3 + tcGrossdetails.Replace("ledger.acccode", "acctable.acccode").Replace("ledger.scripcode", "ob.scripcode");
                }
                // Built on the same connection. Only the tnMarformula = 0 text contains bind
                // placeholders.
                OracleDataAdapter loObligadapter = new OracleDataAdapter(lcSQLStatement, loLdcommon.gcConn);
                // The margin form has no :exchangecode or :booktypecode, so no parameters are
                // added to it.
                if (tnMarformula == 0)
                {
                    loObligadapter.SelectCommand.BindByName = true;
                    loObligadapter.SelectCommand.Parameters.Add("exchangecode", OracleDbType.Varchar2).Value = tcExchangecode;
                    loObligadapter.SelectCommand.Parameters.Add("booktypecode", OracleDbType.Varchar2).Value = tcBooktypecode;
                }
                // Disposes the main query's adapter. foResult has already been filled and keeps
                // its rows.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = loObligadapter;
                loLdcommon.moDataadapter.Fill(foObligresult);
                // With tnProcessrequest = 1, result rows with no matching obligation are dropped,
                // and the rest take the obligation quantity.
                if (tnProcessrequest == 1)
                {
                    // Walking from the last row keeps the indices of rows not yet visited
                    // unchanged, even when Delete removes a row at once.
                    for (int lnI = foResult.Rows.Count - 1; lnI >= 0; lnI += -1)
                    {
                        // The row's code is used for both Acccode and code, and all values sit in
                        // single quotes in the Select filter. Only the first match is used.
                        DataRow[] dr = foObligresult.Select("Acccode='" + foResult.Rows[lnI]["code"]?.ToString() + "' AND code='" + foResult.Rows[lnI]["code"]?.ToString() + "' AND scripcode='" + foResult.Rows[lnI]["scripcode"]?.ToString() + "' AND procflag='" + foResult.Rows[lnI]["procflag"]?.ToString() + "'");
                        if (dr.Length == 0)
                        {
                            foResult.Rows[lnI].Delete();
                        }
                        else
                        {
                            // qty is overwritten with the obligation quantity. tpqty is set only
                            // when that quantity is positive, so a 0 match keeps tpqty at 0.
                            foResult.Rows[lnI]["qty"] = dr[0]["qty"];
                            if (Convert.ToDouble(dr[0]["qty"]) > 0)
                            {
                                foResult.Rows[lnI]["tpqty"] = dr[0]["qty"];
                            }
                        }
                    }
                    // Confirms the deletions so the returned table holds only the kept rows and
                    // Rows.Count excludes the removed ones.
                    foResult.AcceptChanges();
                }
                // The success message carries the final row count, for example "OK 12". Callers
                // check its first two characters.
                loLdcommon.gcErrormessage = "OK " + foResult.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // Table order matters to callers: index 0 is the transfer candidates and index 1
                // is the obligation rows.
                Retdataset.Tables.Add(foResult);
                Retdataset.Tables.Add(foObligresult);
                // Releases the helper tables. The two tables in Retdataset are kept for the
                // caller.
                lcSQLStatement = null;
                aRsetupparameters?.Dispose();
                aRsetupparameters = null;
                aRSettlementmaster?.Dispose();
                aRSettlementmaster = null;
                aRdpmaster?.Dispose();
                aRdpmaster = null;
                aRTransfermode?.Dispose();
                aRTransfermode = null;
                aRBenmaster?.Dispose();
                return Retdataset;
            }
            catch (Exception loException)
            {
                // The line number stays 0 unless the stack trace contains "line N" somewhere after
                // its first character.
                int lnRow = 0;
                if (Regex.IsMatch(loException.StackTrace, "line [0-9]+"))
                {
                    if (Regex.Match(loException.StackTrace, "line [0-9]+").Index > 0)
                    {
                        lnRow = Convert.ToInt32(Regex.Match(loException.StackTrace, "line ([0-9]+)").Groups[1].Value);
                    }
                }
                // The message reads "Error => <message>", then on a new line "Source =>
                // beneficiarytoclient; Row => N".
                loLdcommon.gcErrormessage = "Error => " + loException.Message + Environment.NewLine + "Source => " + MethodBase.GetCurrentMethod().Name + "; Row => " + lnRow.ToString();
                // The last SQL text in lcSQLStatement is logged with the stack trace, firm and
                // user, which helps find the failing query.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSQLStatement);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return null;
            }
            finally
            {
                // Runs after every return inside the try, success included, so no adapter is left
                // on loLdcommon.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and set to null each time, so loLdcommon cannot be
                // reused for another call without a new gcConn.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
