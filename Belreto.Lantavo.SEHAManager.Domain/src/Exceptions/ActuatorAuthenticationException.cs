/*
 * Exception type that carries only a message, with no inner exception or extra data.
 */
using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Exceptions {
    public class ActuatorAuthenticationException : Exception {
        public ActuatorAuthenticationException(string message) : base(message) { 
        }
    }
}
