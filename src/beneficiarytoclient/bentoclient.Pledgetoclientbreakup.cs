/*
 * Loads holding rows from an XML query file and bulk-inserts the rows with a non-zero quantity
 * into the itemp_benmode_to_client1all work table. The inserts go in array-bound batches inside
 * one transaction, which is committed before the pdtran_pro_ben_to_clientall procedure is called.
 * Three Oracle selects then join the work table with scrip, scrip-group, relationship, party and
 * branch tables, each bound to the firm number through CreateFirmnumberAdapter. Their results come
 * back as one DataSet with tables pledgetoclient, pledgetoclient1 and pledgetoclient2. All state
 * lives on loLdcommon: its open connection, its shared adapter field and its error message, which
 * holds the reason whenever null is returned. The finally block disposes that connection and sets
 * it to null on every exit, so each call needs a freshly opened connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
namespace beneficiarytoclient
{
public partial class bentoclient : BLL.BllDisposable
{
/// <summary>
/// Returns the three-table DataSet, or null with loLdcommon.gcErrormessage set. Null comes back
/// when the connection is not open, the XML file is missing, no row has a non-zero quantity, or any
/// step throws.
/// </summary>
public DataSet Pledgetoclientbreakup(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFile, int tnAscendingorder, int tnIgnorePartialdelivery, int tnOnlyCuspaaccount, int tnReleasevirtualentries, int tnUseAgreementnumber)

{
    
// The command is created before the try so the finally block can dispose it. It carries the
// batched inserts and the procedure call, while the three selects run through their own adapter
// commands.
OracleCommand cmd = loLdcommon.gcConn.CreateCommand();
string lcSqlstatement = string.Empty;
try
{
// Stop if the connection is not open
if (loLdcommon.gcConn.State != ConnectionState.Open)
{
// Returning here still runs the finally block, which disposes gcConn and sets it to null.
loLdcommon.gcErrormessage = "Connect string not the open state. Cannot proceed.";
return null;
}

if(!File.Exists(tcXmlFile))
{
// The connection is closed here as well, and the finally block then disposes it.
loLdcommon.gcErrormessage = "XML query file name : " + tcXmlFile + " not availabile";
if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open))
{
loLdcommon.gcConn.Close();
}
return null;

}
var dtXmlqrydata = new System.Data.DataTable();

// DTD declarations are ignored, and the null resolver stops any external resource from being
// fetched while the file is read. The loaded table must have the columns Qty, Instrumentid,
// Scripcd, Dpid, Clientid, Virtual_entry, Virtual_entry_value and RELATIONSHIPID. A missing column
// makes the loop below throw, and the catch then returns null.
using (System.Xml.XmlReader loXmlreader = System.Xml.XmlReader.Create(tcXmlFile, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null }))
{
dtXmlqrydata.ReadXml(loXmlreader);
}


// declaring the variables to store records based on unique string (instrumentID+benposition+creditmode)
List<string> lcUniquestring= new List<string>();

// Parallel buffers: index i of every list describes the same pending row. Each flush turns them
// into arrays for Oracle array binding, so all seven must be added to and cleared together to keep
// the same length.
List<string> lcInstrumentidvalues = new List<string>();
List<string> lcScripcdvalues = new List<string>();
List<string> lcDpidvalues = new List<string>();
List<string> lcClientidvalues = new List<string>();
List<double> lnQtyarray = new List<Double>();
List<string> lcRelationshipidvalues = new List<string>();
List<Int64> lnVirtualentryarray = new List<Int64>();


// One transaction covers every insert batch. It is committed only after the final partial batch,
// just before the procedure call.
OracleTransaction myTrans = loLdcommon.gcConn.BeginTransaction();
cmd.Transaction = myTrans;

// The parameter objects are created once and reused for every batch; only their Value arrays
// change. Their names match the :rp placeholders in the insert statement.
OracleParameter pInstrid = new OracleParameter("rpInstrid", OracleDbType.Char, 10, ParameterDirection.Input);
OracleParameter pScripcd = new OracleParameter("rpScripcd", OracleDbType.Char, 10, ParameterDirection.Input);

OracleParameter pDpid = new OracleParameter("rpDpid", OracleDbType.Char, 10, ParameterDirection.Input);
OracleParameter pClientid = new OracleParameter("rpClientid", OracleDbType.Char, 10, ParameterDirection.Input);
OracleParameter pQty = new OracleParameter("rpQty", OracleDbType.Double);
OracleParameter pVirtualentry = new OracleParameter("rpVirtual_entry", OracleDbType.Int64);
// Because the insert binds by name, this one parameter fills both the relationshipid and
// RELATIONSHIPDESCRIPTION columns with the same value.
OracleParameter pRelationshipid = new OracleParameter("rpRelationshipid", OracleDbType.Char, 2, ParameterDirection.Input);
// Stays true until a batch is flushed inside the loop. Together with empty buffers after the loop,
// it means nothing was inserted at all.
bool lbNothinginserted = true;
for (int i = 0; i <= dtXmlqrydata.Rows.Count - 1; i++)

{
// Rows whose Qty is exactly zero are dropped; any other value, including a negative one, is
// buffered.
if (Convert.ToDouble(dtXmlqrydata.Rows[i]["Qty"]) != 0)
{
lcInstrumentidvalues.Add(Convert.ToString(dtXmlqrydata.Rows[i]["Instrumentid"]));
lcScripcdvalues.Add(Convert.ToString(dtXmlqrydata.Rows[i]["Scripcd"]));
lcDpidvalues.Add(Convert.ToString(dtXmlqrydata.Rows[i]["Dpid"]));
lcClientidvalues.Add(Convert.ToString(dtXmlqrydata.Rows[i]["Clientid"]));
lnQtyarray.Add(Convert.ToDouble(dtXmlqrydata.Rows[i]["Qty"]));
// Only a Virtual_entry of exactly 1 keeps the row's Virtual_entry_value. Any other flag binds 0,
// so the Virtual_entry_flag column receives that value rather than the flag itself.
if (Convert.ToInt64(dtXmlqrydata.Rows[i]["Virtual_entry"]) == 1)
{
lnVirtualentryarray.Add(Convert.ToInt64(dtXmlqrydata.Rows[i]["Virtual_entry_value"]));
}
else
{
lnVirtualentryarray.Add(0);
}

// Null, empty or whitespace relationship ids become a single space, so no blank string is bound.
// Convert.ToString turns a DBNull into an empty string before the check.
lcRelationshipidvalues.Add(string.IsNullOrWhiteSpace(Convert.ToString(dtXmlqrydata.Rows[i]["RELATIONSHIPID"])) == true ? " " : Convert.ToString(dtXmlqrydata.Rows[i]["RELATIONSHIPID"]));

// Flush point: once 50000 rows are buffered, they are inserted in one array-bound round trip and
// the buffers are cleared. For 120000 non-zero rows this fires at 50000 and 100000, leaving 20000
// for the insert after the loop.
if (lcInstrumentidvalues.Count() >= 50000)

{

// dptype is written as the literal 'OD' for every row; every other column comes from the bound
// arrays.
lcSqlstatement = "Insert into itemp_benmode_to_client1all (";


lcSqlstatement = lcSqlstatement + " dptype,instrumentid, ";
lcSqlstatement = lcSqlstatement + " scripcd,dpid, ";
lcSqlstatement = lcSqlstatement + " clientid, ";
lcSqlstatement = lcSqlstatement + " relationshipid, ";
lcSqlstatement = lcSqlstatement + " DPQty, ";
lcSqlstatement = lcSqlstatement + " Virtual_entry_flag, ";
lcSqlstatement = lcSqlstatement + " RELATIONSHIPDESCRIPTION ";

lcSqlstatement = lcSqlstatement + " ) values (";
lcSqlstatement = lcSqlstatement + " 'OD' ,:rpInstrid, ";
lcSqlstatement = lcSqlstatement + " :rpScripcd ,:rpDpid, ";
lcSqlstatement = lcSqlstatement + " :rpClientid, ";
lcSqlstatement = lcSqlstatement + " :rpRelationshipid, ";
lcSqlstatement = lcSqlstatement + " :rpQty, ";
lcSqlstatement = lcSqlstatement + " :rpVirtual_entry, ";
lcSqlstatement = lcSqlstatement + " :rpRelationshipid)";



cmd.CommandText = lcSqlstatement;
cmd.CommandType = CommandType.Text;
// Binding by name lets the parameters be added below in an order that differs from the
// placeholders in the statement.
cmd.BindByName = true;

// ArrayBindCount must equal the length of every bound array. The lists all have the same count
// because each accepted row adds one entry to each of them.
cmd.ArrayBindCount = lcInstrumentidvalues.Count();
// Populate the parameters


pInstrid.Value = lcInstrumentidvalues.ToArray();
pScripcd.Value = lcScripcdvalues.ToArray();
pRelationshipid.Value = lcRelationshipidvalues.ToArray();
pDpid.Value = lcDpidvalues.ToArray();
pQty.Value = lnQtyarray.ToArray();
pVirtualentry.Value = lnVirtualentryarray.ToArray();
pClientid.Value = lcClientidvalues.ToArray();


// Clearing first stops the same parameter objects from being added to the collection a second time
// on the next batch.
cmd.Parameters.Clear();
// Add the command parameters
cmd.Parameters.Add(pInstrid);
cmd.Parameters.Add(pScripcd);
cmd.Parameters.Add(pRelationshipid);
cmd.Parameters.Add(pDpid);
cmd.Parameters.Add(pQty);
cmd.Parameters.Add(pVirtualentry);
cmd.Parameters.Add(pClientid);



// Execute the command
cmd.ExecuteNonQuery();

// The buffers are emptied after a successful flush so the next rows start a new batch and the tail
// insert sees only the leftovers.
lcInstrumentidvalues.Clear();
lcScripcdvalues.Clear();
lcRelationshipidvalues.Clear();
lcDpidvalues.Clear();
lnQtyarray.Clear();
lnVirtualentryarray.Clear();
lcClientidvalues.Clear();
lbNothinginserted = false;
}
}
}
// With nothing buffered and no batch flushed, every XML row had a zero Qty or the file had no
// rows. The method then returns null without committing or calling the procedure.
if (lcInstrumentidvalues.Count() == 0 & lbNothinginserted == true)
{
loLdcommon.gcErrormessage = "No Tranworking table";
if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open))
{
loLdcommon.gcConn.Close();
}
dtXmlqrydata?.Dispose();
dtXmlqrydata = null;

//Free the memory to avoid data overflow	

lcInstrumentidvalues?.Clear();
lcScripcdvalues?.Clear();
lcDpidvalues?.Clear();
lcClientidvalues?.Clear();
lnQtyarray?.Clear();
lnVirtualentryarray?.Clear();
lcInstrumentidvalues = null;

lcScripcdvalues = null;

lcDpidvalues = null;

lcClientidvalues = null;

lnQtyarray = null;

lnVirtualentryarray = null;

return null;
}
// Inserts the last partial batch of 1 to 49999 rows. When the row count is an exact multiple of
// 50000, the buffers are already empty and this is skipped.
if (lcInstrumentidvalues.Count > 0)
{
lcSqlstatement = "Insert into itemp_benmode_to_client1all (";
lcSqlstatement = lcSqlstatement + " dptype,instrumentid, ";
lcSqlstatement = lcSqlstatement + " scripcd,dpid, ";
lcSqlstatement = lcSqlstatement + " clientid, ";
lcSqlstatement = lcSqlstatement + " relationshipid, ";
lcSqlstatement = lcSqlstatement + " DPQty, ";
lcSqlstatement = lcSqlstatement + " Virtual_entry_flag, ";
lcSqlstatement = lcSqlstatement + " RELATIONSHIPDESCRIPTION ";

lcSqlstatement = lcSqlstatement + " ) values (";
lcSqlstatement = lcSqlstatement + " 'OD' ,:rpInstrid, ";
lcSqlstatement = lcSqlstatement + " :rpScripcd ,:rpDpid, ";
lcSqlstatement = lcSqlstatement + " :rpClientid, ";
lcSqlstatement = lcSqlstatement + " :rpRelationshipid, ";
lcSqlstatement = lcSqlstatement + " :rpQty, ";
lcSqlstatement = lcSqlstatement + " :rpVirtual_entry, ";
lcSqlstatement = lcSqlstatement + " :rpRelationshipid)";



cmd.CommandText = lcSqlstatement;
cmd.CommandType = CommandType.Text;
cmd.BindByName = true;

// Sized to the leftover rows only, so an earlier batch's count is not reused here.
cmd.ArrayBindCount = lcInstrumentidvalues.Count();
// Populate the parameters


pInstrid.Value = lcInstrumentidvalues.ToArray();
pScripcd.Value = lcScripcdvalues.ToArray();
pRelationshipid.Value = lcRelationshipidvalues.ToArray();
pDpid.Value = lcDpidvalues.ToArray();
pQty.Value = lnQtyarray.ToArray();
pVirtualentry.Value = lnVirtualentryarray.ToArray();
pClientid.Value = lcClientidvalues.ToArray();
cmd.Parameters.Clear();
// Add the command parameters
cmd.Parameters.Add(pInstrid);
cmd.Parameters.Add(pScripcd);
cmd.Parameters.Add(pRelationshipid);
cmd.Parameters.Add(pDpid);
cmd.Parameters.Add(pQty);
cmd.Parameters.Add(pVirtualentry);
cmd.Parameters.Add(pClientid);

// Execute the command
cmd.ExecuteNonQuery();

}
// Commits every batch, both those flushed in the loop and the tail insert, in one step.
if (myTrans != null)
{
myTrans.Commit();
}
// The procedure runs after the commit, and the selects below run after it, so they read the work
// tables as it leaves them. Clearing the parameters and resetting ArrayBindCount to 0 makes this
// call execute once with no bound arrays.
cmd.CommandText = "call pdtran_pro_ben_to_clientall()";
    cmd.Parameters.Clear();
cmd.ArrayBindCount = 0;
cmd.CommandType = CommandType.Text;

//exec sp
cmd.ExecuteNonQuery();

// Builds branch filter strings from the session data on loLdcommon. Only a branch id that starts
// with 'H' and is not 'HO' gets a filter; for any other id both strings stay empty.
string mcBrokercondition = string.Empty;
string mcSubbranchcondition = string.Empty;
if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
{
if (loLdcommon.gcBranchid != "HO")
{
if (loLdcommon.gnSubho == 1)
{
// Joins sub-branch ids with OR until the entry after the current one is blank, which closes the
// parenthesis and ends the loop. For gaSubbranchho = {"B1", "B2", ""} the result is (a.branchid =
// 'B1' OR a.branchid = 'B2').
mcSubbranchcondition = "(";
int x = 1;
for (x = 0; x <= loLdcommon.gaSubbranchho.Length - 1; x++)
{
mcSubbranchcondition = mcSubbranchcondition + "a.branchid = '" + loLdcommon.gaSubbranchho[x] + "'";
if (x + 1 <= loLdcommon.gaSubbranchho.Length - 1)
{
if (loLdcommon.gaSubbranchho[x + 1].Trim() != string.Empty)
{
mcSubbranchcondition = mcSubbranchcondition + " OR ";
}
else
{
mcSubbranchcondition = mcSubbranchcondition + ")";
break;
}
}
}
// Each code in gaSubbranchcode is compared with one column, chosen by the first set flag in this
// order: family, subfamily, dealer, current dealer, team leader, introducer. When only the
// relationship filter is set, the final else uses relationshipcode.
if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
{
x = 0;
mcBrokercondition = mcBrokercondition + "(";


for (x = 0; x <= loLdcommon.gaSubbranchcode.Length - 1; x++)
{
if (loLdcommon.gnFamilyfilter == 1)
{
mcBrokercondition = mcBrokercondition + "a.familycode = '" + loLdcommon.gaSubbranchcode[x] + "'";
}
else if (loLdcommon.gnSubFamilyfilter == 1)
{
mcBrokercondition = mcBrokercondition + "a.subfamilycode = '" + loLdcommon.gaSubbranchcode[x] + "'";
}
else if (loLdcommon.gnDealerfilter == 1)
{
mcBrokercondition = mcBrokercondition + "a.dealercode = '" + loLdcommon.gaSubbranchcode[x] + "'";
}
else if (loLdcommon.gnCurDealerfilter == 1)
{
mcBrokercondition = mcBrokercondition + "a.curdealercode = '" + loLdcommon.gaSubbranchcode[x] + "'";
}
else if (loLdcommon.gnTeamleaderfilter == 1)
{
mcBrokercondition = mcBrokercondition + "a.team_leader_code = '" + loLdcommon.gaSubbranchcode[x] + "'";
}
else if (loLdcommon.gnIntroducerfilter == 1)
{
mcBrokercondition = mcBrokercondition + "a.introbrokercode = '" + loLdcommon.gaSubbranchcode[x] + "'";
}
else
{
mcBrokercondition = mcBrokercondition + "a.relationshipcode = '" + loLdcommon.gaSubbranchcode[x] + "'";
}
// Ends the same way as the sub-branch list: OR is added while the next code is non-blank, and the
// first blank code closes the group and stops the loop.
if (x + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
{
if (loLdcommon.gaSubbranchcode[x + 1].Trim() != string.Empty)
{
mcBrokercondition = mcBrokercondition + " OR ";
}
else
{
mcBrokercondition = mcBrokercondition + ")";
break;
}
}
}
}
}
else
{
// Without sub-branch mode, the filter is a single equality on gcBranchcode, not on gcBranchid.
mcSubbranchcondition = "a.branchid = '" + loLdcommon.gcBranchcode + "'";
}
}
}
// First result query: joins each work-table row with its scrip group, relationship, scrip,
// beneficiary and branch rows for the session's firm. It has no GROUP BY and no drysegid column,
// and its rows go unchanged into the pledgetoclient table.
lcSqlstatement = String.Empty;
lcSqlstatement = lcSqlstatement + " select b.holder_sort, bb.benname, a.instrumentid,";
lcSqlstatement = lcSqlstatement + " d.isin, a.scripcd, ";
lcSqlstatement = lcSqlstatement + " b.clientid, b.clienttypedesc,  ";
lcSqlstatement = lcSqlstatement + " a.dpid, a.relationshipid as relationshipcode,c.relationshipdesc,";
// The column named branchid here holds the trimmed relationship id and description joined by a
// space; the real branch id is returned as branchcode.
lcSqlstatement = lcSqlstatement + " ltrim(rtrim(a.relationshipid))||' '||ltrim(rtrim(c.relationshipdesc)) as branchid, ";
lcSqlstatement = lcSqlstatement + " a.dpqty, a.dpqtyf,";
lcSqlstatement = lcSqlstatement + " a.virtual_entry_flag as virtualentry, ";
// decode yields 'Y' when the flag is 1 and otherwise '', which Oracle treats as NULL.
lcSqlstatement = lcSqlstatement + " decode(  ";
lcSqlstatement = lcSqlstatement + " a.virtual_entry_flag,";
lcSqlstatement = lcSqlstatement + " 1,'Y',";
lcSqlstatement = lcSqlstatement + " '') as virtualentrydesc, ";
lcSqlstatement = lcSqlstatement + " b.branchid as branchcode, b.branchid||' '||h.branchdesc as branch, ";
lcSqlstatement = lcSqlstatement + " a.relationshipid, a.relationshipdescription,c.cus_smic_code,c.shortname,c.email,c.tel_res_no,";
// mobileno falls back to the second mobile number when the first is NULL, and cus_add1_x takes the
// first non-NULL of the three address lines.
lcSqlstatement = lcSqlstatement + " case when c.cus_mobile_no1 is null then c.cus_mobile_no2 else c.cus_mobile_no1 end as mobileno,";
lcSqlstatement = lcSqlstatement + "  case when c.cus_add1_x is null then (case when c.cus_add2_x is null then c.cus_add3_x else c.cus_add2_x end) else c.cus_add1_x end as cus_add1_x ,";

lcSqlstatement = lcSqlstatement + " d.downloaddate,d.isin ";
lcSqlstatement = lcSqlstatement + " from itemp_benmode_to_client1all a, ";
lcSqlstatement = lcSqlstatement + " scrip_bengroup b, ";
lcSqlstatement = lcSqlstatement + " relationship c, ";
lcSqlstatement = lcSqlstatement + " scrip1 d, ";
lcSqlstatement = lcSqlstatement + " dpmbworking bb, ";
lcSqlstatement = lcSqlstatement + " itemp_branch_detail h ";
lcSqlstatement = lcSqlstatement + "  where  ";
lcSqlstatement = lcSqlstatement + "a.scripcd     = b.scripcd   ";
lcSqlstatement = lcSqlstatement + " and bb.clientid=b.clientid";
lcSqlstatement = lcSqlstatement + " and bb.dpid=b.dpid";
lcSqlstatement = lcSqlstatement + " and bb.firmnumber=b.firmnumber";
// :rpFirmnumber is filled by CreateFirmnumberAdapter from loLdcommon.gcFirmnumber.
lcSqlstatement = lcSqlstatement + " and b.firmnumber = :rpFirmnumber";
lcSqlstatement = lcSqlstatement + " and a.relationshipid = c.cus_smic_code and a.scripcd = d.scripcd ";
lcSqlstatement = lcSqlstatement + " and b.branchid = h.branchcode ";


// Appended only to the second statement, so identical rows there collapse into one. Every selected
// column must appear in this list, or Oracle rejects that query.
string lcGrpstring = string.Empty;
lcGrpstring = lcGrpstring + " group by a.instrumentid, b.holder_sort, bb.benname, d.isin, b.clientid, b.clienttypedesc, c.relationshipdesc, ";
lcGrpstring = lcGrpstring + " a.scripcd,a.dpid, a.dpqty, a.dpqtyf, b.branchid, h.branchdesc, h.drysegid, d.downloaddate, ";
lcGrpstring = lcGrpstring + " a.clientid, c.cus_smic_code, c.shortname, c.email, c.tel_res_no, c.cus_mobile_no1, c.cus_mobile_no2, ";
lcGrpstring = lcGrpstring + " a.relationshipid, c.cus_add1_x, c.cus_add2_x, c.cus_add3_x, ";
lcGrpstring = lcGrpstring + " a.virtual_entry_flag, ";
lcGrpstring = lcGrpstring + " a.RELATIONSHIPDESCRIPTION";


// The adapter is kept on loLdcommon so the finally block can dispose it if a later step throws.
loLdcommon.moDataadapter = CreateFirmnumberAdapter(lcSqlstatement, loLdcommon.gcConn, loLdcommon.gcFirmnumber);

// Dtable stand for data table
var dtLddata = new System.Data.DataTable();

loLdcommon.moDataadapter.Fill(dtLddata);

// The caller tells the result sets apart by name: pledgetoclient, pledgetoclient1 and
// pledgetoclient2, added in that order.
dtLddata.TableName = "pledgetoclient";


var dslddata = new DataSet();
{
dslddata.Tables.Add(dtLddata);
}


// Second result query: the same joins and columns as the first, plus drysegid, and grouped by
// lcGrpstring. drysegid maps an h.drysegid of '1' to 0 and any other value, NULL included, to 1.
lcSqlstatement = string.Empty;
lcSqlstatement = lcSqlstatement + " select b.holder_sort, bb.benname, a.instrumentid,";
lcSqlstatement = lcSqlstatement + " d.isin, a.scripcd, ";
lcSqlstatement = lcSqlstatement + " b.clientid, b.clienttypedesc,  ";
lcSqlstatement = lcSqlstatement + " a.dpid, a.relationshipid as relationshipcode,c.relationshipdesc,";
lcSqlstatement = lcSqlstatement + " ltrim(rtrim(a.relationshipid))||' '||ltrim(rtrim(c.relationshipdesc)) as branchid, ";
lcSqlstatement = lcSqlstatement + " a.dpqty, a.dpqtyf,";
lcSqlstatement = lcSqlstatement + " a.virtual_entry_flag as virtualentry, ";
lcSqlstatement = lcSqlstatement + " decode(  ";
lcSqlstatement = lcSqlstatement + " a.virtual_entry_flag,";
lcSqlstatement = lcSqlstatement + " 1,'Y',";
lcSqlstatement = lcSqlstatement + " '') as virtualentrydesc, ";
lcSqlstatement = lcSqlstatement + " b.branchid as branchcode, b.branchid||' '||h.branchdesc as branch, ";
lcSqlstatement = lcSqlstatement + " a.relationshipid, a.relationshipdescription,c.cus_smic_code,c.shortname,c.email,c.tel_res_no,";

lcSqlstatement = lcSqlstatement + " case when c.cus_mobile_no1 is null then c.cus_mobile_no2 else c.cus_mobile_no1 end as mobileno,";
lcSqlstatement = lcSqlstatement + "  case when c.cus_add1_x is null then (case when c.cus_add2_x is null then c.cus_add3_x else c.cus_add2_x end) else c.cus_add1_x end as cus_add1_x ,";
lcSqlstatement = lcSqlstatement + " d.isin,d.downloaddate,";
lcSqlstatement = lcSqlstatement + "  case when h.drysegid='1' then  0 else 1 end as drysegid ";
lcSqlstatement = lcSqlstatement + " from itemp_benmode_to_client1all a, ";
lcSqlstatement = lcSqlstatement + " scrip_bengroup b, ";
lcSqlstatement = lcSqlstatement + " relationship c, ";
lcSqlstatement = lcSqlstatement + " scrip1 d, ";
lcSqlstatement = lcSqlstatement + " dpmbworking bb, ";
lcSqlstatement = lcSqlstatement + " itemp_branch_detail h ";
lcSqlstatement = lcSqlstatement + "  where  ";
lcSqlstatement = lcSqlstatement + "a.scripcd     = b.scripcd   ";
lcSqlstatement = lcSqlstatement + " and bb.clientid=b.clientid";
lcSqlstatement = lcSqlstatement + " and bb.dpid=b.dpid";
lcSqlstatement = lcSqlstatement + " and bb.firmnumber=b.firmnumber";
lcSqlstatement = lcSqlstatement + " and b.firmnumber = :rpFirmnumber";
lcSqlstatement = lcSqlstatement + " and a.relationshipid = c.cus_smic_code and a.scripcd = d.scripcd ";
lcSqlstatement = lcSqlstatement + " and b.branchid = h.branchcode ";


// First half of the third query: scrip-group rows whose cspartycode is '0'. Party and industry
// data come through left outer joins, so a row with no matching cliparty or industrycodes row is
// kept with NULLs. The branch id is copied into the relationshipcode, relationshipdesc and
// branchid columns.
string lcSqlstatement1 = string.Empty;
lcSqlstatement1 = lcSqlstatement1 + " select b.holder_sort,bb.benname,  a.instrumentid,";
lcSqlstatement1 = lcSqlstatement1 + " d.isin, ";
lcSqlstatement1 = lcSqlstatement1 + " a.scripcd,b.clientid, ";
lcSqlstatement1 = lcSqlstatement1 + " b.clienttypedesc, a.dpid,e.cus_smic_code,e.shortname,e.sectorcode,g.industrydesc,";
lcSqlstatement1 = lcSqlstatement1 + " '' as relationshipid,'' as relationshipdescription, ";
lcSqlstatement1 = lcSqlstatement1 + " to_char(b.branchid) as relationshipcode, to_char(b.branchid) as relationshipdesc, ";
lcSqlstatement1 = lcSqlstatement1 + " to_char(b.branchid) as branchid, ";
lcSqlstatement1 = lcSqlstatement1 + " a.dpqty, ";
lcSqlstatement1 = lcSqlstatement1 + " a.dpqtyf, ";
lcSqlstatement1 = lcSqlstatement1 + " a.virtual_entry_flag as virtualentry, ";
lcSqlstatement1 = lcSqlstatement1 + " decode(  ";
lcSqlstatement1 = lcSqlstatement1 + " a.virtual_entry_flag,";
lcSqlstatement1 = lcSqlstatement1 + " 1,'Y',";
lcSqlstatement1 = lcSqlstatement1 + " '') as virtualentrydesc, ";
lcSqlstatement1 = lcSqlstatement1 + " b.branchid as branchcode, b.branchid||' '||h.branchdesc as branch,d.isin,d.downloaddate, ";
lcSqlstatement1 = lcSqlstatement1 + "  case when e.cus_mobile_no1 is null then e.cus_mobile_no2 else e.cus_mobile_no1 end as mobileno,";
lcSqlstatement1 = lcSqlstatement1 + "  case when e.cus_add1_x is null then (case when e.cus_add2_x is null then e.cus_add3_x else e.cus_add2_x end) else e.cus_add1_x end as cus_add1_x,";
lcSqlstatement1 = lcSqlstatement1 + "  case when h.drysegid='1' then  0 else 1 end as drysegid ";

lcSqlstatement1 = lcSqlstatement1 + " from itemp_benmode_to_client1all a, ";
lcSqlstatement1 = lcSqlstatement1 + " scrip_bengroup b ";
lcSqlstatement1 = lcSqlstatement1 + " left outer join cliparty e on b.firmnumber=e.firmnumber and b.statecode=e.statecode and b.cspartyType=e.cspartytype and b.csPartyCode=e.cspartycode,";
lcSqlstatement1 = lcSqlstatement1 + " scrip1 d left outer join industrycodes  g on d.sectorcode = g.industrycode and d.industrycode = g.subindustrycode,";
lcSqlstatement1 = lcSqlstatement1 + " dpmbworking bb,";
lcSqlstatement1 = lcSqlstatement1 + " itemp_branch_detail h ";
lcSqlstatement1 = lcSqlstatement1 + "  where  ";
lcSqlstatement1 = lcSqlstatement1 + "a.scripcd     = b.scripcd";
lcSqlstatement1 = lcSqlstatement1 + " and bb.clientid=b.clientid";
lcSqlstatement1 = lcSqlstatement1 + " and bb.dpid=b.dpid";
lcSqlstatement1 = lcSqlstatement1 + " and bb.firmnumber=b.firmnumber";
lcSqlstatement1 = lcSqlstatement1 + " and b.firmnumber = :rpFirmnumber";
lcSqlstatement1 = lcSqlstatement1 + " and b.cspartycode = '0' and a.scripcd = d.scripcd ";
lcSqlstatement1 = lcSqlstatement1 + " and b.branchid = h.branchcode ";

// Second half: rows whose relationship id matches a customer party (cspartytype 'CUS') of the same
// firm, also matched on instrument, scrip and beneficiary position. Industrycodes is an inner join
// here, so a party without a matching industry row is dropped, and the branch columns come from
// the party instead of the scrip group.
string lcSqlstatement2 = string.Empty;
lcSqlstatement2 = lcSqlstatement2 + " select b.holder_sort,bb.benname,  a.instrumentid,";
lcSqlstatement2 = lcSqlstatement2 + " d.isin, ";
lcSqlstatement2 = lcSqlstatement2 + " a.scripcd,a.clientid, ";
lcSqlstatement2 = lcSqlstatement2 + " '' as clienttypedesc, a.dpid,c.cus_smic_code,c.shortname,c.sectorcode,g.industrydesc,";
lcSqlstatement2 = lcSqlstatement2 + " '' as relationshipid,'' as relationshipdescription, ";
lcSqlstatement2 = lcSqlstatement2 + " '' as relationshipcode, '' as relationshipdesc, ";
lcSqlstatement2 = lcSqlstatement2 + " '' as branchid, ";
lcSqlstatement2 = lcSqlstatement2 + " a.dpqty, ";
lcSqlstatement2 = lcSqlstatement2 + " a.dpqtyf, ";
lcSqlstatement2 = lcSqlstatement2 + " a.virtual_entry_flag as virtualentry, ";
lcSqlstatement2 = lcSqlstatement2 + " decode(  ";
lcSqlstatement2 = lcSqlstatement2 + " a.virtual_entry_flag,";
lcSqlstatement2 = lcSqlstatement2 + " 1,'Y',";
lcSqlstatement2 = lcSqlstatement2 + " '') as virtualentrydesc, ";
lcSqlstatement2 = lcSqlstatement2 + " c.branchid as branchcode, c.branchid||' '||h.branchdesc as branch, ";
lcSqlstatement2 = lcSqlstatement2 + " d.isin,d.downloaddate, case when c.cus_mobile_no1 is null then c.cus_mobile_no2 else c.cus_mobile_no1 end as mobileno, case when c.cus_add1_x is null then (case when c.cus_add2_x is null then c.cus_add3_x else c.cus_add2_x end) else c.cus_add1_x end as cus_add1_x,";
lcSqlstatement2 = lcSqlstatement2 + "  case when h.drysegid='1' then  0 else 1 end as drysegid ";
lcSqlstatement2 = lcSqlstatement2 + " from itemp_benmode_to_client1all a, ";
lcSqlstatement2 = lcSqlstatement2 + " cliparty c, ";
lcSqlstatement2 = lcSqlstatement2 + " scrip1 d,";
lcSqlstatement2 = lcSqlstatement2 + " scrip_bengroup b,";
lcSqlstatement2 = lcSqlstatement2 + " industrycodes  g,";
lcSqlstatement2 = lcSqlstatement2 + " dpmbworking bb,";
lcSqlstatement2 = lcSqlstatement2 + " itemp_branch_detail h ";
lcSqlstatement2 = lcSqlstatement2 + "  where  ";
lcSqlstatement2 = lcSqlstatement2 + "a.instrumentid     = b.instrumentid and ";
lcSqlstatement2 = lcSqlstatement2 + " a.scripcd     = b.scripcd and ";
lcSqlstatement2 = lcSqlstatement2 + "bb.benpos=b.benpos and ";
lcSqlstatement2 = lcSqlstatement2 + " bb.clientid=b.clientid";
lcSqlstatement2 = lcSqlstatement2 + " and bb.dpid=b.dpid";
lcSqlstatement2 = lcSqlstatement2 + " and bb.firmnumber=b.firmnumber";
lcSqlstatement2 = lcSqlstatement2 + " and b.firmnumber = :rpFirmnumber";
// :rpFirmnumber appears twice, and binding by name fills both places from the one parameter.
lcSqlstatement2 = lcSqlstatement2 + " and c.firmnumber = :rpFirmnumber";
lcSqlstatement2 = lcSqlstatement2 + " and c.cspartytype='CUS' ";
lcSqlstatement2 = lcSqlstatement2 + " and a.relationshipid = c.cus_smic_code";
lcSqlstatement2 = lcSqlstatement2 + " and a.scripcd = d.scripcd ";
lcSqlstatement2 = lcSqlstatement2 + " and c.sectorcode = g.industrycode and d.industrycode = g.subindustrycode";
lcSqlstatement2 = lcSqlstatement2 + " and c.branchid = h.branchcode ";

// Both halves must keep the same 28 columns in the same order, because UNION matches columns by
// position and takes its names from the first select. UNION also drops rows that are identical
// across the two halves.
lcSqlstatement = lcSqlstatement + lcGrpstring;
lcSqlstatement2 = lcSqlstatement1 + " union " + lcSqlstatement2;

// The previous adapter is disposed before the shared field is given a new one.
loLdcommon.moDataadapter?.Dispose();
loLdcommon.moDataadapter = CreateFirmnumberAdapter(lcSqlstatement, loLdcommon.gcConn, loLdcommon.gcFirmnumber);

// Dtable stand for data table
var dtLddata2 = new System.Data.DataTable();

loLdcommon.moDataadapter.Fill(dtLddata2);
dtLddata2.TableName = "pledgetoclient1";

dslddata.Tables.Add(dtLddata2);

//calling the next query
loLdcommon.moDataadapter?.Dispose();
loLdcommon.moDataadapter = CreateFirmnumberAdapter(lcSqlstatement2, loLdcommon.gcConn, loLdcommon.gcFirmnumber);

// Dtable stand for data table
var dtLddata3 = new System.Data.DataTable();

loLdcommon.moDataadapter.Fill(dtLddata3);

dtLddata3.TableName = "pledgetoclient2";
dslddata.Tables.Add(dtLddata3);

// All three tables are filled by now, so the connection can be closed; the finally block still
// disposes it.
if((loLdcommon.gcConn.State == System.Data.ConnectionState.Open))
{
loLdcommon.gcConn.Close();
}

lcSqlstatement = null;
// The command, transaction, XML table and parameters are released here. The DataSet is the only
// object handed back, and the caller owns it.
myTrans?.Dispose();
myTrans = null;
cmd?.Parameters.Clear();
cmd?.Dispose();
cmd = null;
//Free the memory to avoid data overflow	
dtXmlqrydata?.Dispose();
dtXmlqrydata = null;
pInstrid?.Dispose();
pScripcd?.Dispose();

pDpid?.Dispose();
pClientid?.Dispose();

pQty?.Dispose();

pInstrid = null;

pScripcd = null;

pDpid = null;

pClientid = null;

pQty = null;


lcInstrumentidvalues?.Clear();
lcScripcdvalues?.Clear();
lcDpidvalues?.Clear();
lcClientidvalues?.Clear();
lnQtyarray?.Clear();
lcInstrumentidvalues = null;

lcScripcdvalues = null;

lcDpidvalues = null;

lcClientidvalues = null;

lnQtyarray = null;

return dslddata;
}
catch (Exception e1)
{
int errorline = 0;
if (System.Text.RegularExpressions.Regex.IsMatch(e1.StackTrace, @"line\s*(\d+)"))
{
if (System.Text.RegularExpressions.Regex.Match(e1.StackTrace, @"line\s*(\d+)").Index > 0)
{
errorline = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(e1.StackTrace, @"line\s*(\d+)").Groups[1].Value);
}
}
loLdcommon.gcErrormessage = "Error : " + e1.Message + Environment.NewLine + "Inside " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Method and Line No :" + errorline.ToString();
// Logs whatever statement is in lcSqlstatement when the error happens. During the third fill that
// is still the second select, because the third is held in lcSqlstatement2.
loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, e1.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstatement);

if((loLdcommon.gcConn.State == System.Data.ConnectionState.Open))
{
loLdcommon.gcConn.Close();
}
return null;
}
finally
{
// Runs on every exit, including the early returns. The connection is disposed and gcConn set to
// null, so loLdcommon needs a new open connection before any further database call.
cmd?.Dispose();
loLdcommon.moDataadapter?.Dispose();
loLdcommon.moDataadapter = null;
loLdcommon.gcConn.Dispose();
loLdcommon.gcConn = null;
}
}

// Builds a select adapter with the firm number bound as a parameter
private static OracleDataAdapter CreateFirmnumberAdapter(string tcSqlstatement, OracleConnection toConn, string tcFirmnumber)
{
// Each call returns a new adapter on the shared connection. The caller stores it in
// loLdcommon.moDataadapter and disposes it before creating the next one.
OracleDataAdapter loAdapter = new OracleDataAdapter(tcSqlstatement, toConn);
loAdapter.SelectCommand.BindByName = true;
// The firm number is bound as a fixed-length Char. Binding by name lets this one parameter fill
// every :rpFirmnumber in the statement, including both places in the union.
loAdapter.SelectCommand.Parameters.Add("rpFirmnumber", OracleDbType.Char).Value = tcFirmnumber;
return loAdapter;
}
}
}
