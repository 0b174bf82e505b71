/*
 * Detects which of three audit file formats a chosen file holds and turns its header into the
 * companies offered for selection. Refresh tries version 1 first through AF1Reader, then version 3
 * by walking the XML header and company elements, and only then version 2, after AF2Corrections
 * may have put a different file name on the connection. Each successful test records the version
 * in versionAuditfile, sets the connector's entity flags and the connection prefix, and adds an
 * AFCompany to a local list; later tests run only while versionAuditfile is still -1.
 * CheckClosingTags inspects the end of the file before the proxy list is replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using System.Xml;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    /// <summary>
    ///     ObjectList of Auditfile
    /// </summary>
    public class AFCompanyList : ObjectList<AFCompanyProxy>, IParameter
    {
        /// <summary>
        /// Arguments other than an IConnection are ignored, as is a connection without a file name;
        /// in both cases the current list stays as it is.
        /// </summary>
        void IParameter.Refresh(object arg)
        {
            if (arg is IConnection)// check whether the argument is the connection
            {
                IConnection connection = arg as IConnection;

                if (String.IsNullOrEmpty(connection.FileName))
                    return;

                List<AFCompany> ls = new List<AFCompany>();

                // -1 means no format recognized yet; every later stage tests this value before
                // running, so the first format that matches wins.
                int versionAuditfile = -1;

                // A missing file ends Refresh with an ArgumentException before any format test
                // runs.
                try
                {
                    if (!System.IO.File.Exists(connection.FileName))
                    {
                        throw new ArgumentException("Auditfile not found or incorrect folder specified!");
                    }
                }
                catch (Exception)
                {
                    throw new ArgumentException("Auditfile not found or incorrect folder specified!");
                }

                /////////////////////////////////
                /// test if versie 1 auditfile
                /////////////////////////////////
                AF1_Header AF1H = null;
                // AF1Reader.CheckFormat works on the file name rather than an XmlReader and hands
                // back the parsed header through AF1H.
                if (AF1Reader.CheckFormat(connection.FileName, out AF1H))
                {
                    versionAuditfile = 1;
                    // When no header comes back, both dates fall back to the current time.
                    DateTime date1 =  AF1H == null ? DateTime.Now : AF1H.StartDate;
                    DateTime date2 =  AF1H == null ? DateTime.Now : AF1H.EndDate;
                    connection.Connector.SupportedEntities = EntitySelectionFlags.GL |
                                                EntitySelectionFlags.SL | EntitySelectionFlags.ST;
                    AFCompany _company = new AFCompany(connection, AF1H.CompanyID)
                    {
                        Description = AF1H.CompanyName,
                        Location = AF1H.StreetAddress.City,
                        DateFirst = date1,
                        DateLast = date2,
                        ActualFinancialYear = AF1H.FiscalYear,
                        AuditfileVersion = 1
                    };
                    // The prefix set here is overwritten again near the end of Refresh from
                    // versionAuditfile.
                    connection.Prefix = "1";
                    versionAuditfile = 1;
                    // Add the company to the list
                    ls.Add(_company);
                }


                string pathxml = connection.FileName;
                if (versionAuditfile == -1)
                {
                    XmlReaderSettings settings1 = new XmlReaderSettings();
                    // CloseInput makes disposing the reader at the end of the using block also
                    // close the file the reader opened.
                    settings1.CloseInput = true;

                    using (XmlReader reader = XmlReader.Create(pathxml, settings1))
                    /////////////////////////////////
                    /// test if versie 3 auditfile
                    /////////////////////////////////
                    {
                        AF3_Header AF3H = null;
                        AF3_Company AF3Company = null;
                        // Either the format check or a later "header" element found by
                        // ReadToFollowing starts the header walk; ReadToFollowing runs only when
                        // CheckFormat returns false. Otherwise the file is left for the version 2
                        // test.
                        if (AF3Reader.CheckFormat(reader) || reader.ReadToFollowing("header"))
                        {
                            bool format3error = false;

                            // read the header information
                            while (reader.MoveToContent() != XmlNodeType.None && !format3error)
                            {
                                // Element names are compared in lower case, so "Header" and
                                // "header" are treated alike.
                                switch (reader.Name.ToLower())
                                {
                                    case "header":
                                        {
                                            using (XmlReader sub = reader.ReadSubtree())
                                            {
                                                AF3H = AF3Reader.ReadHeader(sub);
                                                // The header supplies the version itself. With -1,
                                                // the loop stops and the file is left for the
                                                // version 2 test; any other value is checked for
                                                // closing tags at once, which throws if they are
                                                // missing.
                                                versionAuditfile = AF3H.AuditfileVersion;
                                                if (versionAuditfile == -1)
                                                {
                                                    format3error = true;
                                                }
                                                else
                                                {
                                                    CheckClosingTags(connection.FileName, versionAuditfile);
                                                }

                                            }

                                        }

                                        break;

                                    case "company":
                                        // Import the company-specific part of the header
                                        if (versionAuditfile != -1)
                                        {
                                            using (XmlReader sub = reader.ReadSubtree())
                                            {
                                                AF3Company = AF3Reader.ReadCompanyShort(sub);

                                                DateTime date1 = AF3H == null ? DateTime.Now : AF3H.StartDate;
                                                DateTime date2 = AF3H == null ? DateTime.Now : AF3H.EndDate;

                                                // Version 3 companies also enable the ST22 and MJA
                                                // entity flags, on top of the three flags used for
                                                // versions 1 and 2.
                                                connection.Connector.SupportedEntities = EntitySelectionFlags.GL |
                                                    EntitySelectionFlags.SL | EntitySelectionFlags.ST | EntitySelectionFlags.ST22 | EntitySelectionFlags.MJA;
                                                // DateAPAR is filled only for version 3 companies,
                                                // and takes the header start date.
                                                AFCompany company = new AFCompany(connection, AF3Company.CompanyID)
                                                {
                                                    Description = AF3Company.CompanyName,
                                                    Location = AF3Company.StreetAddress.City,
                                                    DateFirst = date1,
                                                    DateAPAR = date1,
                                                    DateLast = date2,
                                                    AuditfileVersion = 3,
                                                    ActualFinancialYear = AF3H.FiscalYear
                                                };

                                                // Add the company to the list
                                                ls.Add(company);

                                                connection.Prefix = "3";
                                                // Whatever version the header reported, reading a
                                                // company element fixes versionAuditfile at 3.
                                                versionAuditfile = 3;

                                                // Each period in the company element becomes a
                                                // data-entry Period tagged with the header's fiscal
                                                // year; for example, three periods in the file give
                                                // three Periods on the company.
                                                for (int i = 0; i < AF3Company.Periods.Count; i++)
                                                {
                                                    Period _period = new Period()
                                                    {
                                                        Type = PeriodType.DataEntry,
                                                        FinancialPeriod = AF3Company.Periods[i].FinancialPeriod,
                                                        FinancialYear = AF3H.FiscalYear,
                                                        Description = AF3Company.Periods[i].Description,
                                                        DateBegin = AF3Company.Periods[i].DateBegin,
                                                        DateEnd = AF3Company.Periods[i].DateEnd
                                                };
                                                    company.Periods.Add(_period);
                                                }
                                            }
                                        }
                                        break;

                                    // Unknown elements are skipped whole and the loop continues at
                                    // once, so MoveToNextElement below runs only after a header or
                                    // company element.
                                    default:
                                        reader.Skip();
                                        continue;
                                }

                                // skip to the next element
                                TALDAVIA.Base.XML.MoveToNextElement(reader);
                            }
                        }
                    }
                }

                /////////////////////////////////
                /// test if versie 2 Auditfile
                /////////////////////////////////
                if (versionAuditfile == -1)
                {
                    // test for errors in the auditfile
                    connection.FileName = AF2Corrections.TestAndCorrAuditfile(connection.FileName);
                    // The version 2 test reads connection.FileName after
                    // AF2Corrections.TestAndCorrAuditfile has replaced it, so this reader and
                    // every later check use whatever file name that method returned.
                    XmlReaderSettings settings1 = new XmlReaderSettings();
                    settings1.CloseInput = true;

                    using (XmlReader reader = XmlReader.Create(connection.FileName, settings1))
                    {
                        AF2_Header AF2H = null;
                        // AF2Reader.CheckFormat advances this reader and returns the parsed header
                        // through AF2H.
                        if (AF2Reader.CheckFormat(reader, out AF2H))
                        {
                            DateTime date1 = AF2H == null ? DateTime.Now : AF2H.StartDate;
                            DateTime date2 = AF2H == null ? DateTime.Now : AF2H.EndDate;
                            // The reader is closed here, before CheckClosingTags opens the same
                            // file again.
                            reader.Close();
                            connection.Connector.SupportedEntities = EntitySelectionFlags.GL |
                                                EntitySelectionFlags.SL | EntitySelectionFlags.ST;
                            AFCompany _company = new AFCompany(connection, AF2H.CompanyID)
                            {
                                Description = AF2H.CompanyName,
                                Location = AF2H.StreetAddress.City,
                                DateFirst = date1,
                                DateLast = date2,
                                ActualFinancialYear = AF2H.FiscalYear,
                                AuditfileVersion = 2
                            };

                            versionAuditfile = 2;
                            connection.Prefix = "2";
                            
                            // Add the company to the list
                            ls.Add(_company);


                            CheckClosingTags(connection.FileName, versionAuditfile);

                        }
                    }
                }

                // Reaching this point with -1 means none of the three tests matched, and the
                // exception leaves the existing list unchanged.
                if (versionAuditfile == -1)
                {
                    throw new ArgumentException("This file could not be recognized as a valid auditfile!\nCrucial information for determining the AuditFile type (version 1, 2 or 3) is lacking.");
                }


                // This repeats the closing-tag check for whichever version matched; for version 1
                // it checks nothing.
                CheckClosingTags(connection.FileName, versionAuditfile);

                (arg as IConnection).Prefix = versionAuditfile.ToString();


                // empty the old list
                _list.Clear();
                // The old list is cleared just above, only once detection and the closing-tag
                // checks have succeeded, so an exception earlier in Refresh keeps the previous
                // proxies; each detected company is then wrapped in a new proxy.
                foreach (AFCompany _company in ls)
                {
                    _list.Add(new AFCompanyProxy(_company));
                }
            }
        }


        /// <summary>
        /// Test if the closing Auditfile tag can be found. In Auditfiles older than 3.1 a missing closing Company tag only throws a warning, but problems were actually found in these files.
        /// </summary>
        /// <param name="Filename">Name of an Auditfile</param>
        /// <param name="versionAuditfile">Version of the auditfile (1, 2 or 3)</param>
        private void CheckClosingTags(string Filename, int versionAuditfile)
        {
            // Version 1 files are not checked at all.
            if (versionAuditfile >= 2)
            {
                // Afsluiting Auditfile
                using (FileStream fs = File.OpenRead(Filename))
                    using (StreamReader objReader = new StreamReader(fs))
                    {
                        // Only the last 40 bytes are read, because the base stream is positioned
                        // before the StreamReader's first read; for example, a 1000-byte file is
                        // read from byte 960. For a file shorter than 40 bytes the position would
                        // be negative, which FileStream rejects with an exception.
                        objReader.BaseStream.Position = fs.Length - 40;
                        // TrimEnd with a null array removes trailing whitespace, so line breaks
                        // after the last tag do not matter.
                        var finalString = objReader.ReadToEnd().TrimEnd((char[])null);
                        // Tags are matched case-insensitively in the tail. Version 3 needs both
                        // "</company>" and "</auditfile>", because the else branch also checks
                        // "</auditfile>" for version 3; version 2 needs only "</auditfile>".
                        if ((versionAuditfile == 3) && finalString.ToLowerInvariant().IndexOf("</company>") == -1)
                        {
                            throw new ArgumentException("This Auditfile is corrupt!\n\n" +
                                "A correct 3.X AuditFile should be closing with a </company> tag and subsequently an </auditfile> tag.\n" +
                                "At least one of those tags is missing.");
                        }
                        else if (finalString.ToLowerInvariant().IndexOf("</auditfile>") == -1)
                        {
                            throw new ArgumentException("This Auditfile is corrupt!\n\n" +
                                "A correct AuditFile should be closing with a an </auditfile> tag.\n" +
                                "This tag is missing.");
                        }
                    }
            }
        }
        
    }



}
