/*
 * Reads three XML files of pledge, MTF pledge and re-pledge rows, keeps the rows whose SETT_QTY is
 * not zero, and sends each group to the database procedure LC_PLEDGETOCLIENT_SAVE in one
 * array-bound PL/SQL call. It can then insert one lvcorprepplgcount row per record of a fourth XML
 * file. All of these statements run on the connection held by the passed ldclasslibrary, after one
 * BeginTransaction and before one Commit, with a Rollback if anything throws. The three groups
 * reuse one set of column lists and OracleParameter objects, which are replaced between groups.
 * Status text goes back through gcErrormessage, and once the try block is entered the connection
 * is disposed and gcConn is set to null whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Ldcommon;

namespace beneficiarytoclient
{
    public partial class bentoclient : BllDisposable
    {
        /// <summary>
        /// Returns the string "False" after a successful commit and null on any failure, with the
        /// reason left in loLdcommon.gcErrormessage. tcReqXmlfile may be null or empty to skip the
        /// request inserts, but the other three file names are read unconditionally.
        /// loLdcommon.gcConn must already be open, and it is disposed and set to null before the
        /// method returns from inside the try, so the caller needs a new connection for any later
        /// call.
        /// </summary>
        public string SavePledgetoclient(string tcPledgeXmlFileName, string tcRePledgeXmlFilename, ldclasslibrary loLdcommon, DateTime tdExecutiondate, string tcMachineIP, string tcReqXmlfile, string tcMtfPledgeXmlFilename)
        {
            // 07-11-2018 Code added for validating connection string
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                // This return and the one below come before the try, so the finally block does not
                // run for them and gcConn stays on loLdcommon instead of being disposed.
                loLdcommon.gcErrormessage = "Unable to access connection string.Please contact administrator..";
                return null;
            }
            // On a 64-bit OS only a 64-bit process may continue; a 32-bit process sets the
            // message, closes the connection and returns null before any file is read.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Please contact administrator fro Resolution...";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            // One command object serves all three procedure calls and every request insert; each
            // use resets its text, parameters and ArrayBindCount.
            OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            loCommand.CommandType = CommandType.Text;
            // Stays null until every pledge row has been collected, so the catch block rolls back
            // only when BeginTransaction has actually run.
            OracleTransaction loOtransaction = null;
            // Holds the last PL/SQL block built, which the catch block passes to WriteToErrorLog;
            // it stays empty if the failure happens before the first block is built.
            string lcSql = string.Empty;
            try
            {
                // ReadXml fills each table's rows and columns from its file; a missing file or
                // unreadable XML throws into the catch before any transaction exists.
                DataTable loPledgeDataTable = new DataTable();
                loPledgeDataTable.ReadXml(tcPledgeXmlFileName);
                DataTable loMTFPledgeDataTable = new DataTable();
                loMTFPledgeDataTable.ReadXml(tcMtfPledgeXmlFilename);

                DataTable loRePledgeDataTable = new DataTable();
                loRePledgeDataTable.ReadXml(tcRePledgeXmlFilename);

                // These lists are filled in lockstep, one entry per kept row, so every array bound
                // below has the same length as lcApcoboidList, which sets ArrayBindCount.
                List<string> lcApcoboidList = new List<string>();
                List<string> lcOnlboidList = new List<string>();
                List<string> lcIsincodeList = new List<string>();

                List<DateTime> lcsettdate = new List<DateTime>();
                List<double> lcsettqty = new List<double>();
                List<int> lcsettflag = new List<int>();
                List<double> lnContracteddtotal = new List<double>();
                List<double> lnContractedbtotal = new List<double>();
                List<long> llnClientful = new List<long>();
                List<long> llnclientrefno = new List<long>();
                List<long> llnMKtrepleglocboid = new List<long>();
                List<long> llnCltdpValue = new List<long>();
                List<long> lcGlobalScripRefno = new List<long>();
                List<long> llnLineRefNo = new List<long>();

                List<string> lcSettNoList = new List<string>();
                List<string> lcCmcpcdList = new List<string>();
                List<string> lcClicdList = new List<string>();
                List<string> lcApcocdList = new List<string>();

                List<long> llnRunnoList = new List<long>();
                List<long> llnOnlcredno = new List<long>();
                List<short> lnRecordseqnoList = new List<short>();
                List<int> lnBrokerdpidList = new List<int>();
                List<long> llnCmboidList = new List<long>();
                List<string> lcOnlcdList = new List<string>();

                // Each parameter object is created once and bound again in every group that names
                // its placeholder; only its Value array changes between groups.
                OracleParameter loClientDpIdParam = new OracleParameter("LC_PI_CLIENTDPID", OracleDbType.Char);
                OracleParameter loApcoBoidParam = new OracleParameter("LC_PI_ACPAPCOUNTBOID", OracleDbType.Char);
                OracleParameter loScripCodeParam = new OracleParameter("LC_PI_SCRIPCODE", OracleDbType.Char);
                OracleParameter loSettQtyParam = new OracleParameter("LC_PI_SETT_QTY", OracleDbType.Double);
                OracleParameter loOnlGroupParam = new OracleParameter("LC_PI_ONLGROUP", OracleDbType.Double);
                OracleParameter loExecutionDateParam = new OracleParameter("LC_PI_ExecutionDate", OracleDbType.Date);
                // Bound under the name loobject_coll, which in the PL/SQL text is also a local
                // variable: ":loobject_coll" with a colon refers to this bind parameter, while
                // bare loobject_coll refers to the declared Execution_Date_T collection.
                OracleParameter loSettDateParam = new OracleParameter("loobject_coll", OracleDbType.Date);
                OracleParameter loClientDpValueParam = new OracleParameter("LC_PI_CLIENTDPVALUE", OracleDbType.NChar);
                OracleParameter loLocBoidParam = new OracleParameter("LC_PI_CLIENTONLACCCD", OracleDbType.NChar);
                OracleParameter loScripCodeRefNoParam = new OracleParameter("LC_PI_SCRIPCODEREFNO", OracleDbType.NChar);
                OracleParameter loRunNoParam = new OracleParameter("LC_PI_RUNNO", OracleDbType.NChar);
                OracleParameter loCreditNoParam = new OracleParameter("LC_PI_CREDITNO", OracleDbType.NChar);
                OracleParameter loOnlOplCdParam = new OracleParameter("LC_PI_ONLOPLCD", OracleDbType.NChar);
                OracleParameter loSettlementNoParam = new OracleParameter("LC_PI_SETTLEMENTNO", OracleDbType.Char);
                OracleParameter loCmaCodeParam = new OracleParameter("LC_PI_CMACODE", OracleDbType.Char);
                OracleParameter loCliCdParam = new OracleParameter("LC_PI_CLICD", OracleDbType.Char);
                OracleParameter loApcoCdParam = new OracleParameter("LC_PI_APCOCD", OracleDbType.Char);
                OracleParameter loRecordSeqNoParam = new OracleParameter("LC_PI_RECORDSEQNO", OracleDbType.Int16);
                OracleParameter loBrokerDpIdParam = new OracleParameter("LC_PI_BrokerDpId", OracleDbType.Int32);
                OracleParameter loCmBoidParam = new OracleParameter("LC_PI_CMBOID", OracleDbType.NChar);
                OracleParameter loOnlCdParam = new OracleParameter("LC_PI_ONLCD", OracleDbType.Char);

                int lnSettledRecCount = 0;
                DateTime loasondate;
                // Rows with a SETT_QTY of zero are skipped entirely, so a file of only
                // zero-quantity rows produces empty lists and no procedure call for this group.
                for (int lnRowNumber = 0; lnRowNumber <= loPledgeDataTable.Rows.Count - 1; lnRowNumber++)
                {
                    if (Convert.ToDouble(loPledgeDataTable.Rows[lnRowNumber]["SETT_QTY"]) != 0)
                    {
                        lnSettledRecCount++;
                        string lcSettlementno = Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["SETTLEMENT_NO"]);
                        lcApcoboidList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["APCOBOID"]));
                        lcOnlboidList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["ONLBOID"]));
                        lcIsincodeList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["ISIN_CODE"]));
                        // Formatting to "yyyy-MM-dd" and parsing back keeps only the calendar day,
                        // so an execution time of 14:30 becomes midnight of the same day; every
                        // kept row gets this same value.
                        lcsettdate.Add(Convert.ToDateTime(tdExecutiondate.ToString("yyyy-MM-dd")));
                        lcsettqty.Add(Convert.ToDouble(loPledgeDataTable.Rows[lnRowNumber]["SETT_QTY"]));

                        lcSettNoList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["SETTLEMENT_NO"]));
                        lcCmcpcdList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["CMCPCD"]));
                        lcClicdList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["CLICD"]));
                        lcApcocdList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["APCOCD"]));
                        // Convert.ToInt64 and the other numeric conversions throw on text that is
                        // not a number, which sends the whole run to the catch and rolls nothing
                        // back yet because no transaction exists.
                        lcGlobalScripRefno.Add(Convert.ToInt64((loPledgeDataTable.Rows[lnRowNumber]["SCRIPCODEREFNO"])));
                        llnMKtrepleglocboid.Add(Convert.ToInt64(loPledgeDataTable.Rows[lnRowNumber]["CLOBOID"]));
                        lnRecordseqnoList.Add(Convert.ToInt16((loPledgeDataTable.Rows[lnRowNumber]["RECORDSEQNO"])));
                        // One is added to every BrokerDpId read from the file, so a row carrying 4
                        // sends 5 to the procedure; the MTF and re-pledge loops do the same.
                        lnBrokerdpidList.Add((Convert.ToInt32((loPledgeDataTable.Rows[lnRowNumber]["BrokerDpId"])) + 1));
                        llnCmboidList.Add(Convert.ToInt64(loPledgeDataTable.Rows[lnRowNumber]["CMBOID"]));
                        lcOnlcdList.Add(Convert.ToString(loPledgeDataTable.Rows[lnRowNumber]["ONLCD"]));
                    }
                }
                // The transaction starts only after the plain pledge rows are collected, so
                // failures while reading the first table need no rollback.
                loOtransaction = loLdcommon.gcConn.BeginTransaction();
                // Parsed with en-US from the same "yyyy-MM-dd" text, giving midnight of the
                // execution day; it is later written with the invariant "dd-MMM-yyyy" pattern, so
                // day 5 of March becomes "05-Mar-" followed by the four-digit year, whatever the
                // machine's culture.
                loasondate = DateTime.ParseExact(tdExecutiondate.ToString("yyyy-MM-dd"), "yyyy-MM-dd", new CultureInfo("en-US"));
                if (lcApcoboidList.Count() > 0)
                {
                    // The anonymous block declares collections of database types and fills each
                    // with exactly one element by a SELECT from dual with BULK COLLECT, so the
                    // procedure receives one-element collections for date, firm number, group
                    // "06", code "CR", "1", user id and machine IP.
                    lcSql = " DECLARE ";
                    lcSql += "loobject_coll Execution_Date_T;";
                    lcSql += "loobject_coll1 LC_PI_FIRMNUMBER_T;";
                    lcSql += "loobject_coll11 LC_PI_ONLGROUP_T;loobject_coll12 LC_PI_APCOCD_T;loobject_coll13 LC_PI_ONLOPLCD_T;loobject_coll20 LC_PI_USERID_T;loobject_coll21 LC_PI_MACHINEIP_T;";
                    lcSql += "BEGIN";
                    // Firm number, user id and machine IP are pasted into the SQL text as
                    // literals, so EscapeSqlLiteral doubles their single quotes to keep each
                    // literal closed where it should be.
                    lcSql = lcSql + " SELECT '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' BULK COLLECT INTO loobject_coll1 FROM dual;";
                    lcSql += " SELECT '06' BULK COLLECT INTO loobject_coll11 FROM dual;";
                    lcSql += " SELECT 'CR' BULK COLLECT INTO loobject_coll12 FROM dual;";
                    lcSql += " SELECT '1' BULK COLLECT INTO loobject_coll13 FROM dual;";
                    lcSql = lcSql + " SELECT '" + loasondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' BULK COLLECT INTO loobject_coll FROM dual;";
                    lcSql = lcSql + " SELECT '" + EscapeSqlLiteral(loLdcommon.gcUserid) + "' BULK COLLECT INTO loobject_coll20 FROM dual; SELECT '" + EscapeSqlLiteral(tcMachineIP) + "' BULK COLLECT INTO loobject_coll21 FROM dual;";
                    // This group passes CMBOID and ONLCD as binds and NULL for the three positions
                    // that only the re-pledge group fills with RUNNO, CREDITNO and CLIENTDPVALUE.
                    lcSql += " LC_PLEDGETOCLIENT_SAVE(:LC_PI_SCRIPCODEREFNO, :LC_PI_ExecutionDate, :LC_PI_ACPAPCOUNTBOID, :LC_PI_CLIENTDPID, :LC_PI_SCRIPCODE, :LC_PI_APCOCD, :LC_PI_CLICD, :LC_PI_CMACODE, :LC_PI_SETTLEMENTNO, :loobject_coll, :LC_PI_SETT_QTY, :LC_PI_RECORDSEQNO, :LC_PI_CLIENTONLACCCD, :LC_PI_BrokerDpId, :LC_PI_CMBOID, :LC_PI_ONLCD, NULL, NULL, NULL, loobject_coll, loobject_coll1, loobject_coll11, loobject_coll12, loobject_coll13, loobject_coll20, loobject_coll21);END;";
                    loCommand.CommandType = CommandType.Text;
                    loCommand.CommandText = lcSql;
                    loCommand.BindByName = true;
                    // With ArrayBindCount set to n, ODP.NET runs the block n times, taking the
                    // i-th element of every bound array on run i; every array bound here must have
                    // n elements.
                    loCommand.ArrayBindCount = lcApcoboidList.Count();
                    loCommand.Parameters.Clear();

                    loScripCodeRefNoParam.Value = lcGlobalScripRefno.ToArray();
                    loExecutionDateParam.Value = lcsettdate.ToArray();
                    loApcoBoidParam.Value = lcApcoboidList.ToArray();
                    // The ONLBOID column feeds LC_PI_CLIENTDPID, and the CLOBOID values below feed
                    // LC_PI_CLIENTONLACCCD, so the placeholder names do not match the source
                    // columns.
                    loClientDpIdParam.Value = lcOnlboidList.ToArray();
                    loScripCodeParam.Value = lcIsincodeList.ToArray();
                    loCliCdParam.Value = lcClicdList.ToArray();
                    loApcoCdParam.Value = lcApcocdList.ToArray();
                    loSettlementNoParam.Value = lcSettNoList.ToArray();
                    loCmaCodeParam.Value = lcCmcpcdList.ToArray();
                    loSettDateParam.Value = lcsettdate.ToArray();
                    loSettQtyParam.Value = lcsettqty.ToArray();
                    loLocBoidParam.Value = llnMKtrepleglocboid.ToArray();
                    loRecordSeqNoParam.Value = lnRecordseqnoList.ToArray();
                    loBrokerDpIdParam.Value = lnBrokerdpidList.ToArray();
                    loCmBoidParam.Value = llnCmboidList.ToArray();
                    loOnlCdParam.Value = lcOnlcdList.ToArray();

                    // Parameters are added in the same order as the placeholders appear in the
                    // text, which matches both by-name and positional binding for this block.
                    loCommand.Parameters.Add(loScripCodeRefNoParam);
                    loCommand.Parameters.Add(loExecutionDateParam);
                    loCommand.Parameters.Add(loApcoBoidParam);
                    loCommand.Parameters.Add(loClientDpIdParam);
                    loCommand.Parameters.Add(loScripCodeParam);
                    loCommand.Parameters.Add(loApcoCdParam);
                    loCommand.Parameters.Add(loCliCdParam);
                    loCommand.Parameters.Add(loCmaCodeParam);
                    loCommand.Parameters.Add(loSettlementNoParam);
                    loCommand.Parameters.Add(loSettDateParam);
                    loCommand.Parameters.Add(loSettQtyParam);
                    loCommand.Parameters.Add(loRecordSeqNoParam);
                    loCommand.Parameters.Add(loLocBoidParam);
                    loCommand.Parameters.Add(loBrokerDpIdParam);
                    loCommand.Parameters.Add(loCmBoidParam);
                    loCommand.Parameters.Add(loOnlCdParam);
                    loCommand.ExecuteNonQuery();
                }

                // Fresh lists for the MTF group; llnCmboidList and lcOnlcdList are not replaced
                // because this group neither fills nor binds CMBOID or ONLCD.
                lcApcoboidList = new List<string>();
                lcOnlboidList = new List<string>();
                lcIsincodeList = new List<string>();
                lcsettdate = new List<DateTime>();
                lcsettqty = new List<double>();
                lcsettflag = new List<int>();
                lnContracteddtotal = new List<double>();
                lnContractedbtotal = new List<double>();
                llnClientful = new List<long>();
                llnclientrefno = new List<long>();
                llnMKtrepleglocboid = new List<long>();
                llnCltdpValue = new List<long>();
                lcGlobalScripRefno = new List<long>();
                llnLineRefNo = new List<long>();

                lcSettNoList = new List<string>();
                lcCmcpcdList = new List<string>();
                lcClicdList = new List<string>();
                lcApcocdList = new List<string>();

                llnRunnoList = new List<long>();
                llnOnlcredno = new List<long>();
                lnRecordseqnoList = new List<short>();
                lnBrokerdpidList = new List<int>();

                // Same filtering and conversions as the first group, including the plus one on
                // BrokerDpId, but no CMBOID or ONLCD column is read from the MTF file.
                for (int lnRowNumber = 0; lnRowNumber <= loMTFPledgeDataTable.Rows.Count - 1; lnRowNumber++)
                {
                    if (Convert.ToDouble(loMTFPledgeDataTable.Rows[lnRowNumber]["SETT_QTY"]) != 0)
                    {
                        string lcSettlementno = Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["SETTLEMENT_NO"]);
                        lcApcoboidList.Add(Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["APCOBOID"]));
                        lcOnlboidList.Add(Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["ONLBOID"]));
                        lcIsincodeList.Add(Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["ISIN_CODE"]));
                        lcsettdate.Add(Convert.ToDateTime(tdExecutiondate.ToString("yyyy-MM-dd")));
                        lcsettqty.Add(Convert.ToDouble(loMTFPledgeDataTable.Rows[lnRowNumber]["SETT_QTY"]));

                        lcSettNoList.Add(Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["SETTLEMENT_NO"]));
                        lcCmcpcdList.Add(Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["CMCPCD"]));
                        lcClicdList.Add(Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["CLICD"]));
                        lcApcocdList.Add(Convert.ToString(loMTFPledgeDataTable.Rows[lnRowNumber]["APCOCD"]));
                        lcGlobalScripRefno.Add(Convert.ToInt64((loMTFPledgeDataTable.Rows[lnRowNumber]["SCRIPCODEREFNO"])));
                        llnMKtrepleglocboid.Add(Convert.ToInt64(loMTFPledgeDataTable.Rows[lnRowNumber]["CLOBOID"]));
                        lnRecordseqnoList.Add(Convert.ToInt16((loMTFPledgeDataTable.Rows[lnRowNumber]["RECORDSEQNO"])));
                        lnBrokerdpidList.Add((Convert.ToInt32((loMTFPledgeDataTable.Rows[lnRowNumber]["BrokerDpId"])) + 1));
                    }
                }
                if (lcApcoboidList.Count() > 0)
                {
                    lcSql = " DECLARE ";
                    lcSql += "loobject_coll Execution_Date_T;";
                    lcSql += "loobject_coll1 LC_PI_FIRMNUMBER_T;";
                    lcSql += "loobject_coll11 LC_PI_ONLGROUP_T;loobject_coll12 LC_PI_APCOCD_T;loobject_coll13 LC_PI_ONLOPLCD_T;loobject_coll20 LC_PI_USERID_T;loobject_coll21 LC_PI_MACHINEIP_T;";
                    lcSql += "BEGIN";
                    lcSql = lcSql + " SELECT '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' BULK COLLECT INTO loobject_coll1 FROM dual;";
                    lcSql += " SELECT '06' BULK COLLECT INTO loobject_coll11 FROM dual;";
                    lcSql += " SELECT 'CR' BULK COLLECT INTO loobject_coll12 FROM dual;";
                    lcSql += " SELECT '1' BULK COLLECT INTO loobject_coll13 FROM dual;";
                    lcSql = lcSql + " SELECT '" + loasondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' BULK COLLECT INTO loobject_coll FROM dual;";
                    lcSql = lcSql + "SELECT '" + EscapeSqlLiteral(loLdcommon.gcUserid) + "' BULK COLLECT INTO loobject_coll20 FROM dual; SELECT '" + EscapeSqlLiteral(tcMachineIP) + "' BULK COLLECT INTO loobject_coll21 FROM dual;";
                    // NULL takes the CMBOID and ONLCD positions here, so loCmBoidParam and
                    // loOnlCdParam are left off the command; with BindByName every placeholder in
                    // the text must have a parameter of the same name.
                    lcSql += " LC_PLEDGETOCLIENT_SAVE(:LC_PI_SCRIPCODEREFNO, :LC_PI_ExecutionDate, :LC_PI_ACPAPCOUNTBOID, :LC_PI_CLIENTDPID, :LC_PI_SCRIPCODE, :LC_PI_APCOCD, :LC_PI_CLICD, :LC_PI_CMACODE, :LC_PI_SETTLEMENTNO, :loobject_coll, :LC_PI_SETT_QTY, :LC_PI_RECORDSEQNO, :LC_PI_CLIENTONLACCCD, :LC_PI_BrokerDpId, NULL, NULL, NULL, NULL, NULL, loobject_coll, loobject_coll1, loobject_coll11, loobject_coll12, loobject_coll13, loobject_coll20, loobject_coll21);END;";
                    loCommand.CommandType = CommandType.Text;
                    loCommand.CommandText = lcSql;
                    loCommand.BindByName = true;
                    // The count comes from the MTF lists alone, since every list was replaced
                    // before the loop above.
                    loCommand.ArrayBindCount = lcApcoboidList.Count();
                    loCommand.Parameters.Clear();

                    loScripCodeRefNoParam.Value = lcGlobalScripRefno.ToArray();
                    loExecutionDateParam.Value = lcsettdate.ToArray();
                    loApcoBoidParam.Value = lcApcoboidList.ToArray();
                    loClientDpIdParam.Value = lcOnlboidList.ToArray();
                    loScripCodeParam.Value = lcIsincodeList.ToArray();
                    loCliCdParam.Value = lcClicdList.ToArray();
                    loApcoCdParam.Value = lcApcocdList.ToArray();
                    loSettlementNoParam.Value = lcSettNoList.ToArray();
                    loCmaCodeParam.Value = lcCmcpcdList.ToArray();
                    loSettDateParam.Value = lcsettdate.ToArray();
                    loSettQtyParam.Value = lcsettqty.ToArray();
                    loLocBoidParam.Value = llnMKtrepleglocboid.ToArray();
                    loRecordSeqNoParam.Value = lnRecordseqnoList.ToArray();
                    loBrokerDpIdParam.Value = lnBrokerdpidList.ToArray();

                    loCommand.Parameters.Add(loScripCodeRefNoParam);
                    loCommand.Parameters.Add(loExecutionDateParam);
                    loCommand.Parameters.Add(loApcoBoidParam);
                    loCommand.Parameters.Add(loClientDpIdParam);
                    loCommand.Parameters.Add(loScripCodeParam);
                    loCommand.Parameters.Add(loApcoCdParam);
                    loCommand.Parameters.Add(loCliCdParam);
                    loCommand.Parameters.Add(loCmaCodeParam);
                    loCommand.Parameters.Add(loSettlementNoParam);
                    loCommand.Parameters.Add(loSettDateParam);
                    loCommand.Parameters.Add(loSettQtyParam);
                    loCommand.Parameters.Add(loRecordSeqNoParam);
                    loCommand.Parameters.Add(loLocBoidParam);
                    loCommand.Parameters.Add(loBrokerDpIdParam);
                    loCommand.ExecuteNonQuery();
                }

                // Fresh lists again for the re-pledge group, which adds RUNNO, CREDITNO and
                // CLRDPVALUE to the columns read.
                lcApcoboidList = new List<string>();
                lcOnlboidList = new List<string>();
                lcIsincodeList = new List<string>();
                lcsettdate = new List<DateTime>();
                lcsettqty = new List<double>();
                lcsettflag = new List<int>();
                lnContracteddtotal = new List<double>();
                lnContractedbtotal = new List<double>();
                llnClientful = new List<long>();
                llnclientrefno = new List<long>();
                llnMKtrepleglocboid = new List<long>();
                llnCltdpValue = new List<long>();
                lcGlobalScripRefno = new List<long>();
                llnLineRefNo = new List<long>();

                lcSettNoList = new List<string>();
                lcCmcpcdList = new List<string>();
                lcClicdList = new List<string>();
                lcApcocdList = new List<string>();

                llnRunnoList = new List<long>();
                llnOnlcredno = new List<long>();
                lnRecordseqnoList = new List<short>();
                lnBrokerdpidList = new List<int>();

                lnSettledRecCount = 0;
                // Rows with a zero SETT_QTY are skipped here as in the other groups, so an
                // all-zero re-pledge file sends no call.
                for (int lnRowNumber = 0; lnRowNumber <= loRePledgeDataTable.Rows.Count - 1; lnRowNumber++)
                {
                    if (Convert.ToDouble((loRePledgeDataTable.Rows[lnRowNumber]["SETT_QTY"])) != 0)
                    {
                        lnSettledRecCount++;
                        string lcSettlementno = Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["SETTLEMENT_NO"]);
                        lcApcoboidList.Add(Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["APCOBOID"]));
                        lcOnlboidList.Add(Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["ONLBOID"]));
                        lcIsincodeList.Add(Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["ISIN_CODE"]));
                        lcsettdate.Add(Convert.ToDateTime(tdExecutiondate.ToString("yyyy-MM-dd")));
                        lcsettqty.Add(Convert.ToDouble(loRePledgeDataTable.Rows[lnRowNumber]["SETT_QTY"]));

                        lcSettNoList.Add(Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["SETTLEMENT_NO"]));
                        lcCmcpcdList.Add(Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["CMCPCD"]));
                        lcClicdList.Add(Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["CLICD"]));
                        lcApcocdList.Add(Convert.ToString(loRePledgeDataTable.Rows[lnRowNumber]["APCOCD"]));
                        lcGlobalScripRefno.Add(Convert.ToInt64((loRePledgeDataTable.Rows[lnRowNumber]["SCRIPCODEREFNO"])));
                        llnRunnoList.Add(Convert.ToInt64((loRePledgeDataTable.Rows[lnRowNumber]["RUNNO"])));
                        llnOnlcredno.Add(Convert.ToInt64((loRePledgeDataTable.Rows[lnRowNumber]["CREDITNO"])));
                        // The CLRDPVALUE column is converted to a number and feeds
                        // LC_PI_CLIENTDPVALUE.
                        llnCltdpValue.Add(Convert.ToInt64((loRePledgeDataTable.Rows[lnRowNumber]["CLRDPVALUE"])));
                        llnMKtrepleglocboid.Add(Convert.ToInt64(loRePledgeDataTable.Rows[lnRowNumber]["CLOBOID"]));
                        lnRecordseqnoList.Add(Convert.ToInt16((loRePledgeDataTable.Rows[lnRowNumber]["RECORDSEQNO"])));
                        lnBrokerdpidList.Add((Convert.ToInt32((loRePledgeDataTable.Rows[lnRowNumber]["BrokerDpId"])) + 1));
                    }
                }
                if (lcApcoboidList.Count() > 0)
                {
                    lcSql = " DECLARE ";
                    lcSql += "loobject_coll Execution_Date_T;";
                    lcSql += "loobject_coll1 LC_PI_FIRMNUMBER_T;";
                    lcSql += "loobject_coll11 LC_PI_ONLGROUP_T;loobject_coll12 LC_PI_APCOCD_T;loobject_coll13 LC_PI_ONLOPLCD_T;loobject_coll20 LC_PI_USERID_T;loobject_coll21 LC_PI_MACHINEIP_T;";
                    lcSql += "loobject_coll23 LC_PI_SCRIPCODEREFNO_T;";
                    lcSql += "BEGIN";
                    lcSql = lcSql + " SELECT '" + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + "' BULK COLLECT INTO loobject_coll1 FROM dual;";
                    lcSql += " SELECT '06' BULK COLLECT INTO loobject_coll11 FROM dual;";
                    lcSql += " SELECT 'CR' BULK COLLECT INTO loobject_coll12 FROM dual;";
                    lcSql += " SELECT '1' BULK COLLECT INTO loobject_coll13 FROM dual;";
                    lcSql = lcSql + " SELECT '" + loasondate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "' BULK COLLECT INTO loobject_coll FROM dual;";
                    lcSql += " SELECT 'CR' BULK COLLECT INTO loobject_coll12 FROM dual;";
                    lcSql = lcSql + " SELECT '" + EscapeSqlLiteral(loLdcommon.gcUserid) + "' BULK COLLECT INTO loobject_coll20 FROM dual; SELECT '" + EscapeSqlLiteral(tcMachineIP) + "' BULK COLLECT INTO loobject_coll21 FROM dual;";
                    // The only group that binds RUNNO, CREDITNO and CLIENTDPVALUE; it passes NULL
                    // for CMBOID and ONLCD instead.
                    lcSql += " LC_PLEDGETOCLIENT_SAVE(:LC_PI_SCRIPCODEREFNO, :LC_PI_ExecutionDate, :LC_PI_ACPAPCOUNTBOID, :LC_PI_CLIENTDPID, :LC_PI_SCRIPCODE, :LC_PI_APCOCD, :LC_PI_CLICD, :LC_PI_CMACODE, :LC_PI_SETTLEMENTNO, :loobject_coll, :LC_PI_SETT_QTY, :LC_PI_RECORDSEQNO, :LC_PI_CLIENTONLACCCD, :LC_PI_BrokerDpId, NULL, NULL, :LC_PI_RUNNO, :LC_PI_CREDITNO, :LC_PI_CLIENTDPVALUE, loobject_coll, loobject_coll1, loobject_coll11, loobject_coll12, loobject_coll13, loobject_coll20, loobject_coll21); END;";
                    loCommand.CommandType = CommandType.Text;
                    loCommand.CommandText = lcSql;
                    // By-name binding is required here because the parameters below are added in a
                    // different order from their placeholders, for example RUNNO before
                    // RECORDSEQNO.
                    loCommand.BindByName = true;
                    loCommand.ArrayBindCount = lcApcoboidList.Count();
                    loCommand.Parameters.Clear();

                    loScripCodeRefNoParam.Value = lcGlobalScripRefno.ToArray();
                    loExecutionDateParam.Value = lcsettdate.ToArray();
                    loApcoBoidParam.Value = lcApcoboidList.ToArray();
                    loClientDpIdParam.Value = lcOnlboidList.ToArray();
                    loScripCodeParam.Value = lcIsincodeList.ToArray();
                    loCliCdParam.Value = lcClicdList.ToArray();
                    loApcoCdParam.Value = lcApcocdList.ToArray();
                    loSettlementNoParam.Value = lcSettNoList.ToArray();
                    loCmaCodeParam.Value = lcCmcpcdList.ToArray();
                    loSettDateParam.Value = lcsettdate.ToArray();
                    loSettQtyParam.Value = lcsettqty.ToArray();
                    loRecordSeqNoParam.Value = lnRecordseqnoList.ToArray();
                    loRunNoParam.Value = llnRunnoList.ToArray();
                    loCreditNoParam.Value = llnOnlcredno.ToArray();
                    loLocBoidParam.Value = llnMKtrepleglocboid.ToArray();
                    loClientDpValueParam.Value = llnCltdpValue.ToArray();
                    loBrokerDpIdParam.Value = lnBrokerdpidList.ToArray();

                    loCommand.Parameters.Add(loScripCodeRefNoParam);
                    loCommand.Parameters.Add(loExecutionDateParam);
                    loCommand.Parameters.Add(loApcoBoidParam);
                    loCommand.Parameters.Add(loClientDpIdParam);
                    loCommand.Parameters.Add(loScripCodeParam);
                    loCommand.Parameters.Add(loApcoCdParam);
                    loCommand.Parameters.Add(loCliCdParam);
                    loCommand.Parameters.Add(loCmaCodeParam);
                    loCommand.Parameters.Add(loSettlementNoParam);
                    loCommand.Parameters.Add(loSettDateParam);
                    loCommand.Parameters.Add(loSettQtyParam);
                    loCommand.Parameters.Add(loRunNoParam);
                    loCommand.Parameters.Add(loCreditNoParam);
                    loCommand.Parameters.Add(loLocBoidParam);
                    loCommand.Parameters.Add(loRecordSeqNoParam);
                    loCommand.Parameters.Add(loClientDpValueParam);
                    loCommand.Parameters.Add(loBrokerDpIdParam);
                    loCommand.ExecuteNonQuery();
                }
                // Runs only when a request file name is given; each of its rows becomes a separate
                // single-row INSERT inside the same transaction.
                if (!string.IsNullOrEmpty(tcReqXmlfile))
                {
                    DataTable loReqDataTable = new DataTable();
                    loReqDataTable.ReadXml(tcReqXmlfile);
                    for (int lnRowNumber = 0; lnRowNumber <= loReqDataTable.Rows.Count - 1; lnRowNumber++)
                    {
                        // The command text is rebuilt on every row because the same command object
                        // is reused for each insert.
                        loCommand.CommandText = "INSERT INTO lvcorprepplgcount ";
                        loCommand.CommandText += "(CPCLQTY, ";
                        loCommand.CommandText += "CPOPBALTYPE, ";
                        loCommand.CommandText += "CPCLBALTYPE, ";
                        loCommand.CommandText += "CPOLACNO, CPACNO, ";
                        loCommand.CommandText += "CPINSCODE, CPBENOBAL, ";
                        loCommand.CommandText += "CPFIRMNO, DHANCLTYPE, DRELEASETYPE) ";
                        loCommand.CommandText += "VALUES ";
                        loCommand.CommandText += "(:CPCLQTY, :CPOPBALTYPE, :CPCLBALTYPE, ";
                        loCommand.CommandText += ":CPOLACNO, :CPACNO, :CPINSCODE, ";
                        loCommand.CommandText += ":CPBENOBAL, :CPFIRMNO, ";
                        loCommand.CommandText += ":DHANCLTYPE, :DRELEASETYPE)";
                        loCommand.Parameters.Clear();
                        // Setting ArrayBindCount to zero turns off the array binding left by the
                        // procedure calls, so each INSERT takes the single scalar values added
                        // below.
                        loCommand.ArrayBindCount = 0;
                        // Parameters are added in placeholder order, so the insert binds correctly
                        // whether BindByName is still true from an earlier group or was never set
                        // because no group had rows.
                        loCommand.Parameters.Add("CPCLQTY", loReqDataTable.Rows[lnRowNumber]["CPCLQTY"]);
                        // The balance types follow from the closing and opening quantities:
                        // CPCLQTY 0 gives CR and CR; CPCLQTY 40 with CPOPQTY 100 gives CR and
                        // CRRP; CPCLQTY 100 with CPOPQTY 100, or any larger value, gives CRRP and
                        // CR.
                        if (Convert.ToDouble(loReqDataTable.Rows[lnRowNumber]["CPCLQTY"]) == 0)
                        {
                            loCommand.Parameters.Add("CPOPBALTYPE", "CR");
                            loCommand.Parameters.Add("CPCLBALTYPE", "CR");
                        }
                        else if (Convert.ToDouble(loReqDataTable.Rows[lnRowNumber]["CPCLQTY"]) < Convert.ToDouble(loReqDataTable.Rows[lnRowNumber]["CPOPQTY"]))
                        {
                            loCommand.Parameters.Add("CPOPBALTYPE", "CR");
                            loCommand.Parameters.Add("CPCLBALTYPE", "CRRP");
                        }
                        else
                        {
                            loCommand.Parameters.Add("CPOPBALTYPE", "CRRP");
                            loCommand.Parameters.Add("CPCLBALTYPE", "CR");
                        }
                        loCommand.Parameters.Add("CPOLACNO", loReqDataTable.Rows[lnRowNumber]["CPOLACNO"]);
                        loCommand.Parameters.Add("CPACNO", loReqDataTable.Rows[lnRowNumber]["CPACNO"]);
                        loCommand.Parameters.Add("CPINSCODE", loReqDataTable.Rows[lnRowNumber]["CPINSCODE"]);
                        // CPBENOBAL takes the firm number from loLdcommon, while CPFIRMNO takes
                        // the row's own CPFIRMNO column.
                        loCommand.Parameters.Add("CPBENOBAL", loLdcommon.gcFirmnumber);
                        loCommand.Parameters.Add("CPFIRMNO", loReqDataTable.Rows[lnRowNumber]["CPFIRMNO"]);
                        // PadRight(10) widens shorter values with trailing spaces, so "AB12" is
                        // sent as "AB12" plus six spaces; values of ten or more characters are
                        // sent unchanged.
                        loCommand.Parameters.Add("DHANCLTYPE", Convert.ToString(loReqDataTable.Rows[lnRowNumber]["APCOBOID"]).PadRight(10, ' '));
                        loCommand.Parameters.Add("DRELEASETYPE", Convert.ToString(loReqDataTable.Rows[lnRowNumber]["ONLBOID"]).PadRight(10, ' '));
                        loCommand.ExecuteNonQuery();
                    }
                    loReqDataTable?.Dispose();
                    loReqDataTable = null;
                }
                // Commit is the single point where all three procedure calls and the request
                // inserts are made permanent.
                if (loOtransaction != null)
                {
                    loOtransaction.Commit();
                }
                // Setting the transaction and the command to null here makes the matching
                // disposals in the finally block skip them on success.
                loOtransaction?.Dispose();
                loOtransaction = null;
                loCommand?.Parameters.Clear();
                loCommand?.Dispose();
                loCommand = null;
                lcSql = null;
                loPledgeDataTable?.Dispose();
                loPledgeDataTable = null;
                loRePledgeDataTable?.Dispose();
                loRePledgeDataTable = null;

                lcApcoboidList?.Clear();
                lcOnlboidList?.Clear();
                lcIsincodeList?.Clear();
                lcsettdate?.Clear();
                lcsettqty?.Clear();
                lcsettflag?.Clear();
                lnContracteddtotal?.Clear();
                lnContractedbtotal?.Clear();
                llnClientful?.Clear();
                llnclientrefno?.Clear();
                llnMKtrepleglocboid?.Clear();
                llnCltdpValue?.Clear();
                lcGlobalScripRefno?.Clear();
                llnLineRefNo?.Clear();
                lcSettNoList?.Clear();
                lcCmcpcdList?.Clear();
                lcClicdList?.Clear();
                lcApcocdList?.Clear();
                llnRunnoList?.Clear();
                llnOnlcredno?.Clear();
                lnRecordseqnoList?.Clear();
                lnBrokerdpidList?.Clear();
                lcOnlcdList?.Clear();

                lcApcoboidList = null;
                lcOnlboidList = null;
                lcIsincodeList = null;
                lcsettdate = null;
                lcsettqty = null;
                lcsettflag = null;
                lnContracteddtotal = null;
                lnContractedbtotal = null;
                llnClientful = null;
                llnclientrefno = null;
                llnMKtrepleglocboid = null;
                llnCltdpValue = null;
                lcGlobalScripRefno = null;
                llnLineRefNo = null;
                lcSettNoList = null;
                lcCmcpcdList = null;
                lcClicdList = null;
                lcApcocdList = null;
                llnRunnoList = null;
                llnOnlcredno = null;
                lnRecordseqnoList = null;
                lnBrokerdpidList = null;
                lcOnlcdList = null;

                loClientDpIdParam?.Dispose();
                loApcoBoidParam?.Dispose();
                loScripCodeParam?.Dispose();
                loSettQtyParam?.Dispose();
                loOnlGroupParam?.Dispose();
                loExecutionDateParam?.Dispose();
                loSettDateParam?.Dispose();
                loClientDpValueParam?.Dispose();
                loLocBoidParam?.Dispose();
                loScripCodeRefNoParam?.Dispose();
                loRunNoParam?.Dispose();
                loCreditNoParam?.Dispose();
                loOnlOplCdParam?.Dispose();
                loSettlementNoParam?.Dispose();
                loCmaCodeParam?.Dispose();
                loCliCdParam?.Dispose();
                loApcoCdParam?.Dispose();
                loRecordSeqNoParam?.Dispose();
                loBrokerDpIdParam?.Dispose();
                loOnlCdParam?.Dispose();
                loClientDpIdParam = null;
                loApcoBoidParam = null;
                loScripCodeParam = null;
                loSettQtyParam = null;
                loOnlGroupParam = null;
                loExecutionDateParam = null;
                loSettDateParam = null;
                loClientDpValueParam = null;
                loLocBoidParam = null;
                loScripCodeRefNoParam = null;
                loRunNoParam = null;
                loCreditNoParam = null;
                loOnlOplCdParam = null;
                loSettlementNoParam = null;
                loCmaCodeParam = null;
                loCliCdParam = null;
                loApcoCdParam = null;
                loRecordSeqNoParam = null;
                loBrokerDpIdParam = null;

                // Success leaves "Uploaded Successfully" in gcErrormessage while the return value
                // is "False"; callers have to check for null to tell failure from success.
                loLdcommon.gcErrormessage = "Uploaded Successfully";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return "False";
            }
            catch (Exception ex)
            {
                int lnErrorline = 0;
                if (Regex.IsMatch(ex.StackTrace, @"(?<=\.cs:line )\d+"))
                {
                    if (Regex.Match(ex.StackTrace, @"(?<=\.cs:line )\d+").Index > 0)
                    {
                        lnErrorline = Convert.ToInt32(Regex.Match(ex.StackTrace, @"(?<=\.cs:line )\d+").Value);
                    }
                }
                // GetCurrentMethod().Name yields SavePledgetoclient, so the message names this
                // method followed by the line number found above.
                loLdcommon.gcErrormessage = ". Master(cs) Error From: " + ex.Message + Environment.NewLine + "Exception Line No: " + MethodInfo.GetCurrentMethod().Name + ":: " + lnErrorline.ToString();
                // The last built PL/SQL text is logged with the error, so a failure during request
                // inserts still logs the most recent procedure block.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                // Undoes every procedure call and insert made since BeginTransaction; a failure
                // before that point leaves nothing to roll back.
                if (loOtransaction != null)
                {
                    loOtransaction.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after both the success return and the catch return, so gcConn and the data
                // adapter on loLdcommon are always null once the try has been entered.
                loCommand?.Dispose();
                loOtransaction?.Dispose();
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Converts any value to text and doubles each single quote, so ab'c becomes ab''c and
        /// stays one literal inside the quotes placed around it in the PL/SQL text.
        /// </summary>
        private static string EscapeSqlLiteral(object toValue)
        {
            return Convert.ToString(toValue).Replace("'", "''");
        }
    }
}
