using System;

namespace TALDAVIA.DC.FDB
{
    /// <summary>
    /// The part of the output file the writer is busy with.
    /// </summary>
    public enum Entity
    {
        None,
        AdmInfo,
        JournalEntryDimension
    }

    /// <summary>
    /// Entry names inside the output file. The info file is XML; encrypted entries get ".enc" so a
    /// reader knows it needs the password. For example AdmInfo gives "AdmInfo.xml", or
    /// "AdmInfo.xml.enc" when encrypted.
    /// </summary>
    public static class EntityFileName
    {
        public static string Get(Entity aEntity, bool aEncrypt)
        {
            string aName;
            switch (aEntity)
            {
                case Entity.AdmInfo:
                    aName = "AdmInfo.xml";
                    break;
                case Entity.JournalEntryDimension:
                    aName = "JournalEntryDimension.txt";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("aEntity");
            }
            return aEncrypt ? aName + ".enc" : aName;
        }
    }
}
