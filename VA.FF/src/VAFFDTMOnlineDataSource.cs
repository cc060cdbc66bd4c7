using DC = SOLRELIO.Common;

namespace PRINENOR.FF
{
    /// <summary>
    /// Implementation of the Online IDataSource interface to provide real time access to the device using the EDD engine. 
    /// </summary>
    public class VAFFDTMOnlineDataSource : VAFFDataSource 
    {

        public VAFFDTMOnlineDataSource()
        {
            // Creating an instance sets the application-wide flag, and nothing shown here clears
            // it again.
            DC.CurrentApplicationType.ISDTM = true;
        }





    }
}
