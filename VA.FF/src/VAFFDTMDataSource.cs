/*
 * Routes channel commands to the DTM object given at construction, and marks the application as
 * running as a DTM when it is created. Without a DTM, ExecuteCommand returns null.
 */
using System;

using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.Data;
using SOLRELIO.FF;
using SOLRELIO.Util;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;

namespace PRINENOR.FF
{
    public class VAFFDTMDataSource : VAFFDataSource
    {
        DeviceDTMBase _Dtm = null;

        public VAFFDTMDataSource(DeviceDTMBase dtm)
        {
            CurrentApplicationType.ISDTM = true;
            this._Dtm = dtm;
        }

        public override IAsyncResult ExecuteCommand(ChannelQuery query)
        {
            IAsyncResult ar = null;
            if(this._Dtm!=null)
            { 
            ar = this._Dtm.ExecuteCommand(query);
            }
            return ar;
        }
    }
}
