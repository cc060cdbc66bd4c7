namespace SOLRELIO.Application
{
    using System.Reflection;
    using SOLRELIO.Util;

    /// <summary>
    /// Application wide paths and arguments.
    /// </summary>
    public class App
    {
        /// <summary>
        /// An empty value counts as not yet computed, so the getter keeps trying until it gets a
        /// non-empty directory.
        /// </summary>
        private static string _Path;

        public static string[] Args { get; set; }

        /// <summary>
        /// Gets the directory of the executing assembly.
        /// </summary>
        public static string Path
        {
            get
            {
                // Computed once and cached; later calls return the stored value.
                if (string.IsNullOrEmpty(_Path))
                {
                    // CodeBase is a file URI, so the directory part still holds the "file:\"
                    // prefix (Windows) or "file:" prefix (Mono), which is removed here.
                    _Path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    if (_Path.Contains("file:\\"))
                    {
                        _Path = _Path.Replace("file:\\", "");
                    }
                    else if (_Path.StartsWith("file:"))
                    {
                        _Path = _Path.Substring("file:".Length);
                    }
                }
                return _Path;
            }
        }

        /// <summary>
        /// Combines the application directory with the given relative path.
        /// </summary>
        public static string GetAbsoultePath(string relativePath)
        {
            Guard.StringNotNullOrEmpty(relativePath, "relativePath");
            // Backslashes become the platform's separator (no change on Windows), and leading
            // separators are trimmed so joining with the directory does not give a doubled one.
            relativePath = relativePath.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            if (relativePath.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                relativePath = relativePath.TrimStart(System.IO.Path.DirectorySeparatorChar);
            }
            // For example, a directory of C:\App and a relative path of \Repositories\x.xml give
            // C:\App\Repositories\x.xml. Only leading separators are trimmed; a trailing one is
            // kept.
            return Path + System.IO.Path.DirectorySeparatorChar + relativePath;
        }
    }
}
