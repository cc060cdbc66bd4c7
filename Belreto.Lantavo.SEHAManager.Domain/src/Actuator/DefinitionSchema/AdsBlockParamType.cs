/*
 * Block kinds of a definition schema; default value is Unknown.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema
{
    public enum AdsBlockParamType {Unknown, PARAM, CMD, TABLE, DISPLAY, GRAPH, PUSHBUTTON, SELECTOR, SCMD}
}
