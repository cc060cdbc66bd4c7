/*
 * Reads an include section to its end and, for each include start element, has the shared
 * configuration load the file named by its path attribute.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;
using SOLRELIO.Util;

namespace SOLRELIO.Configuration
{
    public class IncludeSection : Section
    {
        public IncludeSection(String name, IConfiguration configuration) : base(name, configuration) { }

        public override void Process(ConfigXmlReader configXmlReader)
        {
            Guard.ArgumentNotNull(configXmlReader, "configXmlReader");

            while (configXmlReader.Read())
            {
                // The name match is case-sensitive, so only elements named exactly "include"
                // trigger a load and all other nodes are skipped.
                if (configXmlReader.IsStartElement() && (configXmlReader.Name.Equals("include")))
                {
                    String path = configXmlReader.GetAttribute("path");
                    _Configuration.Load(path);
                }
            }
        }        
    }

}
