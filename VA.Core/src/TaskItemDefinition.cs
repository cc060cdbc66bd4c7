namespace PRINENOR.Core
{
    using System;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Gives the information about Task Item in the script
    /// </summary>
    [Serializable]
    public class TaskItemDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets or sets the lb byte4.
        /// </summary>
        /// <value>The lb byte4.</value>
        [ConfigXMLFieldAttribute("lbByte4")]
        public string LbByte4 { get; set; }

        /// <summary>
        /// Gets or sets the ub byte4.
        /// </summary>
        /// <value>The ub byte4.</value>
        [ConfigXMLFieldAttribute("ubByte4")]
        public string UbByte4 { get; set; }

        /// <summary>
        /// Gets or sets the byte4.
        /// </summary>
        /// <value>The byte4.</value>
        [ConfigXMLFieldAttribute("byte4")]
        public string Byte4 { get; set; }

        /// <summary>
        /// Gets or sets the byte47.
        /// </summary>
        /// <value>The byte47.</value>
        [ConfigXMLFieldAttribute("byte47")]
        public string Byte47 { get; set; }

        /// <summary>
        /// Gets or sets the byte67.
        /// </summary>
        /// <value>The byte67.</value>
        [ConfigXMLFieldAttribute("byte67")]
        public string Byte67 { get; set; }

        /// <summary>
        /// Gets or sets the byte7.
        /// </summary>
        /// <value>The byte7.</value>
        [ConfigXMLFieldAttribute("byte7")]
        public string Byte7 { get; set; }

        /// <summary>
        /// Gets or sets the lbbyte6.
        /// </summary>
        /// <value>The lbbyte6.</value>
        [ConfigXMLFieldAttribute("lbbyte6")]
        public string LbByte6 { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        [ConfigXMLFieldAttribute("time")]
        public string Time { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        [ConfigXMLFieldAttribute("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the enum for  lower bound of byte4 in coil
        /// </summary>
        /// <value>The lb byte4 enum.</value>
        [ConfigXMLFieldAttribute("lbByte4Enum")]
        public string LbByte4Enum { get; set; }

        /// <summary>
        /// Gets or sets the enum for upper bound of byte4 in coil
        /// </summary>
        /// <value>The ub byte4 enum.</value>
        [ConfigXMLFieldAttribute("ubByte4Enum")]
        public string UbByte4Enum { get; set; }
    }//End of class
}//End of namespace
