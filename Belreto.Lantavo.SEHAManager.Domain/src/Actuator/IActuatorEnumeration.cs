/*
 * An enumerated value: its current text and its byte-to-text table.
 */
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    public interface IActuatorEnumeration
    {
        string StringValue { get; }
        Dictionary<byte, string> DictionaryValues { get; }
    }
}
