/*
 * Delegate signatures for a generic callback and help text change notifications.
 */
namespace SOLRELIO.UI
{
    public delegate void GenericCallback(object data);

    public delegate void HelpLabelChangedDelegate(string text);

    public delegate void HelpTextChangedDelegate(string text);
}
