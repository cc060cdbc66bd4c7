// Stand-in for the MSHTML interop type mshtml.HTMLInputElement, which 003's updater uses to
// click the submit input of the registration web form shown in the IE WebBrowser control. Only
// the called member: click(). It is the IDispatch interface of the HTML input element, so the
// cast of the browser's COM element and the call go to Internet Explorer (Windows only).
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [Guid("3050F5D2-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLInputElement
    {
        [DispId(-2147417079)]
        void click();
    }
}
