using System;

namespace PRINENOR.Core
{
    /// <summary>
    /// Translations of the device types
    /// </summary>
    public class DeviceName
    {
        #region TEC2000
        
        /// <summary>
        /// Name of the 17D TEC2000
        /// </summary>
        public const String TEC2000 = "TEC2000";

        #endregion

        #region MPA
        /// <summary>
        /// Name of the 17C and 17F MPA devices
        /// </summary>
        public const String MPA = "MPA";
        #endregion

        #region M2CP
        
        /// <summary>
        /// Name of the 17A M2CP
        /// </summary>
        public const String M2CP = "M2CP";

        #endregion

        #region TEC2
        
        /// <summary>
        /// Name of the 17B TEC2
        /// </summary>
        public const String TEC2 = "TEC2";

        #endregion

        #region EHO
        
        /// <summary>
        /// Name of the 17E EHO
        /// </summary>
        public const String EHO = "EHO";

        #endregion

        #region RTS
        
        /// <summary>
        /// Name of the 17G RTS
        /// </summary>
        public const String RTS = "RTS";

        #endregion

        #region XTE3000
        
        /// <summary>
        /// Name of the 20D XTE3000
        /// </summary>
        public const String XTE3000 = "XTE3000";

        #endregion

        #region ICON3000
        
        /// <summary>
        /// Name of the 20C ICON3000
        /// </summary>
        public const String ICON3000 = "ICON3000";

        #endregion

        #region ICON2000
        /// <summary>
        /// Name of the 20E ICON2000
        /// </summary>
        public const String ICON2000 = "ICON2000";

        #endregion

        #region EFS
        /// <summary>
        /// Name of the 20B EFS
        /// </summary>
        public const String EFS = "EFS";

        #endregion

        #region F01

        /// <summary>
        /// Name of the 20A F01
        /// </summary>
        public const String F01 = "F01";

        #endregion

        #region Model500
        
        /// <summary>
        /// Name of the 22D Model500
        /// </summary>
        public const String Model500 = "Model500";

        #endregion

        #region HQDCM32

        /// <summary>
        /// Name of the HQDCM32
        /// </summary>
        public const String HQDCM32 = "HQDCM32";
        #endregion

        #region HQDCM33
        /// <summary>
        /// Name of the HQDCM33
        /// </summary>
        public const String HQDCM33 = "HQDCM33";

        #endregion
    }
}
