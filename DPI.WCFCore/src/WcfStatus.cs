using SOLRELIO.Common;

namespace SOLRELIO.WCFCore
{
   /// <summary>
   /// Converts task status between the service and internal types; both enums hold the same
   /// members with the same values, so each method casts the value.
   /// </summary>
   public static class WcfStatus
   {
       public static WcfSOLRELIOTaskStatus WcfSOLRELIOTaskStatus(SOLRELIOTaskStatus status)
       {
           // The cast never checks the value. A number with no matching member passes through
           // unchanged.
           return (WcfSOLRELIOTaskStatus)status;
       }

       public static SOLRELIOTaskStatus SOLRELIOTaskStatus(WcfSOLRELIOTaskStatus status)
       {
           return (SOLRELIOTaskStatus)status;
       }
   }
}
