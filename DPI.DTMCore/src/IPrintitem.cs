using System;
using SOLRELIO.Common;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Delegate for complete parameter read
    /// </summary>
    /// <param name="statusCode">Returns statuscode</param>
    public delegate void PrintItemReadDelegate(StatusCode statusCode);

    /// <summary>
    /// Interface for print item
    /// </summary>
    public interface IPrintItem
    {
        /// <summary>
        /// Name of the variable
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Label of the variable
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Description of variable
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Value of the variable
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Unit of variable
        /// </summary>
        string Unit { get; }

        /// <summary>
        /// Unit code of variable
        /// </summary>
        int UnitCode { get; }

        /// <summary>
        /// Lower limit of variable
        /// </summary>
        string LowerLimit { get; }

        /// <summary>
        /// Upper limit of variable
        /// </summary>
        string UpperLimit { get; }

        /// <summary>
        /// Status of variable
        /// </summary>
        StatusCode Status { get; }

        /// <summary>
        /// Initiates read operation
        /// </summary>
        /// <param name="printItems">handler for callback</param>
        void Read(PrintItemReadDelegate printItems);
    }
}
