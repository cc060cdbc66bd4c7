using System.Xml.Serialization;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// Languages/&lt;culture&gt;/SoftwareUpdater.lang: &lt;configuration&gt;&lt;textSection&gt;&lt;Text ID="res_..."&gt;text&lt;/Text&gt;...
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class configuration
    {
        /// <summary>
        /// XmlSerializer maps the lowercase property and class names to the element names in the
        /// file, so renaming them breaks loading.
        /// </summary>
        public configurationTextSection textSection { get; set; }
    }

    public class configurationTextSection
    {
        /// <summary>
        /// Each &lt;Text&gt; element becomes one array entry without a wrapper element; with none
        /// present, the array stays null.
        /// </summary>
        [XmlElement("Text")]
        public configurationTextSectionText[] Text { get; set; }
    }

    public class configurationTextSectionText
    {
        [XmlAttribute]
        public string ID { get; set; }

        /// <summary>
        /// Holds the element's inner text, which is the translated string.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
