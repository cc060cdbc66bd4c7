namespace PRINENOR.RTSACP
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// This class sets the application wise regular expression rules.
    /// </summary>
    public class RegularExpressionValidator
    {
        /// <summary>
        /// This function checks whether the actuator name complies with the regular expressions or not.
        /// </summary>
        /// <param name="BTActuatorName">Actuator name read from the data source.</param>
        /// <returns>Returns true if the actuator name ends with 5 digits.</returns>
        public static bool isActuatorVelledexRTS(string BTActuatorName)
        {
            // Matches when the name ends with five digits, anywhere after other text; for example,
            // "ACT12345" matches. A null name makes IsMatch throw.
            Regex objRegExp = new Regex(@"([0-9]{5}$)");
            if (objRegExp.IsMatch(BTActuatorName))
                return true;

            return false;
        }
    }
}
