using System;
using System.Data;

namespace LdAddon
{
    // The add-on masters: settlements and the firm's beneficiary accounts.
    public class ldclasslibrary
    {
        // The settlement of the exchange and book type, with its period (pertono_s to perfono_s).
        public DataTable getSettlementmaster(int tnDatasessionid, int tnExchangeaccount, string tcExchangecode, string tcBooktypecode, int tnSettlement, DateTime tdDate, Ldcommon.ldclasslibrary loLdcommon)
        {
            return loLdcommon.Lookup("SELECT * FROM settlementmaster WHERE acc_type = '" + loLdcommon.gcFirmnumber + "' AND exchangecode = '" + tcExchangecode + "' AND booktypecode = '" + tcBooktypecode + "' AND settlement = " + tnSettlement.ToString());
        }

        // The firm's beneficiary accounts that the filter (an SQL condition such as "AND bencode='B001'") selects.
        public DataTable getBenmaster(int tnType, int tnDatasessionid, string tcSelection, string tcFilter, string tcOrder, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            return loLdcommon.Lookup("SELECT * FROM benmaster WHERE acc_type = '" + loLdcommon.gcFirmnumber + "' " + tcFilter + " " + tcOrder);
        }
    }
}
