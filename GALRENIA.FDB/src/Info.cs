using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace TALDAVIA.DC.FDB
{
    /// <summary>
    /// The info file of an export: who it is for, how the database is protected, the name of the
    /// database entry in the output file, and the metadata of the selection.
    /// </summary>
    public class Info
    {
        private readonly IMetadata _metadata;

        public Info(IMetadata aMetadata)
        {
            _metadata = aMetadata;
            UseManualPassword = "N";
        }

        public string CustomerNumber { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// "Y" when the database is keyed with a password given by the user, "N" for the built-in one.
        /// </summary>
        public string UseManualPassword { get; set; }
        /// <summary>
        /// The entry name of the database inside the output file.
        /// </summary>
        public string ZipFileName { get; set; }

        /// <summary>
        /// Writes one AdmInfo element: the four values above, then one element per metadata
        /// property, with dates in ISO 8601 and numbers in the invariant culture.
        /// </summary>
        public void Save(XmlWriter aWriter)
        {
            aWriter.WriteStartDocument();
            aWriter.WriteStartElement(Entity.AdmInfo.ToString());
            aWriter.WriteElementString("CustomerNumber", CustomerNumber ?? string.Empty);
            aWriter.WriteElementString("CustomerName", CustomerName ?? string.Empty);
            aWriter.WriteElementString("UseManualPassword", UseManualPassword ?? string.Empty);
            aWriter.WriteElementString("ZipFileName", ZipFileName ?? string.Empty);
            if (_metadata != null)
            {
                foreach (PropertyInfo aProperty in typeof(IMetadata).GetProperties())
                {
                    object aValue = aProperty.GetValue(_metadata, null);
                    string aText = aValue is DateTime
                        ? XmlConvert.ToString((DateTime)aValue, "yyyy-MM-ddTHH:mm:ss")
                        : Convert.ToString(aValue, CultureInfo.InvariantCulture);
                    aWriter.WriteElementString(aProperty.Name, aText ?? string.Empty);
                }
            }
            aWriter.WriteEndElement();
            aWriter.WriteEndDocument();
        }
    }
}
