using System;

namespace BLL
{
    // Base class of the business-logic classes: the caller may dispose them with using.
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
