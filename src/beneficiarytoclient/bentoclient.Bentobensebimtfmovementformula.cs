/*
 * Works out, for each beneficiary account in a bentoben XML file, how much of the account's
 * nlsttfnbal balance its holding rows may take, and fills the invested and newsharefv columns. The
 * XML rows are sorted by account, and one summary row per account is read from TFPLIST_BENCLIENT
 * for the firm and transaction date. The rows are then walked with a running total that restarts
 * for each account. The result is the XML table re-sorted by document number and creation date, or
 * null with gcErrormessage set. The caller must pass an open gcConn, which is closed before the
 * other returns.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace beneficiarytoclient
{
    public partial class bentoclient : BLL.BllDisposable
    {
        public DataTable Bentobensebimtfmovementformula(string tcBentobenxmlfile, ldclasslibrary loLdcommon, DateTime tdTransactiondate, double tnAdditionalpercentage, Int32 tnReverseTransfer)
        {
            // A 32-bit process on a 64-bit operating system is refused: the method closes the
            // connection and returns null before doing any work.
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Operating system is 64 Bit, the Service Trails Production will only work 64 Bit mode";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
            }

            // An open connection is a precondition; nothing is closed on this path because the
            // connection is not open.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "connection is null";
                return null;
            }

            DataTable loClientdt = new DataTable();
            DataTable loBenexcel = new DataTable();
            string lcClientsql = string.Empty;
            string lcOldclient;
            DataRow loClientrow;
            double lnClientamount;
            try
            {
                if (string.IsNullOrEmpty(tcBentobenxmlfile) == true)
                {
                    loLdcommon.gcErrormessage = "Must enter bentoben XML file name";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                if (File.Exists(tcBentobenxmlfile) == false)
                {
                    loLdcommon.gcErrormessage = "Bentoben XML:" + tcBentobenxmlfile + " not exist.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // ReadXml takes its columns from the file, so the file must supply every column
                // used below, including cambeneficiaryaccountno, ctaxstatus, totalamount, ncost,
                // nnotcharged, invested and newsharefv.
                loBenexcel.ReadXml(tcBentobenxmlfile);
                // Sorting by account puts each account's rows next to each other, which the loop
                // below needs because it restarts the running total only when the account value
                // changes.
                loBenexcel.DefaultView.Sort = "cambeneficiaryaccountno";
                loBenexcel = loBenexcel.DefaultView.ToTable();
                // invested starts at 0 for every row, so rows that get no share of the balance
                // come out as 0.
                for (int LnI = 0; LnI <= loBenexcel.Rows.Count - 1; LnI++)
                {
                    loBenexcel.Rows[LnI]["invested"] = 0;
                }

                // tnReverseTransfer equal to 0 selects database rows with tax status 2 or 3, and
                // any other value selects 5 or 6; the two queries differ in nothing else.
                if (tnReverseTransfer == 0)
                {
                    //non-reverse transfer

                    lcClientsql = "Select cambeneficiaryaccountno,max(cTaxstatus) cTaxstatus,max(cBenownership) cBenownership,max(cClass) cClass,max(cBalTotllDist) cBalTotllDist,max(nTfnBal) nTfnBal,max(nLsttfnbal) nLsttfnbal,max(DentryTfndate) dMaxentrytfn";
                    if (tnAdditionalpercentage == 0)
                    {
                        lcClientsql = lcClientsql + ", max(nNewpct2) nNewpct2";
                    }
                    else
                    {
                        // The extra percentage is added to max(nNewpct2) through the :nAddpct bind
                        // variable, and the parameter is added only when the value is non-zero, so
                        // the SQL and the parameter list always match.
                        lcClientsql = lcClientsql + ", max(nNewpct2) + :nAddpct nNewpct2";
                    }
                    lcClientsql = lcClientsql + @" from TFPLIST_BENCLIENT where ";
                    lcClientsql = lcClientsql + "cfirmid = :cfirmid and ";
                    // The date is put into the SQL as text with no time part, so TO_DATE gives
                    // midnight and only rows dated on or before that day are included.
                    lcClientsql = lcClientsql + "DacctfnDate <= " + "TO_DATE('" + tdTransactiondate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy')" + " and ";
                    lcClientsql = lcClientsql + "cTaxstatus in('2','3') and ";
                    lcClientsql = lcClientsql + "cModificationType <> 'D' ";
                    lcClientsql = lcClientsql + " group by cambeneficiaryaccountno ";
                }
                else
                {
                    lcClientsql = "Select cambeneficiaryaccountno,max(cTaxstatus) cTaxstatus,max(cBenownership) cBenownership,max(cClass) cClass,max(cBalTotllDist) cBalTotllDist,max(nTfnBal) nTfnBal,max(nLsttfnbal) nLsttfnbal,max(DentryTfndate) dMaxentrytfn";
                    if (tnAdditionalpercentage == 0)
                    {
                        lcClientsql = lcClientsql + ", max(nNewpct2) nNewpct2";
                    }
                    else
                    {
                        lcClientsql = lcClientsql + ", max(nNewpct2) + :nAddpct nNewpct2";
                    }
                    lcClientsql = lcClientsql + @" from TFPLIST_BENCLIENT where ";
                    lcClientsql = lcClientsql + "cfirmid = :cfirmid and ";
                    lcClientsql = lcClientsql + "DacctfnDate <= " + "TO_DATE('" + tdTransactiondate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy')" + " and ";
                    lcClientsql = lcClientsql + "cTaxstatus in('5','6') and ";
                    lcClientsql = lcClientsql + "cModificationType <> 'D' ";
                    lcClientsql = lcClientsql + " group by cambeneficiaryaccountno ";
                }
                using OracleCommand loClientcmd = new OracleCommand(lcClientsql, loLdcommon.gcConn);
                // Parameters are bound by name, so the order in which they are added does not have
                // to follow the order of the placeholders.
                loClientcmd.BindByName = true;
                if (tnAdditionalpercentage != 0)
                    loClientcmd.Parameters.Add(new OracleParameter("nAddpct", tnAdditionalpercentage));
                loClientcmd.Parameters.Add(new OracleParameter("cfirmid", loLdcommon.gcFirmnumber));
                loLdcommon.moDataadapter = new OracleDataAdapter(loClientcmd);
                loLdcommon.moDataadapter.Fill(loClientdt);
                // Grouping by account gives one row per account, which makes the account usable as
                // a primary key for Rows.Find.
                loClientdt.PrimaryKey = new DataColumn[] { loClientdt.Columns["cambeneficiaryaccountno"] };
                lcOldclient = string.Empty;
                loClientrow = null;
                lnClientamount = 0;

                for (int LnI = 0; LnI <= loBenexcel.Rows.Count - 1; LnI++)
                {
                    // Because lcOldclient starts empty, the first row always looks up its account;
                    // the running total lnClientamount goes back to 0 at each new account.
                    if (lcOldclient != Convert.ToString(loBenexcel.Rows[LnI]["cambeneficiaryaccountno"]))
                    {
                        lcOldclient = Convert.ToString(loBenexcel.Rows[LnI]["cambeneficiaryaccountno"]);
                        // Find returns null for accounts that have no qualifying database row, and
                        // the rows of those accounts keep invested 0.
                        loClientrow = loClientdt.Rows.Find(new object[] { lcOldclient });
                        lnClientamount = 0;
                    }
                    if (loClientrow != null)
                    {
                        // Once an account's running total reaches nlsttfnbal, its later rows are
                        // skipped.
                        if (lnClientamount < Convert.ToDouble(loClientrow["nlsttfnbal"]))
                        {
                            // Only XML rows whose ctaxstatus is "2" take a share, whatever the
                            // reverse flag is.
                            if (Convert.ToString(loBenexcel.Rows[LnI]["ctaxstatus"]) == "2")
                            {
                                if (lnClientamount < Convert.ToDouble(loClientrow["nlsttfnbal"]))
                                {
                                    // A row that fits entirely gets its full cost: for example,
                                    // with nlsttfnbal 1000, a running total of 300 and totalamount
                                    // 500, the total becomes 800, invested becomes ncost minus
                                    // nnotcharged, and newsharefv becomes 500.
                                    if (Convert.ToDouble(loBenexcel.Rows[LnI]["totalamount"]) + lnClientamount <= Convert.ToDouble(loClientrow["nlsttfnbal"]))
                                    {
                                        lnClientamount = lnClientamount + Convert.ToDouble(loBenexcel.Rows[LnI]["totalamount"]);
                                        loBenexcel.Rows[LnI]["invested"] = Convert.ToDouble(loBenexcel.Rows[LnI]["ncost"]) - Convert.ToDouble(loBenexcel.Rows[LnI]["nnotcharged"]);
                                        loBenexcel.Rows[LnI]["newsharefv"] = loBenexcel.Rows[LnI]["totalamount"];
                                    }
                                    else
                                    {
                                        // A row that only partly fits gets the remaining balance:
                                        // continuing the example, a next row with totalamount 400,
                                        // ncost 50 and nnotcharged 10 gives a balance of 200 and
                                        // 10 per unit, so invested becomes 20 and newsharefv
                                        // becomes 200.
                                        double lnBalance = Convert.ToDouble(loClientrow["nlsttfnbal"]) - lnClientamount;
                                        if (Convert.ToDouble(loBenexcel.Rows[LnI]["totalamount"]) > 0)
                                        {
                                            double lnShareAmount = Convert.ToDouble(loBenexcel.Rows[LnI]["ncost"]) - Convert.ToDouble(loBenexcel.Rows[LnI]["nnotcharged"]);
                                            // Math.Ceiling rounds the units up, so newsharefv can
                                            // go slightly over the balance: a balance of 205 gives
                                            // 21 units and 210.
                                            loBenexcel.Rows[LnI]["invested"] = Math.Ceiling((lnBalance / (Convert.ToDouble(loBenexcel.Rows[LnI]["totalamount"]) / lnShareAmount)));
                                            loBenexcel.Rows[LnI]["newsharefv"] = Math.Round(Convert.ToDouble(loBenexcel.Rows[LnI]["invested"]) * Convert.ToDouble(loBenexcel.Rows[LnI]["totalamount"]) / lnShareAmount, 2);
                                        }
                                        // The balance counts as used up even when totalamount is
                                        // not positive and the row is left at 0.
                                        lnClientamount = Convert.ToDouble(loClientrow["nlsttfnbal"]);
                                    }
                                }
                            }
                        }
                    }
                }
                // The count reported here is the number of database summary rows, not the number
                // of XML rows.
                loLdcommon.gcErrormessage = "Bentoben data calculation complete. Bentoben records=" + loClientdt.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loBenexcel.DefaultView.Sort = "bentobenDocumentno,bentobenDatescreated";
                loBenexcel = loBenexcel.DefaultView.ToTable();
                return loBenexcel;
            }
            catch (Exception err)
            {
                var lnLine = 0;
                // The line number is taken from the stack trace only when it includes file and
                // line details; Substring(4) removes the word "line", and the value stays 0 if no
                // match is found.
                if (Regex.IsMatch(err.StackTrace, @"(?<=\.cs:|\.vb:)(line)\s*\d+"))
                    if (Regex.Match(err.StackTrace, @"(?<=\.cs:|\.vb:)(line)\s*\d+").Index > 0)
                        lnLine = Convert.ToInt32(Regex.Match(err.StackTrace, @"(?<=\.cs:|\.vb:)(line)\s*\d+").Value.Substring(4).Trim());

                // The message and the SQL that was built are written to the error log before the
                // connection is closed and null is returned.
                loLdcommon.gcErrormessage = "Error occurred:" + err.Message + Environment.NewLine + "In Module:" + MethodBase.GetCurrentMethod().Name + "  at line:" + lnLine.ToString();

                //log into our ERRORLOG file
                loLdcommon.WriteToErrorLog("bentoclient", err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcClientsql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // The adapter is stored on the shared loLdcommon object, so it is disposed and
                // cleared on every exit from the try block, including the early returns.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
            }
        }

    }
}
