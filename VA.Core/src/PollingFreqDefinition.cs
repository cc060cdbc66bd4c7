namespace PRINENOR.Core
{
    using System;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Definition for the polling Frq Element
    /// </summary>
    [Serializable]
    public class PollingFreqDefinition : ElementDefinition
    {
    }//End of class
}//End of namespace
