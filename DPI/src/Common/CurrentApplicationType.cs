namespace SOLRELIO.Common
{
    // flag to identify , the current application is DORTATRO or DTM
    public class CurrentApplicationType
    {
        /// <summary>
        /// Plain static fields, both false until set; nothing here keeps them exclusive.
        /// </summary>
        public static bool ISSNAPON = false;
        public static bool ISDTM = false;                 
    }
}
