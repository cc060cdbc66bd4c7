/*
 * Wraps a variable-list parameter with an index and subindex but overrides no read or write
 * member, so all access goes through FFFrame's own behaviour.
 */
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.ParameterHandler;

namespace SOLRELIO.FF
{
    public class VarListParameterFrame : FFFrame
    {
        //
        // Fields
        //

        private VarListParameter _VarListParameter;

        //
        // Constructors
        //

        public VarListParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        { }

        public VarListParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            _VarListParameter = paramete as VarListParameter;
        }
    }


    
}
