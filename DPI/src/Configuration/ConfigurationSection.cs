/*
 * Reads "section" declarations from an XML reader and registers a handler object for each declared
 * name in the shared configuration. For each declaration it first makes sure this declaring
 * section is itself registered under its own Name. Then, if the declared name is not yet known, it
 * creates the handler type named by the type attribute and adds it. A declaration that fails is
 * logged with file and line, and the loop goes on with the next one.
 */
using System;
using SOLRELIO.Util;
using InversionOfControl;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.Configuration
{
    public class ConfigurationSection : Section
    {

        public ConfigurationSection(string name, IConfiguration configuration) : base(name, configuration) { }

        #region Section Members

        public override void Process(ConfigXmlReader configXmlReader)
        {
            Guard.ArgumentNotNull(configXmlReader, "configXmlReader");

            while (configXmlReader.Read())
            {
                if (configXmlReader.IsStartElement() && configXmlReader.Name.Equals("section"))
                {
                    string name = configXmlReader.GetAttribute("name");
                    string type = configXmlReader.GetAttribute("type");

                    // Get and create the configured configuration section
                    try
                    {
                        Section configSection = null;
                        // This check uses this section's own Name, not the declared name, so it
                        // registers the declaring section at most once, on the first declaration.
                        if (_Configuration.HasSection(Name))
                        {
                            configSection = _Configuration.GetSection(Name);
                        }
                        else
                        {
                            configSection = this;
                            _Configuration.AddSection(configSection);
                        }

                        // The first declaration of a name wins; later declarations with the same
                        // name are skipped without error.
                        if (!_Configuration.HasSection(name))
                        {
                            CompactContainer cc = new CompactContainer();
                            // The loaded type is registered as the Section implementation, with
                            // the configuration and name supplied as instances, matching the
                            // (string name, IConfiguration configuration) constructors the section
                            // classes declare.
                            cc.AddComponent("sectionHandler", typeof(Section), TypeLoader.LoadType(type));
                            cc.AddComponentInstance("configuration", typeof(IConfiguration), _Configuration);
                            cc.AddComponentInstance("name", name);

                            Section section = cc.Resolve<Section>();
                            _Configuration.AddSection(section);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers type-load and resolve failures as well, so one bad declaration
                        // does not stop the remaining ones.
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while loading configuration section " + name + " on file " + configXmlReader.Filename + " on line " + configXmlReader.LineNumber, ex);
                    }
                }
            }
        }

        #endregion
    }
}
