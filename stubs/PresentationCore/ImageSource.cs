// Stand-in for the WPF assembly PresentationCore, for test runs under Mono only (Mono has no WPF;
// no program references this project). The tree nodes of DPI (SOLRELIO.Windows.Node) keep their
// icons in ImageSource fields, and Mono loads a class only when the types of its fields load; the
// tests create nodes without icons. Only that type is here.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    /// <summary>
    /// Empty here, unlike WPF, where ImageSource derives from Animatable and has Width and Height.
    /// </summary>
    public abstract class ImageSource
    {
    }
}
