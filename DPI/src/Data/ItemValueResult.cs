using System;
using SOLRELIO.Core;
using SOLRELIO.Common;

namespace SOLRELIO.Data
{
    /// <summary>
    /// An item value plus the status code and diagnostics returned for it.
    /// </summary>
    public class ItemValueResult : ItemValue
    {
        #region Private fields area
        private DiagnosticInfo _DiagnosticInfo;
        /// <summary>
        /// Starts as 0 cast to StatusCode. What IsSuccess reports for it is decided by
        /// StatusCode.IsGood.
        /// </summary>
        private StatusCode _StatusCode = (StatusCode)0u;
        #endregion

        #region Constructor
        public ItemValueResult()
        {
            // Sets the same value as the field initializer. The other constructors rely on the
            // initializer alone.
            this.StatusCode = (StatusCode)0u;
        }

        /// <summary>
        /// Copies identity only. Status stays 0 and DiagnosticInfo stays null.
        /// </summary>
        public ItemValueResult(ItemIdentifier item)
            : base(item)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ItemValueResult class.
        /// </summary>
        public ItemValueResult(string name)
            : base(new ItemIdentifier(name))
        {
        }

        /// <summary>
        /// Copies identity and value fields only. Status and diagnostics keep their defaults even
        /// when the argument is really an ItemValueResult, because the overload is chosen by the
        /// compile-time type.
        /// </summary>
        public ItemValueResult(ItemValue item)
            : base(item)
        {
        }

        /// <summary>
        /// A null item leaves status at 0 and diagnostics null. The base constructors tolerate null
        /// as well.
        /// </summary>
        public ItemValueResult(ItemValueResult item)
            : base(item)
        {
            if (item != null)
            {
                StatusCode = item.StatusCode;
                DiagnosticInfo = item.DiagnosticInfo;
            }
        }

      
        /// <summary>
        /// Initializes the value of the item by passing in the item name and status code.
        /// </summary>
        /// <param name="itemName">The string value of the item's name.</param>
        /// <param name="statusCode">The uint value of the status code.</param>
        public ItemValueResult(string itemName, uint statusCode)
            : base(itemName)
        {
            // The raw uint is cast without any check that it is a defined code.
            this.StatusCode = (StatusCode)statusCode;
        }

        /// <summary>
        /// Initializes the  value of the item by passing in item's name, status code and diagnostic info.
        /// </summary>
        /// <param name="itemName">The string value of the item's name.</param>
        /// <param name="statusCode">The uint value of the status code.</param>
        /// <param name="diagnosticInfo">DiagnosticInfo class passed in to initialize the value.</param>
        public ItemValueResult(string itemName, uint statusCode, DiagnosticInfo diagnosticInfo)
            : base(itemName)
        {
            this.StatusCode = (StatusCode)statusCode;
            this._DiagnosticInfo = diagnosticInfo;
        }

        /// <summary>
        /// Initializes the value of the item by passing in the item, status code.
        /// </summary>
        /// <param name="item">The itemidentifier value.</param>
        /// <param name="statusCode">The uint value of the status code.</param>
        public ItemValueResult(ItemIdentifier item, uint statusCode)
            : base(item)
        {
            this.StatusCode = (StatusCode)statusCode;
        }

        /// <summary>
        /// Initializes the value of the item by passing in itemidentifier, status code and diagnostic information.
        /// </summary>
        /// <param name="item">The itemidentifier value.</param>
        /// <param name="statusCode">The uint value of the status code.</param>
        /// <param name="diagnosticInfo"> The diagnostic value.</param>
        public ItemValueResult(ItemIdentifier item, uint statusCode, DiagnosticInfo diagnosticInfo)
            : base(item)
        {
            this.StatusCode = (StatusCode)statusCode;
            this._DiagnosticInfo = diagnosticInfo;
        }
        #endregion

        #region Public properties area
        /// <summary>
        /// Gets the status code or sets the value of the status.
        /// </summary>
        public StatusCode StatusCode
        {
            get { return this._StatusCode; }
            set { this._StatusCode = value; }
        }

        /// <summary>
        /// Gets the diagnostic information or sets the diagnostic information.
        /// </summary>
        public DiagnosticInfo DiagnosticInfo
        {
            get { return this._DiagnosticInfo; }
            set { this._DiagnosticInfo = value; }
        }
        #endregion

        #region Public methods area
        /// <summary>
        /// Determines whether the of the status code is good.
        /// </summary>
        /// <returns>Boolean value of the result, true or false.</returns>
        public bool IsSuccess()
        {
            // The result is exactly what StatusCode.IsGood returns for the stored code.
            if (StatusCode.IsGood(this.StatusCode))
                return true;
            return false;
        }
        #endregion

        public override string ToString()
        {
            // Unlike ItemValue, this puts " = " between name and value, e.g. "Temp = 5".
            return Name +" = "+ (Value == null ? "Null" : Value.ToString());
        }
    }
}
