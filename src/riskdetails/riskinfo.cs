namespace riskdetails
{
    // The maker's risk engine: how much margin each client has.
    public class riskinfo
    {
        public riskinfo()
        {
        }
    }
}
