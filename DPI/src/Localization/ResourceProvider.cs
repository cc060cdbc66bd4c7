using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using SOLRELIO.Application;

using System.Threading;
using System.Reflection;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// Implements a resource provider to provide resource string based on resource key passed as input.
	/// </summary>
	public class ResourceProvider: IResourceProvider, IResourceProviderCulture
	{ 
        #region Variable Declaration

		/// <summary>
		/// Language resource file currently loaded.
		/// </summary>
		protected string _ResourceFile;

        /// <summary>
        /// Maps a resource ID to its display text after HTML tidying. Each ID keeps only its first
        /// entry.
        /// </summary>
        private Dictionary<string, string> _StringMap; 
       
		/// <summary>
		/// Simple tag replacements applied after tidying. List items become bullets, and the other
		/// tags are removed.
		/// </summary>
		private Dictionary<string, string> _ReplaceMap;

		/// <summary>
        /// tab reference
		/// </summary>
		private const string SPACE = "  ";
		/// <summary>
		/// Language change event.
		/// </summary>
		private LanguageChangedDelegate _LanguageChanged;

        protected string _LanguageChange = string.Empty;

        protected string _CurrentCulture = string.Empty;

		#endregion

		#region Constructor & Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ResourceProvider"/> class.
		/// </summary>
		public ResourceProvider()
		{
            _StringMap = new Dictionary<string, string>();
            _ReplaceMap = new Dictionary<string, string>();
            // The provider listens to its own event, so any language change clears the strings and
            // reloads the file.
            LanguageChanged += new LanguageChangedDelegate(ResourceProvider_LanguageChanged);
			_ReplaceMap["<P>"] = string.Empty;
			_ReplaceMap["<p>"] = string.Empty;

			_ReplaceMap["</P>"] = string.Empty;
			_ReplaceMap["</p>"] = string.Empty;

			_ReplaceMap["<ul>"] = string.Empty;
			_ReplaceMap["<UL>"] = string.Empty;

			_ReplaceMap["</ul>"] = string.Empty;
			_ReplaceMap["</UL>"] = string.Empty;

			_ReplaceMap["<ol>"] = string.Empty;
			_ReplaceMap["<OL>"] = string.Empty;

			_ReplaceMap["</ol>"] = string.Empty;
			_ReplaceMap["</OL>"] = string.Empty;

			_ReplaceMap["<li>"] = "•  ";
			_ReplaceMap["<LI>"] = "•  ";

			_ReplaceMap["</li>"] = string.Empty;
			_ReplaceMap["</LI>"] = string.Empty;
		}
		#endregion
		/// <summary>
        /// LanguageChange
        /// </summary>
        public string LanguageChange
        {
            get
            {
                return _LanguageChange;
            }
            set
            {
                _LanguageChange = value;
                OnLanguageChanged(value);
            }
        }
        #region IResourceProviderCulture Members

		/// <summary>
		/// Language changed event is raised when the language change command is invoked
		/// </summary>
		public event LanguageChangedDelegate LanguageChanged
		{
			add
			{
				this._LanguageChanged += value;
			}
			remove
			{
				this._LanguageChanged -= value;
			}
		}
		
		/// <summary>
        /// Called on when language changed.
		/// </summary>
		/// <param name="culture">Culture that has been changed</param>
        public void OnLanguageChanged(string culture)
		{
			if (this._LanguageChanged != null)
			{
				//Notify that the language has been changed..
                this._LanguageChanged(culture);
			}
		}        
		#endregion


        /// <summary>
        /// ResourceProvider_LanguageChanged
        /// </summary>
        /// <param name="culture">culture to be set</param>
        private void ResourceProvider_LanguageChanged(string culture)
        {
            // Load only adds keys and never overwrites them, so the map is cleared before the new
            // language's file is loaded.
            _StringMap.Clear();
            SetCurrentUICulture(culture);
        }
        /// <summary>
		/// Retrieves language specific string from the dictionary and passes it as arguement
        /// </summary>
        /// <param name="lookupString">This will hold the strinng about to translate</param>
		/// <returns>translated string</returns>
        public string GetString(string lookupString)
        {
            if (string.IsNullOrEmpty(lookupString))
			{
				return string.Empty;
			}

            if (this._StringMap != null && this._StringMap.ContainsKey(lookupString))
			{
                return this._StringMap[lookupString];
			}
            // Keys with these prefixes are expected to be localized, so a miss on one of them is
            // logged. Any key that is missing is returned as it is.
            if (lookupString.Contains("res_") || lookupString.Contains("dnt_"))
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                          + MethodBase.GetCurrentMethod().Name, "Localized string not found for label : " + lookupString + "");
            }
            return lookupString;
		}

        /// <summary>
		/// Sets the default UI language as per the culture passed to function
        /// </summary>
        /// <param name="culture">Culture</param>

        public void SetCurrentUICulture(string culture)
        {
            this._StringMap.Clear();
            _CurrentCulture = culture;
            _ResourceFile = App.GetAbsoultePath("Languages\\" + culture + "\\Application.lang");
            if (!Load(_ResourceFile))
            {
                //Fall back to default culture
                Log.Error(string.Format("Language file for culture {0} not found.", _CurrentCulture));
                // If English is requested and fails, there is no further fallback, and the map
                // stays empty.
                if (!culture.Equals("en-US"))
                {
                    // This shows a blocking message box, so this path must run on a thread that
                    // can show UI.
                    System.Windows.MessageBox.Show("Local language file not available. English language will be used.");
                    _CurrentCulture = "en-US";
                    _ResourceFile = App.GetAbsoultePath("Languages\\" + _CurrentCulture + 
                        "\\Application.lang");
                    if (Load(_ResourceFile))
                    {
                        Log.Info("Successfully loaded en-US culture file.");
                    }
                    else
                    {
                        Log.Error("Failed to load en-US culture file.");
                    }
                }
            }
        }

		/// <summary>
		/// Tidies up the html text.
		/// </summary>
		/// <param name="text">Text to be tidy</param>
		/// <returns>Tidyied text</returns>
		private string HtmlTidy(string text)
		{
			text = text.Replace("<UL>", "<ul>");
			// Closing list tags are rewritten as opening "<ul>" here, so the "</ul>" rule below
			// never matches.
			text = text.Replace("</UL>", "<ul>");

			text = text.Replace("<OL>", "<ul>");
			text = text.Replace("</OL>", "<ul>");

			text = text.Replace("<LI>", "<li>");
			text = text.Replace("</LI>", "</li>");

			text = text.Replace("<ul>", "\r\n" + "<ul>");
			text = text.Replace("</ul>", "</ul>" +"\r\n");

			text = text.Replace("<li>", "\r\n" + "<li>");
			text = text.Replace("</li>", "</li>" + "\r\n");

			// Splitting on the inserted line breaks lets each list item be trimmed and blank lines
			// be dropped.
			List<string> lines = new List<string>();

			if (!string.IsNullOrEmpty(text))
			{
				StringReader r = new StringReader(text);
				string line;
                while ((line = r.ReadLine()) != null)
				{
					line = line.Trim();
                    if (!string.IsNullOrEmpty(line))
					{
						lines.Add(line);
					}
				}
			}
			text = string.Join("\r\n", lines.ToArray());

			// Line breaks are expanded only after the blank-line removal, so intentional empty
			// lines made with <br/> survive.
			text = text.Replace("<br/>", "\r\n");
			text = text.Replace("<BR/>", "\r\n");
            text = text.Replace("<br />", "\r\n");
            text = text.Replace("<BR />", "\r\n");
			return text;
		}
		
		/// <summary>
		/// Tofromatteds the text.
		/// </summary>
		/// <param name="text">Text to be preprocessed.</param>
		/// <returns>preprocessed text.</returns>
		private string ToFormattedText(string text)
		{
			// Tidies first and then applies _ReplaceMap. The tidy step depends on the raw tags
			// still being present.
			text = text.Trim();
			text = HtmlTidy(text);

			StringReader r = new StringReader(text);
			string line;
			string trimmedText = string.Empty;
            while ((line = r.ReadLine()) != null)
			{
				if (trimmedText != string.Empty)
				{
					trimmedText = trimmedText + "\r\n";
				}
				trimmedText = trimmedText + line.Trim();
			}
			text = trimmedText;

            if (_ReplaceMap != null)
            {
                foreach (KeyValuePair<string, string> kv in _ReplaceMap)
                {
                    if (text.Contains(kv.Key))
                    {
					   text = text.Replace(kv.Key, kv.Value);
                    }
                }
            }
            text = text.Trim();
                       
            return text;
		}


		#region IResourceProvider Members

        /// <summary>
		/// Load the resource file
        /// </summary>
        /// <param name="resourceFile">resource file</param>
		/// <returns>true on success</returns>
        public bool Load(string resourceFile)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // No resolver is set, so the document cannot pull in external entities or DTDs.
                doc.XmlResolver = null;
                doc.Load(resourceFile);
                XPathNavigator Navigator = doc.CreateNavigator();

                XPathExpression expression = Navigator.Compile("/configuration/textSection/Text");
                
                XPathNodeIterator nodes = Navigator.Select(expression);

        

                // Each /configuration/textSection/Text element adds its ID attribute and formatted
                // text. A missing ID yields the empty-string key.
                while (nodes.MoveNext())
                {
                    string key = nodes.Current.GetAttribute("ID", string.Empty);

                    // The first occurrence wins, and duplicates are only logged. This is why
                    // callers clear the map before loading.
                    if (!this._StringMap.ContainsKey(key))
                    {
                        this._StringMap.Add(key, ToFormattedText(nodes.Current.Value ));
                    }
                    else
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                           + MethodBase.GetCurrentMethod().Name, key + " - Key already exists");
                    }
                }

                doc = null;
                Navigator = null;

                GC.Collect();
            }
            catch (FileNotFoundException )
            {
                Log.Error(string.Format("Resource file {0} Not found. Check file path and try again", resourceFile));
                return false;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                           + MethodBase.GetCurrentMethod().Name, "Failed to load the file : " + resourceFile, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the default UI language based on the culture
        /// </summary>
        /// <param name="culture">Culture param</param>
        /// <param name="deviceName">Device Name</param>
        public void SetCurrentUICulture(string culture, string deviceName = "")
        {

            // Unlike the single-argument overload, this shows no message box.
            this._StringMap.Clear();
            _CurrentCulture = culture;

            // With a device name, the file is looked for under
            // Devices\<name>\Languages\<culture>\<name>.lang. Otherwise the application file is
            // used.
            string localLangFilePath = string.IsNullOrEmpty(deviceName)? App.GetAbsoultePath
                ("Languages\\" + _CurrentCulture + "\\Application.lang")
                : App.GetAbsoultePath(string.Format("Devices\\{0}\\Languages\\{1}\\" + deviceName + ".lang", deviceName, _CurrentCulture)); 

            if (!Load(localLangFilePath))
            {
                Log.Error(string.Format("Devices\\{0}\\Languages\\{1}\\" + deviceName + ".lang- not able to load this file.", deviceName, _CurrentCulture));
                _CurrentCulture = "en-US";

                localLangFilePath = App.GetAbsoultePath(string.Format("Devices\\{0}\\Languages\\{1}\\" + deviceName + ".lang", deviceName, _CurrentCulture));
                Log.Error(string.Format("Devices\\{0}\\Languages\\{1}\\" + deviceName + ".lang- loading this file.", deviceName, _CurrentCulture));
                // The fallback first tries the device's English file, then the application English
                // file. Both are used even when no device name was given.
                if (System.IO.File.Exists(localLangFilePath) == false)
                {
                    localLangFilePath = App.GetAbsoultePath
                      ("Languages\\" + _CurrentCulture +
                      "\\Application.lang");
                }
                // The result is ignored, so the provider can be left with no strings at all.
                Load(localLangFilePath);
            }
        }

        /// <summary>
        /// Disposes Resource Provider functions
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose resource Provider
        /// </summary>
        /// <param name="isDisposable">DIsposable</param>
        public virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Unsubscribing with a new delegate instance works, because delegates with the
                // same target and method compare equal.
                LanguageChanged -= new LanguageChangedDelegate(ResourceProvider_LanguageChanged);
                if (this._StringMap != null)
                {
                    this._StringMap.Clear();
                    // After this, GetString falls through to returning the key, while Load would
                    // throw.
                    this._StringMap = null;
                }
                if (this._ReplaceMap != null)
                {
                    this._ReplaceMap.Clear();
                    this._ReplaceMap = null;
                }
            }
           // Garbage collections operation
            GC.Collect();
        }

        /// <summary>
        /// Gets current UI Culture
        /// </summary>
        /// <returns>Culture</returns>
        public string GetCurrentUICulture()
        {
            return _CurrentCulture;
        }

		#endregion
      
	}
}
