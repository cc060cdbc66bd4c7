/*
 * Parameter of simple type whose Read and Write just defer to the Parameter base class; its
 * constructor only sets type to ODT_SIMPLETYPE.
 */
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;

namespace NationalInstruments.FieldBus.ParameterHandler
{
	public class SimpleTypeParameter : Parameter
	{
        public override void Read()
        {
            base.Read();
        }

        public override void Write()
        {
            base.Write ();
        }
        internal SimpleTypeParameter()
		{
			type = ParameterType.ODT_SIMPLETYPE;
		}
	}
}
