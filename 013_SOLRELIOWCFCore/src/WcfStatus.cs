using SOLRELIO.Common;

namespace SOLRELIO.WCFCore
{
   /// <summary>
   /// Converts task status between the service and internal types; both methods just return the
   /// value, relying on the conversion between the two types.
   /// </summary>
   public static class WcfStatus
   {
       public static WcfSOLRELIOTaskStatus WcfSOLRELIOTaskStatus(SOLRELIOTaskStatus status)
       {
           return status;
       }

       public static SOLRELIOTaskStatus SOLRELIOTaskStatus(WcfSOLRELIOTaskStatus status)
       {
           return status;
       }
   }
}
