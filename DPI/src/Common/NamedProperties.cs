/*
 * Stores string key/value settings, such as the properties of a connection string, in a
 * serializable dictionary and adds parsing and formatting helpers. Split and ToString convert
 * between the dictionary and "key=value;" text, and the list helpers expand comma lists with dash
 * ranges into integers. ToActivityLogString turns known connection keys into a readable multi-line
 * summary. The accessors read values with defaults or typed conversions, and Dispose only clears
 * the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SOLRELIO.Util;
using System.Reflection;
using System.Threading;


namespace SOLRELIO.Common
{
    [Serializable]
    public class NamedProperties : SerializableDictionary<string, string>, IDisposable
    {
        #region Constructor
        public NamedProperties(IDictionary<string, string> dictionary)
            : base(dictionary) { }

        public NamedProperties() : base() { }
        #endregion

        #region Public Methods

        /// <summary>
        /// Splits on ';' and then on '=', so "PORT=COM1;BAUDRATE=9600" gives PORT and BAUDRATE
        /// entries. Segments without '=' are skipped, "A=" stores an empty value and "A=b=c" keeps
        /// only "b". Keys are not trimmed, and a repeated key keeps its last value.
        /// </summary>
        public static NamedProperties Split(string connectionString)
        {
            Guard.ArgumentNotNullOrEmptyString(connectionString, "connectionString");
            string[] connectionStringArray = connectionString.Split(new char[] { ';' });
            NamedProperties connectionProperties = new NamedProperties();
            foreach (string pair in connectionStringArray)
            {
                string[] keyValue = pair.Split(new char[] { '=' });
                if (keyValue != null && keyValue.Length > 1)
                {
                    connectionProperties[keyValue[0]] = keyValue[1];
                }
            }
            return connectionProperties;
        }

        /// <summary>
        /// An empty instance returns an empty string here without reaching the static overload's
        /// guard.
        /// </summary>
        public override string ToString()
        {
            if (this.Count == 0)
            {
                return string.Empty;
            }
            return NamedProperties.ToString(this);
        }

        /// <summary>
        /// Writes every pair as "key=value;", including after the last pair, in the dictionary's
        /// enumeration order. Split reads this form back, since the trailing empty segment has no
        /// '=', as long as no key or value contains ';' or '='.
        /// </summary>
        public static string ToString(NamedProperties namedProperties)
        {
            Guard.CollectionNotNullOrEmpty(namedProperties, "namedProperties");
            StringBuilder builder = new StringBuilder();

            foreach (KeyValuePair<string, string> pair in (Dictionary<string, string>)namedProperties)
            {
                builder.Append(pair.Key);
                builder.Append("=");
                builder.Append(pair.Value);
                builder.Append(";");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Expands a comma list of numbers and dash ranges, so "4-6,10," gives 4, 5, 6, 10. Empty
        /// segments are skipped, a range whose lower bound exceeds the upper adds nothing, and text
        /// after a second dash is ignored. A segment such as "3-" or "-5" throws FormatException,
        /// because its empty side cannot be converted.
        /// </summary>
        public List<int> ParseToStringList(string address)
        {
            List<int> connected_channels = new List<int>();

            // Syntax example:
            // 4-6,10,       
            string[] connected_channels_object_array = address.Split(new char[] { ',' });
            if (connected_channels_object_array != null)
            {
                foreach (string node in connected_channels_object_array)
                {
                    string channel = node.Trim();
                    string[] x_y = channel.Split(new char[] { '-' });
                    if (x_y != null && !String.IsNullOrEmpty(channel))
                    {
                        if (x_y.Length == 1)
                        {
                            // A single number is added as it is; duplicates and input order are
                            // kept.
                            connected_channels.Add(Convert.ToInt32(channel));
                        }
                        else
                        {
                            int lower_range = Convert.ToInt32(x_y[0]);
                            int upper_range = Convert.ToInt32(x_y[1]);
                            for (int i = lower_range; i <= upper_range; ++i)
                            {
                                connected_channels.Add(i);
                            }
                        }
                    }
                }
            }
            return connected_channels;
        }

        /// <summary>
        /// Strips brackets and spaces, then reads each comma token as an integer, falling back to a
        /// range only when that conversion fails. "[1, 3-5]" becomes "1,3-5" and gives 1, 3, 4, 5.
        /// A negative token such as "-2" converts directly and is not treated as a range.
        /// </summary>
        public static List<int> ToList(string inputString)
        {
            Guard.ArgumentNotNullOrEmptyString(inputString, "inputString");
            List<int> returnList = new List<int>();
            StringBuilder inputStringBuilder = new StringBuilder(inputString);
            inputStringBuilder.Replace("[", String.Empty);
            inputStringBuilder.Replace("]", String.Empty);
            inputStringBuilder.Replace(" ", String.Empty);
            inputString = inputStringBuilder.ToString();
            string[] inputStringArray = inputString.Split(new char[] { ',' });
            foreach (string value in inputStringArray)
            {
                try
                {
                    // After a successful conversion, the continue skips the range handling.
                    returnList.Add(Convert.ToInt32(value.Trim()));
                    continue;
                }
                catch (Exception e)
                {
                    // Every range token reaches this log before it is expanded. A token with no
                    // dash, including an empty one from ",,", is logged and dropped.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised while adding string in list", e);
                }
                if (value.Contains('-'))
                {
                    string[] temp = value.Split(new char[] { '-' });
                    if (temp.Length == 1)
                    {
                        returnList.Add(Convert.ToInt32(temp[0]));
                    }
                    else
                    {
                        // A failure to convert either end of a range is not caught here and leaves
                        // the method.
                        int lower_range = Convert.ToInt32(temp[0]);
                        int upper_range = Convert.ToInt32(temp[1]);
                        for (int i = lower_range; i <= upper_range; ++i)
                        {
                            returnList.Add(i);
                        }
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Strips brackets and spaces and returns every comma token as a string, keeping empty
        /// ones, so "[a, ,b]" gives "a", "", "b".
        /// </summary>
        public static List<string> ToStringList(string inputString)
        {
            Guard.ArgumentNotNullOrEmptyString(inputString, "inputString");
            List<string> returnList = new List<string>();
            StringBuilder inputStringBuilder = new StringBuilder(inputString);
            inputStringBuilder.Replace("[", String.Empty);
            inputStringBuilder.Replace("]", String.Empty);
            inputStringBuilder.Replace(" ", String.Empty);
            inputString = inputStringBuilder.ToString();
            string[] inputStringArray = inputString.Split(new char[] { ',' });
            foreach (string value in inputStringArray)
            {
                try
                {
                    returnList.Add(Convert.ToString(value.Trim()));
                }
                catch (Exception e)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised while adding string in list", e);
                    continue;
                }
               
            }
            return returnList;
        }


        /// <summary>
        /// Builds one line per known key in a fixed order: port, address, baud rate, parity, stop
        /// bits, then protocol. Each line ends in ';' and a newline, and absent keys are left out;
        /// PORT "COM3" and PARITY "2" give "Port=COM3;" and "Parity=Even;" on two lines.
        /// </summary>
        public static string ToActivityLogString(NamedProperties connectionProperties)
        {
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

            StringBuilder deviceSummaryBuilder = new StringBuilder();

            if (connectionProperties.ContainsKey("PORT"))
            {
                deviceSummaryBuilder.Append("Port=");
                deviceSummaryBuilder.Append(connectionProperties["PORT"]);
                deviceSummaryBuilder.Append(";");
                deviceSummaryBuilder.AppendLine();
            }
            if (connectionProperties.ContainsKey("ADDRESS"))
            {
                deviceSummaryBuilder.Append("Device Address=");
                deviceSummaryBuilder.Append(connectionProperties["ADDRESS"].ToString());
                deviceSummaryBuilder.Append(";");
                deviceSummaryBuilder.AppendLine();
            }
            if (connectionProperties.ContainsKey("BAUDRATE"))
            {
                deviceSummaryBuilder.Append("Baud Rate=");
                deviceSummaryBuilder.Append(connectionProperties["BAUDRATE"].ToString());
                deviceSummaryBuilder.Append(";");
                deviceSummaryBuilder.AppendLine();
            }
            if (connectionProperties.ContainsKey("PARITY"))
            {
                deviceSummaryBuilder.Append("Parity=");

                // Parity "1" shows as Odd, "2" as Even and any other value as None.
                string parityString = "None";
                if (connectionProperties["PARITY"].ToString().Equals("1"))
                    parityString = "Odd";
                if (connectionProperties["PARITY"].ToString().Equals("2"))
                    parityString = "Even";

                deviceSummaryBuilder.Append(parityString);
                deviceSummaryBuilder.Append(";");
                deviceSummaryBuilder.AppendLine();
            }
            if (connectionProperties.ContainsKey("STOPBITS"))
            {
                deviceSummaryBuilder.Append("Stop Bits=");

                // Only "2" shows as Two; any other value shows as One.
                string stopbitString = "One";
                if (connectionProperties["STOPBITS"].ToString().Equals("2"))
                    stopbitString = "Two";

                deviceSummaryBuilder.Append(stopbitString);
                deviceSummaryBuilder.Append(";");
                deviceSummaryBuilder.AppendLine();
            }

            if (connectionProperties.ContainsKey("CONNECTIONTYPE"))
            {
                deviceSummaryBuilder.Append("Protocol=");
                
                string protocol = connectionProperties["CONNECTIONTYPE"].ToString();
                // Known identifiers are matched exactly and case-sensitively first. Only then are
                // the case-insensitive "rtu" and "ascii" substring tests tried, so a value
                // containing both is reported as Modbus RTU and anything else as Unknown.
                if (connectionProperties["CONNECTIONTYPE"].Equals("solrelio.hart.serial.bel202") ||
                    connectionProperties["CONNECTIONTYPE"].Equals("solrelio.multiplexer.rs485") ||
                    connectionProperties["CONNECTIONTYPE"].Equals("solrelio.DortaTro.Hart") ||
                    connectionProperties["CONNECTIONTYPE"].Equals("solrelio.dtm.hart"))
                {
                    protocol = "HART";
                }
                else if (connectionProperties["CONNECTIONTYPE"].Equals("solrelio.ni.ff") || 
                         connectionProperties["CONNECTIONTYPE"].Equals("solrelio.velledex.ff")
                         || connectionProperties["CONNECTIONTYPE"].Equals("solrelio.DortaTro.Fieldbus") ||
                         connectionProperties["CONNECTIONTYPE"].Equals("solrelio.dtm.ff"))
                {
                    protocol = "Fieldbus";
                }
                else if (connectionProperties["CONNECTIONTYPE"].Equals("solrelio.xters232.serial.rs232"))
                {
                    protocol = "RS232";
                }
                else if (connectionProperties["CONNECTIONTYPE"].Equals("solrelio.rtsacp.serial.rtsacp"))
                {
                    protocol = "Irda";
                }
                else if (connectionProperties["CONNECTIONTYPE"].ToString().ToLower().Contains("rtu"))
                {
                    protocol = "Modbus RTU";
                }
                else if (connectionProperties["CONNECTIONTYPE"].ToString().ToLower().Contains("ascii"))
                {
                    protocol = "Modbus ASCII";
                }
                else
                {
                    protocol = "Unknown";
                }
                deviceSummaryBuilder.Append(protocol);
                deviceSummaryBuilder.Append(";");
                deviceSummaryBuilder.AppendLine();
            }
            return deviceSummaryBuilder.ToString();
        }
        #endregion

        #region Accessor

        /// <summary>
        /// Returns an empty string for a missing key rather than throwing.
        /// </summary>
        public string GetFailSafeString(string key)
        {
            Guard.ArgumentNotNullOrEmptyString(key, "key");

            if (ContainsKey(key))
            {
                return Convert.ToString(this[key]);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns -1 for a missing or empty value, so a stored "-1" reads the same as no value;
        /// non-numeric text throws FormatException.
        /// </summary>
        public int GetAsInteger(string key)
        {
            string value = GetFailSafeString(key);

            if (string.IsNullOrEmpty(value))
            {
                return -1;
            }
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// A missing or empty value gives false. "true" and "false" parse in any letter case, while
        /// text such as "1" throws FormatException.
        /// </summary>
        public bool GetAsBool(string key)
        {
            string value = GetFailSafeString(key);

            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Unlike GetFailSafeString, a missing key throws KeyNotFoundException naming the key.
        /// </summary>
        public string GetValueAsString(string key)
        {
            if (this.ContainsKey(key))
            {
                return this[key];
            }
            throw new KeyNotFoundException("key " + key + " not found in the connection string");
        }
        public string GetValueAsString(string key, string defaultString)
        {
            if (this.ContainsKey(key))
            {
                return this[key];
            }
            else
            {
                return defaultString;
            }
        }
        /// <summary>
        /// An existing value, even an empty one, is left unchanged.
        /// </summary>
        public void SetValueIfNoExists(string key, string value)
        {
            if (!this.ContainsKey(key))
            {
                this[key] = value;
            }
        }

        /// <summary>
        /// Builds the new instance by passing this one to the dictionary constructor.
        /// </summary>
        public NamedProperties Clone()
        {
            return new NamedProperties(this);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the entries, so the instance stays usable and empty afterwards.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                this.Clear();
            }
        }
        #endregion
    }
}
