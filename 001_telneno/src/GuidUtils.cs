/*
 * Reports whether a string parses as a Guid, returning false on any parse exception.
 */
using System;

namespace telneno
{
    public static class GuidUtils
    {
        public static bool IsGuid(string sPotentialGuid)
        {
            try
            {
                var oGuid = new Guid(sPotentialGuid);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
