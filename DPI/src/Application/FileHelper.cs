namespace SOLRELIO.Application
{
    using System.Threading;

    /// <summary>
    /// File name helpers.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Appends the extension to the file path if it does not already end with it.
        /// </summary>
        public static void AppendFileExtension(string extension, ref string filePath)
        {
            // Comparison ignores case under the current culture, so ".XML" counts as ending with
            // ".xml".
            if (!filePath.EndsWith(extension, true, Thread.CurrentThread.CurrentCulture))
            {
                filePath = filePath + extension;
            }
        }
    }
}
