using System;

namespace SOLRELIO.Core
{
    /// <summary>
    /// Parameter defines a interface to be implemented for creating data objects for communication
    /// and parsing the received response.
    /// </summary>
    public interface IParameter
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get;set; }

        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        string DataType { get;set; }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>The length.</value>
        int Length { get;set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        object Value { get;set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        int Position { get; set; }

        /// <summary>
        /// Gets or sets the subindex.
        /// </summary>
        /// <value>The subindex.</value>
        int SubIndex { get; set; }

        /// <summary>
        /// Gets or sets the data variable group.
        /// </summary>
        /// <value>
        /// The data variable group.
        /// </value>
        string Group { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        int Index { get; set; }

        /// <summary>
        /// Gets or sets the bitmask.
        /// </summary>
        /// <value>
        /// The bitmask.
        /// </value>
        int Bitmask { get; set; }

        /// <summary>
        /// Gets or sets the shift left.
        /// </summary>
        /// <value>
        /// The shift left.
        /// </value>
        int ShiftLeft { get; set; }

        /// <summary>
        /// Gets or sets the shift right.
        /// </summary>
        /// <value>
        /// The shift right.
        /// </value>
        int ShiftRight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is constant param.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is constant param; otherwise, <c>false</c>.
        /// </value>
        bool IsConstantParam { get; set; }

        /// <summary>
        /// Gets or sets the length of the bit.
        /// </summary>
        /// <value>
        /// The length of the bit.
        /// </value>
        int BitLength { get; set; }


        /// <summary>
        /// Gets or sets the bit position.
        /// </summary>
        /// <value>
        /// The bit position.
        /// </value>
        int BitPosition { get; set; }

        /// <summary>
        /// Gets or sets the process item value.
        /// </summary>
        /// <value>
        /// The process item value.
        /// </value>
        object ProcessItemValue { get; set; }


        /// <summary>
        /// Gets or sets the process item name.
        /// </summary>
        /// <value>
        /// The process item name.
        /// </value>
        string ProcessItemName { get; set; }

        #endregion

        #region Methods 

        /// <summary>
        /// Extracts the value form a response.
        /// </summary>
        /// <param name="dataBuffer">The data buffer input.</param>
        void Unpack(byte[] dataBuffer);


        /// <summary>
        /// Extracts the value form a object value.
        /// </summary>
        /// <param name="dataValue">The data buffer input.</param>
        void Unpack(object dataValue, string commandIndex="");

        /// <summary>
        /// Gets or sets the scalingfactor for the command.
        /// </summary>
        /// <value>
        /// The scaling factor.
        /// </value>
        string ScalingFactor { get; set; }

        /// <summary>
        /// Gets or sets the operation to be  performed before Writing the data.
        /// </summary>
        /// <value>
        /// The operation.
        /// </value>
        string Operation { get; set; }

        /// <summary>
        /// Packs the value into a byte array
        /// </summary>
        /// <returns>byte[] - the data to be sent.</returns>
        byte[] Pack();

        #endregion
    }
}
