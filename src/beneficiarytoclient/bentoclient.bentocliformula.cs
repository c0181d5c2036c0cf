/*
 * Works out, per security, an amount that can be pledged or released, then spreads it over the
 * rows of a securities XML list. The method checks the open connection, the firm filter and the
 * XML file. It array-binds the distinct codes from the XML rows into cln_query_temp_isins, then
 * builds one large query from resource-table fragments, branch filters, dates and caller flags.
 * The query result fills loSecurities, and a first loop derives pledged_qty and two percentages
 * per row. A second loop shares pledged_qty out over the sorted XML rows into remvalpledg. The
 * three tables come back in a DataSet, and the finally block always disposes and nulls
 * loLdcommon's connection and adapter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace beneficiarytoclient
{
    public partial class bentoclient : BllDisposable
    {
        /// <summary>
        /// Returns a DataSet of three tables on success, or null after writing a message to
        /// loLdcommon.gcErrormessage. Most int flags are tested only against 0 or 1. tnHaircut has
        /// two special values: -1 selects other query fragments in several blocks, and 0 makes the
        /// allocation pass also multiply by comcol_factcurr when tnIgnorevalfactor is 0.
        /// tnAngleselection is compared only with 50, which picks descending sorts. tnStockholddr
        /// is both a switch (zero or non-zero) and a multiplier. loLdcommon.gcConn must already be
        /// open on entry and is disposed before the method returns, whatever the outcome.
        /// </summary>
        public DataSet bentocliformula(DateTime tdFinupto, Int16 tnIncludefobal, DateTime tdEffectivedate, int tnIgnorefirmnumber,
            int tnProductselection, int tnProductcode, int tnClearbalance, DateTime tdHoldingupto, double tnHaircut, DateTime tdPoadate,
            DateTime tdPayoutdate, Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, string tcXmlFile, string tcReqXmlfile,
            string tcDematdetails, int tnIgnorevalfactor, double tnIgnoreamount, double tnStockholddr, string tcFirmFilter, bool tlRequested,
            int tnAngleselection, int tnExcludeMutualfund, int tnPoaEffectivedate, DateTime tdPoaEffectivedate, int tnIncludemargin,
            int tnIncludecollateral, int tnAddPurchasehaircut, int tnExcludespanfortimes, int tnOnlyFinance, int tnIgnorepursales,
            int tnValfactorfirst, int tnTransfermodeclearance, DateTime tdSpandate, bool tlMargintopledge, int tnExcludeSebimtfledgerbalance,
            int tnIncludecashmargin)
        {
            // loTblsecurities starts as the rows read from tcXmlFile and is later replaced by
            // sorted copies of itself. loSecurities receives the rows of the assembled query and
            // carries the per-security results that the allocation pass reads back.
            DataTable loTblsecurities = new DataTable(), loSecurities = new DataTable();
            DataSet loDs = new DataSet();
            // One command object serves both stored-procedure calls on the shared connection. The
            // main query later runs through a separate data adapter on the same connection. The
            // command is disposed on the success path and again in finally.
            OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
            // lcQuery stays in scope for the whole method so the catch block can log it as far as
            // it had been built when an error occurred.
            string lcQuery = string.Empty, lcSubbranches = string.Empty, lcSubbranchcodes = string.Empty;
            List<string> larrIsins;
            OracleParameter loParam;
            string lcSubbranchesbank, lcSubbranchesbro, lcSubbranchesctg, lcSubbranchesdeb, lcCommoditysecurity, lcSelectclause, lcInnerquery;
            // These three doubles are reused with different meanings in the two passes. In the
            // first pass, lnValuepledged keeps the haircut total before deductions,
            // lnPledgedmargin holds a margin amount set aside, and lnTotalpledged holds a
            // collateral amount. In the allocation pass, lnValuepledged becomes the target for the
            // current security and lnPledgedmargin the running value already given to its rows.
            double lnValuepledged, lnPledgedmargin, lnTotalpledged;
            // Row of loSecurities that matches the security being allocated in the second pass. It
            // is looked up once per run of rows with the same code and stays null when that code
            // is absent from the query result.
            DataRow loclinefobal;
            try
            {
                #region "Objects creation"
                // The method never opens the connection itself. On a closed connection it returns
                // null at once with resource message 122, and the finally block still disposes
                // gcConn and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = CommonLogic.Main.GetResource(122);
                    return null;
                }

                // When tnIgnorefirmnumber is 1, tcFirmFilter takes the place of the gcFirmnumber
                // condition later in the query. An empty or null filter is therefore rejected
                // before any file or database work, with resource message 326.
                if (tnIgnorefirmnumber == 1)
                {
                    if (string.IsNullOrEmpty(tcFirmFilter))
                    {
                        loLdcommon.gcErrormessage = CommonLogic.Main.GetResource(326);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }


                if (tnIgnorefirmnumber == 1)
                {
                    if (string.IsNullOrEmpty(tcFirmFilter))
                    {
                        loLdcommon.gcErrormessage = CommonLogic.Main.GetResource(326);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // Only the main XML path is checked here. tcReqXmlfile is read without a check, so
                // a missing or unreadable second file raises an exception that the catch block
                // turns into a logged message and a null result.
                if (!File.Exists(tcXmlFile))
                {
                    // The message wraps the offending path between two resource texts so the
                    // caller can see which file was missing.
                    loLdcommon.gcErrormessage = CommonLogic.Main.GetResource(100558) + tcXmlFile + CommonLogic.Main.GetResource(100575);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                #endregion
                // loTblReqisins is read from the second XML file. It is used only as a lookup for
                // the quantity adjustments in the allocation pass, and a copy is returned in the
                // result.
                DataTable loTblReqisins = new DataTable();
                // ReadXml infers the columns from the file. The code expects columns such as
                // remvalpledg, calc_isin, blsqty_rem, akshara, commodity_prodtype and
                // comcol_factcurr to exist; a missing one raises an exception handled by the catch
                // block.
                loTblsecurities.ReadXml(tcXmlFile);
                loTblReqisins.ReadXml(tcReqXmlfile);
                // The two-column primary key lets the allocation pass call Rows.Find with a pair
                // of values, taken from the row's code column and the column named by resource
                // 100182. Setting the key fails when two rows share the same pair, and that
                // failure also ends in the catch block.
                loTblReqisins.PrimaryKey = new DataColumn[] { loTblReqisins.Columns[CommonLogic.Main.GetResource(2323)], loTblReqisins.Columns["skey"] };
                larrIsins = new List<string>();
                // Clears remvalpledg on every row so the allocation pass starts from zero, and
                // gathers the distinct codes from both the main code column and calc_isin.
                // Example: rows (A, calc B), (A, no calc) and (C, no calc) give the list A, B, C.
                // A blank calc_isin is skipped, but a blank main code is added once like any other
                // value.
                for (int i = 0; i <= loTblsecurities.Rows.Count - 1; i++)
                {
                    loTblsecurities.Rows[i]["remvalpledg"] = 0;
                    if (larrIsins.IndexOf(Convert.ToString(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)])) < 0)
                        larrIsins.Add(Convert.ToString(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)]));
                    // calc_isin is optional per row. Only non-empty values are added, and a value
                    // already in the list, from either column, is not added again.
                    if (!string.IsNullOrEmpty(Convert.ToString(loTblsecurities.Rows[i]["calc_isin"])))
                    {
                        if (larrIsins.IndexOf(Convert.ToString(loTblsecurities.Rows[i]["calc_isin"])) < 0)
                            larrIsins.Add(Convert.ToString(loTblsecurities.Rows[i]["calc_isin"]));
                    }
                }
                // An XML file with no rows, or one whose rows yield no codes, ends here. This
                // message is a fixed literal rather than a resource text.
                if (larrIsins.Count() == 0)
                {
                    loLdcommon.gcErrormessage = "No Securities to Calculate";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                // Sorting must happen before the allocation pass. That pass hands out each
                // security's value to its rows in table order until the value is used up, so
                // earlier rows are served first. The margin-to-pledge path sorts by valuepercent
                // then valuepledged, both descending, when tnValfactorfirst is 0. The other five
                // orders come from resource entries.
                if (tlMargintopledge)
                {
                    if (tnValfactorfirst == 0)
                    {
                        loTblsecurities.DefaultView.Sort = "valuepercent desc,valuepledged desc";
                        // DefaultView.ToTable returns a new table holding the rows in view order,
                        // and the variable is pointed at it. Later code therefore works on the
                        // sorted copy, not on the table read from disk.
                        loTblsecurities = loTblsecurities.DefaultView.ToTable();
                    }
                    else
                    {
                        loTblsecurities.DefaultView.Sort = CommonLogic.Main.GetResource(100821);
                        loTblsecurities = loTblsecurities.DefaultView.ToTable();
                    }
                }
                else if (tnAngleselection == 50)
                {
                    // With tnAngleselection 50 and no margin-to-pledge, two further sort orders
                    // apply, again chosen by tnValfactorfirst.
                    if (tnValfactorfirst == 0)
                    {
                        loTblsecurities.DefaultView.Sort = CommonLogic.Main.GetResource(100955);
                        loTblsecurities = loTblsecurities.DefaultView.ToTable();
                    }
                    else
                    {
                        loTblsecurities.DefaultView.Sort = CommonLogic.Main.GetResource(101082);
                        loTblsecurities = loTblsecurities.DefaultView.ToTable();
                    }
                }
                else
                {
                    // Every other angle selection uses this last pair of sort orders, so all six
                    // combinations of margin-to-pledge, angle 50 and value-factor-first leave the
                    // table sorted before allocation.
                    if (tnValfactorfirst == 0)
                    {
                        loTblsecurities.DefaultView.Sort = CommonLogic.Main.GetResource(101207);
                        loTblsecurities = loTblsecurities.DefaultView.ToTable();
                    }
                    else
                    {
                        loTblsecurities.DefaultView.Sort = CommonLogic.Main.GetResource(101248);
                        loTblsecurities = loTblsecurities.DefaultView.ToTable();
                    }
                }

                // The codes are sent in one array-bound call. Setting ArrayBindCount to the list
                // length makes the provider run the block once per element, with the whole string
                // array as the parameter value. The parameter is declared as Char of size 12 and
                // bound by name to :lcIsincode.
                loParam = new OracleParameter("lcIsincode", OracleDbType.Char, 12, ParameterDirection.Input);
                lcQuery = "begin cln_query_temp_isins(:lcIsincode);end;";
                loCmd.CommandText = lcQuery;
                loCmd.CommandType = CommandType.Text;
                // BindByName is needed because the parameter is matched by the name lcIsincode in
                // the block text rather than by position.
                loCmd.BindByName = true;
                loCmd.ArrayBindCount = larrIsins.Count();
                loParam.Value = larrIsins.ToArray();
                loCmd.Parameters.Clear();
                loCmd.Parameters.Add(loParam);
                loCmd.ExecuteNonQuery();
                // A second call of the same procedure, with no arguments, follows. Parameters are
                // cleared and ArrayBindCount reset to 0 first; otherwise the command would still
                // be in array-binding mode with the old parameter attached. Both calls finish
                // before the main query runs later on the same connection.
                lcQuery = "begin cln_query_temp_isins ();end;";
                loCmd.CommandText = lcQuery;
                loCmd.Parameters.Clear();
                loCmd.ArrayBindCount = 0;
                loCmd.CommandType = CommandType.Text;
                loCmd.ExecuteNonQuery();
                // The parameter and the code list are no longer needed once the bound call has
                // run, so they are released here.
                loParam?.Dispose();
                loParam = null;
                larrIsins?.Clear();
                larrIsins = null;
                // Every filter string starts empty. When the branch conditions below do not apply,
                // each later place that appends one of them adds nothing to the query.
                lcSubbranchesbro = string.Empty; lcSubbranchesbank = string.Empty; lcSubbranchcodes = string.Empty;
                lcSubbranchesdeb = string.Empty; lcSubbranchesctg = string.Empty; lcSubbranches = string.Empty;
                lcSelectclause = string.Empty; lcInnerquery = string.Empty;

                #region "Formation of Firm Filter"
                // Branch filters are built only when the first character of gcBranchid equals
                // resource 3951 and gcBranchid as a whole differs from resource 3954. An empty
                // gcBranchid makes Substring throw, and the catch block reports it.
                if (loLdcommon.gcBranchid.Substring(0, 1) == CommonLogic.Main.GetResource(3951))
                {
                    if (loLdcommon.gcBranchid != CommonLogic.Main.GetResource(3954))
                    {
                        // With gnSubho 1, seven parallel filter strings are built from
                        // gaSubbranchho. Each string starts with resource 3965, and each entry is
                        // wrapped in that string's own prefix and the common suffix 2100.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i;
                            lcSubbranches = CommonLogic.Main.GetResource(3965); lcSubbranchesbank = CommonLogic.Main.GetResource(3965); lcSubbranchesbro = CommonLogic.Main.GetResource(3965); lcSubbranchesctg = CommonLogic.Main.GetResource(3965); lcSubbranchesdeb = CommonLogic.Main.GetResource(3965); lcSelectclause = CommonLogic.Main.GetResource(3965);
                            lcInnerquery = CommonLogic.Main.GetResource(3965);
                            i = 0;
                            // Entries are joined with resource 4149 while the next entry is
                            // non-blank. A blank next entry appends resource 4158 and ends the
                            // loop, so trailing blank slots are ignored. Example: entries B1, B2
                            // and a blank produce start, prefix+B1+suffix, 4149, prefix+B2+suffix,
                            // 4158.
                            for (; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                lcSubbranches = lcSubbranches + CommonLogic.Main.GetResource(3978) + loLdcommon.gaSubbranchho[i] + CommonLogic.Main.GetResource(2100);
                                lcSubbranchesbank = lcSubbranchesbank + CommonLogic.Main.GetResource(4009) + loLdcommon.gaSubbranchho[i] + CommonLogic.Main.GetResource(2100);
                                lcSubbranchesbro = lcSubbranchesbro + CommonLogic.Main.GetResource(4040) + loLdcommon.gaSubbranchho[i] + CommonLogic.Main.GetResource(2100);
                                lcSubbranchesctg = lcSubbranchesctg + CommonLogic.Main.GetResource(4073) + loLdcommon.gaSubbranchho[i] + CommonLogic.Main.GetResource(2100);
                                lcSubbranchesdeb = lcSubbranchesdeb + CommonLogic.Main.GetResource(4114) + loLdcommon.gaSubbranchho[i] + CommonLogic.Main.GetResource(2100);
                                lcSelectclause = lcSelectclause + CommonLogic.Main.GetResource(101534) + loLdcommon.gaSubbranchho[i] + CommonLogic.Main.GetResource(2100);
                                lcInnerquery = lcInnerquery + CommonLogic.Main.GetResource(101577) + loLdcommon.gaSubbranchho[i] + CommonLogic.Main.GetResource(2100);
                                // The look-ahead only reads entry i+1 while it is inside the
                                // array, so the last element never triggers an out-of-range read.
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranches = lcSubbranches + CommonLogic.Main.GetResource(4149);
                                        lcSubbranchesbank = lcSubbranchesbank + CommonLogic.Main.GetResource(4149);
                                        lcSubbranchesbro = lcSubbranchesbro + CommonLogic.Main.GetResource(4149);
                                        lcSubbranchesctg = lcSubbranchesctg + CommonLogic.Main.GetResource(4149);
                                        lcSubbranchesdeb = lcSubbranchesdeb + CommonLogic.Main.GetResource(4149); lcSelectclause = lcSelectclause + CommonLogic.Main.GetResource(4149);
                                        lcInnerquery = lcInnerquery + CommonLogic.Main.GetResource(4149);
                                    }
                                    else
                                    {
                                        lcSubbranches = lcSubbranches + CommonLogic.Main.GetResource(4158);
                                        lcSubbranchesbank = lcSubbranchesbank + CommonLogic.Main.GetResource(4158);
                                        lcSubbranchesbro = lcSubbranchesbro + CommonLogic.Main.GetResource(4158);
                                        lcSubbranchesctg = lcSubbranchesctg + CommonLogic.Main.GetResource(4158);
                                        lcSubbranchesdeb = lcSubbranchesdeb + CommonLogic.Main.GetResource(4158); lcSelectclause = lcSelectclause + CommonLogic.Main.GetResource(4158);
                                        lcInnerquery = lcInnerquery + CommonLogic.Main.GetResource(4158);
                                        break;
                                    }
                                }
                            }
                            // A second list is built from gaSubbranchcode only when at least one
                            // of the seven filter flags is 1. Each element gets exactly one
                            // prefix, chosen in priority order: gnFamilyfilter, gnSubFamilyfilter,
                            // gnDealerfilter, gnCurDealerfilter, gnTeamleaderfilter,
                            // gnIntroducerfilter, and otherwise the last prefix. When two flags
                            // are set, only the higher one is used.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(3965);
                                i = 0;
                                for (; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                        lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4161) + loLdcommon.gaSubbranchcode[i] + CommonLogic.Main.GetResource(2100);
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                        lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4194) + loLdcommon.gaSubbranchcode[i] + CommonLogic.Main.GetResource(2100);
                                    else if (loLdcommon.gnDealerfilter == 1)
                                        lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4233) + loLdcommon.gaSubbranchcode[i] + CommonLogic.Main.GetResource(2100);
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                        lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4274) + loLdcommon.gaSubbranchcode[i] + CommonLogic.Main.GetResource(2100);
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                        lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4323) + loLdcommon.gaSubbranchcode[i] + CommonLogic.Main.GetResource(2100);
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                        lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4366) + loLdcommon.gaSubbranchcode[i] + CommonLogic.Main.GetResource(2100);
                                    else
                                        lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4417) + loLdcommon.gaSubbranchcode[i] + CommonLogic.Main.GetResource(2100);
                                    // Joining and stopping follow the same rule as the sub-branch
                                    // list: 4149 between items while the next entry is non-blank,
                                    // and 4158 followed by a stop when it is blank.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4149);
                                        else
                                        {
                                            lcSubbranchcodes = lcSubbranchcodes + CommonLogic.Main.GetResource(4158); break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-branch handling, each filter holds a single condition on
                            // gcBranchcode with its own prefix. lcSubbranchcodes stays empty, so
                            // the code filter adds nothing later.
                            lcSubbranches = CommonLogic.Main.GetResource(4472) + loLdcommon.gcBranchcode + CommonLogic.Main.GetResource(2100);
                            lcSubbranchesbank = CommonLogic.Main.GetResource(4511) + loLdcommon.gcBranchcode + CommonLogic.Main.GetResource(2100);
                            lcSubbranchesbro = CommonLogic.Main.GetResource(4550) + loLdcommon.gcBranchcode + CommonLogic.Main.GetResource(2100);
                            lcSubbranchesctg = CommonLogic.Main.GetResource(4591) + loLdcommon.gcBranchcode + CommonLogic.Main.GetResource(2100);
                            lcSubbranchesdeb = CommonLogic.Main.GetResource(4640) + loLdcommon.gcBranchcode + CommonLogic.Main.GetResource(2100);
                            lcSelectclause = CommonLogic.Main.GetResource(101612) + loLdcommon.gcBranchcode + CommonLogic.Main.GetResource(2100);
                            lcInnerquery = CommonLogic.Main.GetResource(101663) + loLdcommon.gcBranchcode + CommonLogic.Main.GetResource(2100);
                        }
                    }
                }
                #endregion
                #region "Top part of Query"
                // The query text is the concatenation, in this exact order, of resource fragments
                // and inserted values. The fragment texts live in the resource table, so moving,
                // dropping or duplicating an append changes the query's structure. Inserted values
                // follow fixed patterns: gcFirmnumber sits between a prefix and resource 2100, and
                // dates are formatted with resource 10735 and closed with 10756 or another suffix.
                lcQuery = CommonLogic.Main.GetResource(101706);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(101739);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(101822);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(101909);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(101984);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102065);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102146);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(34172);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102326);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102472);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(34882);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102541);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102590);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102645);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102696);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102775);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(102888);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103005);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103132);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103241);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103328);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103443);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103562);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103689);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103788);
                // First firm and payout-date conditions. tdPayoutdate is inserted twice with the
                // same format but different closing fragments, 10756 and 104088.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103865) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103920) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104003) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(104088);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104131);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104200);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104269);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104326);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104395);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104464);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104533);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104602);
                // lcSubbranches, the first branch filter, is appended right after this fragment.
                // It is empty when no branch filter applies.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104675) + lcSubbranches;
                // When tnProductselection is 1, the product code is appended as a plain integer.
                // This pattern repeats throughout the query with different prefixes, and each copy
                // is guarded by the same flag.
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(104742) + tnProductcode;
                // Fixed run of fragments after the product condition. Several of them, such as
                // 105121, 105353 and 105388, appear again in the later blocks.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104793);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104862);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104915);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104970);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105019);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105070);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105150);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105290);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105388);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105431);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105458);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105620);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105641);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105716);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105797);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105866);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105951);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106032);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106123);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106263);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105388);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106306);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106355);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106394);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106473);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106572);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106663);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106752);
                #endregion

                #region "Query of Quantity"

                // The quantity part begins by repeating the firm and payout-date conditions of the
                // top part. Several fragments are reused in a slightly different order.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103865) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103920) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104003) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(104088);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104131);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104200);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104269);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104533);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104326);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104395);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104464);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104602);

                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(106835);
                // Closing fragments of the first quantity block, mostly shared with the top part,
                // come before the next firm condition.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106880);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104915);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104970);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106933);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106988);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106123);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106263);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105388);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107045);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107076);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105641);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107097);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107176);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107243);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107328);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107407);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107496);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107523);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107659);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107698);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107729);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107768);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106355);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106394);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107815);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107916);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108009);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108100);


                // The next block uses other date prefixes, 108185 and 108270, around the same
                // payout date, followed by its own run of fixed fragments.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103865) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108185) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108270) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(104088);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108357);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108428);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108499);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108570);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108629);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108700);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108771);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108842);

                // Product condition for this block, with prefix 108917 and the code appended.
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(108917) + tnProductcode;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106880);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104915);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104970);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108958);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106988);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106123);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109015);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105388);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107045);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109058);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105641);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107097);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107176);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109087);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109172);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109245);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107496);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109320);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109458);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109499);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109532);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107768);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106355);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109573);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109640);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109741);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109834);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109925);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110010);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110091);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110172);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110255);

                // Product condition with prefix 110338. The same prefix and check appear again
                // after the bank-filtered block below.
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(110338) + tnProductcode;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110389);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110458);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110551);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110642);

                // Another firm and payout-date block. It ends with the bank branch filter
                // lcSubbranchesbank, which is attached here and in several later blocks.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103865) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108185) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108270) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(104088);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108357);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108428);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108570);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108629);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108700);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108771);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108499);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108842) + lcSubbranchesbank;


                // The body of the bank-filtered block shares most fragments with the previous
                // block, with a few of its own, such as 110713 and 110770.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106880);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104915);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104970);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110713);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110770);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106123);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109015);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105388);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105431);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110821);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110836);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110897);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105641);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107097);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107176);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109087);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109172);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110926);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107496);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109320);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111001);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109499);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109532);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(107768);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106355);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109573);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109640);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109741);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111042);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(109925);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111133);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111206);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111279);
                // lcSubbranchesbank is attached a second time within this block, ahead of the
                // optional product condition.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111354) + lcSubbranchesbank;

                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(110338) + tnProductcode;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110389);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110458);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110551);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110642);

                // This firm and payout-date block has no product or branch filter of its own. It
                // leads into a long run of fixed fragments with no inserted values.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(103865) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108185) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108270) + tdPayoutdate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(104088);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108357);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108428);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108570);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108499);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108629);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108700);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108771);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(108842);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(106880);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104915);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(104970);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(110713);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111429);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111478);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111543);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111572);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111643);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111718);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111793);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111876);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(111985);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112056);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112125);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112194);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112271);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112374);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112479);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112548);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112615);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112682);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112757);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112856);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(112965);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(113078);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(113266);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(113367);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(113472);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(113648);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(113725);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(113895);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114073);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114157);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114248);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114343);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114426);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114523);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114614);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114701);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114758);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(114904);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(115056);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(115190);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(115348);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(115494);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(115634);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(115699);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(115885);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(116081);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(116253);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(116459);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(116647);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(116827);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(116890);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(117112);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(117344);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(117546);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(117792);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118014);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118226);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118295);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118374);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118457);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118540);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118631);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118724);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118803);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118880);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(118957);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119042);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119131);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119208);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119283);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119358);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119441);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119524);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119531);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(38616);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(38697);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119560);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119647);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119758);
                // tcDematdetails is appended here only when tlMargintopledge is false, and in the
                // later holdings block only when it is true. Exactly one of the two places
                // receives it.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119879) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100) + (!tlMargintopledge ? tcDematdetails : "");
                // tdHoldingupto limits this block, and the bank branch filter follows.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(119956) + tdHoldingupto.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120055) + lcSubbranchesbank;
                // Margin-to-pledge adds resource 120189 here. The same fragment appears again in
                // the cash-margin choice further on.
                if (tlMargintopledge)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(120189);
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(120226) + tnProductcode;
                // Resource 10789 closes this part before the next run of fixed fragments. It is
                // appended at several block ends below.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(10789);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120293);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120352);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120411);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120474);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120503);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120600);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120633);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120736);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120841);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120948);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120991);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121299);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121408);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121550);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121716);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121765);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121818);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121885);


                // Second possible place for tcDematdetails, used only when tlMargintopledge is
                // true.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(122131) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100) + (tlMargintopledge ? tcDematdetails : "");
                lcQuery = lcQuery + CommonLogic.Main.GetResource(122230);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(122360);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(122485);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(122631);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(122767);
                // tdHoldingupto limits this block, and lcSubbranchesbro, the third branch filter,
                // follows it.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(122911) + tdHoldingupto.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123024) + lcSubbranchesbro;

                // The margin-to-pledge flag is written into the query text as the number 1 or 0
                // rather than chosen by fragment.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123178) + (tlMargintopledge ? 1 : 0);

                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(123219) + tnProductcode;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(10789);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123302);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123383);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123466);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120474);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123549);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123705);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123728);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123755);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123784);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(120948);
                // tdEffectivedate is inserted with its own closing fragment, 123972.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(123867) + tdEffectivedate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(123972);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(124015);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(124128);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(121765);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(124177);
                // tnPoaEffectivedate 1 inserts tdPoaEffectivedate inside a block of fragments; 0
                // uses a single alternative. The same flag also picks fragments in the next block,
                // adds a condition after the ledger part, and chooses between two clearance
                // fragments. All these places change together.
                if (tnPoaEffectivedate == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(52691);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124252) + tdPoaEffectivedate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(124349);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124384);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124507);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124612);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124507);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124719);
                }
                else
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124774);


                // Second tnPoaEffectivedate choice. The value-1 side inserts gcFirmnumber with
                // prefix 18305.
                if (tnPoaEffectivedate == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124885);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(125053);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(125178);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(18305) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(125257);
                }
                else
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(125384);


                // tnExcludeMutualfund adds fragments here and in seven more places further down.
                // Each place is guarded by the same test.
                if (tnExcludeMutualfund == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(125554);

                // This fragment is added only when both tnTransfermodeclearance and tnClearbalance
                // are 1.
                if (tnTransfermodeclearance == 1 && tnClearbalance == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(125619);

                // The cut-off tdFinupto and the fourth branch filter, lcSubbranchesctg, come next.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(125692) + tdFinupto.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(125785) + lcSubbranchesctg;

                // gnFinancialyear is inserted between resource 10561 and resource 2495.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(10561) + loLdcommon.gnFinancialyear + CommonLogic.Main.GetResource(2495);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(125915);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(126034);

                // tnExcludeSebimtfledgerbalance 1 adds one fragment, and tnPoaEffectivedate 1 adds
                // another just after it.
                if (tnExcludeSebimtfledgerbalance == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126159);

                if (tnPoaEffectivedate == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126266);

                // tnIncludefobal 0 adds a fragment here and in two later blocks. The same flag
                // also decides, in the first pass, whether net_fobal takes part in the
                // calculation.
                if (tnIncludefobal == 0)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126375);
                // With tnIgnorefirmnumber 0, the condition uses gcFirmnumber. With 1, it inserts
                // tcFirmFilter, which was checked non-empty at the start, after replacing every
                // single quote with the text of resource 8601.
                if (tnIgnorefirmnumber == 0)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126509) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                else
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(8550) + tcFirmFilter.Replace("'", CommonLogic.Main.GetResource(8601)) + CommonLogic.Main.GetResource(3944);
                }

                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126580) + tnProductcode;

                // A second mutual-fund place, adding four fragments.
                if (tnExcludeMutualfund == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126655);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126762);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(126853);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(127065);
                }
                // Three clearance variants. tnClearbalance 0 adds two fragments. Otherwise
                // tnTransfermodeclearance 0 adds five, and 1 adds eight, where the sixth is
                // resource 128584 or 128888 depending on tnPoaEffectivedate.
                if (tnClearbalance == 0)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(127271);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(127354);
                }
                else
                {
                    if (tnTransfermodeclearance == 0)
                    {

                        lcQuery = lcQuery + CommonLogic.Main.GetResource(127492);
                        lcQuery = lcQuery + CommonLogic.Main.GetResource(127646);
                        lcQuery = lcQuery + CommonLogic.Main.GetResource(127780);
                        lcQuery = lcQuery + CommonLogic.Main.GetResource(127924);
                        lcQuery = lcQuery + CommonLogic.Main.GetResource(128078);
                    }
                    else
                    {
                        if (tnPoaEffectivedate == 0)
                        {

                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128208);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128331);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128444);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(127492);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(127646);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128584);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(127924);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128078);
                        }
                        else
                        {
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128208);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128331);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128444);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(127492);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(127646);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128888);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(127924);
                            lcQuery = lcQuery + CommonLogic.Main.GetResource(128078);
                        }
                    }
                }
                // After the clearance choice comes a fixed run of fragments with gcFirmnumber
                // inserted once.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(10789);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(10822);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129262);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129293);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129398);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129505);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129663) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129760);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129914);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(129945);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(130038);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(130153);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(130262);

                // tnHaircut -1 acts as a marker: any other value adds two fragments here, while -1
                // adds one different fragment. The same test appears in three later blocks, and
                // the last of them adds its fragments only when tnHaircut is not -1.
                if (tnHaircut != -1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(130371);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(130509);
                }
                else
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(130717);
                }
                lcQuery = lcQuery + CommonLogic.Main.GetResource(130893);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(131081);
                // A mutual-fund place with gcFirmnumber inside. The same six-fragment group is
                // repeated after each of the next two haircut blocks.
                if (tnExcludeMutualfund == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131217);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131359);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131470) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131575);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131678);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131785);
                }
                // tdPoadate limits this block. It is inserted three times in total, each time with
                // a different prefix.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(132093) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(132198) + tdPoadate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(132315);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(132434);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(132570);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(132693);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(132853);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133011);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133165);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133317);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133455);

                if (tnExcludeMutualfund == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(133585);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(133729);
                }
                // The product code here is closed by resource 133943, unlike the plain product
                // filters above. The two later copies close the same way.
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(133842) + tnProductcode + CommonLogic.Main.GetResource(133943);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133948);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133997);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134080);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134163);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134234);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134287);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134414);

                // Same haircut marker test as above, with its own first fragment and the shared
                // second fragment 130509.
                if (tnHaircut != -1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(134539);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(130509);
                }
                else
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(134689);
                }
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134877);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(131081);
                if (tnExcludeMutualfund == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131217);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131359);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131470) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131575);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131678);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131785);
                }
                // Second tdPoadate block, with prefix 135208.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(135089) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(135208) + tdPoadate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(135340);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(135490);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(135630);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(135808);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(135980);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(136152);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(136320);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(136472);
                if (tnExcludeMutualfund == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(136618);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(133729);
                }
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(136778) + tnProductcode + CommonLogic.Main.GetResource(133943);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133948);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(136891);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(136992);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134163);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134234);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(137091);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(137218);

                // Third haircut marker test. Both of its alternatives differ from the earlier two.
                if (tnHaircut != -1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(137343);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(137543);
                }
                else
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(137757);
                }
                lcQuery = lcQuery + CommonLogic.Main.GetResource(138001);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(138213);
                if (tnExcludeMutualfund == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131217);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131359);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131470) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131575);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131678);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(131785);
                }
                // Third tdPoadate block, with prefix 138524.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(138405) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(138524) + tdPoadate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(138658);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(138808);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(138948);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(139114);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(139270);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(139434);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(139555);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(139733);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(139905);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(140077);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(140245);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(140397);

                // Second place where the margin-to-pledge flag is written as 1 or 0.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(140543) + (tlMargintopledge ? 1 : 0);

                if (tnExcludeMutualfund == 1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(140604);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(133729);
                }
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(140764) + tnProductcode + CommonLogic.Main.GetResource(133943);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(133948);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(140873);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(140974);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(134163);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141073);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141116);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141151);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141218);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141249);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(8404);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141336);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141359);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141466);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141646);
                // gcFirmnumber and tdSpandate limit this block. tdSpandate appears again in the
                // next block with prefix 143213.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141804) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(141901);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(142057) + tdSpandate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(142166) + tnProductcode;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(10789);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(142255);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(142340);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(142369);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(142494);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(142730);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(142924) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143039);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143213) + tdSpandate.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                // The cash-margin fragment is used only when no product is selected and
                // tnIncludecashmargin is 1. Otherwise resource 120189 is appended, the same
                // fragment margin-to-pledge used earlier.
                if (tnProductselection == 0 && tnIncludecashmargin == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(143343);
                else
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(120189);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(10789);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143380);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143483);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143510);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143601);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143702);
                // gcFirmnumber, then tdHoldingupto twice with different prefixes, limit this
                // block.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143844) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(143931);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144018) + tdHoldingupto.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144123) + tdHoldingupto.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144226);
                // Second place tied to tnIncludefobal 0, followed by the product condition with
                // prefix 144498.
                if (tnIncludefobal == 0)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(144364);
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(144498) + tnProductcode;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144575);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144606);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144675);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144700);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144799);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144906);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(145082);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(145264);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(145452);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(145644);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(145755);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(145941);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(146133);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(146329);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(146527);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(146616);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(146697);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(146833);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(146930);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(147039);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(147177);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(147268);
                // Only here does the -1 haircut marker leave out fragments entirely instead of
                // choosing an alternative.
                if (tnHaircut != -1)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(147389);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(147541);
                }
                lcQuery = lcQuery + CommonLogic.Main.GetResource(147721);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(147889);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148033);

                // A block with the firm number and the bank filter. tnIncludefobal 0 and the
                // product code add their fragments after it.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148233) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148312);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148419);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148522);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148666);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148798);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(148923);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(149040) + lcSubbranchesbank;

                if (tnIncludefobal == 0)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(149155);
                if (tnProductselection == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(149248) + tnProductcode;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(149325);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(149442);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(149543);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(149683);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(149825);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(149959);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150078);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150189);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150246);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150299);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150360);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150427);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150514);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150573);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150650);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150719);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150792);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150825);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150957);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(150982);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151053);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151096);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151183);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151347);
                // tnHaircut is written into the query as a number twice here, and twice more in
                // each later haircut block.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151388) + tnHaircut + CommonLogic.Main.GetResource(151423);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151446) + tnHaircut + CommonLogic.Main.GetResource(151600);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151617);
                // tnIgnorevalfactor is inserted as a number between resources 151660 and 151709.
                // The same pattern repeats in the following haircut blocks.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151660) + tnIgnorevalfactor + CommonLogic.Main.GetResource(151709);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151730);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(124128);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151878);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152082);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152123);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152198);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152243);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152336);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152451);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152548);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152653);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152722);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152823);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152908);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152981);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153084);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153179);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153292);
                // gcFirmnumber and tdHoldingupto limit this block, with prefixes 153419 and
                // 153484.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153419) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153484) + tdHoldingupto.ToString(CommonLogic.Main.GetResource(10735)) + CommonLogic.Main.GetResource(10756);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(144575);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153573);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(8404);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153634);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153653);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(153843);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(154033);
                // tnAddPurchasehaircut 0 ends this section with six fragments. Any other value
                // uses the same first five, then adds a further haircut block that repeats the
                // tnHaircut and tnIgnorevalfactor insertions.
                if (tnAddPurchasehaircut == 0)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154275);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154314);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154419);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154506);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(44564);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154551);
                }
                else
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154275);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154314);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154419);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154506);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(44564);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154652);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(151388) + tnHaircut + CommonLogic.Main.GetResource(151423);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154727) + tnHaircut + CommonLogic.Main.GetResource(151600);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(151617);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(151660) + tnIgnorevalfactor + CommonLogic.Main.GetResource(151709);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154776);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(124128);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154829);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(152082);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(154930);

                }

                // Two more haircut blocks follow unconditionally. Each inserts tnHaircut twice and
                // tnIgnorevalfactor once, with its own fragments between them.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(154275);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(154989);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(154419);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(154506);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(44564);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(155094);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151388) + tnHaircut + CommonLogic.Main.GetResource(151423);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(155193) + tnHaircut + CommonLogic.Main.GetResource(151600);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151617);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151660) + tnIgnorevalfactor + CommonLogic.Main.GetResource(151709);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(155345);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(124128);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(155491);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152082);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(155693);

                lcQuery = lcQuery + CommonLogic.Main.GetResource(105121);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151388) + tnHaircut + CommonLogic.Main.GetResource(151423);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(155724) + tnHaircut + CommonLogic.Main.GetResource(151600);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105353);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151617);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(151660) + tnIgnorevalfactor + CommonLogic.Main.GetResource(151709);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(155880);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(124128);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156030);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(152082);
                // A fixed run of fragments follows, then a part where gcFirmnumber appears twice.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(105431);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156236);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156291);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156328);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156393);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156504);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156615);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156684);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(156860);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157036);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157105);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157337);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157394);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157594) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157663);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157722);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(157934) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158005);


                // Start of the final part of the query, which contains no inserted values until
                // the last firm condition.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158024);

                lcQuery = lcQuery + CommonLogic.Main.GetResource(158184);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158344);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158421);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(97192);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(97269);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(95798);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(97336);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(97415);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(97498);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(97583);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(97684);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158512);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158591);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158741);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158844);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(158949);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(159044);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(159145);
                // tnIgnorepursales 0 and other values pick between two pairs of fragments.
                if (tnIgnorepursales == 0)
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(159461);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(159558);
                }
                else
                {
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(159655);
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(159694);
                }
                lcQuery = lcQuery + CommonLogic.Main.GetResource(159733);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(159850);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(159947);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(160048);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(160216);
                // tnIgnorevalfactor chooses one fragment here and another near the end of the
                // query.
                if (tnIgnorevalfactor == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(160313);
                else
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(160402);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(160489);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(160606);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(160723);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(160836);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(160949);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161054);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161155);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161268);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161369);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161507);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161645);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161795);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(161945);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(162095);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(162245);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(162395);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(162563);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(162731);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(162875);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(163019);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(163175);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(163331);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(163475);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(163619);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(163763);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(163907);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164014);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164135);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164281);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164332);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164389);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164444);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164467);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164530);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164623);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164690);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164787);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164876);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(164991);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165058);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165155);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165214);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165303);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165368);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165463);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165526);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165619);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165680);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165771);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165828);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165915);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(165976);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166067);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166138);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166231);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166316);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166423);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166536);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166635);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166738);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166870);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(166985);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167056);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167149);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167230);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167313);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167412);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167505);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167576);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167669);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167758);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167857);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(167966);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168085);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168184);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168293);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168420);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168527);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168640);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168780);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(168883);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169015);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169167);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169270);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169400);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169550);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169661);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169795);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(169957);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(170060);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(170194);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(170348);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(170467);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(170605);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(170779);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(170886);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171026);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171182);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171289);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171423);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171573);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171688);
                // Last firm condition of the query.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171799) + loLdcommon.gcFirmnumber + CommonLogic.Main.GetResource(2100);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171850);
                // lcSubbranchesbro and lcSubbranchcodes are appended together, so the code filter
                // built from gaSubbranchcode applies only at this point in the query.
                lcQuery = lcQuery + CommonLogic.Main.GetResource(2495) + lcSubbranchesbro + lcSubbranchcodes;
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171939);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(171992);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172047);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172104);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172155);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172206);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172263);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172322);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172383);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172452);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172525);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172584);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172679);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172754);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172835);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(172932);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173041);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173108);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173165);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173238);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173301);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173368);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173433);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173504);
                // Final value-factor choice, between resources 173567 and 173634.
                if (tnIgnorevalfactor == 1)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(173567);
                else
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(173634);
                // Fragment 173699 is added only when tlMargintopledge is false. The two fragments
                // after it close the query.
                if (!tlMargintopledge)
                    lcQuery = lcQuery + CommonLogic.Main.GetResource(173699);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173766);
                lcQuery = lcQuery + CommonLogic.Main.GetResource(173785);
                #endregion
                // The adapter is stored on loLdcommon and disposed in finally. Fill runs the whole
                // text at once; any error in the assembled text surfaces as an exception, and the
                // catch block logs lcQuery as it stood.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loSecurities);
                // A single-column key on the code column lets the allocation pass find a
                // security's row with Rows.Find(code). Two rows with the same code in the query
                // result would make this assignment fail and send control to the catch block.
                loSecurities.PrimaryKey = new DataColumn[] { loSecurities.Columns[CommonLogic.Main.GetResource(2323)] };
                // First pass: for each non-commodity row, derives the amount that can be pledged
                // or released and writes it back along with two percentages. Rows whose
                // iscommodity is "1" keep the values the query returned.
                for (int i = 0; i <= loSecurities.Rows.Count - 1; i++)
                {
                    if (Convert.ToString(loSecurities.Rows[i]["iscommodity"]) != "1")
                    {
                        // lnHaircutpercent is a running amount here, not a percentage. It takes
                        // the larger of the debit and credit haircut amounts, then adds the larger
                        // of the two mutual haircut amounts. Example: haircut_dbamt 500,
                        // haircut_cramt 300, muthaircut_dbamt 0 and muthaircut_cramt 100 give 500
                        // + 100 = 600.
                        double lnHaircutpercent = 0;

                        if (Convert.ToDouble(loSecurities.Rows[i]["haircut_dbamt"]) > Convert.ToDouble(loSecurities.Rows[i]["haircut_cramt"]))
                            lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i]["haircut_dbamt"]);
                        else
                            lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i]["haircut_cramt"]);
                        if (Convert.ToDouble(loSecurities.Rows[i]["muthaircut_dbamt"]) > Convert.ToDouble(loSecurities.Rows[i]["muthaircut_cramt"]))
                            lnHaircutpercent += Convert.ToDouble(loSecurities.Rows[i]["muthaircut_dbamt"]);
                        else
                            lnHaircutpercent += Convert.ToDouble(loSecurities.Rows[i]["muthaircut_cramt"]);
                        // Small positive totals below tnIgnoreamount are treated as zero. Zero,
                        // negative values and values at or above the threshold pass unchanged.
                        // Example: with tnIgnoreamount 50, 30 becomes 0, while 600 and -30 stay as
                        // they are.
                        lnHaircutpercent = lnHaircutpercent > 0 && lnHaircutpercent < tnIgnoreamount ? 0 : lnHaircutpercent;
                        // The total before deductions is saved. Its sign later decides one span
                        // case and whether the final cap against column 174134 applies.
                        lnValuepledged = lnHaircutpercent;
                        // Column 173956 is always deducted. Column 173975 is deducted only when
                        // tnIncludecollateral is 1.
                        lnHaircutpercent -= Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(173956)]);
                        if (tnIncludecollateral == 1)
                            lnHaircutpercent -= Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(173975)]);
                        lnPledgedmargin = 0;
                        lnTotalpledged = 0;
                        // When tnIncludefobal is 1, net_fobal is brought in, in one of two ways
                        // depending on tnIncludemargin. With tnIncludefobal 0, neither
                        // lnPledgedmargin nor lnTotalpledged is set, so both stay 0 for the rest
                        // of the row.
                        if (tnIncludefobal == 1)
                        {
                            if (tnIncludemargin == 1)
                            {
                                // With margins included, net_fobal is added when
                                // tnExcludespanfortimes is 0, tnStockholddr is 0, or the saved
                                // total is negative, and only if the current amount's magnitude
                                // does not exceed net_fobal. Example: -200 with net_fobal 300
                                // becomes 100, while -400 stays -400. In the remaining case,
                                // net_fobal is held in lnPledgedmargin for later.
                                if (tnExcludespanfortimes == 0 || tnStockholddr == 0 || (tnExcludespanfortimes == 1 && lnValuepledged < 0))
                                {
                                    if (Math.Abs(lnHaircutpercent) <= Convert.ToDouble(loSecurities.Rows[i]["net_fobal"]))
                                        lnHaircutpercent += Convert.ToDouble(loSecurities.Rows[i]["net_fobal"]);
                                }
                                else
                                {
                                    lnPledgedmargin = Convert.ToDouble(loSecurities.Rows[i]["net_fobal"]);
                                }

                                // With collateral on, column 174019 is either deducted, when
                                // tnStockholddr or tnOnlyFinance is 0, or kept in lnTotalpledged,
                                // when tnStockholddr is non-zero and tnOnlyFinance is 1. The two
                                // tests are exact opposites, so only one applies.
                                if ((tnStockholddr == 0 || tnOnlyFinance == 0) && tnIncludecollateral == 1)
                                    lnHaircutpercent -= Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174019)]);
                                if (tnStockholddr != 0 && tnOnlyFinance == 1 && tnIncludecollateral == 1)
                                    lnTotalpledged = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174019)]);

                            }
                            else
                            {
                                // Without margins, a temporary balance is net_fobal minus columns
                                // 173975 and 174038, and also minus 174019 when collateral is on.
                                // Only a positive result is used. Example: net_fobal 1000, 173975
                                // at 200 and 174038 at 300, with no collateral, give 500. That is
                                // added, or held in lnPledgedmargin when span is excluded and
                                // tnStockholddr is non-zero.
                                double lnTempfob = 0;
                                if (tnIncludecollateral == 1)
                                    lnTempfob = Convert.ToDouble(loSecurities.Rows[i]["net_fobal"]) - Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174019)]) - Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(173975)]) - Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174038)]);
                                else
                                    lnTempfob = Convert.ToDouble(loSecurities.Rows[i]["net_fobal"]) - Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(173975)]) - Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174038)]);
                                if (lnTempfob > 0)
                                {
                                    if (tnExcludespanfortimes == 0 || tnStockholddr == 0)
                                        lnHaircutpercent += lnTempfob;
                                    else
                                        lnPledgedmargin = lnTempfob;
                                }
                            }
                        }
                        // Zero or below means no surplus remains, so the value is rebuilt from the
                        // row's columns. Above zero, the value becomes 0 when it plus columns
                        // 174169 and 174188 exceeds the limit column: 174111 when
                        // tnIgnorevalfactor is 1, otherwise 174207.
                        if (lnHaircutpercent <= 0)
                        {
                            if (tnStockholddr > 0)
                            {
                                // With a stockholder multiple and a non-zero quantity in column
                                // 174073 or pledge_blsqty, the shortfall is made positive, then
                                // those quantities and lnPledgedmargin are deducted. Example:
                                // -1000 becomes 1000; less 200 and 100 leaves 700. With column
                                // 174111 at 900, the value becomes 900, since the larger one wins.
                                if (Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174073)]) != 0 || Convert.ToDouble(loSecurities.Rows[i]["pledge_blsqty"]) != 0)
                                {
                                    lnHaircutpercent = Math.Abs(lnHaircutpercent);
                                    lnHaircutpercent -= Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174073)]) + Convert.ToDouble(loSecurities.Rows[i]["pledge_blsqty"]);
                                    lnHaircutpercent -= lnPledgedmargin;
                                    // The remainder is compared with column 174111 when the value
                                    // factor is ignored, and with 174038 otherwise. A positive
                                    // remainder is raised to the column value when that is larger.
                                    // A non-positive one is subtracted from the column value and
                                    // floored at 0. Example: -50 against 900 gives 850.
                                    if (tnIgnorevalfactor == 1)
                                    {
                                        if (lnHaircutpercent > 0)
                                        {
                                            if (Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]) > lnHaircutpercent)
                                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]);
                                        }
                                        else
                                        {
                                            lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]) - Math.Abs(lnHaircutpercent);
                                            if (lnHaircutpercent < 0)
                                                lnHaircutpercent = 0;
                                        }
                                    }
                                    else
                                    {
                                        if (lnHaircutpercent > 0)
                                        {
                                            if (Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174038)]) > lnHaircutpercent)
                                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174038)]);
                                        }
                                        else
                                        {
                                            lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174038)]) - Math.Abs(lnHaircutpercent);
                                            if (lnHaircutpercent < 0)
                                                lnHaircutpercent = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // Neither quantity is set: the value becomes column 174111
                                    // (value factor ignored) or 174134, less lnPledgedmargin, and
                                    // is then made positive.
                                    if (tnIgnorevalfactor == 1)
                                        lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]);
                                    else
                                        lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174134)]);
                                    lnHaircutpercent -= lnPledgedmargin;
                                    lnHaircutpercent = Math.Abs(lnHaircutpercent);
                                }
                            }
                            else if (Convert.ToDouble(loSecurities.Rows[i]["net_fobal"]) == 0 || tnIncludefobal == 0 || tnIncludemargin == 0)
                            {
                                // This branch is taken when there is no stockholder multiple and
                                // net_fobal is 0 or tnIncludefobal or tnIncludemargin is 0. Column
                                // 174111 is used when the value factor is ignored or column 174038
                                // is 0; the following tests choose for the other cases. When
                                // net_fobal did take part, the shortfall is simply made positive.
                                if (tnIgnorevalfactor == 1)
                                    lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]);
                                else if (Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174038)]) == 0)
                                    lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]);
                                else if (lnHaircutpercent <= 0)
                                    lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]);
                                else
                                    lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174134)]);
                            }
                            else
                                lnHaircutpercent = Math.Abs(lnHaircutpercent);
                        }
                        else if (lnHaircutpercent + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174169)]) + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174188)]) > ((tnIgnorevalfactor == 1) ? Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]) : Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174207)])))
                            lnHaircutpercent = 0;
                        else if (tnIgnorevalfactor == 1)
                        {
                            // Positive value within the limit, with the value factor ignored: the
                            // result is what is left of column 174111 after the used amount. With
                            // a stockholder multiple, the amount is scaled by column 174242, or by
                            // tnStockholddr when that column is 0. Example: 10000 - (2000×2 - 500
                            // + 0 + 300) = 6200. A negative result becomes 0.
                            if (tnStockholddr > 0)
                            {
                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]) - (lnHaircutpercent * ((Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174242)]) != 0) ? Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174242)]) : tnStockholddr) - lnTotalpledged + lnPledgedmargin + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174169)]) + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174188)]));
                                lnHaircutpercent = lnHaircutpercent < 0 ? 0 : lnHaircutpercent;
                            }
                            else
                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]) - lnHaircutpercent - (Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174169)]) + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174188)]));
                        }
                        else
                        {
                            // The same two formulas, with column 174207 as the limit when the
                            // value factor is in use. Without a stockholder multiple, the result
                            // is not floored here and may come out negative.
                            if (tnStockholddr > 0)
                            {
                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174207)]) - (lnHaircutpercent * ((Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174242)]) != 0) ? Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174242)]) : tnStockholddr) - lnTotalpledged + lnPledgedmargin + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174169)]) + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174188)]));
                                lnHaircutpercent = lnHaircutpercent < 0 ? 0 : lnHaircutpercent;
                            }
                            else
                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174207)]) - lnHaircutpercent - (Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174169)]) + Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174188)]));
                        }
                        // Final caps. With the value factor ignored, the value never exceeds
                        // column 174111. When column 174134 is 0, any value whose magnitude
                        // exceeds 174111 is set to 174111. Otherwise the value is capped at
                        // 174134, but only when the saved pre-deduction total was positive.
                        if (tnIgnorevalfactor == 1)
                        {
                            if (lnHaircutpercent > Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]))
                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]);
                        }
                        else if (Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174134)]) == 0)
                        {
                            if (Math.Abs(lnHaircutpercent) > Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]))
                                lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174111)]);
                        }
                        else if (lnHaircutpercent > Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174134)]) && lnValuepledged > 0)
                            lnHaircutpercent = Convert.ToDouble(loSecurities.Rows[i][CommonLogic.Main.GetResource(174134)]);


                        // pledged_qty receives the amount. The two percentages divide it by
                        // comcol_sol and comcol_solcurr, multiply by 100 and round to 2 places,
                        // and are 0 when the divisor is 0. Example: 150 with comcol_sol 1200 gives
                        // 12.5. Math.Round rounds halves to the even digit by default.
                        loSecurities.Rows[i]["pledged_qty"] = lnHaircutpercent;
                        loSecurities.Rows[i]["valuepledged"] = Convert.ToDouble(loSecurities.Rows[i]["comcol_sol"]) != 0 ? Math.Round((lnHaircutpercent * 100 / Convert.ToDouble(loSecurities.Rows[i]["comcol_sol"])), 2) : 0;
                        loSecurities.Rows[i]["value_basedoncurrent"] = Convert.ToDouble(loSecurities.Rows[i]["comcol_solcurr"]) != 0 ? Math.Round((lnHaircutpercent * 100 / Convert.ToDouble(loSecurities.Rows[i]["comcol_solcurr"])), 2) : 0;

                    }
                }
                // Commits the edits so the returned table holds them as unchanged rows.
                loSecurities.AcceptChanges();

                // Second pass: shares each security's pledged_qty out over the XML rows in their
                // sorted order, writing a quantity to remvalpledg. lcCommoditysecurity remembers
                // the previous row's code so the target is looked up once per run of rows.
                lcCommoditysecurity = string.Empty;
                lnValuepledged = 0;
                lnPledgedmargin = 0;
                loclinefobal = null;
                for (int i = 0; i <= loTblsecurities.Rows.Count - 1; i++)
                {
                    // Rows with an empty column 174406 or an empty akshara are skipped and keep
                    // the remvalpledg of 0 set earlier.
                    if (!string.IsNullOrEmpty(Convert.ToString(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174406)])))
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(loTblsecurities.Rows[i]["akshara"])))
                        {
                            // A new code starts a new budget: lnValuepledged takes the matching
                            // pledged_qty, or 0 when the security is missing from the query
                            // result, and lnPledgedmargin restarts at 0. The test compares only
                            // with the previous row, so rows of one security must be adjacent to
                            // share a single budget.
                            if (lcCommoditysecurity != Convert.ToString(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)]))
                            {
                                lcCommoditysecurity = Convert.ToString(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)]);
                                loclinefobal = loSecurities.Rows.Find(lcCommoditysecurity);
                                if (loclinefobal != null)
                                    lnValuepledged = Convert.ToDouble(loclinefobal["pledged_qty"]);
                                else
                                    lnValuepledged = 0;
                                lnPledgedmargin = 0;
                            }
                            // When tlRequested is false, the available quantity is blsqty_rem less
                            // column 174481; when it is true, column 100371 less 174481. Only rows
                            // with a positive available quantity are allocated.
                            if (!tlRequested)
                            {
                                if (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) > 0)
                                {
                                    // Rows whose commodity_prodtype equals resource 174535 are
                                    // skipped and keep remvalpledg 0.
                                    if (Convert.ToString(loTblsecurities.Rows[i]["commodity_prodtype"]) != CommonLogic.Main.GetResource(174535))
                                    {
                                        // Per-unit factor from column 174538. Despite the variable
                                        // name, it multiplies a quantity into a value.
                                        double lnHaircutpercent = Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174538)]);
                                        // Budget left: the whole available quantity is tried
                                        // first.
                                        if (lnPledgedmargin < lnValuepledged)
                                        {
                                            double lnCalcqty = 0;
                                            // Full value of the row: the available quantity times
                                            // the factor, and also times comcol_factcurr when
                                            // tnHaircut is 0 and tnIgnorevalfactor is 0. Example:
                                            // 100 units, factor 50 and comcol_factcurr 0.8 give
                                            // 4000.
                                            if (tnHaircut == 0)
                                                lnCalcqty = (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) * lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1);
                                            else
                                                lnCalcqty = (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) * lnHaircutpercent;
                                            // Both sides are rounded to 2 places before comparing,
                                            // so tiny floating-point differences do not push an
                                            // exact fit into the partial branch. A row that fits
                                            // is allocated in full, subject to the adjustments
                                            // below.
                                            if (Math.Round(lnPledgedmargin + lnCalcqty, 2) <= Math.Round(lnValuepledged, 2))
                                            {
                                                double lndbadj = 0;
                                                double lncradj = 0;
                                                // Adjustments come from loTblReqisins, found by the
                                                // row's code and the column named by resource
                                                // 100182. Only when omtf_regular differs from
                                                // resource 174609 does a positive thirteendaysup
                                                // become a quantity to deduct; failing that, a
                                                // positive MUTHAIRCUT_DBAMT becomes a quantity cap.
                                                DataRow movblvalfact = loTblReqisins.Rows.Find(new object[] { loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)], loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100182)] });
                                                if (movblvalfact != null)
                                                {
                                                    if (Convert.ToString(movblvalfact["omtf_regular"]) != CommonLogic.Main.GetResource(174609))
                                                    {
                                                        if (Convert.ToDouble(movblvalfact["thirteendaysup"]) > 0)
                                                            lndbadj = Convert.ToDouble(movblvalfact["thirteendaysup"]);
                                                        else if (Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]) > 0)
                                                            lncradj = Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]);
                                                    }
                                                }
                                                // Example with 100 available: thirteendaysup 30
                                                // gives 70. thirteendaysup 120 leaves nothing
                                                // positive, so 100 is stored. MUTHAIRCUT_DBAMT 40
                                                // gives 40, while a cap of 150 exceeds the available
                                                // quantity, so 100 is stored.
                                                if (lndbadj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj) > 0)
                                                    loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj;
                                                else if (lncradj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) >= lncradj)
                                                    loTblsecurities.Rows[i]["remvalpledg"] = lncradj;
                                                else
                                                    loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]);
                                                // The running total grows by the value of what was
                                                // actually stored, so a deduction or cap leaves more
                                                // budget for later rows of the same security.
                                                if (tnHaircut == 0)
                                                    lnPledgedmargin = lnPledgedmargin + (Convert.ToDouble(loTblsecurities.Rows[i]["remvalpledg"]) * lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1));
                                                else
                                                    lnPledgedmargin = lnPledgedmargin + (Convert.ToDouble(loTblsecurities.Rows[i]["remvalpledg"]) * lnHaircutpercent);
                                            }
                                            else
                                            {
                                                // The row exceeds what is left: the remaining
                                                // balance is turned into units, and the budget is
                                                // marked as fully used so later rows of this
                                                // security take the budget-exhausted branch.
                                                double lnBalance = lnValuepledged - lnPledgedmargin;
                                                lnPledgedmargin = lnValuepledged;
                                                double lnCalculated = 0;
                                                // Rounding up when the target equals the security's
                                                // limit column 174207 lets the last unit cover the
                                                // balance in full; otherwise rounding down keeps the
                                                // total under the target. Example: a balance of 1010
                                                // at 40 per unit is 25.25, giving 26 or 25.
                                                if (lnValuepledged == Convert.ToDouble(loclinefobal[CommonLogic.Main.GetResource(174207)]))
                                                {
                                                    if (tnHaircut == 0)
                                                        lnCalculated = Math.Ceiling(lnBalance / (lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1)));
                                                    else
                                                        lnCalculated = Math.Ceiling(lnBalance / lnHaircutpercent);
                                                }
                                                else
                                                {
                                                    if (tnHaircut == 0)
                                                        lnCalculated = Math.Floor(lnBalance / (lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1)));
                                                    else
                                                        lnCalculated = Math.Floor(lnBalance / lnHaircutpercent);
                                                }
                                                // Same adjustment lookup as in the full-fit case.
                                                double lndbadj = 0;
                                                double lncradj = 0;
                                                DataRow movblvalfact = loTblReqisins.Rows.Find(new object[] { loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)], loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100182)] });
                                                if (movblvalfact != null)
                                                {
                                                    if (Convert.ToString(movblvalfact["omtf_regular"]) != CommonLogic.Main.GetResource(174609))
                                                    {
                                                        if (Convert.ToDouble(movblvalfact["thirteendaysup"]) > 0)
                                                            lndbadj = Convert.ToDouble(movblvalfact["thirteendaysup"]);
                                                        else if (Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]) > 0)
                                                            lncradj = Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]);
                                                    }
                                                }
                                                // A deduction still works from the full available
                                                // quantity. Otherwise the unit count is used when it
                                                // is positive and below the available quantity, and
                                                // is further limited by a positive MUTHAIRCUT_DBAMT
                                                // cap. In the remaining cases the unit count is
                                                // stored as computed.
                                                if (lndbadj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj) > 0)
                                                    loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj;
                                                else if (lnCalculated > 0 && (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) > lnCalculated)
                                                {
                                                    loTblsecurities.Rows[i]["remvalpledg"] = lnCalculated;
                                                    if (lncradj > 0 && Convert.ToDouble(loTblsecurities.Rows[i]["remvalpledg"]) > lncradj)
                                                        loTblsecurities.Rows[i]["remvalpledg"] = lncradj;
                                                }
                                                else
                                                    loTblsecurities.Rows[i]["remvalpledg"] = lnCalculated;
                                            }
                                        }
                                        else
                                        {
                                            // Budget already used: remvalpledg stays 0 unless an
                                            // adjustment applies, in which case it becomes the
                                            // available quantity minus the deduction, or the cap.
                                            double lndbadj = 0;
                                            double lncradj = 0;
                                            DataRow movblvalfact = loTblReqisins.Rows.Find(new object[] { loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)], loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100182)] });
                                            if (movblvalfact != null)
                                            {
                                                if (Convert.ToString(movblvalfact["omtf_regular"]) != CommonLogic.Main.GetResource(174609))
                                                {
                                                    if (Convert.ToDouble(movblvalfact["thirteendaysup"]) > 0)
                                                        lndbadj = Convert.ToDouble(movblvalfact["thirteendaysup"]);
                                                    else if (Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]) > 0)
                                                        lncradj = Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]);
                                                }
                                            }
                                            if (lndbadj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj) > 0)
                                                loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj;
                                            else if (lncradj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i]["blsqty_rem"]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) >= lncradj)
                                                loTblsecurities.Rows[i]["remvalpledg"] = lncradj;
                                        }
                                    }
                                }
                            }
                            else if (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) > 0)
                            {
                                // With tlRequested true, the same allocation runs using column
                                // 100371 in place of blsqty_rem, with identical budget, rounding
                                // and adjustment rules.
                                if (Convert.ToString(loTblsecurities.Rows[i]["commodity_prodtype"]) != CommonLogic.Main.GetResource(174535))
                                {
                                    double lnHaircutpercent = Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174538)]);
                                    if (lnPledgedmargin < lnValuepledged)
                                    {
                                        double lnCalcqty = 0;
                                        // Full value of the row from column 100371, with the same
                                        // comcol_factcurr rule as the other branch.
                                        if (tnHaircut == 0)
                                            lnCalcqty = (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) * lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1);
                                        else
                                            lnCalcqty = (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) * lnHaircutpercent;
                                        // A row that fits is allocated in full, after the same
                                        // thirteendaysup and MUTHAIRCUT_DBAMT adjustments.
                                        if (Math.Round(lnPledgedmargin + lnCalcqty, 2) <= Math.Round(lnValuepledged, 2))
                                        {
                                            double lndbadj = 0;
                                            double lncradj = 0;
                                            DataRow movblvalfact = loTblReqisins.Rows.Find(new object[] { loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)], loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100182)] });
                                            if (movblvalfact != null)
                                            {
                                                if (Convert.ToString(movblvalfact["omtf_regular"]) != CommonLogic.Main.GetResource(174609))
                                                {
                                                    if (Convert.ToDouble(movblvalfact["thirteendaysup"]) > 0)
                                                        lndbadj = Convert.ToDouble(movblvalfact["thirteendaysup"]);
                                                    else if (Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]) > 0)
                                                        lncradj = Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]);
                                                }
                                            }
                                            if (lndbadj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj) > 0)
                                                loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj;
                                            else if (lncradj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) >= lncradj)
                                                loTblsecurities.Rows[i]["remvalpledg"] = lncradj;
                                            else
                                                loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]);
                                            if (tnHaircut == 0)
                                                lnPledgedmargin = lnPledgedmargin + (Convert.ToDouble(loTblsecurities.Rows[i]["remvalpledg"]) * lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1));
                                            else
                                                lnPledgedmargin = lnPledgedmargin + (Convert.ToDouble(loTblsecurities.Rows[i]["remvalpledg"]) * lnHaircutpercent);
                                        }
                                        else
                                        {
                                            // Partial row. Here a null loclinefobal sends the unit
                                            // count to rounding down.
                                            double lnBalance = lnValuepledged - lnPledgedmargin;
                                            lnPledgedmargin = lnValuepledged;
                                            double lnCalculated = 0;
                                            if (loclinefobal != null && lnValuepledged == Convert.ToDouble(loclinefobal[CommonLogic.Main.GetResource(174207)]))
                                            {
                                                if (tnHaircut == 0)
                                                    lnCalculated = Math.Ceiling(lnBalance / (lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1)));
                                                else
                                                    lnCalculated = Math.Ceiling(lnBalance / lnHaircutpercent);
                                            }
                                            else
                                            {
                                                if (tnHaircut == 0)
                                                    lnCalculated = Math.Floor(lnBalance / (lnHaircutpercent * ((tnIgnorevalfactor == 0) ? Convert.ToDouble(loTblsecurities.Rows[i]["comcol_factcurr"]) : 1)));
                                                else
                                                    lnCalculated = Math.Floor(lnBalance / lnHaircutpercent);
                                            }
                                            double lndbadj = 0;
                                            double lncradj = 0;
                                            DataRow movblvalfact = loTblReqisins.Rows.Find(new object[] { loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)], loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100182)] });
                                            if (movblvalfact != null)
                                            {
                                                if (Convert.ToString(movblvalfact["omtf_regular"]) != CommonLogic.Main.GetResource(174609))
                                                {
                                                    if (Convert.ToDouble(movblvalfact["thirteendaysup"]) > 0)
                                                        lndbadj = Convert.ToDouble(movblvalfact["thirteendaysup"]);
                                                    else if (Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]) > 0)
                                                        lncradj = Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]);
                                                }
                                            }
                                            if (lndbadj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj) > 0)
                                                loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj;
                                            else if (lnCalculated > 0 && (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) > lnCalculated)
                                            {
                                                loTblsecurities.Rows[i]["remvalpledg"] = lnCalculated;
                                                if (lncradj > 0 && Convert.ToDouble(loTblsecurities.Rows[i]["remvalpledg"]) > lncradj)
                                                    loTblsecurities.Rows[i]["remvalpledg"] = lncradj;
                                            }
                                            else
                                                loTblsecurities.Rows[i]["remvalpledg"] = lnCalculated;
                                        }
                                    }
                                    else
                                    {
                                        // Budget already used: only an adjustment can give this
                                        // row a quantity.
                                        double lndbadj = 0;
                                        double lncradj = 0;
                                        DataRow movblvalfact = loTblReqisins.Rows.Find(new object[] { loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100240)], loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100182)] });
                                        if (movblvalfact != null)
                                        {
                                            if (Convert.ToString(movblvalfact["omtf_regular"]) != CommonLogic.Main.GetResource(174609))
                                            {
                                                if (Convert.ToDouble(movblvalfact["thirteendaysup"]) > 0)
                                                    lndbadj = Convert.ToDouble(movblvalfact["thirteendaysup"]);
                                                else if (Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]) > 0)
                                                    lncradj = Convert.ToDouble(movblvalfact["MUTHAIRCUT_DBAMT"]);
                                            }
                                        }
                                        if (lndbadj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj) > 0)
                                            loTblsecurities.Rows[i]["remvalpledg"] = Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)]) - lndbadj;
                                        else if (lncradj > 0 && (Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(100371)]) - Convert.ToDouble(loTblsecurities.Rows[i][CommonLogic.Main.GetResource(174481)])) >= lncradj)
                                            loTblsecurities.Rows[i]["remvalpledg"] = lncradj;
                                    }
                                }
                            }
                        }
                    }
                }
                // The output order is set after allocation and does not change the quantities:
                // descending by value_basedoncurrent when tnAngleselection is 50, ascending
                // otherwise.
                if (tnAngleselection == 50)
                {
                    loTblsecurities.DefaultView.Sort = "value_basedoncurrent desc";
                    loTblsecurities = loTblsecurities.DefaultView.ToTable();
                }
                else
                {
                    loTblsecurities.DefaultView.Sort = "value_basedoncurrent asc";
                    loTblsecurities = loTblsecurities.DefaultView.ToTable();
                }
                // Table names come from the resource table. The two XML tables are added as
                // copies, while loSecurities is added itself; a DataTable can belong to only one
                // DataSet.
                loTblsecurities.TableName = CommonLogic.Main.GetResource(174639);
                loDs.Tables.Add(loTblsecurities.Copy());
                loTblReqisins.TableName = CommonLogic.Main.GetResource(174662);
                loDs.Tables.Add(loTblReqisins.Copy());
                loSecurities.TableName = CommonLogic.Main.GetResource(174687);
                loDs.Tables.Add(loSecurities);
                #region "Dispose Objects"
                // The success path closes the connection and disposes the command; finally then
                // disposes the adapter and the connection as well.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lcQuery = null;
                loCmd?.Parameters.Clear();
                loCmd?.Dispose();
                loCmd = null;
                return loDs;
                #endregion
            }
            catch (Exception ex)
            {
                // Tries to read a line number from the stack trace. When the pattern from resource
                // 100453 matches past the start, the text from six characters after the marker
                // from resource 100464 up to the next line break is parsed as the number;
                // otherwise 0 is reported.
                int lnLineno = 0;
                if (Regex.IsMatch(ex.StackTrace, CommonLogic.Main.GetResource(100453)))
                {
                    if (Regex.Match(ex.StackTrace, CommonLogic.Main.GetResource(100453)).Index > 0)
                        lnLineno = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(CommonLogic.Main.GetResource(100464), 0) + 6).Split('\r', '\n')[0]);
                }
                // The message combines the exception text, the method name and the line number.
                // The log entry also carries lcQuery as far as it had been built, which shows how
                // far query assembly got.
                loLdcommon.gcErrormessage = CommonLogic.Main.GetResource(100477) + ex.Message + Environment.NewLine + CommonLogic.Main.GetResource(100524) + MethodBase.GetCurrentMethod().Name + CommonLogic.Main.GetResource(100543) + lnLineno;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcQuery);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try block. The
                // command and adapter are disposed, and gcConn is disposed and set to null, so
                // loLdcommon needs a new, open connection before this method is called again.
                loCmd?.Dispose();
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
