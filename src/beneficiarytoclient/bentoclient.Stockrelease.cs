using System;
using System.Reflection;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;
using BLL;


namespace beneficiarytoclient
{
    public partial class bentoclient: BLL.BllDisposable
    {

        public System.Data.DataSet Stockrelease(System.DateTime tdTransactiondate, string tcClientcode, Ldcommon.ldclasslibrary loLdcommon,   int tnDatasessionid, int tnEntirerefno, string tcReferencenumber)
        {

            string lcSqlStatement = null;
            

            try
            { //-------------<<< Verify Connection Open >>->-------------
                if(((System.Data.Common.DbConnection)loLdcommon.gcConn).State!=System.Data.ConnectionState.Open)
                {
                    //--Display Error Message
                    loLdcommon.gcErrormessage = "Topmost Connection Close, Terminating Operation.";
                    return null;
                }


                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Calling the 32 Bit DLL from 64 Bit Application. Not Allowed";


                    if (((System.Data.Common.DbConnection)loLdcommon.gcConn).State == ConnectionState.Open)
                    {
                        ((System.Data.Common.DbConnection)loLdcommon.gcConn).Close();
                    }

                    return null;
                }

                //-------------<<< Define Variables >>->-------------
                string Query="";
                string Query1="";
                short cp_nFeedtype;

                DataSet loDSPledgeToClient;
                loDSPledgeToClient = new DataSet();

                DataTable tmpStockrelease;
                DataTable ltblFeedtypemaster=null; 
                DataTable ltblClienttransactionNew;
                
                //Branch
                if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                {
                    if (loLdcommon.gcBranchid != "A9999")
                    {
                        // for the branch whose id starts with A

                        if (loLdcommon.gnSubho == 1)
                        {   // for the ho users

                            int i = 1;


                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {     // if the no. of sub branch more than 75 entries to query it is not allowed by operations

                                Query1 = "  and  ((";
                                i = 0;
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    Query1 = Query1 + " btz.tcbranchcode ='" + Sqlvalue(loLdcommon.gaSubbranchho[i]) + "'";
                                    if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            Query1 = Query1 + " or ";
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                Query1 = Query1 + " ))";

                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1 || loLdcommon.gnCrossdealerfilter == 1)
                                {
                                    i = 0;
                                    Query = Query + "  and  ((";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            Query = Query + " ctz.tcFamilycode ='" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            Query = Query + "ctz.tcSubfamilycode='" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }

                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            Query = Query + "  btz.tcDealercode  = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            Query = Query + "  btz.tcCurdealercode  = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }
                                        else if (loLdcommon.gnCrossdealerfilter == 1) 
                                        {
                                            Query = Query + "  btz.tcDealercode  = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' or btz.tcCurdealercode = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "'";
                                        }

                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            Query = Query + "  ctz.tcTeamleadercode= '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            Query = Query + " ctz.tcIntroducercode = '" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";
                                        }

                                        else
                                        {  // sub branch code filter
                                            Query = Query + "  btz.tcSubbranchcode='" + Sqlvalue(loLdcommon.gaSubbranchcode[i]) + "' ";

                                        }

                                        if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {

                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                Query = Query + " or ";

                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    Query = Query + " ))";

                                }


                            }
                            else
                            {   // super HO's, HO's 

                                Query1 = " and  ((btz.tcbranchcode='A9999')";
                                Query1 = Query1 + " or (btz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "' and btz.tcBackofficecode='" + Sqlvalue(loLdcommon.gcUserid) + "'";
                                Query1 = Query1 + "))";
                            }

                        }
                        else
                        {   //--if individual Login is tcBranchcode
                            Query1 = " and btz.tcbranchcode='" + Sqlvalue(loLdcommon.gcBranchcode) + "'";

                        }
                    }
                }             
                //--------------------------------------
                tmpStockrelease = new DataTable();
                lcSqlStatement = string.Empty;
                lcSqlStatement += " Select ";
                lcSqlStatement += " jft.tnFeedsrno, ";
                lcSqlStatement += " tnLogicused ";
                lcSqlStatement += " From ";
                lcSqlStatement += " irdt_feedtypemaster jft ";
                lcSqlStatement += " Where jft.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "' ";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                int ret = loLdcommon.moDataadapter.Fill(tmpStockrelease);
                if (tmpStockrelease.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "FeedType master table not available for Firm number:'" + loLdcommon.gcFirmnumber + "',terminating operation";
                    if (((System.Data.Common.DbConnection)loLdcommon.gcConn).State == ConnectionState.Open)
                    {
                        ((System.Data.Common.DbConnection)loLdcommon.gcConn).Close();
                    }

                    if (tmpStockrelease != null)
                    {
                        tmpStockrelease.Dispose();
                        tmpStockrelease = null;
                    }
                    return null;
                }
                cp_nFeedtype = Convert.ToInt16(tmpStockrelease.Rows[0].ItemArray[0]);
                ltblFeedtypemaster = new DataTable();
                lcSqlStatement = "Select itz.tcClientcode From irm_clientmaster itz ";
                lcSqlStatement += " Where itz.tnIsblocked = 1 ";
                lcSqlStatement += " and itz.tcFirmnumber = '" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and itz.tcClientcode = '" + Sqlvalue(tcClientcode) + "'";
                lcSqlStatement += " and rownum = 1 ";
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ltblFeedtypemaster);

                if (ltblFeedtypemaster.Rows.Count != 0)
                {
                    loLdcommon.gcErrormessage = "Client : '" + tcClientcode + "' not eligible for stock release, terminating operation";
                    if (((System.Data.Common.DbConnection)loLdcommon.gcConn).State == ConnectionState.Open)
                    {
                        ((System.Data.Common.DbConnection)loLdcommon.gcConn).Close();
                    }
                    if (ltblFeedtypemaster != null)
                    {
                        ltblFeedtypemaster.Dispose();
                        ltblFeedtypemaster = null;
                    }
                    if (tmpStockrelease != null)
                    {
                        tmpStockrelease.Dispose();
                        tmpStockrelease = null;
                    }
                    return null;
                }
                //-------------<<< Retrieve Client Transactions >>->-------------
                ltblClienttransactionNew = new DataTable();

                lcSqlStatement = "Select ";
                lcSqlStatement += " btz.tcBranchcode,btz.tcClientcode, ";
                lcSqlStatement += " ctz.tcisinnumber,ctz.tcDpid,ctz.tcQuantity, ";
                lcSqlStatement += " D.tcisinnumber,D.tcissuenumber,D.tcAnnouncement, D.tdBenefdate, D.nConstantfactor, ";
                lcSqlStatement += " bmt.tcBranchname, C.tldateofcalc, D.nBalanceQty, D.nBenefDays, D.nFeedTypeId ";
                lcSqlStatement += " , C.tdentrydate , jet.tcDescription AS tcdescription , efj.tcDescription as tctransactiondesc";
                lcSqlStatement += " From ( Select ctz.* From irt_clienttransactions ctz ";
                lcSqlStatement += " left outer join irm_clientmaster btz on ctz.tcFirmnumber =btz.tcFirmnumber and ctz.tcclientcode = btz.tcclientcode ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " " + Query1.Replace("btz." , "ctz.");
                if ( tnEntirerefno == 0)
                {
                    lcSqlStatement += " and ctz.tcreferenceno  = '" + tcReferencenumber.Replace("'", "''") + "' " ;
                }
                lcSqlStatement += Query;
                lcSqlStatement += " and btz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and ctz.tdTransactiondate='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "' ";
                lcSqlStatement += " and ctz.tnModuleid=" + 13 + " ";
                lcSqlStatement += " and ctz.tcclientcode='" + Sqlvalue(tcClientcode) + "' ) ctz ";
                lcSqlStatement += " left outer join irm_clientmaster btz on btz.tcFirmnumber=ctz.tcFirmnumber and btz.tcclientcode=ctz.tcclientcode ";
                lcSqlStatement += " left outer join ( Select ctz.tcclientcode, ctz.tcisinnumber, ctz.tcissuenumber, ctz.tcAnnouncement, ctz.tdBenefdate, ctz.nConstantfactor, ";
                lcSqlStatement += " ctz.nBalanceQty, ctz.nBenefDays, ctz.nFeedTypeId From irt_clienttransactions ctz ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and ctz.tnModuleid=" + 13 + " ";
                lcSqlStatement += " and exists ( Select 1 From irm_clientmaster btz ";
                lcSqlStatement += " Where btz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and btz.tcclientcode='" + Sqlvalue(tcClientcode) + "'" + Query1.Replace("btz." , "ctz.") + Query;
                lcSqlStatement += " ) and ctz.tdTransactiondate='" + tdTransactiondate.ToString("dd/MMM/yyyy") + "' ";
                lcSqlStatement += " ) D on D.tcclientcode = ctz.tcclientcode and D.tcisinnumber = ctz.tcisinnumber ";
                lcSqlStatement += " left outer join ( Select ctz.tcclientcode, max(ctz.tldateofcalc) tldateofcalc, max(ctz.tdentrydate) tdentrydate ";
                lcSqlStatement += " From irt_clienttransactions ctz ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " and ctz.tcclientcode='" + Sqlvalue(tcClientcode) + "'";
                lcSqlStatement += " group by ctz.tcclientcode ) C on C.tcclientcode = ctz.tcclientcode ";
                lcSqlStatement += " left outer Join irm_branchmaster bmt on bmt.tcfirmnumber=btz.tcfirmnumber And bmt.tcBranchcode=btz.tcBranchcode ";
                lcSqlStatement += " And bmt.tdstartdate = (select max(x.tdstartdate) as tdstartdate from irm_branchmaster x where x.tcfirmnumber=btz.tcfirmnumber And x.tcBranchcode=btz.tcBranchcode) ";
                lcSqlStatement += " left outer join irdt_feedtypemaster jet on jet.tcfirmnumber=ctz.tcfirmnumber and jet.tcFeedsrno=ctz.tcFeedsrno ";
                lcSqlStatement += " left outer join irdt_transactionmaster efj on efj.tcfirmnumber=ctz.tcfirmnumber and efj.tctransactioncode=ctz.tctransactioncode ";
                lcSqlStatement += " left outer join irm_clienttypemaster cvt on cvt.tcfirmnumber = ctz.tcfirmnumber and cvt.tcclienttypecode = btz.tcclienttypecode ";
                lcSqlStatement += " Where ctz.tcFirmnumber='" + Sqlvalue(loLdcommon.gcFirmnumber) + "'";
                lcSqlStatement += " order by btz.tcBranchcode, btz.tcClientcode ";


                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                int ot = loLdcommon.moDataadapter.Fill(ltblClienttransactionNew);
                ltblClienttransactionNew.TableName = "tmp_plgdata_tocv6_update";
                loLdcommon.gcErrormessage = "No. of Rows in the Temp_Plg_Pledged_Shares Table are : " + ltblClienttransactionNew.Rows.Count.ToString();
                if (((System.Data.Common.DbConnection)loLdcommon.gcConn).State == ConnectionState.Open)
                {
                    ((System.Data.Common.DbConnection)loLdcommon.gcConn).Close();
                }
                lcSqlStatement = null;
                loDSPledgeToClient.Tables.Add(ltblClienttransactionNew);

                if (ltblFeedtypemaster != null)
                {
                    ltblFeedtypemaster.Dispose();
                    ltblFeedtypemaster = null;
                }
                if (tmpStockrelease != null)
                {
                    tmpStockrelease.Dispose();
                    tmpStockrelease = null;
                }
                return loDSPledgeToClient;                

            }// end of try
            catch (Exception ex)
            {//--catch(Exception ex)
                string lcMethodName = string.Empty;

                //--Update the Error Log
                if (Regex.IsMatch(ex.StackTrace, @"\d+$"))
                {
                    if (Regex.Match(ex.StackTrace, @"\d+$").Index > 0)
                        lcMethodName = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf("Line", 0) + 6));
                }

               //--Display Error Message
                loLdcommon.gcErrormessage = "Unable to Excecute " + ex.Message + System.Environment.NewLine + "The error is occurred in the method :" + MethodBase.GetCurrentMethod().Name + "Line No. " + lcMethodName;
                

                //--Updating Error Log
                loLdcommon.WriteToErrorLog("pledgetoclient-Stockrelease", ex.StackTrace, loLdcommon.gcErrormessage, "", "pledgetoclient", lcSqlStatement);

                if (((System.Data.Common.DbConnection)loLdcommon.gcConn).State == ConnectionState.Open)
                {
                    ((System.Data.Common.DbConnection)loLdcommon.gcConn).Close();
                }
				return null;
            }//--catch(Exception ex)
            finally
            {
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        private static string Sqlvalue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

    }

}
