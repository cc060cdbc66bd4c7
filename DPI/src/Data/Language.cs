using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The model for Language
    /// </summary>
    public class Language : SOLRELIOBase
    {
        private int _ID;
        private string _Code;
        private string _Name;

        /// <summary>
        /// ID of English in Languages(), the Windows locale ID of en-US.
        /// </summary>
        public const int English = 1033;

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public int ID
        {
            get { return this._ID; }
            set
            {
                this._ID = value;
                // Raised on every set, even when the new value equals the old one.
                OnPropertyChanged("ID");
            }
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public string Code
        {
            get { return this._Code; }
            set
            {
                this._Code = value;
                OnPropertyChanged("Code");
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return this._Name; }
            set
            {
                this._Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Builds a new list on each call, so the entries can be changed without touching other
        /// callers.
        /// </summary>
        public static ObservableCollectionEx<Language> Languages()
        {
            // Entries keep the order they are added in, with English first.
            var languages = new ObservableCollectionEx<Language>();
            // The ID is the Windows locale ID that matches the culture code, 1033 for en-US.
            languages.Add(new Language { ID = English, Code = "en-US", Name = "English (English)" });
            // Same rule as for English: each ID stays the locale ID that matches its Code.
            languages.Add(new Language { ID = 2052, Code = "zh-CHS", Name = "中文 (Chinese)" });
            languages.Add(new Language { ID = 1034, Code = "es-ES", Name = "Español (Spanish)" });
            return languages;
        }

    }
}
