using System;
using System.Data;
using System.Globalization;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace beneficiarytoclient.Tests
{
    // What the calling program does before a job: the culture, an open connection and the login context.
    // Each test works on its own firm number, so the tests never see each other's rows.
    public static class Db
    {
        /// <summary>
        /// BENTOCLIENT_DB overrides the default connection string.
        /// </summary>
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("BENTOCLIENT_DB")
            ?? "Host=127.0.0.1;Port=5432;Username=postgres;Database=bentoclient";

        public static Ldcommon.ldclasslibrary Login(string tcFirmnumber)
        {
            // en-GB (dd/MM/yyyy), with the month abbreviations Oracle reads (Sep, where .NET's en-GB writes Sept).
            DateTimeFormatInfo loMonths = CultureInfo.InvariantCulture.DateTimeFormat;
            // This is set on every login because CurrentCulture belongs to the running thread, and
            // tests may run on different threads.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB") { DateTimeFormat = { AbbreviatedMonthNames = loMonths.AbbreviatedMonthNames, AbbreviatedMonthGenitiveNames = loMonths.AbbreviatedMonthGenitiveNames } };
            Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
            loLdcommon.gcFirmnumber = tcFirmnumber;
            loLdcommon.gcUserid = "TESTER";
            loLdcommon.gcBranchid = "HO";
            loLdcommon.gcBranchcode = "HO";
            loLdcommon.gnFinancialyear = 2024;
            // The connection is opened here and handed to the job. The tests expect each job to
            // close it and leave gcConn null.
            loLdcommon.gcConn = new OracleConnection(ConnectionString);
            loLdcommon.gcConn.Open();
            return loLdcommon;
        }

        // Runs seed statements, each committed on its own.
        public static void Exec(params string[] taStatements)
        {
            // There is no transaction, so a failing statement throws and leaves the earlier ones
            // committed.
            using (OracleConnection loConn = new OracleConnection(ConnectionString))
            {
                loConn.Open();
                foreach (string lcStatement in taStatements)
                {
                    OracleCommand loCommand = loConn.CreateCommand();
                    loCommand.CommandText = lcStatement;
                    loCommand.ExecuteNonQuery();
                }
            }
        }

        public static DataTable Query(string tcSelect)
        {
            DataTable loResult = new DataTable();
            using (OracleConnection loConn = new OracleConnection(ConnectionString))
            {
                loConn.Open();
                // Fill leaves an already open connection open; the using block closes it.
                new OracleDataAdapter(tcSelect, loConn).Fill(loResult);
            }
            return loResult;
        }

        // An XML input file with its inline schema, as the jobs read it.
        public static string Xml(DataTable toTable)
        {
            // A fresh name per call keeps parallel tests from sharing a file.
            string lcFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // WriteXml refuses a table without a name, so an unnamed one is called row.
            toTable.TableName = toTable.TableName == "" ? "row" : toTable.TableName;
            toTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }
    }
}
