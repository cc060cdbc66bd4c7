namespace SOLRELIO.Windows
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// The root entry of the connection tree, the computer; its type is fixed in the constructor.
    /// </summary>
    public class ComputerNode : Node
    {
        public ComputerNode()
            : base()
        {
            this.Type = NodeTypes.Computer;
            // Application.Current is null when no WPF application is running, so the icon stays
            // null there instead of the lookup throwing.
            if (Application.Current != null)
            {
                // FindResource throws if PlaceHolderIcon is missing, and the "as" cast gives null
                // when that resource is not an ImageSource.
                this.Icon = Application.Current.FindResource("PlaceHolderIcon") as ImageSource;
            }
        }

        #region IDPI Implementation
        protected override void Dispose(bool isDisposable)
        {
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
