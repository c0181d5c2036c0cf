using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    // The login context that the back-office program fills and hands to every job: the open connection,
    // firm, branch, user and financial year, the branch and family filters, and the shared look-ups.
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage = string.Empty;
        public string gcFirmnumber = string.Empty;
        public string gcUserid = string.Empty;
        public string gcBranchid = string.Empty;
        public string gcBranchcode = string.Empty;
        public int gnFinancialyear;
        public string gcFinancialyear = string.Empty;
        public string gcLoginipaddress = string.Empty;
        public string gcOracledmpdir = string.Empty;
        // the date formats the SQL is written with: to_date('<date>', 'dd/mm/yyyy') and Oracle's DD-MON-YYYY
        public string pcSQLDateFormat = "dd/MM/yyyy";
        public string gcDateFormat = "dd-MMM-yyyy";
        public int gnSubho;
        public string[] gaSubbranchho = new string[0];
        public string[] gaSubbranchcode = new string[0];
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public int gnCrossdealerfilter;
        public int gnIndividuallogin;

        // The firm's setup parameters for the financial year: its dates (frdt_s, todt_s) and the allowed
        // date range (lodt_s, hidt_s), also under the names other jobs read them by (mfindate, mfoutdate,
        // mexcdatefrom, mexcdateupto and the closing date mclosingdate).
        public DataTable getsetupparameters(int tnDatasessionid, int tnType)
        {
            DataTable loSetup = Lookup("SELECT setupparameters.*, frdt_s AS mfindate, todt_s AS mfoutdate, lodt_s AS mexcdatefrom, hidt_s AS mexcdateupto, hidt_s AS mclosingdate FROM setupparameters WHERE acc_type = '" + gcFirmnumber + "' AND fin_year = " + gnFinancialyear.ToString());
            if (loSetup != null && loSetup.Rows.Count == 0)
            {
                gcErrormessage = "Setup parameters not found for the financial year!";
            }
            return loSetup;
        }

        // 0 when the process is locked for the settlement (and says so in gcErrormessage), else 1.
        public int checklockstatus(string tcLocktype, string tcExchangecode, string tcBooktypecode, int tnSettlement, string tcClientcode, DateTime tdDate, bool tlLock)
        {
            DataTable loLock = Lookup("SELECT status FROM processlock WHERE acc_type = '" + gcFirmnumber + "' AND locktype = '" + tcLocktype + "' AND exchangecode = '" + tcExchangecode + "' AND booktypecode = '" + tcBooktypecode + "' AND settlement = " + tnSettlement.ToString() + " AND status = 'L'");
            if (loLock == null)
            {
                return 0;
            }
            if (loLock.Rows.Count != 0)
            {
                gcErrormessage = "Process is locked for settlement " + tnSettlement.ToString() + "!";
                return 0;
            }
            return 1;
        }

        // Appends the error, where it came from and the statement to the error log.
        public void WriteToErrorLog(string tcProcedure, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string tcStatement)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "beneficiarytoclient-error.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + tcProcedure + " firm " + tcFirmnumber + " user " + tcUserid + Environment.NewLine
                + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcStatement + Environment.NewLine + Environment.NewLine);
        }

        // Runs a look-up on gcConn; gcErrormessage is "OK" on success, else the error (and null comes back).
        internal DataTable Lookup(string tcSqlstatement)
        {
            DataTable loResult = new DataTable();
            try
            {
                new OracleDataAdapter(tcSqlstatement, gcConn).Fill(loResult);
                gcErrormessage = "OK";
                return loResult;
            }
            catch (Exception loException)
            {
                gcErrormessage = "Error => " + loException.Message;
                return null;
            }
        }
    }
}
