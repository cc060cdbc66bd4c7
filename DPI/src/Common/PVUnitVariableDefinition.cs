/*
 * Declares an enum variable definition whose constructor sets TypeOf to PVUnitVariable and turns
 * UpdateOnWrite on.
 */
namespace SOLRELIO.Common
{
    using System;

    using SOLRELIO.Configuration;

    [Serializable]
    public class PVUnitVariableDefinition : EnumVariableDefinition
    {
        public PVUnitVariableDefinition()
        {
            TypeOf = "PVUnitVariable";            
            UpdateOnWrite = true;
        }
    }
}
