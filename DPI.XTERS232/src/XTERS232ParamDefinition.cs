namespace SOLRELIO.XTERS232
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Configuration entry for one parameter, filled from XML attributes of the same names.
    /// </summary>
    public class XTERS232ParamDefinition : ElementDefinition
    {
        /// <summary>
        /// This is the data type
        /// </summary>
        private string _DataType = string.Empty;

        /// <summary>
        /// -1 stays when the "index" attribute is absent.
        /// </summary>
        private int _Index = -1;

        /// <summary>
        /// Gets or sets the index
        /// </summary>
        [ConfigXMLField("index")]
        public int Index
        {
            get
            {
                return this._Index;
            }
            set
            {
                this._Index = value;
            }
        }

        /// <summary>
        /// length of the tag.
        /// </summary>
        private int _Length = 0;

        /// <summary>
        /// Gets or Sets the Length.
        /// </summary>
        [ConfigXMLField("length")]
        public int Length
        {
            get
            {
                return _Length;
            }
            set
            {
                _Length = value;
            }
        }

        /// <summary>
        /// -1 stays when the "position" attribute is absent.
        /// </summary>
        private int _Position = -1;

        /// <summary>
        /// Gets or Sets the Position of param.
        /// </summary>
        [ConfigXMLField("position")]
        public int Position
        {

            get
            {
                return _Position;
            }
            set
            {
                _Position = value;
            }
        }

        /// <summary>
        /// False unless the configuration sets "isConstantParam".
        /// </summary>
        private bool _IsConstantParam = false;

        /// <summary>
        /// Gets or Sets the IsConstantParam of param.
        /// </summary>
        [ConfigXMLField("isConstantParam")]
        public bool IsConstantParam
        {
            get
            {
                return _IsConstantParam;
            }
            set
            {
                _IsConstantParam = value;
            }
        }

        /// <summary>
        /// Bit offset of the parameter. It defaults to 0 when "bitPosition" is absent.
        /// </summary>
        private int _BitPosition = 0;

        /// <summary>
        /// Gets or Sets the BitPosition of param.
        /// </summary>
        [ConfigXMLField("bitPosition")]
        public int BitPosition
        {
            get
            {
                return _BitPosition;
            }
            set
            {
                _BitPosition = value;
            }
        }

        /// <summary>
        /// Empty unless the configuration sets "processItemName".
        /// </summary>
        private string _ProcessItemName = string.Empty;


        /// <summary>
        /// Gets or Sets the process item name of param.
        /// </summary>
        [ConfigXMLField("processItemName")]
        public virtual string ProcessItemName
        {
            get
            {
                return _ProcessItemName;
            }
            set
            {
                _ProcessItemName = value;
            }
        }

        #region "Constructor"

        /// <summary>
        /// Default Constructor
        /// </summary>
        public XTERS232ParamDefinition() { }

        #endregion


    }
}
