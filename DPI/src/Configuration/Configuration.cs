using System;
using IO = System.IO;
using Reflection = System.Reflection;
using System.Collections.Specialized;
using System.Threading;
using SOLRELIO.Application;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Class to hold each section of a config file.
    /// </summary>
    public class Configuration : ConfigurationElement, IConfiguration, IDisposable
    {
        #region Fields
        protected StringCollection _IncludeDirectoryCollection;
        protected StringCollection _LoadedConfigFilesCollection;
        #endregion

        #region Constructor
        public Configuration()
        {
            // Both collections must exist before InitializeIncludePath runs, since it adds to the
            // include list.
            _IncludeDirectoryCollection = new StringCollection();
            _LoadedConfigFilesCollection = new StringCollection();
            InitializeIncludePath();
        }
        #endregion

        #region IConfiguration Members

        /// <summary>
        /// Returns a boolean indicating this configuration setting contains a named section 
        /// </summary>
        /// <param name="sectionName">Section Name</param>
        /// <returns>A Boolean value indicating whether a named section exists in the 
        /// configuration setting.</returns>
        public Boolean HasSection(String sectionName)
        {
            // Section lookup is by exact name through the keyed child collection.
            return ContainsElement(sectionName);
        }

        /// <summary>
        /// Returns the section matching the specified name
        /// </summary>
        /// <param name="sectionName">Section Name</param>
        /// <returns>Section matching the named specified</returns>
        public Section GetSection(String sectionName)
        {
            // Returns null both when no section has this name and when the element with it is not
            // a Section.
            return GetElement(sectionName) as Section;
        }

        /// <summary>
        /// Method to add a section to the configuration setting
        /// </summary>
        /// <param name="section">Section to add</param>
        public void AddSection(Section section)
        {
            Util.Guard.ArgumentNotNull(section, "section");
            // Adding a section whose name already exists replaces it while keeping the existing
            // children.
            AddElement(section);
        }

        /// <summary>
        /// Removes a named section from the configuration setting
        /// </summary>
        /// <param name="section">Section to remove</param>
        public void RemoveSection(Section section)
        {
            Util.Guard.ArgumentNotNull(section, "section");
            RemoveElement(section);
        }

        /// <summary>
        /// Removes a named section from the configuration setting
        /// </summary>
        /// <param name="sectionName">Section to remove</param>
        public void RemoveSection(String sectionName)
        {
            Util.Guard.StringNotNullOrEmpty(sectionName, "sectionName");
            // Removal by name rejects a null or empty name before touching the section tree.
            RemoveElement(sectionName);
        }

        /// <summary>
        /// Initializes the default Xml search path(s) for the configuration files. This allows for the 
        /// framework to include xml configuration files by specifying &lt;include path= 
        /// </summary>
        private void InitializeIncludePath()
        {
            // The application path is always the last fallback directory for relative config
            // names.
            _IncludeDirectoryCollection.Add(App.Path);
        }


        /// <summary>
        /// Loads the specified configuration setting.
        /// </summary>
        /// <param name="configurationFilePath">The configuration file path.</param>
        /// <returns></returns>
        public virtual Boolean Load(String configurationFilePath)
        {
            // A null or empty path throws here instead of being logged and returning false like
            // the other failures.
            Util.Guard.StringNotNullOrEmpty(configurationFilePath, "configurationFilePath");
            
            // For a bare name such as "a.xml", FileInfo resolves against the process's current
            // directory, so that directory is what gets put at the front of the include list.
            IO.FileInfo configFilePath = new IO.FileInfo(configurationFilePath);
            StringCollection configFilePaths = new StringCollection();

            // The loaded file's directory is put first, so later relative includes resolve beside
            // it before falling back to the application path.
            if (!_IncludeDirectoryCollection.Contains(configFilePath.DirectoryName))
            {
                // A directory already in the list keeps its position; only new directories move to
                // the front.
                _IncludeDirectoryCollection.Insert(0, configFilePath.DirectoryName);
            }

            // A path with a separator is tried as given first; each include directory is still
            // tried afterwards.
            if( configurationFilePath.Contains(@"\") || configurationFilePath.Contains(@"/"))
            {
                configFilePaths.Add(configurationFilePath);
            }

            //If the config file was not fully qualified, attempt to search for the file
            if(_IncludeDirectoryCollection != null)
            {
                foreach (String directory in _IncludeDirectoryCollection)
                {
                    // Candidates are tried in order and the first existing file wins; for "a.xml"
                    // with directories D1, App this tries D1\a.xml then App\a.xml. Backslashes
                    // become the platform's separator (no change on Windows).
                    configFilePaths.Add(directory + IO.Path.DirectorySeparatorChar + configurationFilePath.Replace('\\', IO.Path.DirectorySeparatorChar));                   
                }
            }
            
            ConfigXmlReader xmlConfigReader = null;
            // An empty validPath after the search means no candidate existed.
            String validPath = string.Empty;

            //Ensure that the file path is valid
            if (configFilePaths != null)
            {
                foreach (String path in configFilePaths)
                {
                    // File.Exists returns false instead of throwing for an unreadable or malformed
                    // path, so such candidates are skipped.
                    if (IO.File.Exists(path))
                    {
                        validPath = path;
                        break;
                    }
                }
            }

            if(String.IsNullOrEmpty(validPath))
            {                
                // Missing files are logged and reported through the false result, so callers must
                // check it rather than expect an exception.
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                            Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + 
                            Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + 
                            Reflection.MethodBase.GetCurrentMethod().Name, "Could not find configuration file " + configurationFilePath);
                return false;
            }

            try
            {
                IO.FileInfo configFile = new IO.FileInfo(validPath);                
                // The stream is closed only on success; if reading throws, the file handle is left
                // to the finalizer.
                IO.StreamReader configFileStream = new IO.StreamReader(configFile.OpenRead());

                String configFileXml = configFileStream.ReadToEnd();
                xmlConfigReader = new ConfigXmlReader(configFileXml, configFile.FullName,0);

                configFileStream.Close();
            }
            catch (IO.FileNotFoundException fnfException)
            {
                
                // The file can still disappear between the Exists check and opening it, which this
                // catch covers.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                        Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().Name, 
                                        "Could not find configuration file " + validPath,
                                        fnfException);
            }


            catch (Exception ex)
            {
               
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                        Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().Name, 
                                        "Error while loading configuration file " + validPath,
                                        ex);
            }

            // Reached after a read error was logged, so the failure is logged a second time and
            // Load returns false.
            if (xmlConfigReader == null)
            {
               
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                                        Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().Name, 
                                        "Could not find configuration file " + configurationFilePath);
                return false;
            }

           
            // The configSections section is added before any file is processed, because sections
            // are only filled when their name is already registered.
            if (!HasSection("configSections"))
            {
                //Insert the default Sections before any other sections                
                ConfigurationSection newSection = new ConfigurationSection("configSections", this);
                AddSection(newSection);
            }


            // Duplicate loads are detected by full file name, so including the same file twice is
            // skipped and reported as false.
            if (_LoadedConfigFilesCollection.Contains(xmlConfigReader.Filename))
            {
                //This file is already loaded.
               
                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                                        Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                        Reflection.MethodBase.GetCurrentMethod().Name, 
                                        "The configuration file " + xmlConfigReader.Filename + " is already loaded ");
                
                
                // The duplicate check runs only after the whole file has been read, so a repeated
                // include still costs a full read.
                return false;               
            }

            try
            {
                while (xmlConfigReader.Read())
                {
                    // Elements whose name matches no registered section are skipped silently.
                    if (xmlConfigReader.IsStartElement() && HasSection(xmlConfigReader.Name))
                    {
                        Section section = GetSection(xmlConfigReader.Name);
                        // Each section receives a reader over its own outer XML, with line numbers
                        // offset to match the source file.
                        section.Process(ConfigXmlReader.GetXmlConfigReader(xmlConfigReader));
                    }
                }
            }

            catch (Exception ex)
            {
                // A parse error stops processing of the rest of this file, but the file is still
                // marked loaded and true is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + Reflection.MethodBase.GetCurrentMethod().Name, "Failed to load device application configuration file: " + xmlConfigReader.Filename, ex);

            }
           
            // The name is recorded even after a processing error, so a later Load of the same file
            // returns false without retrying it.
            _LoadedConfigFilesCollection.Add(xmlConfigReader.Filename);
            return true;
        }

        /// <summary>
        /// Gets the type of the config element.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        public Type GetConfigElementType(String elementName)
        {
            Util.Guard.StringNotNullOrEmpty(elementName, "elementName");
            Type elementType = null;            
            

            // Throws a NullReferenceException if no typeSection has been loaded; returns null when
            // the name is not defined in it.
            Section typeSection = GetSection("typeSection");
            if (typeSection.ContainsElement(elementName))
            {
                TypeDefinition typeDefinition = typeSection.GetElement(elementName) as TypeDefinition;
                // Every element of typeSection must be a TypeDefinition; any other kind makes
                // typeDefinition null here.
                elementType = typeDefinition.ObjectType;
            }
            
            return elementType;
        }

        /// <summary>
        /// Disposes this class.
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(Boolean isDisposable)
        {
            // Collections are cleared before base disposal, which disposes the section tree.
            if (isDisposable)
            {
                if (_IncludeDirectoryCollection != null)
                {
                    _IncludeDirectoryCollection.Clear();
                    // After disposal both collections are null, so Load on this instance throws.
                    _IncludeDirectoryCollection = null;
                }

                if (_LoadedConfigFilesCollection != null)
                {

                    _LoadedConfigFilesCollection.Clear();
                    _LoadedConfigFilesCollection = null;
                }
            }

            base.Dispose(isDisposable);
        }
       
        #endregion
    }
}
