/*
 * Keeps a simple-type parameter from the fieldbus library, but both overrides delegate to
 * FFFrame's own ReadData and WriteData, so the stored parameter is not used by either.
 */
using NationalInstruments.FieldBus.ElementHandler;
using NationalInstruments.FieldBus.ParameterHandler;


namespace SOLRELIO.FF
{
    public class SimpleTypeParameterFrame : FFFrame
    {

        //
        // Fields
        //

        private SimpleTypeParameter _SimpleTypeParameter;

        //
        // Constructors
        //

        public SimpleTypeParameterFrame(int index, int subIndex)
            : base(index, subIndex, false)
        { }

        public SimpleTypeParameterFrame(Parameter paramete, int index, int subIndex)
            : base(index, subIndex, false)
        {
            // The as cast gives null for any parameter that is not a SimpleTypeParameter.
            _SimpleTypeParameter = paramete as SimpleTypeParameter;
        }

        //
        // Methods
        //

        public override bool ReadData(out object elementValue)
        {
            return base.ReadData(out elementValue);
        }

        public override bool WriteData(object elementValue)
        {
            return base.WriteData(elementValue);
        }
    }
}
