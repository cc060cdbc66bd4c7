using System.Xml.Serialization;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// FileInformation.xml: the version of a set of files and, per file, its name, version,
    /// relative path, MD5 and size (UpdateFiles), plus the files an update removes (DeleteFiles).
    /// Checked against the embedded UpdateFileInfoSchema.xsd.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class UpdateInfo
    {
        public UpdateInfoHeader Header { get; set; }

        public UpdateInfoFileOperation FileOperation { get; set; }
    }

    public class UpdateInfoHeader
    {
        public string Version { get; set; }

        /// <summary>
        /// MM/dd/yyyy.
        /// </summary>
        public string UpdatedOn { get; set; }
    }

    public class UpdateInfoFileOperation
    {
        /// <summary>
        /// Both lists use FileInfo as the item element name, so they are told apart only by their
        /// UpdateFiles or DeleteFiles wrapper element.
        /// </summary>
        [XmlArrayItem("FileInfo", IsNullable = false)]
        public UpdateInfoFileOperationFileInfo[] UpdateFiles { get; set; }

        [XmlArrayItem("FileInfo", IsNullable = false)]
        public UpdateInfoFileOperationFileInfo1[] DeleteFiles { get; set; }
    }

    /// <summary>
    /// A file to install.
    /// </summary>
    public class UpdateInfoFileOperationFileInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string RelativePath { get; set; }

        /// <summary>
        /// The lowercase property name is the XML element name, so renaming it changes which
        /// element is read.
        /// </summary>
        public string md5 { get; set; }

        /// <summary>
        /// A long, so sizes of 2 GiB and above fit.
        /// </summary>
        public long FileSizeInBytes { get; set; }

        public string Description { get; set; }

        public UpdateInfoFileOperationFileInfoIsFileRenamed IsFileRenamed { get; set; }
    }

    /// <summary>
    /// Value "True" when the file is shipped under another name; OriginalName is its installed
    /// name.
    /// </summary>
    public class UpdateInfoFileOperationFileInfoIsFileRenamed
    {
        [XmlAttribute]
        public string OriginalName { get; set; }

        /// <summary>
        /// Value holds the element's own text and OriginalName an attribute on that same element;
        /// Value stays a string and is not parsed as a bool.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// A file to delete.
    /// </summary>
    public class UpdateInfoFileOperationFileInfo1
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string RelativePath { get; set; }

        public string md5 { get; set; }

        public long FileSizeInBytes { get; set; }

        public string Description { get; set; }
    }
}
