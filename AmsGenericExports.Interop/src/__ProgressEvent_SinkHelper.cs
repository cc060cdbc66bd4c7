/*
 * Receives __ProgressEvent callbacks and passes each PercentComplete value to one stored delegate.
 * The delegate and the cookie are public so the code that connects the sink can set them, and both
 * start cleared.
 */
namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
    public sealed class __ProgressEvent_SinkHelper : __ProgressEvent
    {
        public __ProgressEvent_PercentCompleteEventHandler m_PercentCompleteDelegate;
        public int m_dwCookie;

        public void PercentComplete(short a)
        {
            // With no delegate attached, the callback is dropped instead of throwing
            // NullReferenceException back into the COM caller.
            if (this.m_PercentCompleteDelegate != null)
            {
                this.m_PercentCompleteDelegate(a);
                return;
            }
        }

        internal __ProgressEvent_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_PercentCompleteDelegate = null;
        }
    }
}
