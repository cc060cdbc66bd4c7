/*
 * Wraps a structure parameter with an index and subindex but overrides no read or write member, so
 * all access goes through FFFrame's own behaviour.
 */
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.ParameterHandler;

namespace SOLRELIO.FF
{
    public class StructureParameterFrame : FFFrame
    {
        //
        // Fields
        //

        private StructureParameter _StructureParameter;

        //
        // Constructors
        //

        public StructureParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        { }

        public StructureParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            _StructureParameter = paramete as StructureParameter;
        }

    }


}
