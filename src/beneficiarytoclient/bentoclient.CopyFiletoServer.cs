/*
 * Uploads a dump file to a server under a random name, has the vafile_funcs.impexp stored
 * procedure process it for the current firm and financial year, and, when an XML file is given,
 * merges each of its rows into perssched. The shared ldclasslibrary object supplies the Oracle
 * connection, firm, year and dump directory, and carries the outcome in gcErrormessage. Whatever
 * the result, the finally block disposes that object's connection and data adapter and sets them
 * to null, so each call needs a fresh connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Reflection;
using BLL;
using Ldcommon;
using OracleErrortrap;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;
using riskdetails;

namespace beneficiarytoclient
	{
	public partial class bentoclient : BllDisposable
		{
		/// <summary>
		/// Returns true after the upload, procedure call and merges complete; returns false when
		/// the upload message does not start with OK or when an exception is caught, leaving
		/// gcErrormessage and the error log to describe the failure.
		/// </summary>
		public bool CopyFiletoServer(string tcStkfilename, Ldcommon.ldclasslibrary loLdcommon, string tcReqXmlfile)
			{
			try
				{
				// A random name gives each call a fresh upload target, and the same name is handed
				// to the procedure so it can find the uploaded file.
				string lcFtpfilename = Path.GetRandomFileName() + "beneft.dmp";
				ftpservertransfer.WebRequestput.Serverfileupload("", tcStkfilename, lcFtpfilename, loLdcommon);
				// The upload reports through gcErrormessage rather than a return value; a message
				// not starting with OK stops the method before the database is touched.
				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
					return false;
				OracleCommand loCommand = new OracleCommand();
				loCommand.CommandText = "vafile_funcs.impexp";
				loCommand.CommandType = CommandType.StoredProcedure;
				loCommand.Connection = loLdcommon.gcConn;
				OracleParameter lcPipfirm = new OracleParameter("lcPipfirm", OracleDbType.Varchar2, 10);
				lcPipfirm.Value = loLdcommon.gcFirmnumber;
				loCommand.Parameters.Add(lcPipfirm);
				OracleParameter lcPipfyear = new OracleParameter("lcPipfyear", OracleDbType.Varchar2, 9);
				lcPipfyear.Value = loLdcommon.gcFinancialyear;
				loCommand.Parameters.Add(lcPipfyear);
				OracleParameter lcPipfilename = new OracleParameter("lcPipfilename", OracleDbType.Varchar2, 100);
				lcPipfilename.Value = lcFtpfilename;
				loCommand.Parameters.Add(lcPipfilename);
				OracleParameter lcoraexpdp = new OracleParameter("lcoraexpdp", OracleDbType.Varchar2, 100);
				lcoraexpdp.Value = loLdcommon.gcOracledmpdir;
				loCommand.Parameters.Add(lcoraexpdp);
				loCommand.ExecuteNonQuery();
				// Clearing the parameters and switching to Text lets the same command run the
				// merge statements below.
				loCommand.Parameters.Clear();
				loCommand.CommandType = CommandType.Text;
				if (!string.IsNullOrEmpty(tcReqXmlfile))
					{
					DataTable loDatatable = new DataTable();
					loDatatable.ReadXml(tcReqXmlfile);
					// Each row runs one MERGE: a record with the same firm code, claim status,
					// holder name and pip code has its fields overwritten, otherwise a new record
					// is inserted; perslrela, persperc and idnttype are written as null either
					// way.
					for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
						{
						loCommand.CommandText = "merge into perssched a ";
						loCommand.CommandText += "using (select :1 as banefaccid, :2 as contpholdname, :3 as contfrism, :4 as perslmatno, ";
						loCommand.CommandText += ":5 as perslname, :6 as persbday, :7 as contfirmcode,:8 as pipcode,:9 as schmclmstatus,";
						loCommand.CommandText += ":10 as susrid, null as perslrela, null as persperc, null as idnttype from dual) b ";
						loCommand.CommandText += "on (a.contfirmcode = b.contfirmcode and a.schmclmstatus = b.schmclmstatus ";
						loCommand.CommandText += "and a.contpholdname = b.contpholdname and a.pipcode = b.pipcode) ";
						loCommand.CommandText += "when matched then update set a.banefaccid = b.banefaccid, ";
						loCommand.CommandText += "a.perslmatno = b.perslmatno, a.perslname = b.perslname, ";
						loCommand.CommandText += "a.perslrela = b.perslrela, a.persbday = b.persbday, a.persperc = b.persperc, ";
						loCommand.CommandText += "a.contfrism = b.contfrism, a.susrid = b.susrid, a.idnttype=b.idnttype ";
						loCommand.CommandText += "when not matched then insert (banefaccid, perslmatno, perslname, perslrela, ";
						loCommand.CommandText += "persbday, persperc, contfirmcode,schmclmstatus,pipcode,contpholdname,contfrism, susrid, idnttype) ";
						loCommand.CommandText += "values (b.banefaccid, b.perslmatno, b.perslname, b.perslrela, b.persbday, b.persperc, ";
						loCommand.CommandText += "b.contfirmcode, b.schmclmstatus, b.pipcode, b.contpholdname, b.contfrism, b.susrid, b.idnttype)";
						// Oracle commands bind by position unless BindByName is set, so the order
						// of the Add calls, not their names, decides which :n placeholder each
						// value fills: the two orgncode values go to :2 and :3, the firm number to
						// :7, and rowid and susestrt to :9 and :10.
						loCommand.Parameters.Clear();
						loCommand.Parameters.Add("banefaccid", loDatatable.Rows[i]["banefaccid"]); //banefaccid
						// The pair of values is chosen from banefaccid: 0 picks the first pair, a
						// value below brothru (say 5 against 8) the second, and anything else (9
						// against 8) the third, whose second value is empty.
						if (Convert.ToDouble(loDatatable.Rows[i]["banefaccid"]) == 0)
							{
							loCommand.Parameters.Add("orgncode", "07691598000138");
							loCommand.Parameters.Add("orgncode", "07683623000109");	
							}
						else if (Convert.ToDouble(loDatatable.Rows[i]["banefaccid"]) < Convert.ToDouble(loDatatable.Rows[i]["brothru"]))
							{
							loCommand.Parameters.Add("orgncode", "01443353000186");
							loCommand.Parameters.Add("orgncode", "06065913000109");	
							}
						else
							{
							loCommand.Parameters.Add("orgncode", "48172417000132");
							loCommand.Parameters.Add("orgncode", "");		
							}						
						loCommand.Parameters.Add("persnmtno", loDatatable.Rows[i]["perslmatno"]); //perslmatno
						loCommand.Parameters.Add("persname", loDatatable.Rows[i]["perslname"]); //perslname
						loCommand.Parameters.Add("persbday", loDatatable.Rows[i]["persbday"]); //persbday
						loCommand.Parameters.Add("coddfrm", loLdcommon.gcFirmnumber);
						loCommand.Parameters.Add("pipdcode", loDatatable.Rows[i]["pipcode"]); //pipcode
						// PadRight widens shorter values to ten characters, so "AB" becomes AB
						// followed by eight spaces; longer values pass unchanged.
						loCommand.Parameters.Add("rowid", Convert.ToString(loDatatable.Rows[i]["rowid"]).PadRight(10, ' '));
						loCommand.Parameters.Add("susestrt", Convert.ToString(loDatatable.Rows[i]["susestrt"]).PadRight(10, ' '));
						loCommand.ExecuteNonQuery();
						}

					loDatatable?.Dispose();
					loDatatable = null;
					}
				// Success is reported the same way the upload reports it, through an OK message.
				loLdcommon.gcErrormessage = "OK";
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				loCommand?.Parameters.Clear();
				loCommand?.Dispose();
				loCommand = null;
				lcPipfirm?.Dispose();
				lcPipfirm = null;
				lcPipfyear?.Dispose();
				lcPipfyear = null;
				lcPipfilename?.Dispose();
				lcPipfilename = null;
				lcoraexpdp?.Dispose();
				lcoraexpdp = null;
				return true;
				}
			catch (OracleException e)
				{
				// The Oracle error code and text are logged alongside the message set by the
				// generic Oracle error handler.
				string lcMessage = "Error Code: " +e.ErrorCode.ToString() + "Message Is: " + e.Message;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				oraerror.Oraclegenericerror(e.Message, loLdcommon);
				loLdcommon.WriteToErrorLog("beneficiarytoclient.bentoclient.CopyFiletoServer", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcMessage);
				return false;
				}
			catch (Exception e)
				{
				int lnErrorline = 0;
				if (Regex.IsMatch(e.StackTrace, @":line (?:[a-zA-Z]:)?.*\d+"))
					{
					if (Conversion.Val(Regex.Match(e.StackTrace, @":line (?:[a-zA-Z]:)?.*\d+").Index) > 0)
						lnErrorline = Convert.ToInt32(Regex.Match(e.StackTrace, @":line (\d+)").Groups[1].Value);
					}
				loLdcommon.gcErrormessage = "Forms/functions/Procedure: " + e.Message + Environment.NewLine + "Method Name: " + MethodBase.GetCurrentMethod().Name + " " + "Error Line: " + lnErrorline.ToString();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				loLdcommon.WriteToErrorLog("beneficiarytoclient.bentoclient.CopyFiletoServer", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, "");
				return false;
				}
			finally
				{
				// Runs after both success and failure, so the caller's adapter and connection are
				// always released and nulled.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
				}
			}
		} //end of bentoclient class
	} //end of namespace beneficiarytoclient
