/*
 * Holds one message string, settable after construction through the parameterless constructor.
 */
using Belreto.Lantavo.SEHAManager.Mediators.DataAccess.DTO;

namespace Belreto.Lantavo.SEHAManager.Mediators.DataAccess
{
public class ActuatorMessageDTO
	{
		public string Message
		{
			get;
			set;
		}
		public ActuatorMessageDTO()
		{

		}
	}
}
