namespace SOLRELIO.Localization
{
	/// <summary>
	/// The valueformat is a generic formatter to format float byte values 
	/// </summary>
    public class FloatByteFormatter: FormatterBase, IValueFormatter
	{
        #region Constructor & Destructor
		
		/// <summary>
        ///  Initializes a new instance of the float byte class.
		/// </summary>
        public FloatByteFormatter()
			: base()
		{

        }
        #endregion

        #region - Override

        /// <summary>
        /// Always returns an empty string and ignores both arguments.
        /// </summary>
        public string Format(object value, string formatString)
        {
            return string.Empty;
        }

        #endregion
	}
}
