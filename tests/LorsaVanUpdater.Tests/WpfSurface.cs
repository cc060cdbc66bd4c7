// Test-only surface of the WPF members that LorsaVanUpdateWindow.xaml.cs touches, so that the
// window's own file logic compiles and runs under Mono (which has no WPF). Controls only hold
// their values; nothing is drawn. Also the generated part of the window (its named elements).
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }
    public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }
    public enum MessageBoxImage { None, Hand, Question, Exclamation, Asterisk, Stop, Error, Warning, Information }
    public enum MessageBoxResult { None, OK, Cancel, Yes, No }

    public class RoutedEventArgs : EventArgs { }

    public static class MessageBox
    {
        /// <summary>
        /// Always answers OK without showing anything, so any branch on the user's answer takes the
        /// OK path.
        /// </summary>
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) { return MessageBoxResult.OK; }
    }

    public class UIElement
    {
        /// <summary>
        /// A new element starts Visible (the enum's zero value) and with IsEnabled false, because
        /// nothing here sets either.
        /// </summary>
        public Visibility Visibility { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class Window : UIElement
    {
        public string Title { get; set; }
        public System.Windows.Media.Brush Background { get; set; }
        public object DataContext { get; set; }
        public bool IsClosed { get; private set; }
        /// <summary>
        /// Close only records the call, so a caller can check IsClosed afterwards.
        /// </summary>
        public void Close() { IsClosed = true; }
        public void Show() { }
    }

    public class Application
    {
        /// <summary>
        /// One shared instance, so Application.Current.Dispatcher is the same object on every
        /// access.
        /// </summary>
        private static readonly Application _current = new Application();
        public static Application Current { get { return _current; } }
        public System.Windows.Threading.Dispatcher Dispatcher { get; } = new System.Windows.Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// Both Invoke and BeginInvoke run the delegate at once on the calling thread and return
        /// its result. Code after BeginInvoke therefore already sees the delegate's effects.
        /// </summary>
        public object Invoke(Delegate method) { return method.DynamicInvoke(); }
        public object BeginInvoke(Delegate method) { return method.DynamicInvoke(); }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte R, G, B;
        public static Color FromRgb(byte r, byte g, byte b) { return new Color { R = r, G = g, B = b }; }
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; private set; }
    }

    public static class Brushes
    {
        public static readonly Brush Black = new SolidColorBrush(Color.FromRgb(0, 0, 0));
        public static readonly Brush Red = new SolidColorBrush(Color.FromRgb(255, 0, 0));
    }

    public class BrushConverter
    {
        /// <summary>
        /// The value is ignored and a plain Brush is returned, so a converted brush carries no
        /// colour to read back.
        /// </summary>
        public object ConvertFrom(object value) { return new Brush(); }
    }
}

namespace System.Windows.Documents
{
    public class Inline { }
    public class Run : Inline
    {
        public Run() { }
        public Run(string text) { Text = text; }
        public string Text { get; set; }
    }
    public class Bold : Inline
    {
        public Bold(Inline inline) { Inline = inline; }
        public Inline Inline { get; private set; }
    }
    public class Block { }
    public class Paragraph : Block
    {
        public List<Inline> Inlines { get; } = new List<Inline>();
    }
    public class FlowDocument
    {
        public List<Block> Blocks { get; } = new List<Block>();
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
    public class RequestNavigateEventArgs : RoutedEventArgs
    {
        public Uri Uri { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class TextBlock : UIElement { public string Text { get; set; } }
    public class Button : UIElement { public object Content { get; set; } }
    public class CheckBox : UIElement { }
    public class Grid : UIElement { }
    public class StackPanel : UIElement { }
    public class Expander : UIElement { public object Header { get; set; } }
    public class RichTextBox : UIElement { public System.Windows.Documents.FlowDocument Document { get; set; } }
    public class ProgressBar : UIElement
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
    }
    public class WebBrowser : UIElement
    {
        public object Document { get; set; }
        public Uri Source { get; set; }
        /// <summary>
        /// The string goes through the Uri constructor, so a relative or malformed source throws
        /// UriFormatException instead of navigating.
        /// </summary>
        public void Navigate(string source) { Source = new Uri(source); }
    }
}

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// The named elements of LorsaVanUpdateWindow.xaml that the code-behind uses.
    /// </summary>
    public partial class LorsaVanUpdateWindow
    {
        internal Grid Grd_UpdateDetails;
        internal TextBlock TxtBlk_UpdateAvailable, TxtBlk_UpdateVersion, TxtBlk_UpdateToVersion, TxtBlk_DownloadSizeLabel,
            TxtBlk_DownloadSize, TxtBlk_DownloadSizeUnit, TxtBlkProgress, LBL_CurrentVersion, TxtBlk_CurrentVersion,
            LBL_LastUpdated, TxtBlk_LastUpdated, Lbl_CheckingForUpdate;
        internal ProgressBar PrgBar;
        internal Expander TxtBlkReleaseNote;
        internal RichTextBox RTxtBx_ReleaseNotes;
        internal StackPanel STK_AlertMessage;
        internal Run Warning1, Warning2, Run_Iagree;
        internal CheckBox Chk_Confirmation;
        internal Button btnClose, btnUpdate;
        internal WebBrowser webBrowser;

        /// <summary>
        /// Every named element is created here. A field left out would stay null and fail on first
        /// use in the code-behind.
        /// </summary>
        private void InitializeComponent()
        {
            Grd_UpdateDetails = new Grid();
            TxtBlk_UpdateAvailable = new TextBlock(); TxtBlk_UpdateVersion = new TextBlock(); TxtBlk_UpdateToVersion = new TextBlock();
            TxtBlk_DownloadSizeLabel = new TextBlock(); TxtBlk_DownloadSize = new TextBlock(); TxtBlk_DownloadSizeUnit = new TextBlock();
            TxtBlkProgress = new TextBlock(); LBL_CurrentVersion = new TextBlock(); TxtBlk_CurrentVersion = new TextBlock();
            LBL_LastUpdated = new TextBlock(); TxtBlk_LastUpdated = new TextBlock(); Lbl_CheckingForUpdate = new TextBlock();
            PrgBar = new ProgressBar(); TxtBlkReleaseNote = new Expander(); RTxtBx_ReleaseNotes = new RichTextBox();
            STK_AlertMessage = new StackPanel(); Warning1 = new Run(); Warning2 = new Run(); Run_Iagree = new Run();
            Chk_Confirmation = new CheckBox(); btnClose = new Button(); btnUpdate = new Button(); webBrowser = new WebBrowser();
        }
    }
}
