namespace OracleErrortrap
{
    // The maker's trap for database errors: turns the error a statement raised into the job's message.
    public static class oraerror
    {
        public static void Oraclegenericerror(string tcMessage, Ldcommon.ldclasslibrary loLdcommon)
        {
            loLdcommon.gcErrormessage = "Database error: " + tcMessage.Trim();
        }
    }
}
