/*
 * Pledgetoclient checks its dates and amounts against the session's setup row and the depository
 * master, then builds a long Oracle query from text fragments and filter strings, runs it, and
 * returns the result as a DataSet. When the XML file named by tcBenidxmlfile exists, its rows are
 * first uploaded into the database with a single array-bound statement inside a transaction. A
 * second query fetches beneficiary pledge balances, which can be merged into the first table when
 * tnProcessrequest is 1. Status is reported through loLdcommon.gcErrormessage: each early exit
 * returns null, and success sets "OK " plus the row count. The caller must pass loLdcommon with
 * gcConn already open, and any exit from inside the try block disposes gcConn and sets it to null.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Linq;
using System.Data.SqlClient;
using Microsoft.VisualBasic.CompilerServices;
using BLL;
using Ldmasters;
using Oracle.ManagedDataAccess.Client;
using System.Collections.Generic;

namespace beneficiarytoclient
{
	public partial class bentoclient : BLL.BllDisposable
	{
		/// <summary>
		/// Returns a DataSet whose first table holds the pledge rows and whose second holds the
		/// beneficiary pledge rows, or null with gcErrormessage set. Most int and short arguments
		/// act as 0/1 switches that pick query fragments. tnAngleselection only matters when it
		/// equals 50, where it changes how uploaded rows are keyed. tcBranchFilter and tcFirmfilter
		/// are condition tails with "@" placeholders. tcBencolldetails and tcGrossdetails are
		/// appended to the SQL exactly as given.
		/// </summary>
		public DataSet Pledgetoclient(int tnDatasessionid, int tnAngleselection, DateTime tdEffectivedate, DateTime tdFinupto, int tnIgnoreamount, int tnHaircut, DateTime tdTransferdate, DateTime tdPayoutdate, DateTime tdTodaydate, DateTime tdHoldingupto, DateTime tdExecutiondate, string tcBackend, short tnDisplayledgerbalances, short tnClearbalance, short tnIgnorefirmnumber, short tnIncludefobal, string tcBranchFilter, short tnProcessrequest, Ldcommon.ldclasslibrary loLdcommon, string tcDpid, string tcBencolldetails, string tcGrossdetails, int tnIncludemargin, string tcFirmfilter, int tnMarformula, LdAddon.ldclasslibrary loLdAddon, Ldmasters.ldclasslibrary loLdmasters, DateTime tdPledgedate, int tnTransfermodeclearance, string tcBenidxmlfile, int tnDonotSquareoff, int tnShortageacrossproduct, int tnOnlyCuspaaccount, int tnReleasevirtualentries, int tnUseAgreementnumber)
		{
			// A 32-bit process on a 64-bit OS is rejected before any work is done. These early
			// checks sit outside the try block, so the finally block does not run for them and
			// gcConn is only closed here, not disposed.
			if (Environment.Is64BitOperatingSystem)
			{
				if (!Environment.Is64BitProcess)
				{
					// The message is the text from Conversions.ToString(1). Every failure below
					// follows the same pattern: set gcErrormessage, close gcConn if it is open,
					// and return null.
					loLdcommon.gcErrormessage = Conversions.ToString(1);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
			}
			// The connection must already be open on entry. This exit leaves gcConn untouched
			// because there is nothing to close.
			if (Operators.ConditionalCompareObjectNotEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
			{
				loLdcommon.gcErrormessage = Conversions.ToString(122);
				return null;
			}
			// When firm numbers are ignored, firmFilter is built only from tcFirmfilter with "@"
			// replaced by "a.". An empty tcFirmfilter would leave " and (a.firmnumber ) " with no
			// comparison, so the call is refused here instead.
			if (tnIgnorefirmnumber == 1 && Operators.CompareString(tcFirmfilter, "", false) == 0)
			{
				loLdcommon.gcErrormessage = Conversions.ToString(326);
				if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
			// Declared outside the try block so that the catch block can pass whatever statement
			// text had been built when the exception happened to WriteToErrorLog.
			string sqlstmt = string.Empty;
			try
			{
				// The effective date may not be later than the finupto date. Equal values pass
				// because DateTime.Compare returns 0 for them.
				if (DateTime.Compare(tdEffectivedate, tdFinupto) > 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(606);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				// The payout date may be at most three days before today. For example, with today
				// on the 10th at 00:00, a payout on the 7th at 00:00 passes, while one on the 6th
				// is rejected.
				if (DateTime.Compare(tdPayoutdate, tdTodaydate.AddDays(-3.0)) < 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(891);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				// getsetupparameters reports its outcome through gcErrormessage. The check that
				// follows continues only when the first two characters of that message equal the
				// text from Conversions.ToString(449); otherwise the message from the call is left
				// in place and null is returned.
				DataTable setupTable = loLdcommon.getsetupparameters(tnDatasessionid, 1);
				if (Operators.CompareString(loLdcommon.gcErrormessage.Substring(0, 2), Conversions.ToString(449), false) != 0)
				{
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				// Only the date part of finupto is compared, and both ends are inclusive: mfindate
				// itself and mfoutdate itself both pass. Every range check reads Rows[0]; if the
				// setup table has no rows, that indexer throws and the catch block handles the
				// failure.
				if (DateTime.Compare(tdFinupto.Date, Convert.ToDateTime(setupTable.Rows[0]["mfindate"])) < 0 || DateTime.Compare(tdFinupto.Date, Convert.ToDateTime(setupTable.Rows[0]["mfoutdate"])) > 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(1048);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				// The holding-upto date must fall in the same mfindate to mfoutdate range. From
				// here on every exit also disposes setupTable.
				if (DateTime.Compare(tdHoldingupto.Date, Convert.ToDateTime(setupTable.Rows[0]["mfindate"])) < 0 || DateTime.Compare(tdHoldingupto.Date, Convert.ToDateTime(setupTable.Rows[0]["mfoutdate"])) > 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(1202);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					return null;
				}
				// The execution date, date part only, must lie within mexcdatefrom to mexcdateupto
				// inclusive.
				if (DateTime.Compare(tdExecutiondate.Date, Convert.ToDateTime(setupTable.Rows[0]["mexcdatefrom"])) < 0 || DateTime.Compare(tdExecutiondate.Date, Convert.ToDateTime(setupTable.Rows[0]["mexcdateupto"])) > 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(1394);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					return null;
				}
				// Unlike the checks above, the payout date is compared with its time of day. A
				// payout value later in the day than the stored mclosingdate on the same day is
				// therefore rejected.
				if (DateTime.Compare(tdPayoutdate, Convert.ToDateTime(setupTable.Rows[0]["mexcdatefrom"])) < 0 || DateTime.Compare(tdPayoutdate, Convert.ToDateTime(setupTable.Rows[0]["mclosingdate"])) > 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(1567);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					return null;
				}
				// Zero is accepted for both the ignore amount and the haircut; only negative
				// values are refused.
				if (tnIgnoreamount < 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(1715);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					return null;
				}
				if (tnHaircut < 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(1842);
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					return null;
				}
				// Single quotes in tcDpid are doubled so that the value stays inside the quoted
				// depositoryid literal passed as the extra condition. A null tcDpid becomes an
				// empty literal through the ?. operator.
				DataTable dpMasterTable = loLdmasters.getdpmaster(1, tnDatasessionid, "", " and depositoryid = '" + tcDpid?.Replace("'", "''") + "'", "", tcBackend, loLdcommon);
				// The same two-character status check is applied to the message left by
				// getdpmaster.
				if (Operators.CompareString(loLdcommon.gcErrormessage.Substring(0, 2), Conversions.ToString(449), false) != 0)
				{
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					dpMasterTable.Dispose();
					dpMasterTable = null;
					return null;
				}
				// No depository master row matched tcDpid. The message is the fragment text
				// followed by the id and "'.".
				if (dpMasterTable.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = Conversions.ToString(2105) + tcDpid + "'.";
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					dpMasterTable.Dispose();
					dpMasterTable = null;
					return null;
				}
				// With agreement numbers in use, the XML file is mandatory. Otherwise the upload
				// below happens only when the file happens to exist, and is skipped silently when
				// it does not.
				if (tnUseAgreementnumber == 1 && !File.Exists(tcBenidxmlfile))
				{
					loLdcommon.gcErrormessage = Conversions.ToString(100558) + tcBenidxmlfile + "' does not exists. [check your settings to set the correct path]";
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					setupTable.Dispose();
					setupTable = null;
					dpMasterTable.Dispose();
					dpMasterTable = null;
					return null;
				}
				// The upload runs on the shared connection inside its own transaction and finishes
				// before any of the read queries are built, so those queries run after the upload
				// has been committed.
				if (File.Exists(tcBenidxmlfile))
				{
					OracleCommand command = loLdcommon.gcConn.CreateCommand();
					OracleTransaction transaction = loLdcommon.gcConn.BeginTransaction();
					command.Transaction = transaction;
					// ReadXml infers the columns from the file. The loop below reads cllid,
					// depositoryid, actno, securityisin and benpledgebal from every row, plus
					// itemrowno and agreementnumber or instrumenttype depending on the mode. A
					// missing column or a value that cannot be converted throws into the catch
					// block.
					DataTable benidTable = new DataTable();
					if (!string.IsNullOrWhiteSpace(tcBenidxmlfile))
					{
						benidTable.ReadXml(tcBenidxmlfile);
					}
					// These lists are parallel: index i in each one describes the same upload row.
					// Each list is later bound as one parameter array with ArrayBindCount taken
					// from cllidList.Count, so every list must grow by exactly one entry per kept
					// row. keyList holds the concatenated key used to skip duplicates.
					List<string> keyList = new List<string>();
					List<string> cllidList = new List<string>();
					List<string> depositoryList = new List<string>();
					List<string> closingList = new List<string>();
					List<string> actnoList = new List<string>();
					List<string> isinList = new List<string>();
					List<double> balanceList = new List<double>();
					List<int> itemrownoList = new List<int>();
					List<string> agreementList = new List<string>();
					List<string> instrumentList = new List<string>();
					int rowIndex = 0;
					while (rowIndex <= benidTable.Rows.Count - 1)
					{
						// Selection 50 keys a row by cllid, depositoryid, actno, securityisin,
						// itemrowno and agreementnumber, and keeps the real itemrowno and
						// agreement values. Two rows that differ only in itemrowno, for example 1
						// and 2, are both uploaded.
						if (tnAngleselection == 50)
						{
							// Only the first row with a given key is kept. A later duplicate is
							// skipped entirely, so its benpledgebal is not added to the earlier
							// row's value.
							if (keyList.IndexOf(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]) + Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]) + Convert.ToString(benidTable.Rows[rowIndex]["actno"]) + Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]) + Convert.ToInt32(benidTable.Rows[rowIndex]["itemrowno"]).ToString() + Convert.ToString(benidTable.Rows[rowIndex]["agreementnumber"])) < 0)
							{
								keyList.Add(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]) + Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]) + Convert.ToString(benidTable.Rows[rowIndex]["actno"]) + Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]) + Convert.ToInt32(benidTable.Rows[rowIndex]["itemrowno"]).ToString() + Convert.ToString(benidTable.Rows[rowIndex]["agreementnumber"]));
								cllidList.Add(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]));
								depositoryList.Add(Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]));
								closingList.Add("");
								actnoList.Add(Convert.ToString(benidTable.Rows[rowIndex]["actno"]));
								isinList.Add(Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]));
								balanceList.Add(Convert.ToDouble(benidTable.Rows[rowIndex]["benpledgebal"]));
								itemrownoList.Add(Convert.ToInt32(benidTable.Rows[rowIndex]["itemrowno"]));
								agreementList.Add(Convert.ToString(benidTable.Rows[rowIndex]["agreementnumber"]));
								instrumentList.Add("");
							}
						}
						else if (tnUseAgreementnumber == 0)
						{
							if (keyList.IndexOf(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]) + Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]) + Convert.ToString(benidTable.Rows[rowIndex]["actno"]) + Convert.ToString(benidTable.Rows[rowIndex]["securityisin"])) < 0)
							{
								keyList.Add(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]) + Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]) + Convert.ToString(benidTable.Rows[rowIndex]["actno"]) + Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]));
								cllidList.Add(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]));
								depositoryList.Add(Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]));
								closingList.Add("");
								actnoList.Add(Convert.ToString(benidTable.Rows[rowIndex]["actno"]));
								isinList.Add(Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]));
								balanceList.Add(Convert.ToDouble(benidTable.Rows[rowIndex]["benpledgebal"]));
								itemrownoList.Add(0);
								agreementList.Add("");
								instrumentList.Add("");
							}
						}
						else
						{
							string instrumentType = string.Empty;
							string instrumentFlag = Convert.ToString(benidTable.Rows[rowIndex]["instrumenttype"]).Trim();
							if (!(Operators.CompareString(instrumentFlag, "P", false) == 0))
							{
								if (!(Operators.CompareString(instrumentFlag, "D", false) == 0))
								{
									// Any other flag aborts the whole call before any statement
									// has run. The transaction is disposed without a commit, the
									// message names the offending trimmed value, and the finally
									// block still disposes the connection.
									if (!(Operators.CompareString(instrumentFlag, "L", false) == 0))
									{
										loLdcommon.gcErrormessage = "Invalid instrument type flag '" + Convert.ToString(benidTable.Rows[rowIndex]["instrumenttype"]).Trim() + "' found.";
										if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
										{
											loLdcommon.gcConn.Close();
										}
										transaction.Dispose();
										transaction = null;
										command.Parameters.Clear();
										command.Dispose();
										command = null;
										benidTable.Dispose();
										benidTable = null;
										keyList.Clear();
										cllidList.Clear();
										depositoryList.Clear();
										closingList.Clear();
										actnoList.Clear();
										isinList.Clear();
										balanceList.Clear();
										itemrownoList.Clear();
										keyList = null;
										cllidList = null;
										depositoryList = null;
										actnoList = null;
										isinList = null;
										closingList = null;
										balanceList = null;
										itemrownoList = null;
										setupTable.Dispose();
										setupTable = null;
										dpMasterTable.Dispose();
										dpMasterTable = null;
										return null;
									}
									instrumentType = "L";
								}
								else
								{
									instrumentType = "D";
								}
							}
							else
							{
								instrumentType = "P";
							}
							// Including the instrument type in the key lets the same account and
							// ISIN appear once per type. For example, types P and D for one ISIN
							// give two uploaded rows.
							if (keyList.IndexOf(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]) + Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]) + Convert.ToString(benidTable.Rows[rowIndex]["actno"]) + Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]) + instrumentType) < 0)
							{
								keyList.Add(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]) + Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]) + Convert.ToString(benidTable.Rows[rowIndex]["actno"]) + Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]) + instrumentType);
								cllidList.Add(Convert.ToString(benidTable.Rows[rowIndex]["cllid"]));
								// In this mode the row's depositoryid goes into closingList, which
								// is bound to the iclosingdate parameter, and the depository slot
								// is sent as an empty string.
								depositoryList.Add("");
								closingList.Add(Convert.ToString(benidTable.Rows[rowIndex]["depositoryid"]));
								actnoList.Add(Convert.ToString(benidTable.Rows[rowIndex]["actno"]));
								isinList.Add(Convert.ToString(benidTable.Rows[rowIndex]["securityisin"]));
								balanceList.Add(Convert.ToDouble(benidTable.Rows[rowIndex]["benpledgebal"]));
								itemrownoList.Add(0);
								agreementList.Add("");
								instrumentList.Add(instrumentType);
							}
						}
						rowIndex++;
					}
					// The statement runs only when at least one row was kept. With an empty file,
					// the transaction is committed without having done any work.
					if (cllidList.Count != 0)
					{
						// The parameter names are used as they stand; what each one receives is
						// decided by the Value assignments below. n_trialbal gets the cllid
						// values, n_bentrialbal the depository values, n_benpbal actno,
						// n_benfreebal the ISIN, and iclosingdate the closingList values. The
						// sizes 10, 12 and 2 cap each Char element.
						OracleParameter trialbalParameter = new OracleParameter("n_trialbal", OracleDbType.Char, 10, ParameterDirection.Input);
						OracleParameter bentrialbalParameter = new OracleParameter("n_bentrialbal", OracleDbType.Char, 10, ParameterDirection.Input);
						OracleParameter closingdateParameter = new OracleParameter("iclosingdate", OracleDbType.Char, 12, ParameterDirection.Input);
						OracleParameter benpbalParameter = new OracleParameter("n_benpbal", OracleDbType.Char, 10, ParameterDirection.Input);
						OracleParameter benfreebalParameter = new OracleParameter("n_benfreebal", OracleDbType.Char, 10, ParameterDirection.Input);
						// These two are created without a size or direction. OracleParameter
						// defaults to Input, and their array elements are double and int values.
						OracleParameter requestamountParameter = new OracleParameter("n_requestamount", OracleDbType.Double);
						OracleParameter itemrownumberParameter = new OracleParameter("n_itemrownumber", OracleDbType.Int32);
						OracleParameter agreementParameter = new OracleParameter("agreementnumber", OracleDbType.Char, 2, ParameterDirection.Input);
						OracleParameter instrumentParameter = new OracleParameter("instrumenttype", OracleDbType.Char, 2, ParameterDirection.Input);
						sqlstmt = Conversions.ToString(361398);
						sqlstmt += Conversions.ToString(361652);
						// BindByName matches parameters to the statement by name, so the order in
						// which they are added below does not have to follow their positions in
						// the statement text.
						command.CommandText = sqlstmt;
						command.CommandType = CommandType.Text;
						command.BindByName = true;
						// With ArrayBindCount set, the single ExecuteNonQuery call runs the
						// statement once for each array element. Every parameter array must
						// therefore hold exactly cllidList.Count values.
						command.ArrayBindCount = cllidList.Count;
						trialbalParameter.Value = cllidList.ToArray();
						bentrialbalParameter.Value = depositoryList.ToArray();
						benpbalParameter.Value = actnoList.ToArray();
						benfreebalParameter.Value = isinList.ToArray();
						requestamountParameter.Value = balanceList.ToArray();
						itemrownumberParameter.Value = itemrownoList.ToArray();
						agreementParameter.Value = agreementList.ToArray();
						instrumentParameter.Value = instrumentList.ToArray();
						closingdateParameter.Value = closingList.ToArray();
						// Clearing first ensures the command carries only the nine array
						// parameters when it runs.
						command.Parameters.Clear();
						command.Parameters.Add(trialbalParameter);
						command.Parameters.Add(bentrialbalParameter);
						command.Parameters.Add(benpbalParameter);
						command.Parameters.Add(benfreebalParameter);
						command.Parameters.Add(requestamountParameter);
						command.Parameters.Add(itemrownumberParameter);
						command.Parameters.Add(agreementParameter);
						command.Parameters.Add(instrumentParameter);
						command.Parameters.Add(closingdateParameter);
						// If this call throws, control goes straight to the catch block without
						// reaching the commit. The transaction is then neither committed nor
						// disposed here, and the connection is disposed in the finally block.
						command.ExecuteNonQuery();
						trialbalParameter.Dispose();
						bentrialbalParameter.Dispose();
						benpbalParameter.Dispose();
						benfreebalParameter.Dispose();
						requestamountParameter.Dispose();
						itemrownumberParameter.Dispose();
						agreementParameter.Dispose();
						instrumentParameter.Dispose();
						closingdateParameter.Dispose();
						trialbalParameter = null;
						bentrialbalParameter = null;
						benpbalParameter = null;
						benfreebalParameter = null;
						requestamountParameter = null;
						itemrownumberParameter = null;
						agreementParameter = null;
						instrumentParameter = null;
						closingdateParameter = null;
					}
					// transaction is assigned by BeginTransaction and only set to null on the
					// invalid-instrument path, which has already returned, so the commit runs
					// whenever this point is reached.
					if (transaction != null)
					{
						transaction.Commit();
					}
					transaction.Dispose();
					transaction = null;
					command.Parameters.Clear();
					command.Dispose();
					command = null;
					benidTable.Dispose();
					benidTable = null;
					keyList.Clear();
					cllidList.Clear();
					depositoryList.Clear();
					actnoList.Clear();
					isinList.Clear();
					balanceList.Clear();
					itemrownoList.Clear();
					closingList.Clear();
					keyList = null;
					cllidList = null;
					depositoryList = null;
					actnoList = null;
					isinList = null;
					balanceList = null;
					itemrownoList = null;
					closingList = null;
				}
				// tcBranchFilter is a condition tail in which every "@" is removed. For example,
				// "@ in ('01')" gives " and (a.branchcode is null or a.branchcode  in ('01')) ".
				// Rows with no branch code always pass the filter.
				string branchFilter = string.Empty;
				if (!string.IsNullOrEmpty(tcBranchFilter))
				{
					branchFilter = " and (a.branchcode is null or a.branchcode " + tcBranchFilter.Replace("@", "") + ") ";
				}
				string bdpcodeFilter = string.Empty;
				string bdpidFilter = string.Empty;
				string familyFilter = string.Empty;
				string finBranchFilter = string.Empty;
				string benBranchFilter = string.Empty;
				// User branch restrictions apply only when gcBranchid starts with the text from
				// Conversions.ToString(2) and is not "#-1". Otherwise all five filters built here
				// stay empty and add nothing to the SQL.
				if (Operators.CompareString(loLdcommon.gcBranchid.Substring(0, 1), Conversions.ToString(2), false) == 0 && Operators.CompareString(loLdcommon.gcBranchid, "#-1", false) != 0)
				{
					// Each IN list starts with '-1' so that it is never empty. Entries from
					// gaSubbranchho are appended until the next entry is blank. For example,
					// {"01","02",""} gives " and d.branchcode in ('-1','01' ,'02') ": the blank
					// third entry stops the loop before it is appended.
					if (loLdcommon.gnSubho == 1)
					{
						int index = 1;
						benBranchFilter = " and d.branchcode in ('-1'";
						bdpidFilter = " and a.branchcode in ('-1'";
						bdpcodeFilter = " and a.branchcode in ('-1'";
						finBranchFilter = " and a.branchcode in ('-1'";
						index = 0;
						// The current entry is appended before its successor is checked, so the
						// last array element is always included, and a blank first element is
						// still added as ''.
						while (index <= loLdcommon.gaSubbranchho.Length - 1)
						{
							benBranchFilter = benBranchFilter + ",'" + loLdcommon.gaSubbranchho[index] + "'";
							bdpidFilter = bdpidFilter + ",'" + loLdcommon.gaSubbranchho[index] + "'";
							bdpcodeFilter = bdpcodeFilter + ",'" + loLdcommon.gaSubbranchho[index] + "'";
							finBranchFilter = finBranchFilter + ",'" + loLdcommon.gaSubbranchho[index] + "'";
							if (index + 1 <= loLdcommon.gaSubbranchho.Length - 1)
							{
								if (Operators.CompareString(loLdcommon.gaSubbranchho[index + 1].Trim(), "", false) != 0)
								{
									benBranchFilter += " ";
									bdpidFilter += " ";
									bdpcodeFilter += " ";
									finBranchFilter += " ";
								}
								else
								{
									break;
								}
							}
							index++;
						}
						benBranchFilter += ") ";
						bdpidFilter += ") ";
						bdpcodeFilter += ") ";
						finBranchFilter += ") ";
						// The seven flags are combined with a non-short-circuit OR, and every
						// branch of the if chain below appends the same gaSubbranchcode entry.
						// Which flag is set therefore does not change familyFilter; only whether
						// any of them is set matters.
						if (loLdcommon.gnFamilyfilter == 1 | loLdcommon.gnSubFamilyfilter == 1 | loLdcommon.gnDealerfilter == 1 | loLdcommon.gnTeamleaderfilter == 1 | loLdcommon.gnIntroducerfilter == 1 | loLdcommon.gnRelationshipfilter == 1 | loLdcommon.gnCurDealerfilter == 1)
						{
							index = 0;
							familyFilter += " and a.branchcode in ('-1'";
							index = 0;
							while (index <= loLdcommon.gaSubbranchcode.Length - 1)
							{
								if (loLdcommon.gnFamilyfilter == 1)
								{
									familyFilter = familyFilter + ",'" + loLdcommon.gaSubbranchcode[index] + "'";
								}
								else if (loLdcommon.gnSubFamilyfilter == 1)
								{
									familyFilter = familyFilter + ",'" + loLdcommon.gaSubbranchcode[index] + "'";
								}
								else if (loLdcommon.gnDealerfilter == 1)
								{
									familyFilter = familyFilter + ",'" + loLdcommon.gaSubbranchcode[index] + "'";
								}
								else if (loLdcommon.gnCurDealerfilter == 1)
								{
									familyFilter = familyFilter + ",'" + loLdcommon.gaSubbranchcode[index] + "'";
								}
								else if (loLdcommon.gnTeamleaderfilter == 1)
								{
									familyFilter = familyFilter + ",'" + loLdcommon.gaSubbranchcode[index] + "'";
								}
								else if (loLdcommon.gnIntroducerfilter == 1)
								{
									familyFilter = familyFilter + ",'" + loLdcommon.gaSubbranchcode[index] + "'";
								}
								else
								{
									familyFilter = familyFilter + ",'" + loLdcommon.gaSubbranchcode[index] + "'";
								}
								// Stops after the last array element, or before a blank next
								// entry, mirroring the branch loop above. Like that list,
								// familyFilter starts with '-1' so it is never empty.
								if (index + 1 > loLdcommon.gaSubbranchcode.Length - 1)
								{
									break;
								}
								if (Operators.CompareString(loLdcommon.gaSubbranchcode[index + 1].Trim(), "", false) != 0)
								{
									familyFilter += " ";
								}
								else
								{
									break;
								}
								index++;
							}
							familyFilter += ") ";
						}
					}
					else
					{
						benBranchFilter = " and d.branchcode='" + loLdcommon.gcBranchcode + "'";
						bdpidFilter = " and a.branchcode='" + loLdcommon.gcBranchcode + "'";
						bdpcodeFilter = " and a.branchcode='" + loLdcommon.gcBranchcode + "'";
						finBranchFilter = " and a.branchcode='" + loLdcommon.gcBranchcode + "'";
					}
				}
				sqlstmt = string.Empty;
				string pledgeBranchFilter = string.Empty;
				// Unlike branchFilter, this version turns each "@" into "a." rather than removing
				// it, so the caller's tail is qualified with the a. alias. It is used only in the
				// opening part of the statement.
				if (!string.IsNullOrEmpty(tcBranchFilter))
				{
					pledgeBranchFilter = " and (a.branchcode is null or a.branchcode " + tcBranchFilter.Replace("@", "a.") + ") ";
				}
				string firmFilter = string.Empty;
				// The firm condition is the same in both cases. When tnClearbalance is set,
				// clearance conditions are appended as well: with transfer mode 0 rows need
				// clrefid>0, approved=2 and clstatusflag 'P'; with transfer mode 1 they need
				// clrefid<=0 and the opposite approval and status.
				if (tnClearbalance == 0)
				{
					firmFilter = ((tnIgnorefirmnumber == 0) ? (" and a.firmnumber='" + loLdcommon.gcFirmnumber + "'") : " and (a.firmnumber " + tcFirmfilter.Replace("@", "a.") + ") ");
				}
				else
				{
					firmFilter = ((tnIgnorefirmnumber == 0) ? (" and a.firmnumber='" + loLdcommon.gcFirmnumber + "'") : " and (a.firmnumber " + tcFirmfilter.Replace("@", "a.") + ") ");
					if (tnTransfermodeclearance == 0)
					{
						firmFilter += " and a.clrefid>0 and a.approved=2 AND a.clstatusflag='P' ";
					}
					else
					{
						firmFilter += " and a.clrefid<=0 and coalesce(a.approved,-1)<>2 AND coalesce(a.clstatusflag,'')<>'PP' ";
					}
				}
				// Rows with holdingstatus 'F' are excluded unless tnIncludefobal is non-zero.
				string holdingFilter = ((tnIncludefobal != 0) ? "" : " and a.holdingstatus<>'F' ");
				// tnOnlyCuspaaccount chooses between two query shapes. Value 0 builds the full
				// statement with payout windows, the agreement variants and two long repeated
				// sections; any other value builds a shorter statement keyed mainly on the
				// holding-upto date.
				if (tnOnlyCuspaaccount == 0)
				{
					sqlstmt += Conversions.ToString(361962);
					sqlstmt += Conversions.ToString(362001);
					sqlstmt += Conversions.ToString(362028);
					sqlstmt += Conversions.ToString(362113);
					sqlstmt += Conversions.ToString(362228);
					sqlstmt += Conversions.ToString(31135);
					sqlstmt += Conversions.ToString(362279);
					sqlstmt += Conversions.ToString(362386);
					// Transfer mode 1 inserts four extra fragments. Both query shapes repeat this
					// choice.
					if (tnTransfermodeclearance == 1)
					{
						sqlstmt += Conversions.ToString(362485);
						sqlstmt += Conversions.ToString(362554);
						sqlstmt += Conversions.ToString(362663);
						sqlstmt += Conversions.ToString(362762);
					}
					sqlstmt += Conversions.ToString(362887);
					// The firm, holding and prefixed branch filters are inserted at this point.
					// Their order matters only because each one starts with " and ".
					sqlstmt = sqlstmt + firmFilter + holdingFilter + pledgeBranchFilter + "";
					sqlstmt = sqlstmt + Conversions.ToString(123178) + tnDisplayledgerbalances.ToString() + "";
					sqlstmt += Conversions.ToString(10466);
					sqlstmt = sqlstmt + Conversions.ToString(10561) + loLdcommon.gnFinancialyear.ToString() + "";
					// Dates are written as literals using loLdcommon.pcSQLDateFormat and closed by
					// the fragment from Conversions.ToString(10756). The same pairing is used for
					// every date literal below.
					sqlstmt = sqlstmt + Conversions.ToString(10646) + tdFinupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756) + finBranchFilter;
					sqlstmt += Conversions.ToString(10789);
					sqlstmt += Conversions.ToString(10822);
					sqlstmt += Conversions.ToString(362924);
					sqlstmt += Conversions.ToString(17252);
					sqlstmt += Conversions.ToString(17331);
					sqlstmt += Conversions.ToString(17414);
					sqlstmt = sqlstmt + Conversions.ToString(17463) + loLdcommon.gcFirmnumber + Conversions.ToString(17534);
					sqlstmt += Conversions.ToString(17547);
					// branchFilter is rebuilt from the same tcBranchFilter with different
					// surrounding fragments. This version is the one spliced in with
					// benBranchFilter a little further on.
					if (!string.IsNullOrEmpty(tcBranchFilter))
					{
						branchFilter = Conversions.ToString(51607) + tcBranchFilter.Replace("@", Conversions.ToString(51648)) + ") ";
					}
					// The payout window runs from the payout date to seven days later. For
					// example, a payout on the 10th gives a range up to the 17th, and the range is
					// written twice into this part of the statement.
					DateTime payoutFrom = tdPayoutdate;
					DateTime payoutUpto = tdPayoutdate.AddDays(7.0);
					sqlstmt += Conversions.ToString(362961);
					sqlstmt += Conversions.ToString(363004);
					sqlstmt += Conversions.ToString(363093);
					sqlstmt += Conversions.ToString(363180);
					sqlstmt += Conversions.ToString(363277);
					sqlstmt += Conversions.ToString(363390);
					sqlstmt += Conversions.ToString(363487);
					sqlstmt += Conversions.ToString(363584);
					sqlstmt += Conversions.ToString(363768);
					sqlstmt += Conversions.ToString(363839);
					sqlstmt += Conversions.ToString(363902);
					sqlstmt += Conversions.ToString(363953);
					sqlstmt += Conversions.ToString(364030);
					sqlstmt += Conversions.ToString(364139);
					sqlstmt += Conversions.ToString(364252);
					sqlstmt += Conversions.ToString(364375);
					sqlstmt = sqlstmt + Conversions.ToString(364480) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(364547);
					sqlstmt += Conversions.ToString(364612);
					sqlstmt += Conversions.ToString(364689);
					sqlstmt += Conversions.ToString(364766);
					sqlstmt += Conversions.ToString(364843);
					sqlstmt = sqlstmt + Conversions.ToString(364920) + payoutFrom.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					sqlstmt = sqlstmt + Conversions.ToString(365015) + payoutUpto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					sqlstmt += Conversions.ToString(365106);
					sqlstmt = sqlstmt + Conversions.ToString(365183) + branchFilter + "" + benBranchFilter;
					sqlstmt += Conversions.ToString(310121);
					sqlstmt += Conversions.ToString(365260);
					sqlstmt += Conversions.ToString(365321);
					sqlstmt += Conversions.ToString(365382);
					sqlstmt += Conversions.ToString(365455);
					sqlstmt += Conversions.ToString(365536);
					sqlstmt += Conversions.ToString(365605);
					// tnDonotSquareoff 1 adds two extra fragments here. It also changes the
					// fragment set chosen further down.
					if (tnDonotSquareoff == 1)
					{
						sqlstmt += Conversions.ToString(237239);
						sqlstmt += Conversions.ToString(365672);
					}
					sqlstmt += Conversions.ToString(365830);
					sqlstmt += Conversions.ToString(365861);
					sqlstmt += Conversions.ToString(365958);
					sqlstmt += Conversions.ToString(366055);
					sqlstmt += Conversions.ToString(366150);
					sqlstmt += Conversions.ToString(366249);
					sqlstmt += Conversions.ToString(366344);
					sqlstmt += Conversions.ToString(366413);
					sqlstmt += Conversions.ToString(366472);
					sqlstmt += Conversions.ToString(366595);
					sqlstmt += Conversions.ToString(366662);
					sqlstmt += Conversions.ToString(366729);
					sqlstmt += Conversions.ToString(366810);
					sqlstmt += Conversions.ToString(366929);
					sqlstmt += Conversions.ToString(367040);
					sqlstmt += Conversions.ToString(367149);
					sqlstmt = sqlstmt + Conversions.ToString(367252) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(367321);
					sqlstmt += Conversions.ToString(367390);
					sqlstmt += Conversions.ToString(367471);
					sqlstmt += Conversions.ToString(367552);
					sqlstmt = sqlstmt + Conversions.ToString(367633) + payoutFrom.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					sqlstmt = sqlstmt + Conversions.ToString(367732) + payoutUpto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					sqlstmt += Conversions.ToString(367827);
					sqlstmt += Conversions.ToString(367908);
					sqlstmt += Conversions.ToString(310121);
					sqlstmt += Conversions.ToString(367989);
					sqlstmt += Conversions.ToString(368054);
					sqlstmt += Conversions.ToString(368121);
					sqlstmt += Conversions.ToString(368184);
					sqlstmt += Conversions.ToString(368247);
					sqlstmt += Conversions.ToString(365830);
					// branchFilter is rebuilt once more. This final version is used with
					// bdpidFilter and again in both long sections that end with bdpcodeFilter,
					// familyFilter and tcBencolldetails. When tcBranchFilter is empty,
					// branchFilter stays empty throughout.
					if (!string.IsNullOrEmpty(tcBranchFilter))
					{
						branchFilter = Conversions.ToString(38536) + tcBranchFilter.Replace("@", Conversions.ToString(38577)) + ") ";
					}
					sqlstmt += Conversions.ToString(368312);
					sqlstmt += Conversions.ToString(368409);
					sqlstmt += Conversions.ToString(368498);
					sqlstmt += Conversions.ToString(368585);
					sqlstmt += Conversions.ToString(368676);
					sqlstmt += Conversions.ToString(368763);
					sqlstmt += Conversions.ToString(368864);
					sqlstmt += Conversions.ToString(368921);
					sqlstmt += Conversions.ToString(368994);
					sqlstmt += Conversions.ToString(369097);
					sqlstmt += Conversions.ToString(363953);
					sqlstmt += Conversions.ToString(369148);
					sqlstmt += Conversions.ToString(369257);
					sqlstmt += Conversions.ToString(369358);
					sqlstmt += Conversions.ToString(369457);
					sqlstmt = sqlstmt + Conversions.ToString(369550) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(369617);
					sqlstmt += Conversions.ToString(369700);
					sqlstmt += Conversions.ToString(369783);
					sqlstmt += Conversions.ToString(369868);
					sqlstmt += Conversions.ToString(369953);
					sqlstmt += Conversions.ToString(370016);
					sqlstmt += Conversions.ToString(370083);
					sqlstmt += Conversions.ToString(370162);
					sqlstmt += Conversions.ToString(370241);
					sqlstmt = sqlstmt + Conversions.ToString(370320) + payoutFrom.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					sqlstmt = sqlstmt + Conversions.ToString(370417) + payoutUpto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					sqlstmt += Conversions.ToString(370510);
					sqlstmt = sqlstmt + Conversions.ToString(370589) + branchFilter + "" + bdpidFilter;
					sqlstmt += Conversions.ToString(310121);
					sqlstmt += Conversions.ToString(150360);
					sqlstmt += Conversions.ToString(150299);
					sqlstmt += Conversions.ToString(370668);
					sqlstmt += Conversions.ToString(370729);
					sqlstmt += Conversions.ToString(370786);
					sqlstmt += Conversions.ToString(370843);
					sqlstmt += Conversions.ToString(51570);
					sqlstmt += Conversions.ToString(51687);
					sqlstmt += Conversions.ToString(51772);
					// tnShortageacrossproduct chooses between two fragment sets here, and again in
					// a three-versus-two fragment choice shortly after.
					if (tnShortageacrossproduct == 0)
					{
						sqlstmt += Conversions.ToString(51881);
					}
					else
					{
						sqlstmt += Conversions.ToString(51992);
					}
					sqlstmt += Conversions.ToString(52047);
					sqlstmt += Conversions.ToString(52156);
					sqlstmt += Conversions.ToString(52296);
					// With tnDonotSquareoff 0 two fragments are used; otherwise a different block
					// of eight fragments replaces them.
					if (tnDonotSquareoff == 0)
					{
						sqlstmt += Conversions.ToString(52426);
						sqlstmt += Conversions.ToString(52564);
					}
					else
					{
						sqlstmt += Conversions.ToString(52691);
						sqlstmt += Conversions.ToString(52726);
						sqlstmt += Conversions.ToString(52882);
						sqlstmt += Conversions.ToString(53012);
						sqlstmt += Conversions.ToString(53170);
						sqlstmt += Conversions.ToString(53283);
						sqlstmt += Conversions.ToString(53324);
						sqlstmt += Conversions.ToString(53371);
					}
					sqlstmt += Conversions.ToString(370914);
					sqlstmt += Conversions.ToString(144575);
					if (tnShortageacrossproduct == 0)
					{
						sqlstmt += Conversions.ToString(370995);
						sqlstmt += Conversions.ToString(371072);
						sqlstmt += Conversions.ToString(371147);
					}
					else
					{
						sqlstmt += Conversions.ToString(371224);
						sqlstmt += Conversions.ToString(371303);
					}
					sqlstmt += Conversions.ToString(371378);
					sqlstmt += Conversions.ToString(63520);
					sqlstmt += Conversions.ToString(371469);
					sqlstmt += Conversions.ToString(371530);
					sqlstmt += Conversions.ToString(371651);
					sqlstmt += Conversions.ToString(371776);
					sqlstmt += Conversions.ToString(371906);
					sqlstmt += Conversions.ToString(372019);
					sqlstmt += Conversions.ToString(372124);
					sqlstmt += Conversions.ToString(372258);
					sqlstmt += Conversions.ToString(372400);
					sqlstmt += Conversions.ToString(372612);
					sqlstmt = sqlstmt + Conversions.ToString(372733) + loLdcommon.gcFirmnumber + "'";
					// The holding-upto date enters this statement here, with the same literal
					// format as the other dates.
					sqlstmt = sqlstmt + Conversions.ToString(372850) + tdHoldingupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					sqlstmt += Conversions.ToString(204087);
					sqlstmt += Conversions.ToString(372977);
					sqlstmt += Conversions.ToString(373074);
					sqlstmt += Conversions.ToString(373173);
					sqlstmt += Conversions.ToString(373274);
					sqlstmt += Conversions.ToString(373367);
					sqlstmt += Conversions.ToString(373456);
					sqlstmt += Conversions.ToString(373559);
					sqlstmt += Conversions.ToString(15121);
					sqlstmt += Conversions.ToString(64003);
					sqlstmt += Conversions.ToString(64050);
					sqlstmt += Conversions.ToString(64091);
					sqlstmt += Conversions.ToString(64174);
					sqlstmt += Conversions.ToString(64237);
					sqlstmt += Conversions.ToString(64306);
					sqlstmt = sqlstmt + Conversions.ToString(64349) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(64418);
					sqlstmt += Conversions.ToString(64511);
					sqlstmt += Conversions.ToString(64612);
					// The agreement-number variant adds fragments to the start of this block,
					// including an extra firm number comparison, and otherwise uses the same
					// fragments as the plain variant.
					if (tnUseAgreementnumber == 0)
					{
						sqlstmt += Conversions.ToString(373664);
						sqlstmt += Conversions.ToString(64770);
						sqlstmt += Conversions.ToString(64877);
						sqlstmt += Conversions.ToString(64964);
						sqlstmt += Conversions.ToString(65491);
						sqlstmt += Conversions.ToString(65592);
						sqlstmt += Conversions.ToString(65673);
						sqlstmt = sqlstmt + Conversions.ToString(65770) + loLdcommon.gcFirmnumber + "'";
						sqlstmt += Conversions.ToString(65853);
						sqlstmt += Conversions.ToString(65970);
						sqlstmt += Conversions.ToString(66095);
						sqlstmt += Conversions.ToString(66243);
						sqlstmt += Conversions.ToString(66366);
						sqlstmt += Conversions.ToString(66498);
					}
					else
					{
						sqlstmt += Conversions.ToString(373664);
						sqlstmt += Conversions.ToString(373794);
						sqlstmt += Conversions.ToString(64877);
						sqlstmt += Conversions.ToString(64964);
						sqlstmt += Conversions.ToString(65491);
						sqlstmt += Conversions.ToString(65592);
						sqlstmt += Conversions.ToString(373875);
						sqlstmt = sqlstmt + Conversions.ToString(373934) + loLdcommon.gcFirmnumber + "'";
						sqlstmt += Conversions.ToString(373997);
						sqlstmt += Conversions.ToString(65673);
						sqlstmt = sqlstmt + Conversions.ToString(65770) + loLdcommon.gcFirmnumber + "'";
						sqlstmt += Conversions.ToString(65853);
						sqlstmt += Conversions.ToString(65970);
						sqlstmt += Conversions.ToString(66095);
						sqlstmt += Conversions.ToString(66243);
						sqlstmt += Conversions.ToString(66366);
						sqlstmt += Conversions.ToString(66498);
					}
					sqlstmt += Conversions.ToString(66511);
					sqlstmt += Conversions.ToString(66548);
					sqlstmt += Conversions.ToString(66657);
					sqlstmt += Conversions.ToString(66740);
					sqlstmt += Conversions.ToString(66815);
					sqlstmt += Conversions.ToString(66928);
					sqlstmt += Conversions.ToString(66959);
					sqlstmt += Conversions.ToString(67054);
					sqlstmt += Conversions.ToString(67141);
					sqlstmt += Conversions.ToString(67220);
					sqlstmt += Conversions.ToString(67343);
					sqlstmt += Conversions.ToString(67697);
					sqlstmt += Conversions.ToString(67804);
					sqlstmt += Conversions.ToString(34681);
					sqlstmt += Conversions.ToString(67869);
					sqlstmt += Conversions.ToString(67934);
					sqlstmt += Conversions.ToString(68011);
					sqlstmt += Conversions.ToString(68102);
					sqlstmt += Conversions.ToString(68215);
					sqlstmt += Conversions.ToString(45247);
					sqlstmt += Conversions.ToString(68700);
					sqlstmt += Conversions.ToString(68848);
					sqlstmt += Conversions.ToString(68423);
					sqlstmt += Conversions.ToString(68949);
					sqlstmt += Conversions.ToString(69050);
					sqlstmt += Conversions.ToString(69135);
					sqlstmt += Conversions.ToString(69275);
					sqlstmt = sqlstmt + Conversions.ToString(69336) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(69427);
					sqlstmt += Conversions.ToString(69538);
					sqlstmt += Conversions.ToString(69722);
					sqlstmt += Conversions.ToString(69805);
					sqlstmt = sqlstmt + Conversions.ToString(69918) + loLdcommon.gcFirmnumber + Conversions.ToString(17212);
					sqlstmt += Conversions.ToString(374106);
					sqlstmt += Conversions.ToString(374167);
					sqlstmt += Conversions.ToString(374274);
					sqlstmt += Conversions.ToString(374385);
					sqlstmt += Conversions.ToString(374500);
					sqlstmt += Conversions.ToString(374599);
					sqlstmt += Conversions.ToString(374690);
					sqlstmt += Conversions.ToString(374809);
					sqlstmt += Conversions.ToString(374936);
					sqlstmt += Conversions.ToString(375078);
					sqlstmt = sqlstmt + Conversions.ToString(375171) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(375274);
					sqlstmt += Conversions.ToString(375468);
					sqlstmt += Conversions.ToString(204087);
					sqlstmt += Conversions.ToString(375573);
					sqlstmt += Conversions.ToString(375656);
					sqlstmt += Conversions.ToString(375741);
					sqlstmt += Conversions.ToString(375828);
					sqlstmt += Conversions.ToString(375907);
					sqlstmt += Conversions.ToString(375982);
					sqlstmt += Conversions.ToString(376071);
					sqlstmt += Conversions.ToString(376162);
					sqlstmt += Conversions.ToString(376181);
					sqlstmt += Conversions.ToString(376286);
					sqlstmt += Conversions.ToString(376393);
					sqlstmt += Conversions.ToString(374500);
					sqlstmt += Conversions.ToString(374599);
					sqlstmt += Conversions.ToString(376502);
					sqlstmt += Conversions.ToString(376613);
					sqlstmt += Conversions.ToString(376732);
					sqlstmt += Conversions.ToString(376847);
					// From here the agreement flag and tnReleasevirtualentries combine into four
					// variants of the next section: one fragment picked by each flag on its own,
					// then one of four fragment groups picked by both together.
					if (tnUseAgreementnumber == 1)
					{
						sqlstmt += Conversions.ToString(376966);
					}
					else
					{
						sqlstmt += Conversions.ToString(377118);
					}
					sqlstmt += Conversions.ToString(377187);
					sqlstmt += Conversions.ToString(377284);
					sqlstmt += Conversions.ToString(377345);
					sqlstmt += Conversions.ToString(377462);
					sqlstmt += Conversions.ToString(377557);
					sqlstmt += Conversions.ToString(377644);
					sqlstmt += Conversions.ToString(377743);
					sqlstmt += Conversions.ToString(377844);
					sqlstmt += Conversions.ToString(377949);
					sqlstmt += Conversions.ToString(378056);
					sqlstmt += Conversions.ToString(378179);
					sqlstmt += Conversions.ToString(378311);
					sqlstmt += Conversions.ToString(378390);
					sqlstmt += Conversions.ToString(378477);
					sqlstmt += Conversions.ToString(378582);
					sqlstmt += Conversions.ToString(378691);
					sqlstmt += Conversions.ToString(378800);
					sqlstmt += Conversions.ToString(378907);
					sqlstmt += Conversions.ToString(379014);
					sqlstmt += Conversions.ToString(379113);
					sqlstmt += Conversions.ToString(379218);
					sqlstmt += Conversions.ToString(379327);
					sqlstmt += Conversions.ToString(379507);
					sqlstmt += Conversions.ToString(379651);
					sqlstmt += Conversions.ToString(379809);
					if (tnReleasevirtualentries == 0)
					{
						sqlstmt += Conversions.ToString(379959);
					}
					else
					{
						sqlstmt += Conversions.ToString(380281);
					}
					sqlstmt += Conversions.ToString(380513);
					sqlstmt += Conversions.ToString(380576);
					sqlstmt += Conversions.ToString(380712);
					sqlstmt += Conversions.ToString(380936);
					sqlstmt += Conversions.ToString(381148);
					sqlstmt += Conversions.ToString(381376);
					if (tnUseAgreementnumber == 0)
					{
						if (tnReleasevirtualentries == 0)
						{
							sqlstmt += Conversions.ToString(381750);
							sqlstmt += Conversions.ToString(381787);
							sqlstmt += Conversions.ToString(381955);
							sqlstmt += Conversions.ToString(382277);
							sqlstmt += Conversions.ToString(382445);
							sqlstmt += Conversions.ToString(273008);
							sqlstmt += Conversions.ToString(53324);
							sqlstmt += Conversions.ToString(382753);
						}
						else
						{
							sqlstmt += Conversions.ToString(381750);
							sqlstmt += Conversions.ToString(381787);
							sqlstmt += Conversions.ToString(382814);
							sqlstmt += Conversions.ToString(382277);
							sqlstmt += Conversions.ToString(383046);
							sqlstmt += Conversions.ToString(273008);
							sqlstmt += Conversions.ToString(53324);
							sqlstmt += Conversions.ToString(382753);
						}
					}
					else if (tnReleasevirtualentries == 0)
					{
						sqlstmt += Conversions.ToString(383264);
						sqlstmt += Conversions.ToString(383313);
						sqlstmt += Conversions.ToString(383493);
						sqlstmt += Conversions.ToString(383829);
						sqlstmt += Conversions.ToString(384009);
						sqlstmt += Conversions.ToString(186129);
						sqlstmt += Conversions.ToString(186070);
						sqlstmt += Conversions.ToString(384331);
					}
					else
					{
						sqlstmt += Conversions.ToString(383264);
						sqlstmt += Conversions.ToString(383313);
						sqlstmt += Conversions.ToString(384469);
						sqlstmt += Conversions.ToString(383829);
						sqlstmt += Conversions.ToString(384715);
						sqlstmt += Conversions.ToString(72713);
						sqlstmt += Conversions.ToString(186070);
						sqlstmt += Conversions.ToString(384331);
					}
					sqlstmt += Conversions.ToString(384947);
					sqlstmt += Conversions.ToString(31135);
					sqlstmt += Conversions.ToString(385034);
					sqlstmt += Conversions.ToString(385161);
					sqlstmt += Conversions.ToString(385284);
					sqlstmt += Conversions.ToString(385385);
					sqlstmt += Conversions.ToString(385529);
					sqlstmt += Conversions.ToString(385663);
					sqlstmt += Conversions.ToString(385805);
					sqlstmt += Conversions.ToString(385900);
					sqlstmt += Conversions.ToString(385973);
					sqlstmt += Conversions.ToString(386084);
					sqlstmt += Conversions.ToString(386187);
					sqlstmt += Conversions.ToString(386296);
					sqlstmt += Conversions.ToString(386428);
					sqlstmt += Conversions.ToString(386545);
					sqlstmt += Conversions.ToString(386650);
					sqlstmt += Conversions.ToString(386800);
					sqlstmt += Conversions.ToString(31384);
					sqlstmt += Conversions.ToString(386934);
					sqlstmt += Conversions.ToString(387064);
					if (tnUseAgreementnumber == 1)
					{
						sqlstmt += Conversions.ToString(387187);
						sqlstmt += Conversions.ToString(387288);
						sqlstmt += Conversions.ToString(387428);
						sqlstmt += Conversions.ToString(387560);
						sqlstmt += Conversions.ToString(387690);
						sqlstmt += Conversions.ToString(387828);
					}
					sqlstmt += Conversions.ToString(388036);
					sqlstmt += Conversions.ToString(388176);
					sqlstmt += Conversions.ToString(388326);
					sqlstmt += Conversions.ToString(388480);
					sqlstmt += Conversions.ToString(388638);
					sqlstmt += Conversions.ToString(388780);
					sqlstmt += Conversions.ToString(388914);
					sqlstmt += Conversions.ToString(389076);
					sqlstmt += Conversions.ToString(389246);
					sqlstmt += Conversions.ToString(389386);
					sqlstmt += Conversions.ToString(389536);
					sqlstmt += Conversions.ToString(389690);
					sqlstmt += Conversions.ToString(389848);
					sqlstmt += Conversions.ToString(389990);
					sqlstmt += Conversions.ToString(390124);
					sqlstmt += Conversions.ToString(390286);
					sqlstmt += Conversions.ToString(390456);
					sqlstmt += Conversions.ToString(390539);
					sqlstmt += Conversions.ToString(390677);
					sqlstmt += Conversions.ToString(390770);
					sqlstmt += Conversions.ToString(390924);
					sqlstmt += Conversions.ToString(391074);
					sqlstmt += Conversions.ToString(391169);
					sqlstmt += Conversions.ToString(391305);
					sqlstmt += Conversions.ToString(391416);
					sqlstmt += Conversions.ToString(391556);
					sqlstmt += Conversions.ToString(391667);
					sqlstmt += Conversions.ToString(391807);
					sqlstmt = sqlstmt + Conversions.ToString(391951) + loLdcommon.gcFirmnumber + "'";
					sqlstmt = sqlstmt + Conversions.ToString(392048) + tdHoldingupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					// The first long section ends with the branch, sub-branch and family filters,
					// followed by tcBencolldetails appended exactly as the caller gave it.
					sqlstmt = sqlstmt + "" + branchFilter + bdpcodeFilter + familyFilter + tcBencolldetails;
					sqlstmt += Conversions.ToString(392155);
					sqlstmt += Conversions.ToString(392399);
					sqlstmt += Conversions.ToString(392486);
					sqlstmt += Conversions.ToString(392575);
					sqlstmt += Conversions.ToString(392666);
					// Only the agreement variant adds this fragment to the tail of the first
					// section.
					if (tnUseAgreementnumber == 1)
					{
						sqlstmt += Conversions.ToString(392757);
					}
					sqlstmt += Conversions.ToString(392874);
					sqlstmt += Conversions.ToString(392979);
					sqlstmt += Conversions.ToString(393066);
					sqlstmt += Conversions.ToString(393149);
					sqlstmt += Conversions.ToString(393228);
					sqlstmt += Conversions.ToString(393321);
					sqlstmt += Conversions.ToString(120474);
					sqlstmt += Conversions.ToString(393416);
					sqlstmt += Conversions.ToString(190217);
					sqlstmt += Conversions.ToString(393568);
					sqlstmt += Conversions.ToString(393854);
					sqlstmt += Conversions.ToString(21886);
					sqlstmt += Conversions.ToString(181417);
					sqlstmt += Conversions.ToString(393965);
					sqlstmt += Conversions.ToString(394016);
					// This second long section repeats much of the first, but uses fixed
					// fragments: the group matches the non-agreement, non-release choice above
					// whatever the flags are, and a few fragments differ from the first section.
					sqlstmt += Conversions.ToString(376181);
					sqlstmt += Conversions.ToString(376286);
					sqlstmt += Conversions.ToString(376393);
					sqlstmt += Conversions.ToString(374500);
					sqlstmt += Conversions.ToString(374599);
					sqlstmt += Conversions.ToString(376502);
					sqlstmt += Conversions.ToString(376613);
					sqlstmt += Conversions.ToString(376732);
					sqlstmt += Conversions.ToString(376847);
					sqlstmt += Conversions.ToString(394049);
					sqlstmt += Conversions.ToString(394126);
					sqlstmt += Conversions.ToString(394378);
					sqlstmt += Conversions.ToString(377345);
					sqlstmt += Conversions.ToString(377462);
					sqlstmt += Conversions.ToString(377557);
					sqlstmt += Conversions.ToString(377644);
					sqlstmt += Conversions.ToString(377743);
					sqlstmt += Conversions.ToString(377844);
					sqlstmt += Conversions.ToString(377949);
					sqlstmt += Conversions.ToString(378056);
					sqlstmt += Conversions.ToString(378179);
					sqlstmt += Conversions.ToString(378311);
					sqlstmt += Conversions.ToString(378390);
					sqlstmt += Conversions.ToString(378477);
					sqlstmt += Conversions.ToString(378582);
					sqlstmt += Conversions.ToString(378691);
					sqlstmt += Conversions.ToString(378800);
					sqlstmt += Conversions.ToString(378907);
					sqlstmt += Conversions.ToString(379014);
					sqlstmt += Conversions.ToString(379113);
					sqlstmt += Conversions.ToString(379218);
					sqlstmt += Conversions.ToString(379327);
					sqlstmt += Conversions.ToString(379507);
					sqlstmt += Conversions.ToString(379651);
					sqlstmt += Conversions.ToString(379809);
					sqlstmt += Conversions.ToString(394510);
					sqlstmt += Conversions.ToString(380513);
					sqlstmt += Conversions.ToString(380576);
					sqlstmt += Conversions.ToString(380712);
					sqlstmt += Conversions.ToString(380936);
					sqlstmt += Conversions.ToString(381148);
					sqlstmt += Conversions.ToString(394840);
					sqlstmt += Conversions.ToString(381750);
					sqlstmt += Conversions.ToString(381787);
					sqlstmt += Conversions.ToString(381955);
					sqlstmt += Conversions.ToString(382277);
					sqlstmt += Conversions.ToString(382445);
					sqlstmt += Conversions.ToString(273008);
					sqlstmt += Conversions.ToString(53324);
					sqlstmt += Conversions.ToString(382753);
					sqlstmt += Conversions.ToString(384947);
					sqlstmt += Conversions.ToString(31135);
					sqlstmt += Conversions.ToString(385034);
					sqlstmt += Conversions.ToString(385161);
					sqlstmt += Conversions.ToString(385284);
					sqlstmt += Conversions.ToString(385385);
					sqlstmt += Conversions.ToString(385529);
					sqlstmt += Conversions.ToString(385663);
					sqlstmt += Conversions.ToString(395218);
					sqlstmt += Conversions.ToString(385900);
					sqlstmt += Conversions.ToString(385973);
					sqlstmt += Conversions.ToString(386084);
					sqlstmt += Conversions.ToString(386187);
					sqlstmt += Conversions.ToString(386296);
					sqlstmt += Conversions.ToString(386428);
					sqlstmt += Conversions.ToString(386545);
					sqlstmt += Conversions.ToString(386650);
					sqlstmt += Conversions.ToString(386800);
					sqlstmt += Conversions.ToString(31384);
					sqlstmt += Conversions.ToString(386934);
					sqlstmt += Conversions.ToString(387064);
					sqlstmt += Conversions.ToString(388036);
					sqlstmt += Conversions.ToString(388176);
					sqlstmt += Conversions.ToString(388326);
					sqlstmt += Conversions.ToString(388480);
					sqlstmt += Conversions.ToString(388638);
					sqlstmt += Conversions.ToString(388780);
					sqlstmt += Conversions.ToString(388914);
					sqlstmt += Conversions.ToString(389076);
					sqlstmt += Conversions.ToString(389246);
					sqlstmt += Conversions.ToString(389386);
					sqlstmt += Conversions.ToString(389536);
					sqlstmt += Conversions.ToString(389690);
					sqlstmt += Conversions.ToString(389848);
					sqlstmt += Conversions.ToString(389990);
					sqlstmt += Conversions.ToString(390124);
					sqlstmt += Conversions.ToString(390286);
					sqlstmt += Conversions.ToString(390456);
					sqlstmt += Conversions.ToString(390539);
					sqlstmt += Conversions.ToString(390677);
					sqlstmt += Conversions.ToString(390770);
					sqlstmt += Conversions.ToString(390924);
					sqlstmt += Conversions.ToString(391074);
					sqlstmt += Conversions.ToString(391169);
					sqlstmt += Conversions.ToString(391305);
					sqlstmt += Conversions.ToString(391416);
					sqlstmt += Conversions.ToString(391556);
					sqlstmt += Conversions.ToString(391667);
					sqlstmt += Conversions.ToString(391807);
					sqlstmt = sqlstmt + Conversions.ToString(391951) + loLdcommon.gcFirmnumber + "'";
					sqlstmt = sqlstmt + Conversions.ToString(392048) + tdHoldingupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756);
					// Same filter tail as in the first section, using the final branchFilter
					// version.
					sqlstmt = sqlstmt + "" + branchFilter + bdpcodeFilter + familyFilter + tcBencolldetails;
					sqlstmt += Conversions.ToString(392155);
					sqlstmt += Conversions.ToString(392399);
					sqlstmt += Conversions.ToString(392486);
					sqlstmt += Conversions.ToString(392575);
					sqlstmt += Conversions.ToString(392666);
					sqlstmt += Conversions.ToString(392874);
					sqlstmt += Conversions.ToString(395313);
					sqlstmt += Conversions.ToString(392979);
					sqlstmt += Conversions.ToString(393066);
					sqlstmt += Conversions.ToString(393149);
					sqlstmt += Conversions.ToString(393228);
					sqlstmt += Conversions.ToString(393321);
					sqlstmt += Conversions.ToString(120474);
					sqlstmt += Conversions.ToString(393416);
					sqlstmt += Conversions.ToString(190217);
					sqlstmt += Conversions.ToString(393568);
					sqlstmt += Conversions.ToString(393854);
					sqlstmt += Conversions.ToString(21886);
					sqlstmt += Conversions.ToString(181417);
					sqlstmt += Conversions.ToString(393965);
					sqlstmt += Conversions.ToString(395422);
					sqlstmt += Conversions.ToString(395455);
					sqlstmt += Conversions.ToString(395522);
					sqlstmt += Conversions.ToString(395585);
					sqlstmt += Conversions.ToString(395636);
					sqlstmt += Conversions.ToString(395683);
				}
				else
				{
					sqlstmt += Conversions.ToString(361962);
					sqlstmt += Conversions.ToString(362001);
					sqlstmt += Conversions.ToString(362028);
					sqlstmt += Conversions.ToString(362113);
					sqlstmt += Conversions.ToString(362228);
					sqlstmt += Conversions.ToString(31135);
					sqlstmt += Conversions.ToString(362279);
					sqlstmt += Conversions.ToString(362386);
					if (tnTransfermodeclearance == 1)
					{
						sqlstmt += Conversions.ToString(362485);
						sqlstmt += Conversions.ToString(362554);
						sqlstmt += Conversions.ToString(362663);
						sqlstmt += Conversions.ToString(362762);
					}
					sqlstmt += Conversions.ToString(362887);
					sqlstmt = sqlstmt + firmFilter + holdingFilter + pledgeBranchFilter + "";
					sqlstmt = sqlstmt + Conversions.ToString(123178) + tnDisplayledgerbalances.ToString() + "";
					sqlstmt += Conversions.ToString(10466);
					sqlstmt = sqlstmt + Conversions.ToString(10561) + loLdcommon.gnFinancialyear.ToString() + "";
					sqlstmt = sqlstmt + Conversions.ToString(10646) + tdFinupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(10756) + finBranchFilter;
					sqlstmt += Conversions.ToString(10789);
					sqlstmt += Conversions.ToString(10822);
					sqlstmt += Conversions.ToString(362924);
					sqlstmt += Conversions.ToString(17252);
					sqlstmt += Conversions.ToString(17331);
					sqlstmt += Conversions.ToString(17414);
					sqlstmt = sqlstmt + Conversions.ToString(17463) + loLdcommon.gcFirmnumber + Conversions.ToString(17534);
					sqlstmt += Conversions.ToString(17547);
					sqlstmt += Conversions.ToString(64003);
					sqlstmt += Conversions.ToString(64050);
					sqlstmt += Conversions.ToString(64091);
					sqlstmt += Conversions.ToString(64174);
					sqlstmt += Conversions.ToString(64237);
					sqlstmt += Conversions.ToString(64306);
					sqlstmt = sqlstmt + Conversions.ToString(64349) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(64418);
					sqlstmt += Conversions.ToString(64511);
					sqlstmt += Conversions.ToString(64612);
					sqlstmt += Conversions.ToString(373664);
					sqlstmt += Conversions.ToString(64770);
					sqlstmt += Conversions.ToString(64877);
					sqlstmt += Conversions.ToString(64964);
					sqlstmt += Conversions.ToString(65491);
					sqlstmt += Conversions.ToString(65592);
					sqlstmt += Conversions.ToString(65673);
					sqlstmt = sqlstmt + Conversions.ToString(65770) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(65853);
					sqlstmt += Conversions.ToString(65970);
					sqlstmt += Conversions.ToString(66095);
					sqlstmt += Conversions.ToString(66243);
					sqlstmt += Conversions.ToString(66366);
					sqlstmt += Conversions.ToString(66498);
					sqlstmt += Conversions.ToString(66511);
					sqlstmt += Conversions.ToString(66548);
					sqlstmt += Conversions.ToString(66657);
					sqlstmt += Conversions.ToString(66740);
					sqlstmt += Conversions.ToString(66815);
					sqlstmt += Conversions.ToString(66928);
					sqlstmt += Conversions.ToString(66959);
					sqlstmt += Conversions.ToString(67054);
					sqlstmt += Conversions.ToString(67141);
					sqlstmt += Conversions.ToString(67220);
					sqlstmt += Conversions.ToString(67343);
					sqlstmt += Conversions.ToString(67697);
					sqlstmt += Conversions.ToString(67804);
					sqlstmt += Conversions.ToString(34681);
					sqlstmt += Conversions.ToString(67869);
					sqlstmt += Conversions.ToString(67934);
					sqlstmt += Conversions.ToString(68011);
					sqlstmt += Conversions.ToString(68102);
					sqlstmt += Conversions.ToString(68215);
					sqlstmt += Conversions.ToString(45247);
					sqlstmt += Conversions.ToString(68700);
					sqlstmt += Conversions.ToString(68848);
					sqlstmt += Conversions.ToString(68423);
					sqlstmt += Conversions.ToString(68949);
					sqlstmt += Conversions.ToString(69050);
					sqlstmt += Conversions.ToString(69135);
					sqlstmt += Conversions.ToString(69275);
					sqlstmt = sqlstmt + Conversions.ToString(69336) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(69427);
					sqlstmt += Conversions.ToString(69538);
					sqlstmt += Conversions.ToString(69722);
					sqlstmt += Conversions.ToString(69805);
					sqlstmt = sqlstmt + Conversions.ToString(69918) + loLdcommon.gcFirmnumber + Conversions.ToString(17212);
					sqlstmt += Conversions.ToString(374106);
					sqlstmt += Conversions.ToString(374167);
					sqlstmt += Conversions.ToString(374274);
					sqlstmt += Conversions.ToString(374385);
					sqlstmt += Conversions.ToString(374500);
					sqlstmt += Conversions.ToString(374599);
					sqlstmt += Conversions.ToString(374690);
					sqlstmt += Conversions.ToString(374809);
					sqlstmt += Conversions.ToString(374936);
					sqlstmt += Conversions.ToString(375078);
					sqlstmt = sqlstmt + Conversions.ToString(375171) + loLdcommon.gcFirmnumber + "'";
					sqlstmt += Conversions.ToString(375274);
					sqlstmt += Conversions.ToString(375468);
					sqlstmt += Conversions.ToString(204087);
					sqlstmt += Conversions.ToString(375573);
					sqlstmt += Conversions.ToString(375656);
					sqlstmt += Conversions.ToString(375741);
					sqlstmt += Conversions.ToString(375828);
					sqlstmt += Conversions.ToString(375907);
					sqlstmt += Conversions.ToString(375982);
					sqlstmt += Conversions.ToString(376071);
					sqlstmt += Conversions.ToString(376162);
					sqlstmt += Conversions.ToString(376181);
					sqlstmt += Conversions.ToString(376286);
					sqlstmt += Conversions.ToString(376393);
					sqlstmt += Conversions.ToString(374500);
					sqlstmt += Conversions.ToString(374599);
					sqlstmt += Conversions.ToString(376502);
					sqlstmt += Conversions.ToString(376613);
					sqlstmt += Conversions.ToString(376732);
					sqlstmt += Conversions.ToString(376847);
					sqlstmt += Conversions.ToString(394049);
					sqlstmt += Conversions.ToString(394126);
					sqlstmt += Conversions.ToString(394378);
					sqlstmt += Conversions.ToString(377345);
					sqlstmt += Conversions.ToString(377462);
					sqlstmt += Conversions.ToString(377557);
					sqlstmt += Conversions.ToString(377644);
					sqlstmt += Conversions.ToString(377743);
					sqlstmt += Conversions.ToString(377844);
					sqlstmt += Conversions.ToString(377949);
					sqlstmt += Conversions.ToString(378056);
					sqlstmt += Conversions.ToString(378179);
					sqlstmt += Conversions.ToString(378311);
					sqlstmt += Conversions.ToString(378390);
					sqlstmt += Conversions.ToString(378477);
					sqlstmt += Conversions.ToString(378582);
					sqlstmt += Conversions.ToString(378691);
					sqlstmt += Conversions.ToString(378800);
					sqlstmt += Conversions.ToString(378907);
					sqlstmt += Conversions.ToString(379014);
					sqlstmt += Conversions.ToString(379113);
					sqlstmt += Conversions.ToString(379218);
					// The holding-upto date is placed between two fragments here and again a few
					// lines below. In this shape the date appears four times, all written with
					// pcSQLDateFormat.
					sqlstmt = sqlstmt + Conversions.ToString(395730) + tdHoldingupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(395857);
					sqlstmt += Conversions.ToString(396127);
					sqlstmt += Conversions.ToString(379651);
					sqlstmt += Conversions.ToString(396186);
					sqlstmt += Conversions.ToString(396249);
					sqlstmt += Conversions.ToString(380513);
					sqlstmt += Conversions.ToString(380576);
					sqlstmt += Conversions.ToString(380712);
					sqlstmt += Conversions.ToString(380936);
					sqlstmt += Conversions.ToString(381148);
					sqlstmt += Conversions.ToString(394840);
					sqlstmt += Conversions.ToString(381750);
					sqlstmt = sqlstmt + Conversions.ToString(396401) + tdHoldingupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(396545);
					sqlstmt = sqlstmt + Conversions.ToString(396897) + tdHoldingupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(397041);
					sqlstmt += Conversions.ToString(273008);
					sqlstmt += Conversions.ToString(53324);
					sqlstmt += Conversions.ToString(382753);
					sqlstmt += Conversions.ToString(384947);
					sqlstmt += Conversions.ToString(31135);
					sqlstmt += Conversions.ToString(385034);
					sqlstmt += Conversions.ToString(385161);
					sqlstmt += Conversions.ToString(385284);
					sqlstmt += Conversions.ToString(385385);
					sqlstmt += Conversions.ToString(385529);
					sqlstmt += Conversions.ToString(385663);
					sqlstmt += Conversions.ToString(395218);
					sqlstmt += Conversions.ToString(385900);
					sqlstmt += Conversions.ToString(385973);
					sqlstmt += Conversions.ToString(386084);
					sqlstmt += Conversions.ToString(386187);
					sqlstmt += Conversions.ToString(386296);
					sqlstmt += Conversions.ToString(386428);
					sqlstmt += Conversions.ToString(386545);
					sqlstmt += Conversions.ToString(386650);
					sqlstmt += Conversions.ToString(386800);
					sqlstmt += Conversions.ToString(31384);
					sqlstmt += Conversions.ToString(386934);
					sqlstmt += Conversions.ToString(387064);
					sqlstmt += Conversions.ToString(388036);
					sqlstmt += Conversions.ToString(388176);
					sqlstmt += Conversions.ToString(388326);
					sqlstmt += Conversions.ToString(388480);
					sqlstmt += Conversions.ToString(388638);
					sqlstmt += Conversions.ToString(388780);
					sqlstmt += Conversions.ToString(388914);
					sqlstmt += Conversions.ToString(389076);
					sqlstmt += Conversions.ToString(390456);
					sqlstmt += Conversions.ToString(390539);
					sqlstmt += Conversions.ToString(390677);
					sqlstmt += Conversions.ToString(390770);
					sqlstmt += Conversions.ToString(390924);
					sqlstmt += Conversions.ToString(391074);
					sqlstmt += Conversions.ToString(391169);
					sqlstmt += Conversions.ToString(391305);
					sqlstmt += Conversions.ToString(391416);
					sqlstmt = sqlstmt + Conversions.ToString(391951) + loLdcommon.gcFirmnumber + "'";
					// Same filter tail as the full query: branch, sub-branch and family filters,
					// then the caller's tcBencolldetails.
					sqlstmt = sqlstmt + "" + branchFilter + bdpcodeFilter + familyFilter + tcBencolldetails;
					sqlstmt += Conversions.ToString(392155);
					sqlstmt += Conversions.ToString(392399);
					sqlstmt += Conversions.ToString(392486);
					sqlstmt += Conversions.ToString(392575);
					sqlstmt += Conversions.ToString(392666);
					sqlstmt += Conversions.ToString(392874);
					sqlstmt += Conversions.ToString(395313);
					sqlstmt += Conversions.ToString(392979);
					sqlstmt += Conversions.ToString(393066);
					sqlstmt += Conversions.ToString(393149);
					sqlstmt += Conversions.ToString(393228);
					sqlstmt += Conversions.ToString(393321);
					sqlstmt += Conversions.ToString(120474);
					sqlstmt = sqlstmt + Conversions.ToString(395730) + tdHoldingupto.ToString(loLdcommon.pcSQLDateFormat) + Conversions.ToString(397379);
					sqlstmt += Conversions.ToString(395422);
					sqlstmt += Conversions.ToString(397721);
					sqlstmt += Conversions.ToString(397792);
				}
				// The adapter is stored on loLdcommon so that the finally block can dispose it.
				// Fill runs the statement on the connection that is already open.
				loLdcommon.moDataadapter = new OracleDataAdapter(sqlstmt, loLdcommon.gcConn);
				DataTable pledgeTable = new DataTable();
				loLdcommon.moDataadapter.Fill(pledgeTable);
				// An empty result is treated as a failure: a message is set and null is returned,
				// even though the upload above may already have been committed.
				if (pledgeTable.Rows.Count == 0)
				{
					if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
					{
						loLdcommon.gcConn.Close();
					}
					loLdcommon.gcErrormessage = Conversions.ToString(94923);
					pledgeTable.Dispose();
					pledgeTable = null;
					dpMasterTable.Dispose();
					dpMasterTable = null;
					setupTable.Dispose();
					setupTable = null;
					return null;
				}
				// The second query reads beneficiary pledge balances for the firm, restricted by
				// the caller's tcGrossdetails and by the sub-branch and family filters. It always
				// runs, and its table is returned as the second table whether or not it is merged
				// below.
				DataTable benpledgeTable = new DataTable();
				sqlstmt = string.Empty;
				sqlstmt += Conversions.ToString(97091);
				sqlstmt += Conversions.ToString(95137);
				sqlstmt += Conversions.ToString(95798);
				sqlstmt += Conversions.ToString(97192);
				sqlstmt += Conversions.ToString(97269);
				sqlstmt += Conversions.ToString(97336);
				sqlstmt += Conversions.ToString(97415);
				sqlstmt += Conversions.ToString(97498);
				sqlstmt += Conversions.ToString(97583);
				sqlstmt += Conversions.ToString(97684);
				sqlstmt += Conversions.ToString(97793);
				sqlstmt += Conversions.ToString(95327);
				sqlstmt += Conversions.ToString(97890);
				sqlstmt += Conversions.ToString(97995);
				sqlstmt += Conversions.ToString(98100);
				sqlstmt += Conversions.ToString(98215);
				sqlstmt += Conversions.ToString(98272);
				sqlstmt += Conversions.ToString(98369);
				sqlstmt += Conversions.ToString(98458);
				sqlstmt += Conversions.ToString(98590);
				sqlstmt += Conversions.ToString(98730);
				sqlstmt += Conversions.ToString(98870);
				sqlstmt += Conversions.ToString(98975);
				sqlstmt += Conversions.ToString(99092);
				sqlstmt += Conversions.ToString(99219);
				sqlstmt += Conversions.ToString(99316);
				sqlstmt += Conversions.ToString(99441);
				sqlstmt += Conversions.ToString(96059);
				sqlstmt += Conversions.ToString(96118);
				sqlstmt += Conversions.ToString(397863);
				sqlstmt += Conversions.ToString(397934);
				sqlstmt += Conversions.ToString(397995);
				sqlstmt += Conversions.ToString(398112);
				sqlstmt += Conversions.ToString(398221);
				sqlstmt += Conversions.ToString(398286);
				sqlstmt += Conversions.ToString(398405);
				sqlstmt = sqlstmt + Conversions.ToString(99658) + loLdcommon.gcFirmnumber + "'";
				sqlstmt += Conversions.ToString(398514);
				sqlstmt = sqlstmt + Conversions.ToString(398603) + tcGrossdetails + bdpcodeFilter + familyFilter;
				loLdcommon.moDataadapter = new OracleDataAdapter(sqlstmt, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(benpledgeTable);
				// When the request is processed, each pledge row is matched to beneficiary rows on
				// finid, depositoryid, dpid and actno. Iterating from the last row means any
				// removal cannot shift rows that have not yet been visited.
				if (tnProcessrequest == 1)
				{
					for (int rowIndex = pledgeTable.Rows.Count - 1; rowIndex >= 0; rowIndex--)
					{
						// finid, depositoryid and dpid go into the filter unquoted and actno is
						// quoted. For example, 12, 1, 3 and "A1" give "finid=12 and depositoryid=1
						// and dpid=3 and actno='A1'".
						DataRow[] matches = benpledgeTable.Select("finid=" + pledgeTable.Rows[rowIndex]["finid"]?.ToString() + " and depositoryid=" + pledgeTable.Rows[rowIndex]["depositoryid"]?.ToString() + " and dpid=" + pledgeTable.Rows[rowIndex]["dpid"]?.ToString() + " and actno='" + pledgeTable.Rows[rowIndex]["actno"]?.ToString() + "'");
						if (matches.Length == 0)
						{
							// Pledge rows with no beneficiary match are marked deleted and are
							// dropped from the table by the AcceptChanges call after the loop.
							pledgeTable.Rows[rowIndex].Delete();
						}
						else
						{
							// bpbal is always copied from the first match. pbal is overwritten
							// only when that balance is above zero, so a zero or negative
							// beneficiary balance leaves the queried pbal as it was.
							pledgeTable.Rows[rowIndex]["bpbal"] = matches[0]["bpbal"];
							if (Convert.ToDouble(matches[0]["bpbal"]) > 0.0)
							{
								pledgeTable.Rows[rowIndex]["pbal"] = matches[0]["bpbal"];
							}
						}
					}
					pledgeTable.AcceptChanges();
				}
				// The count is taken after any deletions. For example, 5 fetched rows with 2
				// unmatched give "OK 3".
				loLdcommon.gcErrormessage = "OK " + pledgeTable.Rows.Count.ToString();
				if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
				{
					loLdcommon.gcConn.Close();
				}
				// Tables[0] is the pledge table and Tables[1] is the beneficiary pledge table.
				// Both are newly created here, so each can be added to this DataSet.
				DataSet result = new DataSet();
				result.Tables.Add(pledgeTable);
				result.Tables.Add(benpledgeTable);
				sqlstmt = null;
				setupTable.Dispose();
				setupTable = null;
				dpMasterTable.Dispose();
				dpMasterTable = null;
				return result;
			}
			catch (Exception ex)
			{
				// lineNumber stays 0 unless the stack trace contains ".cs" after its first
				// character. In that case the first number that follows "line " is taken. In the
				// pattern, "." matches any character.
				int lineNumber = 0;
				if (Regex.IsMatch(ex.StackTrace, ".cs"))
				{
					if (Regex.Match(ex.StackTrace, ".cs").Index > 0)
					{
						lineNumber = Convert.ToInt32(Regex.Match(ex.StackTrace, "line ([0-9]+)").Groups[1].Value);
					}
				}
				loLdcommon.gcErrormessage = "484" + ex.Message + Environment.NewLine + Conversions.ToString(100524) + MethodBase.GetCurrentMethod().Name + "|" + lineNumber.ToString();
				// The log entry includes sqlstmt as it stood when the exception happened. That may
				// be a partial statement or the upload statement, depending on where the failure
				// occurred.
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, sqlstmt);
				if (Operators.ConditionalCompareObjectEqual(loLdcommon.gcConn.State, ConnectionState.Open, false))
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
			finally
			{
				// Runs for every exit from the try block, including a successful return. It
				// disposes the adapter and the connection and leaves loLdcommon.gcConn null, so
				// the caller must open a new connection before another call.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
