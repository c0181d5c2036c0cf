namespace CommonLogic
{
    // The resource reader of bentocliformula: the shared string table.
    public static class Main
    {
        public static string GetResource(int tnId)
        {
            return beneficiarytoclient.StringTable.Get(tnId);
        }
    }
}
