using System.Linq;

using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Inherited from ReadCommand to prepare response Device Status.
    /// </summary>
    public class DeviceCommunicationStatusReadCommand : ReadCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCommunicationStatusReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceCommunicationStatusReadCommand( IModbusDataSource dataSource )
            : base( dataSource )
        {
        }

        /// <summary>
        /// Reads Device Status Messages.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfoCollection">diagnostic info to initialize</param>
        /// <returns>Result of the operation</returns>
        public override StatusCode Read( OperationContext context,
            ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection )
        {
            // Both out collections are created first, so callers always receive non-null
            // collections.
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            // Returns one value with a fixed name carrying the data source's link status; the
            // items asked for are not examined.
            ItemValueResult result = new ItemValueResult();
            // The name is fixed and does not come from any requested item.
            result.Name = "DeviceCommunicationStatus";
            // Only name, value and status are set; no timestamp is given. The value type is
            // whatever GetCommunicationStatus returns.
            result.Value = _DataSource.GetCommunicationStatus();
            result.StatusCode = (StatusCode)StatusCode.Good.Code;

            values.Add(result);

            // Always reports Good, and the diagnostics collection stays empty.
            return StatusCode.Good;
        }
    }
}
