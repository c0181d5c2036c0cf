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
		public bool CopyFiletoServer(string tcStkfilename, Ldcommon.ldclasslibrary loLdcommon, string tcReqXmlfile)
			{
			try
				{
				string lcFtpfilename = Path.GetRandomFileName() + "beneft.dmp";
				ftpservertransfer.WebRequestput.Serverfileupload("", tcStkfilename, lcFtpfilename, loLdcommon);
				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
					return false;
				OracleCommand liCommand = new OracleCommand();
				liCommand.CommandText = "vafile_funcs.impexp";
				liCommand.CommandType = CommandType.StoredProcedure;
				liCommand.Connection = loLdcommon.gcConn;
				OracleParameter lcPipfirm = new OracleParameter("lcPipfirm", OracleDbType.Varchar2, 10);
				lcPipfirm.Value = loLdcommon.gcFirmnumber;
				liCommand.Parameters.Add(lcPipfirm);
				OracleParameter lcPipfyear = new OracleParameter("lcPipfyear", OracleDbType.Varchar2, 9);
				lcPipfyear.Value = loLdcommon.gcFinancialyear;
				liCommand.Parameters.Add(lcPipfyear);
				OracleParameter lcPipfilename = new OracleParameter("lcPipfilename", OracleDbType.Varchar2, 100);
				lcPipfilename.Value = lcFtpfilename;
				liCommand.Parameters.Add(lcPipfilename);
				OracleParameter lcoraexpdp = new OracleParameter("lcoraexpdp", OracleDbType.Varchar2, 100);
				lcoraexpdp.Value = loLdcommon.gcOracledmpdir;
				liCommand.Parameters.Add(lcoraexpdp);
				int liRowcount = liCommand.ExecuteNonQuery();
				liCommand.Parameters.Clear();
				liCommand.CommandType = CommandType.Text;
				if (!string.IsNullOrEmpty(tcReqXmlfile))
					{
					DataTable loDatatable = new DataTable();
					XmlReadMode lnXmlstatus = loDatatable.ReadXml(tcReqXmlfile);
					for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
						{
						liCommand.CommandText = "merge into perssched a ";
						liCommand.CommandText += "using (select :1 as banefaccid, :2 as contpholdname, :3 as contfrism, :4 as perslmatno, ";
						liCommand.CommandText += ":5 as perslname, :6 as persbday, :7 as contfirmcode,:8 as pipcode,:9 as schmclmstatus,";
						liCommand.CommandText += ":10 as susrid, null as perslrela, null as persperc, null as idnttype from dual) b ";
						liCommand.CommandText += "on (a.contfirmcode = b.contfirmcode and a.schmclmstatus = b.schmclmstatus ";
						liCommand.CommandText += "and a.contpholdname = b.contpholdname and a.pipcode = b.pipcode) ";
						liCommand.CommandText += "when matched then update set a.banefaccid = b.banefaccid, ";
						liCommand.CommandText += "a.perslmatno = b.perslmatno, a.perslname = b.perslname, ";
						liCommand.CommandText += "a.perslrela = b.perslrela, a.persbday = b.persbday, a.persperc = b.persperc, ";
						liCommand.CommandText += "a.contfrism = b.contfrism, a.susrid = b.susrid, a.idnttype=b.idnttype ";
						liCommand.CommandText += "when not matched then insert (banefaccid, perslmatno, perslname, perslrela, ";
						liCommand.CommandText += "persbday, persperc, contfirmcode,schmclmstatus,pipcode,contpholdname,contfrism, susrid, idnttype) ";
						liCommand.CommandText += "values (b.banefaccid, b.perslmatno, b.perslname, b.perslrela, b.persbday, b.persperc, ";
						liCommand.CommandText += "b.contfirmcode, b.schmclmstatus, b.pipcode, b.contpholdname, b.contfrism, b.susrid, b.idnttype)";
						liCommand.Parameters.Clear();
						liCommand.Parameters.Add("banefaccid", loDatatable.Rows[i]["banefaccid"]); //banefaccid
						if (Convert.ToDouble(loDatatable.Rows[i]["banefaccid"]) == 0)
							{
							liCommand.Parameters.Add("orgncode", "07691598000138");
							liCommand.Parameters.Add("orgncode", "07683623000109");	
							}
						else if (Convert.ToDouble(loDatatable.Rows[i]["banefaccid"]) < Convert.ToDouble(loDatatable.Rows[i]["brothru"]))
							{
							liCommand.Parameters.Add("orgncode", "01443353000186");
							liCommand.Parameters.Add("orgncode", "06065913000109");	
							}
						else
							{
							liCommand.Parameters.Add("orgncode", "48172417000132");
							liCommand.Parameters.Add("orgncode", "");		
							}						
						OracleParameter persnmtno = liCommand.Parameters.Add("persnmtno", loDatatable.Rows[i]["perslmatno"]); //perslmatno
						liCommand.Parameters.Add("persname", loDatatable.Rows[i]["perslname"]); //perslname
						OracleParameter persbday = liCommand.Parameters.Add("persbday", loDatatable.Rows[i]["persbday"]); //persbday
						OracleParameter coddfrm = liCommand.Parameters.Add("coddfrm", loLdcommon.gcFirmnumber);
						OracleParameter pipcode = liCommand.Parameters.Add("pipdcode", loDatatable.Rows[i]["pipcode"]); //pipcode
						liCommand.Parameters.Add("rowid", Convert.ToString(loDatatable.Rows[i]["rowid"]).PadRight(10, ' '));
						liCommand.Parameters.Add("susestrt", Convert.ToString(loDatatable.Rows[i]["susestrt"]).PadRight(10, ' '));
						int irowcount = liCommand.ExecuteNonQuery();
						}

					loDatatable?.Dispose();
					loDatatable = null;
					}
				loLdcommon.gcErrormessage = "OK";
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				liCommand?.Parameters.Clear();
				liCommand?.Dispose();
				liCommand = null;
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
				string tcmessage = "Error Code: " +e.ErrorCode.ToString() + "Message Is: " + e.Message;
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				oraerror.Oraclegenericerror(e.Message, loLdcommon);
				loLdcommon.WriteToErrorLog("beneficiarytoclient.bentoclient.CopyFiletoServer", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, tcmessage);
				return false;
				}
			catch (Exception e)
				{
				int tnErrorline = 0;
				if (Regex.IsMatch(e.StackTrace, @":line (?:[a-zA-Z]:)?.*\d+"))
					{
					if (Conversion.Val(Regex.Match(e.StackTrace, @":line (?:[a-zA-Z]:)?.*\d+").Index) > 0)
						tnErrorline = Convert.ToInt32(Regex.Match(e.StackTrace, @":line (\d+)").Groups[1].Value);
					}
				loLdcommon.gcErrormessage = "Forms/functions/Procedure: " + e.Message + Environment.NewLine + "Method Name: " + MethodBase.GetCurrentMethod().Name + " " + "Error Line: " + tnErrorline.ToString();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
					loLdcommon.gcConn.Close();
				loLdcommon.WriteToErrorLog("beneficiarytoclient.bentoclient.CopyFiletoServer", e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, "");
				return false;
				}
			finally
				{
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
				}
			}
		} //end of bentoclient class
	} //end of namespace beneficiarytoclient
