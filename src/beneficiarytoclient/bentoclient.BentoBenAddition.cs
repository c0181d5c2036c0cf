using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.IO;

namespace beneficiarytoclient
{
    public partial class bentoclient : BLL.BllDisposable
    {
        
        public bool BentoBenAddition(Ldcommon.ldclasslibrary loLdcommon, string tcXmlFilename, DateTime tdTransactiondate , DateTime tdExecutiondate,string tcReasonfortransfer,string tcExchangecode, string tcBooktypecode, int tnSettlement, bool tlProductwiseentry) 
        {
            DataTable loDatatable = new DataTable();
            DataTable loDatatable1 = new DataTable();
            string lcSqlStatement = string.Empty;

            OracleCommand loOraclecommand = loLdcommon.gcConn.CreateCommand();
            OracleTransaction loTransaction = null;
            
            try
            {
                #region  checking condition
               
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Please Connect to Data";

                    return false;
                }

                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please uncheck the 'Prefer 32-bit' option from Project Properties";

                        if (loLdcommon.gcConn.State == ConnectionState.Open) 
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return false;
                    }
                }
               

                if (File.Exists(tcXmlFilename) == false)
                {
                    loLdcommon.gcErrormessage = "Error : Import File  " + tcXmlFilename.Trim() + " does not exist";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) 
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                loDatatable.ReadXml(tcXmlFilename);

                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Error : Import File has no rows";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) 
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                #endregion

                #region [declare]

                List<string> lcSqlfullstring = new List<string>();
                List<string> lcSqlfullstring1 = new List<string>();
                List<int> lnSqlfullstring = new List<int>();
                List<int> lnSqlfullstring1 = new List<int>();
                List<int> lnSqlfullstring2 = new List<int>();
                List<string> lcSqlfullstring2 = new List<string>();
                List<string> lcSqlfullstring3 = new List<string>();
                List<string> lcSqlfullstring4 = new List<string>();
                List<string> lcSqlfullstring5 = new List<string>();
                List<string> lcSqlfullstring6 = new List<string>();
                List<string> lcSqlfullstring7 = new List<string>();
                List<string> lcSqlfullstring8 = new List<string>();
                List<string> lcSqlfullstring9 = new List<string>();
                List<double> lnSqlfullstring3 = new List<double>();
                List<long> lnSqlfullstring4 = new List<long>();
                List<long> lnSqlfullstring5 = new List<long>();
                List<string> lcSqlfullstring11 = new List<string>();
                List<string> lcSqlfullstring12 = new List<string>();
                List<int> lnSqlfullstring6 = new List<int>();
                //trdt
                List<string> lcTrdt = new List<string>();
                List<string> lcTrexh = new List<string>();
                List<string> lcTrbkty = new List<string>();
                List<int> lcTrset = new List<int>();
                List<int> lcTrtrty = new List<int>();
                List<int> lcTrinpt = new List<int>();
                List<string> lcTrprd = new List<string>();
                List<string> lcTrrefno = new List<string>();
                List<string> lcTrextref = new List<string>();
                List<string> lcTrtrdt = new List<string>();
                List<string> lcTrsgn = new List<string>();
                List<double> lcTrqty = new List<double>();
                List<double> lcTrfqty = new List<double>();
                List<string> lcTrglob = new List<string>();
                List<long> lcTrsubref = new List<long>();
                List<string> lcTrft = new List<string>();
                List<int> lnTrglob = new List<int>();

                #endregion

                #region  trdt

                for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
                {
                    if (Convert.ToDouble(loDatatable.Rows[i]["qty"]) > 0)
                    {

                    
                        if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["srprfrefno"])))
                        {
                            if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["refno"])))
                            {
                                if (tlProductwiseentry)
                                {
                                    if (!string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["CtrTrtyGroup"])))
                                    {
                                        if (Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]) != Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]))
                                        {
                                            #region -----------------------Reverse------------------
                                            loDatatable1 = new DataTable();

                                            
                                            lcSqlStatement = "SELECT FOOBP_SEQ.NEXTVAL AS subref FROM DUAL";

                                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                            loLdcommon.moDataadapter.Fill(loDatatable1);

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                            {

                                                lcTrtrty.Add(17);
                                                lcTrinpt.Add(0);

                                            }
                                            else
                                            {
                                                lcTrtrty.Add(7);
                                                lcTrinpt.Add(1);
                                            }

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrfqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            lcTrtrty.Add(-8);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));



                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            lcTrtrty.Add(-7);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));

                                            lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrfqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));




                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            lcTrtrty.Add(8);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                            lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));

                                            #endregion
                                        }
                                        else
                                        {
                                            loDatatable1 = new DataTable();               

                                            lcSqlStatement = "SELECT FOOBP_SEQ.NEXTVAL AS subref FROM DUAL";

                                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                            loLdcommon.moDataadapter.Fill(loDatatable1);

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                            {
                                                lcTrtrty.Add(17);
                                                lcTrinpt.Add(0);
                                            }
                                            else
                                            {
                                                lcTrtrty.Add(7);
                                                lcTrinpt.Add(1);
                                            }

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                            lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrfqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                            lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["CtrTrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));

                                            //TRDT
                                            lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                            lcTrexh.Add(tcExchangecode);
                                            lcTrbkty.Add(tcBooktypecode);
                                            lcTrset.Add(tnSettlement);

                                            lcTrtrty.Add(8);
                                            lcTrinpt.Add(0);

                                            lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                            lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                            lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                            lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                            lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                            lcTrqty.Add(0);
                                            lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0,2) == "CR" ? "CR" : "DR");
                                            lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                            lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                            lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));
                                        }
                                    }
                                    else
                                    {
                                        loDatatable1 = new DataTable();
  
                                        lcSqlStatement = "SELECT FOOBP_SEQ.NEXTVAL AS subref FROM DUAL";

                                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                        loLdcommon.moDataadapter.Fill(loDatatable1);

                                        //TRDT
                                        lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                        lcTrexh.Add(tcExchangecode);
                                        lcTrbkty.Add(tcBooktypecode);
                                        lcTrset.Add(tnSettlement);

                                        if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                        {
                                            lcTrtrty.Add(17);
                                            lcTrinpt.Add(0);
                                        }
                                        else
                                        {
                                           
                                            lcTrtrty.Add(7);
                                            lcTrinpt.Add(1);
                                        }

                                        lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                        lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                        lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                        lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                        lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                        lcTrqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                        lcTrfqty.Add(0);
                                        lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                        lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                        lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                        lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));

                                        //TRDT
                                        lcTrdt.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                        lcTrexh.Add(tcExchangecode);
                                        lcTrbkty.Add(tcBooktypecode);
                                        lcTrset.Add(tnSettlement);

                                        lcTrtrty.Add(8);
                                        lcTrinpt.Add(0);

                                        lcTrprd.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                        lcTrrefno.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                        lcTrextref.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                        lcTrtrdt.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                        lcTrsgn.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                        lcTrfqty.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                        lcTrqty.Add(0);
                                        lcTrft.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                        lcTrglob.Add(Convert.ToString(loDatatable.Rows[i]["ctpccdtflg"]));
                                        lnTrglob.Add(Convert.ToInt16(loDatatable.Rows[i]["TrtyGroup"]));
                                        lcTrsubref.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));

                                    }

                                }
                                else                           
                                {
                                    lcSqlfullstring9.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));

                                    lcSqlfullstring.Add(tcExchangecode);
                                    lcSqlfullstring1.Add(tcBooktypecode);
                                    lnSqlfullstring.Add(tnSettlement);

                                    if (Convert.ToString(loDatatable.Rows[i]["trty"]) == "19999")
                                    {
                                        lnSqlfullstring1.Add(17);
                                        lnSqlfullstring2.Add(0);
                                    }
                                    else
                                    {
                                        lnSqlfullstring1.Add(7);
                                        lnSqlfullstring2.Add(1);
                                    }

                                    lcSqlfullstring2.Add(Convert.ToString(loDatatable.Rows[i]["prd"]));
                                    lcSqlfullstring3.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                    lcSqlfullstring4.Add(Convert.ToString(loDatatable.Rows[i]["delno"]));
                                    lcSqlfullstring5.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                    lcSqlfullstring6.Add(Convert.ToString(loDatatable.Rows[i]["sbkdate"]));
                                    lcSqlfullstring7.Add(Convert.ToString(loDatatable.Rows[i]["srprfrefno"]));
                                    lcSqlfullstring8.Add(Convert.ToString(loDatatable.Rows[i]["refno"]));
                                    lnSqlfullstring3.Add(Convert.ToDouble(loDatatable.Rows[i]["qty"]));
                                    lcSqlfullstring12.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                    lcSqlfullstring11.Add(Convert.ToString(loDatatable.Rows[i]["drcr"]).Substring(0, 2) == "CR" ? "CR" : "DR");
                                    lnSqlfullstring6.Add(Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(loDatatable.Rows[i]["CtrTrtyGroup"])) ? loDatatable.Rows[i]["TrtyGroup"] : loDatatable.Rows[i]["CtrTrtyGroup"]));

                                    loDatatable1 = new DataTable();
                                    lcSqlStatement = "select FOOBP_SEQ.NEXTVAL as  subref, ";
                                    lcSqlStatement += "FOODT_REFNO_SEQ.NEXTVAL AS refno  from dual";

                                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                                    loLdcommon.moDataadapter.Fill(loDatatable1);           
                                   
                                    lnSqlfullstring4.Add(Convert.ToInt64(loDatatable1.Rows[0]["subref"]));
                                    lnSqlfullstring5.Add(Convert.ToInt64(loDatatable1.Rows[0]["refno"]));
                                }
                            }
                        }   
                    }
                }

                #endregion
             
                string tnFlagorig;

                tnFlagorig = "SDTL";              
                loOraclecommand.CommandType = CommandType.Text;

                loTransaction = loLdcommon.gcConn.BeginTransaction();
                loOraclecommand.Transaction = loTransaction;

                loOraclecommand.BindByName = true;

                OracleParameter lcTrdtTrexh = new OracleParameter("lcTrdtTrexh", OracleDbType.Char);
                OracleParameter lcTrdtTrbkty = new OracleParameter("lcTrdtTrbkty", OracleDbType.Char);
                OracleParameter lnTrdtTrset = new OracleParameter("lnTrdtTrset", OracleDbType.NChar);
                OracleParameter lnTrdtTrtrty = new OracleParameter("lnTrdtTrtrty", OracleDbType.NChar);
                OracleParameter lnTrdtTrsubref = new OracleParameter("lnTrdtTrsubref", OracleDbType.NChar);
                OracleParameter lnTrdtTrglob = new OracleParameter("lnTrdtTrglob", OracleDbType.NChar);
                OracleParameter lcTrdtTrrefno = new OracleParameter("lcTrdtTrrefno", OracleDbType.Char);
                OracleParameter lcTrdtTrdt = new OracleParameter("lcTrdtTrdt", OracleDbType.Char);
                OracleParameter lcTrdtTrdt1 = new OracleParameter("lcTrdtTrdt1", OracleDbType.Char);
                OracleParameter lcTrdtTrextref = new OracleParameter("lcTrdtTrextref", OracleDbType.Char);
                OracleParameter lcTrdtTrqty = new OracleParameter("lcTrdtTrqty", OracleDbType.Double);
                OracleParameter lcTrdtTrsgn = new OracleParameter("lcTrdtTrsgn", OracleDbType.Char);
                OracleParameter lcTrdtTrdelcust = new OracleParameter("lcTrdtTrdelcust", OracleDbType.Char);
                OracleParameter lcTrdtTrft = new OracleParameter("lcTrdtTrft", OracleDbType.Char);
                OracleParameter lcTrdtTrft1 = new OracleParameter("lcTrdtTrft1", OracleDbType.Char);
                OracleParameter lcTrdtTrft2 = new OracleParameter("lcTrdtTrft2", OracleDbType.Char);
                OracleParameter lcTrdtTrprd = new OracleParameter("lcTrdtTrprd", OracleDbType.Char);
                OracleParameter lcTrdtTrsgn1 = new OracleParameter("lcTrdtTrsgn1", OracleDbType.Char);
                OracleParameter lcTrdtTrdelcust1 = new OracleParameter("lcTrdtTrdelcust1", OracleDbType.Char);
                OracleParameter lnTrdtTrproglvl = new OracleParameter("lnTrdtTrproglvl", OracleDbType.NChar);
                OracleParameter lcTrdtTrfqty = new OracleParameter("lcTrdtTrfqty", OracleDbType.Double);
                OracleParameter lcTrdtTrinpt = new OracleParameter("lcTrdtTrinpt", OracleDbType.NChar);
                OracleParameter lcTrdtTrfirm = new OracleParameter("lcTrdtTrfirm", OracleDbType.Varchar2);
                OracleParameter lcTrdtTrreason = new OracleParameter("lcTrdtTrreason", OracleDbType.Varchar2);

                if (lcSqlfullstring.Count() > 0)
                {
                    loOraclecommand.CommandText = "BEGIN ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "INSERT INTO SDTLT ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "(TRBRCD, TRDT, TREXH, TRBKTY, TRSET, TRSUBREF, TRREFNO, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRGLOB, TRTRTY, TRINPT, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRTRDT, TREXTREF, TRQTY, TRFT, TRPRD, TRPROGLVL, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRSGN, TRDELCUST, TRFT1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRREFDT, TRORIGKEY, TRSTATUSCD, TRORIGCD, TRSUBBROCD, TRDEALER) VALUES (";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrfirm, :lcTrdtTrdt, :lcTrdtTrexh, :lcTrdtTrbkty, :lnTrdtTrset, :lnTrdtTrsubref, :lcTrdtTrrefno, :lnTrdtTrglob, :lnTrdtTrtrty, :lcTrdtTrinpt, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tdTransactiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', :lcTrdtTrextref, :lcTrdtTrqty, :lcTrdtTrft, :lcTrdtTrprd, :lnTrdtTrproglvl, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrsgn, :lcTrdtTrdelcust, :lcTrdtTrft1, '" + tdExecutiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'CON', 'AUT', ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tnFlagorig + "', 'BEN-INTO-CLIENT', :lcTrdtTrreason";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "); END;";

                    loOraclecommand.ArrayBindCount = lcSqlfullstring9.Count();              

                    loOraclecommand.Parameters.Clear();

                    loOraclecommand.Parameters.Add(lcTrdtTrexh).Value = lcSqlfullstring.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrbkty).Value = lcSqlfullstring1.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrset).Value = lnSqlfullstring.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrsubref).Value = lnSqlfullstring4.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrglob).Value = lnSqlfullstring5.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrrefno).Value = lcSqlfullstring3.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdt).Value = lcSqlfullstring9.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrextref).Value = lcSqlfullstring4.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrqty).Value = lnSqlfullstring3.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrsgn).Value = lcSqlfullstring6.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdelcust).Value = lcSqlfullstring5.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft).Value = lcSqlfullstring12.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft1).Value = lcSqlfullstring12.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrtrty).Value = lnSqlfullstring1.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrprd).Value = lcSqlfullstring2.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrproglvl).Value = lnSqlfullstring6.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrinpt).Value = lnSqlfullstring2.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrfirm).Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), lcSqlfullstring9.Count()).ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrreason).Value = Enumerable.Repeat(tcReasonfortransfer.Trim(), lcSqlfullstring9.Count()).ToArray();

                    var val_foolpsbalp1 = loOraclecommand.ExecuteNonQuery();


                    loOraclecommand.CommandText = "BEGIN ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "INSERT INTO SDTLT ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "(TRBRCD, TRDT, TREXH, TRBKTY, TRSET, TRSUBREF, TRREFNO, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRRTREF, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRTRDT, TREXTREF, TRQTY, TRFT, TRPRD, TRPROGLVL, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRSGN, TRDELCUST, TRFT1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRREFDT, TRORIGKEY, TRSTATUSCD, TRORIGCD, TRSUBBROCD, TRDEALER) VALUES (";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrfirm, :lcTrdtTrdt, :lcTrdtTrexh, :lcTrdtTrbkty, :lnTrdtTrset, :lnTrdtTrsubref, :lcTrdtTrrefno, :lcTrdtTrdt1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tdTransactiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', :lcTrdtTrextref, :lcTrdtTrqty, :lcTrdtTrft, :lcTrdtTrprd, :lnTrdtTrproglvl, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrsgn1, :lcTrdtTrdelcust1, :lcTrdtTrft2, '" + tdExecutiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'CON', 'AUT', ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tnFlagorig + "', 'INTOBEN', :lcTrdtTrreason";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "); END;";

                    loOraclecommand.CommandType = CommandType.Text;
                    loOraclecommand.BindByName = true;
                    loOraclecommand.ArrayBindCount = lcSqlfullstring9.Count();

                    loOraclecommand.Parameters.Clear();

                    loOraclecommand.Parameters.Add(lcTrdtTrexh).Value = lcSqlfullstring.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrbkty).Value = lcSqlfullstring1.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrset).Value = lnSqlfullstring.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrsubref).Value = lnSqlfullstring4.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrrefno).Value = lcSqlfullstring3.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdt).Value = lcSqlfullstring9.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrextref).Value = lcSqlfullstring4.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrqty).Value = lnSqlfullstring3.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrsgn1).Value = lcSqlfullstring8.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdelcust1).Value = lcSqlfullstring7.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft).Value = lcSqlfullstring12.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft2).Value = lcSqlfullstring11.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdt1).Value = lcSqlfullstring9.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrprd).Value = lcSqlfullstring2.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrproglvl).Value = lnSqlfullstring6.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrfirm).Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), lcSqlfullstring9.Count()).ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrreason).Value = Enumerable.Repeat(tcReasonfortransfer.Trim(), lcSqlfullstring9.Count()).ToArray();

                    var val_foolpsbalp2 = loOraclecommand.ExecuteNonQuery();
                }

                if (lcTrdt.Count > 0)
                {
                    loOraclecommand.CommandText = "BEGIN ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "INSERT INTO SDTLT ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "(TRBRCD, TRDT, TREXH, TRBKTY, TRSET, TRSUBREF, TRREFNO, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRFQTY, TRTRTY, TRINPT, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRTRDT, TREXTREF, TRQTY, TRFT, TRPRD, TRPROGLVL, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRSGN, TRDELCUST, TRFT1, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "TRREFDT, TRORIGKEY, TRSTATUSCD, TRORIGCD, TRSUBBROCD, TRDEALER) VALUES (";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrfirm, :lcTrdtTrdt, :lcTrdtTrexh, :lcTrdtTrbkty, :lnTrdtTrset, :lnTrdtTrsubref, :lcTrdtTrrefno, :lcTrdtTrfqty, :lnTrdtTrtrty, :lcTrdtTrinpt, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tdTransactiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', :lcTrdtTrextref, :lcTrdtTrqty, :lcTrdtTrft, :lcTrdtTrprd, :lnTrdtTrproglvl, ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + ":lcTrdtTrsgn, :lcTrdtTrdelcust, :lcTrdtTrft1, '" + tdExecutiondate.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'CON', 'AUT', ";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "'" + tnFlagorig + "', 'BEN-INTO-CLIENT', :lcTrdtTrreason";
                    loOraclecommand.CommandText = loOraclecommand.CommandText + "); END;";

                    loOraclecommand.ArrayBindCount = lcTrdt.Count();

                    loOraclecommand.Parameters.Clear();

                    loOraclecommand.Parameters.Add(lcTrdtTrexh).Value = lcTrexh.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrbkty).Value = lcTrbkty.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrset).Value = lcTrset.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrsubref).Value = lcTrsubref.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrrefno).Value = lcTrrefno.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdt).Value = lcTrdt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrextref).Value = lcTrextref.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrqty).Value = lcTrqty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrfqty).Value = lcTrfqty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrsgn).Value = lcTrsgn.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrdelcust).Value = lcTrtrdt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft).Value = lcTrft.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrft1).Value = lcTrglob.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrtrty).Value = lcTrtrty.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrprd).Value = lcTrprd.ToArray();
                    loOraclecommand.Parameters.Add(lnTrdtTrproglvl).Value = lnTrglob.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrinpt).Value = lcTrinpt.ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrfirm).Value = Enumerable.Repeat(Convert.ToString(loLdcommon.gcFirmnumber), lcTrdt.Count()).ToArray();
                    loOraclecommand.Parameters.Add(lcTrdtTrreason).Value = Enumerable.Repeat(tcReasonfortransfer, lcTrdt.Count()).ToArray();

                    var val_foolpsbalp = loOraclecommand.ExecuteNonQuery();
                }

                loTransaction.Commit();

                loLdcommon.gcErrormessage = "Beneficiary to client done";

                return true;
            }
            catch (Exception loErr)
            {
                string lcregexmatch = string.Empty;

                if (System.Text.RegularExpressions.Regex.IsMatch(loErr.StackTrace, ":line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loErr.StackTrace, ":line").Index > 0)
                    {
                        lcregexmatch = Convert.ToString(loErr.StackTrace.Substring(loErr.StackTrace.IndexOf(":line", 0) + 6));
                    }
                }

                loLdcommon.gcErrormessage = "Error : " + loErr.Message + Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + lcregexmatch;

                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loErr.StackTrace, loLdcommon.gcErrormessage, string.Empty, "ValmeDor", lcSqlStatement);

                if (loTransaction != null)
                {
                    if (loTransaction.Connection != null) loTransaction.Rollback();
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return false;
            }
            finally
            {
                loOraclecommand?.Dispose();
                loTransaction?.Dispose();
            }
        }
    }
}
