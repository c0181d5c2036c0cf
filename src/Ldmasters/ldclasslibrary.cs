using System.Data;

namespace Ldmasters
{
    // The masters: depository participants.
    public class ldclasslibrary
    {
        // The firm's DP master rows that the filter (an SQL condition such as "AND dp_id='IN300001'") selects.
        public DataTable getdpmaster(int tnType, int tnDatasessionid, string tcSelection, string tcFilter, string tcOrder, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            return loLdcommon.Lookup("SELECT * FROM dpmaster WHERE acc_type = '" + loLdcommon.gcFirmnumber + "' " + tcFilter + " " + tcOrder);
        }
    }
}
