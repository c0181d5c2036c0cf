using System;
using System.Data;
using System.Globalization;
using Oracle.ManagedDataAccess.Client;

// The calling program's part: the connection setting, an open connection, the login context, one job.
// Usage: dotnet run --project example -- <firm> <dp id> [beneficiary selection xml]
string lcFirm = args.Length > 0 ? args[0] : "1";
string lcDpid = args.Length > 1 ? args[1] : "IN300001";
string lcSelection = args.Length > 2 ? args[2] : "";
// en-GB (dd/MM/yyyy), with the month abbreviations Oracle reads (Sep, where .NET's en-GB writes Sept).
DateTimeFormatInfo loMonths = CultureInfo.InvariantCulture.DateTimeFormat;
CultureInfo.CurrentCulture = new CultureInfo("en-GB") { DateTimeFormat = { AbbreviatedMonthNames = loMonths.AbbreviatedMonthNames, AbbreviatedMonthGenitiveNames = loMonths.AbbreviatedMonthGenitiveNames } };

Ldcommon.ldclasslibrary loLdcommon = new Ldcommon.ldclasslibrary();
loLdcommon.gcFirmnumber = lcFirm;
loLdcommon.gcUserid = "EXAMPLE";
loLdcommon.gcBranchid = "HO";
loLdcommon.gcBranchcode = "HO";
loLdcommon.gnFinancialyear = 2024;
loLdcommon.gcConn = new OracleConnection(Environment.GetEnvironmentVariable("BENTOCLIENT_DB") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Database=bentoclient");
loLdcommon.gcConn.Open();

DateTime ldDay = new DateTime(2024, 6, 5);
DataSet loResult = new beneficiarytoclient.bentoclient().beneficiarytoclient(1, "NSE", "N", 2024101, 1, new DateTime(2024, 4, 1), ldDay, 0, 0, ldDay, ldDay, ldDay, ldDay, ldDay,
    "AND 1=1", "BACK", 0, 0, 0, 0, "", "ALL", 0, loLdcommon, "AND 1=1", lcDpid, "ALL",
    " GROUP BY acctable.acccode, ob.code, ob.scripcode, scrip.cd_demat", 0, "", 0, new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(),
    0, ldDay, 0, lcSelection, 0, 1);

Console.WriteLine(loLdcommon.gcErrormessage);
foreach (DataTable loTable in loResult?.Tables ?? new DataSet().Tables)
{
    Console.WriteLine(loTable.TableName);
    foreach (DataRow loRow in loTable.Rows)
    {
        Console.WriteLine("  " + string.Join(" | ", loRow.ItemArray));
    }
}
