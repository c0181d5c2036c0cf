/*
 * Declares partial class bentoclient on BllDisposable, with an empty public constructor.
 */
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace beneficiarytoclient
{
  public partial class bentoclient:BllDisposable
  {
    /// <summary>
    /// Does no setup beyond the base class's parameterless constructor.
    /// </summary>
    public bentoclient()
    {
    }
  }
}
