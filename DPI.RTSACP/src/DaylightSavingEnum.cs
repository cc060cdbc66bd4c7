/*
 * Three explicit integer modes; without an access modifier, the enum is internal.
 */
namespace SOLRELIO.RTSACP
{
    enum DaylightSavingEnum
    {
        Off = 0,
        On = 1,
        Auto = 2
    }
}
