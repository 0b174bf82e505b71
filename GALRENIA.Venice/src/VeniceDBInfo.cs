/*
 * Reads the ini-style files of a Venice file cabinet and company folder to decide whether they
 * belong to Venice and to extract a company's name, location and year range; it also builds an
 * ODBC connection string. Each parser walks its file line by line and resets its section flag on
 * every line starting with "[". Keys are matched with exact, case-sensitive StartsWith tests, so
 * indented keys or spaces before "=" are not recognised. The class holds no state; every method
 * works only from its arguments and the file system.
 */
using System;
using System.IO;
using System.Linq;

namespace GALRENIA.Venice
{
    /// <summary>
    /// Getting info from the file cabinet
    /// </summary>
    internal class VeniceDBInfo
    {
        /// <summary>
        ///  Getting info from ClData.ini
        /// </summary>
        /// <param name="dir">Source directory</param>
        /// <returns></returns>
        internal bool DataBaseDirOke(string dir)
        {
            // The cabinet folder counts as Venice only if its ClData.ini exists and its [Status]
            // section names the product.
            string fileCabinet = dir + "\\ClData.ini";
            if (!File.Exists(fileCabinet))
            {
                return false;
            }
            bool hulp = false;
            try
            {
                using (StreamReader c = new StreamReader(fileCabinet))
                {
                    string line;
                    while ((line = c.ReadLine()) != null)
                    {
                        if (line.StartsWith("["))
                        {
                            // Each section header turns the flag on or off, so ProdName= is
                            // honoured only inside [Status].
                            hulp = line.StartsWith("[Status]");
                        }

                        if (hulp && line.StartsWith("ProdName="))
                        {
                            // Substring(9) skips "ProdName=", and the first matching line decides:
                            // ProdName=VENICE lowers to venice and gives true.
                            return (line.Substring(9).ToLower() == "venice");
                        }
                    }
                }
            }
            catch { }
            // Reached when the key is absent, or when reading failed and the empty catch swallowed
            // the exception.
            return false;
        }

        /// <summary>
        /// Getting info from ClDoss.ini
        /// </summary>
        /// <param name="subdirectory"></param>
        /// <param name="description"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        internal bool GetDBInfo(string subdirectory, ref string description, ref string location)
        {
            string fileCabinet = subdirectory + "\\ClDoss.ini";
            string name = string.Empty;
            string version = string.Empty;
            string prodName = string.Empty;

            // The ref values are cleared first, so a false result leaves both empty instead of
            // holding the caller's old text.
            description = string.Empty;
            location = string.Empty;
            if (!File.Exists(fileCabinet))
            {
                return false;
            }

            bool foundStatus = false;
            bool foundFirm = false;
            try
            {
                using (StreamReader c = new StreamReader(fileCabinet))
                {
                    string line;
                    while ((line = c.ReadLine()) != null)
                    {
                        if (line.StartsWith("["))
                        {
                            // Both flags are recomputed on every header, so any other section
                            // switches them both off.
                            foundStatus = line.StartsWith("[Status]");
                            foundFirm = line.StartsWith("[Firm]");
                        }
                        // Name= means different things by section: in [Status] it is the location,
                        // in [Firm] the description; a later Name= in the same section overwrites
                        // an earlier one.
                        if (line.StartsWith("Name="))
                        {
                            if (foundStatus)
                            {
                                location = line.Substring(5);
                            }
                            if (foundFirm)
                            {
                                description = line.Substring(5);
                            }
                        }
                        if (foundStatus && line.StartsWith("Version="))
                        {
                            version = line.Substring(8);
                        }
                        if (foundStatus && line.StartsWith("ProdName="))
                        {
                            prodName = line.Substring(9);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Unlike the ddf.par read below, a read error here rejects the folder outright.
                return false;
            }

            // An absent ProdName leaves prodName empty and fails this case-insensitive test; after
            // that, pvfile.ddf must also exist.
            if (prodName.ToLower() != "venice")
            {
                return false;
            }
            fileCabinet = subdirectory + "\\pvfile.ddf";
            if (!File.Exists(fileCabinet))
            {
                return false;
            }

            bool foundDDF = false;
            // If ddf.par is missing or unreadable, the exception is swallowed and the method still
            // returns true.
            fileCabinet = subdirectory + "\\ddf.par";
            try
            {
                using (StreamReader c = new StreamReader(fileCabinet))
                {
                    string line;
                    string databaseName = string.Empty;

                    while ((line = c.ReadLine()) != null)
                    {
                        if (line.StartsWith("["))
                        {
                            foundDDF = line.StartsWith("[DDF]");
                        }
                        if (foundDDF && line.StartsWith("NamedDatabase="))
                        {
                            databaseName = line.Substring(14);
                        }

                        if (foundDDF && line.StartsWith("HaveNamedDatabase="))
                        {
                            // Substring(18) skips "HaveNamedDatabase="; only the exact value 0
                            // inside [DDF] rejects the folder, and any other value or no such line
                            // accepts it.
                            if (line.Substring(18) == "0")
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return true;
        }


        /// <summary>
        /// Getting info for the lowest and highest year
        /// </summary>
        /// <param name="subdirectory"></param>
        /// <param name="lowYear"></param>
        /// <param name="highYear"></param>
        internal void GetDbYears(string subdirectory, ref int lowYear, ref int highYear)
        {
            // Year folders are the immediate subdirectories; GetDirectories throws, uncaught here,
            // when subdirectory does not exist.
            string[] dirs = Directory.GetDirectories(subdirectory);
            lowYear = 0;
            highYear = 0;

            foreach (string dir in dirs)
            {
                try
                {
                    // Strips the parent path and separator to leave the folder name, so
                    // D:\Firm\2021 under D:\Firm gives 2021; names that are not numbers or that
                    // overflow Int16 throw and are skipped.
                    Int16 year = Convert.ToInt16(dir.Substring(subdirectory.Length + 1, dir.Length - (subdirectory.Length + 1)));
                    // Only 2000 to 2099 count; with folders 2019, 2021 and Backup the result is
                    // low 2019 and high 2021.
                    if (year >= 2000 && year <= 2099)
                    {
                        if (year > highYear) { highYear = year; }
                        // A lowYear of 0 marks it unset, so the first valid year is always taken.
                        if (year < lowYear || lowYear == 0) { lowYear = year; }
                    }
                }
                catch (System.Exception)
                {
                    continue;
                }
            }

            // With no valid year folder the range falls back to 2000 through next calendar year.
            if (lowYear == 0)
            {
                lowYear = 2000;
            }

            if (highYear == 0)
            {
                highYear = DateTime.Now.Year + 1;
            }
        }

        /// <summary>
        /// Connection info
        /// </summary>
        /// <param name="subdirectory"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        internal string GetConnectString(string subdirectory, string server)
        {
            // A null or empty server or folder yields an empty string; otherwise server localhost
            // and folder D:\Firm give a string ending in ServerName=localhost;DBQ=D:\Firm.
            if (String.IsNullOrEmpty(server) || String.IsNullOrEmpty(subdirectory))
            {
                return String.Empty;
            }

            //Engine
            return "Driver={Pervasive ODBC Client Interface};ServerName=" + server + ";DBQ=" + subdirectory;
        }
    }
}
