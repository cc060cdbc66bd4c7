/*
 * Holds one service connection's callback, properties, identifiers, widget details and two flags
 * as plain settable properties, without validation.
 */
using System.ServiceModel;
using SOLRELIO.Common;
using SOLRELIO.WCFCore;

namespace SOLRELIO.WCFService
{
    internal class TerminalServiceHandler
    {
        /// <summary>
        /// Null until a caller assigns it, since no constructor sets it.
        /// </summary>
        public IDPIWcfServiceCallBack CallbackInstance { get; set; }

        public NamedProperties ConnectionProperties { get; set; }

        public string ConnectionID { get; set; }

        public string WidgetName { get; set; }

        public WidgetType WidgetType { get; set; }

        public bool IsActive { get; set; }

        public bool IsDTM { get; set; }
    }
}
