/*
 * Reads an XAF 3 audit file from a forward-only XmlReader and turns its elements into header,
 * company, customer/supplier, VAT code, journal, ledger account and transaction objects. Each
 * single-item method moves to the first content node, checks the element name case-insensitively
 * and throws ArgumentException on a mismatch. It then walks the children through a switch, storing
 * the fields it knows and skipping the rest. Nested structures are handed to the matching method
 * through ReadSubtree, so the inner method cannot read past its own element. The plural methods
 * are lazy iterators that search forward with ReadToFollowing and yield one object per element
 * found. The instance properties all call these iterators on the one shared reader, so each
 * enumeration starts where the previous one stopped, and the order of access decides what is still
 * found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Wraps one XmlReader and owns it: Dispose closes the reader handed to the constructor, so the
    /// caller should not use or close that reader separately afterwards.
    /// </summary>
    public class AF3Reader : IDisposable
    {
        /// <summary>
        /// The single reader every property reads from. It only moves forward, so data passed by
        /// one enumeration cannot be read again by another, and Dispose sets it to null.
        /// </summary>
        private XmlReader _reader;

        /// <summary>
        /// Lazy: nothing is read until the sequence is enumerated. It matches the same
        /// customerSupplier elements as Creditors, so enumerating it to the end leaves no
        /// customer/supplier for Creditors on the same reader.
        /// </summary>
        public IEnumerable<AF3_Debtor> Debtors
        {
            get
            {
                return AF3Reader.ReadDebitors(_reader);
            }
        }
        /// <summary>
        /// Reads the same customerSupplier elements as Debtors from the shared reader, so the two
        /// properties compete for the same data; only the first one enumerated sees the elements.
        /// </summary>
        public IEnumerable<AF3_Creditor> Creditors
        {
            get
            {
                return AF3Reader.ReadCreditors(_reader);
            }
        }
        /// <summary>
        /// Finds vatCode elements anywhere after the reader's current position; elements already
        /// passed by an earlier enumeration are not seen.
        /// </summary>
        public IEnumerable<AF3_VATCode> VatCodes
        {
            get
            {
                return AF3Reader.ReadVatCodes(_reader);
            }
        }
        /// <summary>
        /// Each journal is consumed whole, transactions included, so enumerating Journals to the
        /// end leaves no journals for Transactions on the same reader.
        /// </summary>
        public IEnumerable<AF3_Journal> Journals
        {
            get
            {
                return AF3Reader.ReadJournals(_reader);
            }
        }
        /// <summary>
        /// Yields transactions journal by journal, each tagged with its journal id, starting from
        /// the shared reader's current position.
        /// </summary>
        public IEnumerable<AF3_Transaction> Transactions
        {
            get
            {
                return AF3Reader.ReadTransactions(_reader);
            }
        }
        /// <summary>
        /// Reads only the first generalLedger element after the current position, so a second
        /// enumeration on the same reader yields nothing.
        /// </summary>
        public IEnumerable<AF3_LedgerAccount> LedgerAccounts
        {
            get
            {
                return AF3Reader.ReadLedgerAccounts(_reader);
            }
        }

        /// <summary>
        /// Stores the reference as given; the caller's reader is the one that every property
        /// advances and that Dispose later closes.
        /// </summary>
        public AF3Reader(XmlReader aReader)
        {
            this._reader = aReader;
        }

        /// <summary>
        /// Returns true only when the first content node is an element named auditfile, in any
        /// letter case, that has an xmlns attribute starting with the XAF 3 namespace. A malformed
        /// start or a missing xmlns gives false. An xmlns naming another namespace throws
        /// ArgumentException instead of returning false.
        /// </summary>
        public static Boolean CheckFormat(XmlReader aReader)
        {
            try
            {
                // MoveToContent skips the declaration, comments and whitespace. Any exception it
                // throws, such as on input that is not XML, is reported as false rather than
                // passed on.
                if (aReader.MoveToContent() != XmlNodeType.Element)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Compared after lowering, so AuditFile, auditFile and auditfile are all accepted.
            if (aReader.Name.ToLowerInvariant() != "auditfile")
            {
                return false;
            }

            if (aReader.HasAttributes)
            {
                // Attributes are visited by index. Only one named exactly xmlns counts; a prefixed
                // declaration such as xmlns:x lowers to a different name, so the loop goes on past
                // it.
                for (Int32 i = 0; i < aReader.AttributeCount; i++)
                {
                    aReader.MoveToAttribute(i);
                    switch (aReader.Name.ToLowerInvariant())
                    {
                        case "xmlns":
                            // The value is lowered before the prefix test, so a namespace written
                            // with upper-case letters still matches, and any minor version after
                            // the 3 is accepted.
                            if (!aReader.Value.ToLower().StartsWith("http://www.auditfiles.nl/xaf/3"))
                            {
                                throw new ArgumentException("File is not a valid formatted XAF 3.x xml-file");
                            }
                            // The reader is still on the attribute node here, so it has to return
                            // to the element before the helper call and the true result.
                            aReader.MoveToElement();
                            XML.MoveToNextElement(aReader);
                            return true;
                    }
                }
            }

            // Reached when the root has no attributes or none of them is a plain xmlns; the reader
            // may then be left on the last attribute visited.
            return false;
        }

        /// <summary>
        /// Reads one streetAddress or postalAddress element. Callers pass a subtree reader, so the
        /// loop ends when MoveToContent returns None at the end of that element; fields not listed
        /// in the switch are skipped.
        /// </summary>
        public static Address ReadAddress(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "streetaddress" && aReader.Name.ToLowerInvariant() != "postaladdress")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);

            Address address = new Address();
            // Number and extension are held apart and only joined onto the street after all
            // children are read, so their order relative to streetName in the file does not
            // matter.
            String houseNr              = String.Empty;
            String houseNrSuffix        = String.Empty;

            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    // C1008 - street
                    case "streetname":
                        address.Street = aReader.ReadElementContentAsString();
                        break;

                    // C1010 - housenumber
                    case "number":
                        houseNr = aReader.ReadElementContentAsString();
                        break;

                    // C1012 - housenumber suffix
                    case "numberextension":
                        houseNrSuffix = aReader.ReadElementContentAsString();
                        break;

                    // C1014 - city (place = plaats)
                    case "city":
                        address.City = aReader.ReadElementContentAsString();
                        break;

                    // C1016 - postalcode
                    case "postalcode":
                        address.PostalCode = aReader.ReadElementContentAsString();
                        break;

                    // C1018 - (federal) state (not used in Netherlands)
                    case "region":
                        address.Region = aReader.ReadElementContentAsString();
                        break;

                    // C1020 - country
                    case "country":
                        address.Country = aReader.ReadElementContentAsString();
                        break;

                    // C1022 - property (not used in Netherlands)
                    case "property":
                        address.Property = aReader.ReadElementContentAsString();
                        break;

                    // Skip moves past the whole unknown element, children included, so nested
                    // content cannot be mistaken for an address field.
                    default:
                        aReader.Skip();
                        break;
                }
            }

            // concat street, housenr and house suffix
            string combinedStreet = (houseNr != "") ? (address.Street + " " + houseNr) : address.Street;
            // Worked example: street Main, number 12 and extension b give "Main 12 b". With no
            // number they give "Main b", and with neither the street stays as read. An absent or
            // empty part adds no space.
            address.Street = (houseNrSuffix != "") ? (combinedStreet + " " + houseNrSuffix) : combinedStreet;
            return address;
        }

        /// <summary>
        /// Builds one Af3Period per period child of a periods element, in file order. The list is
        /// empty when there are no period children, and children with other names are skipped.
        /// </summary>
        public static List<Af3Period> ReadPeriods(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (!aReader.Name.ToLowerInvariant().Equals("periods"))
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);

            Af3Period aPeriod = new Af3Period();

            Int32 minPeriod = 0;
            Int32 maxPeriod = 0;
            List<Af3Period> periodList = new List<Af3Period>();

            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "period":
                        using (aReader.ReadSubtree())
                        {
                            aReader.MoveToContent();
                            if (!aReader.Name.ToLowerInvariant().Equals("period"))
                            {
                                throw new ArgumentException();
                            }
                            XML.MoveToNextElement(aReader);

                            Af3Period subPeriod = new Af3Period();
                            // The period's fields are read from aReader itself. The loop stops at
                            // the first node named period, which is this period's closing tag; the
                            // name test is needed because MoveToContent also stops on end tags.
                            while (aReader.MoveToContent() != XmlNodeType.None && aReader.Name.ToLowerInvariant() != "period")
                            {
                                switch (aReader.Name.ToLowerInvariant())
                                {
                                    case "periodnumber":
                                        // Convert.ToInt16 throws on text that is empty, not a
                                        // whole number, or outside -32768 to 32767.
                                        Int16 periodNo = Convert.ToInt16(aReader.ReadElementContentAsString());
                                        subPeriod.FinancialPeriod = periodNo;
                                        minPeriod = (minPeriod == 0) ? periodNo : minPeriod;
                                        maxPeriod = (maxPeriod < periodNo) ? periodNo : maxPeriod;
                                        break;

                                    case "perioddesc":
                                        subPeriod.Description = aReader.ReadElementContentAsString();
                                        break;

                                    case "startdateperiod":
                                        // Convert.ToDateTime parses with the current culture's
                                        // rules. The separate start time is read and dropped, so
                                        // DateBegin carries only what the date element holds; the
                                        // same applies to DateEnd.
                                        subPeriod.DateBegin = Convert.ToDateTime(aReader.ReadElementContentAsString());
                                        break;

                                    case "starttimeperiod":
                                        // Read only to move past the element; the time value is
                                        // discarded.
                                        aReader.ReadElementContentAsString();
                                        break;

                                    case "enddateperiod":
                                        subPeriod.DateEnd = Convert.ToDateTime(aReader.ReadElementContentAsString());
                                        break;

                                    case "endtimeperiod":
                                        aReader.ReadElementContentAsString();
                                        break;

                                    default:
                                        aReader.Skip();
                                        break;
                                }
                            }
                            // A period is added even when some fields are missing; those fields
                            // keep the Af3Period defaults.
                            periodList.Add(subPeriod);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            aPeriod.PeriodFrom = minPeriod;
            aPeriod.PeriodTill = maxPeriod;
            return periodList;
        }

        /// <summary>
        /// Reports whether the openingBalance element declares at least one line. The balance lines
        /// themselves are skipped, not read.
        /// </summary>
        private static Boolean ReadOpeningBalance(XmlReader aReader)
        {
            Boolean known = false;
            aReader.MoveToContent();
            if (!aReader.Name.ToLowerInvariant().Equals("openingbalance"))
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);

            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "linescount":
                        // Convert.ToInt16 caps the count at 32767, and a larger count throws
                        // OverflowException. A zero or negative count leaves the result false. If
                        // linesCount appears more than once, any positive value makes the result
                        // true.
                        if (Convert.ToInt16(aReader.ReadElementContentAsString()) > 0)
                        {
                            known = true;
                        }
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            return known;
        }

        /// <summary>
        /// Returns the bankAccNr text of one bankAccount element, or an empty string when it has
        /// none. If several bankAccNr children appear, the last one wins.
        /// </summary>
        public static String ReadBankAccount(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "bankaccount")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);
            String bankAccount = String.Empty;

            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "bankaccnr":
                        bankAccount = aReader.ReadElementContentAsString();
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            return bankAccount;
        }

        /// <summary>
        /// Reads the company element's id, name, tax id, addresses, periods and opening-balance
        /// flag. Any other child is skipped whole, however large, so this consumes the entire
        /// company element.
        /// </summary>
        public static AF3_Company ReadCompanyShort(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "company")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);

            AF3_Company company = new AF3_Company();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    // C0400 company id
                    case "companyident":
                        company.CompanyID = aReader.ReadElementContentAsString();
                        // An empty companyIdent becomes a single space, so CompanyID is never
                        // empty once this element is read. An absent element leaves the property
                        // at its default.
                        if (company.CompanyID.Length == 0)
                        {
                            company.CompanyID = " ";
                        }
                        break;

                    // C0402 user/company code
                    case "companyname":
                        company.CompanyName = aReader.ReadElementContentAsString();
                        break;

                    // C0404 tax id
                    case "taxregident":
                        company.TaxRegionId = aReader.ReadElementContentAsString();
                        break;

                    // C0420/C0422
                    case "streetaddress":
                        // Each nested structure is read through ReadSubtree, so the inner method
                        // sees only that element. Disposing the subtree reader leaves aReader on
                        // the element's end tag before the loop moves on.
                        using (XmlReader addressReader = aReader.ReadSubtree())
                        {
                            company.StreetAddress = AF3Reader.ReadAddress(addressReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    // C0420/C0422
                    case "postaladdress":
                        using (XmlReader addressReader = aReader.ReadSubtree())
                        {
                            company.PostalAddress = AF3Reader.ReadAddress(addressReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    // C0470/C0472/C0474
                    case "periods":
                        using (XmlReader periodReader = aReader.ReadSubtree())
                        {
                            company.Periods = AF3Reader.ReadPeriods(periodReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    // C0480
                    case "openingbalance":
                        using (XmlReader balanceReader = aReader.ReadSubtree())
                        {
                            // The flag only says whether lines exist; it is used after the loop to
                            // renumber the first period.
                            company.hasOpenBalance = AF3Reader.ReadOpeningBalance(balanceReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            // Runs after the loop, so it works whichever order periods and openingBalance come in.
            // With an opening balance, a first period numbered 1 becomes 0: periods 1, 2 … 12
            // become 0, 2 … 12. A positive linesCount therefore needs a periods element with at
            // least one period, or Periods[0] fails.
            if (company.hasOpenBalance && (company.Periods[0].FinancialPeriod == 1))
            {
                company.Periods[0].FinancialPeriod = 0;
            }

            return company;
        }

        /// <summary>
        /// Maps one customerSupplier element onto an AF3_Creditor. It uses the same element names
        /// and fields as ReadDebtor and differs only in the type it fills.
        /// </summary>
        public static AF3_Creditor ReadCreditor(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "customersupplier")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);
            AF3_Creditor creditor = new AF3_Creditor();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    // C0910 customer or supplier nr
                    case "custsupid":
                        creditor.ID = aReader.ReadElementContentAsString();
                        break;

                    // C0912 customer or suppliername
                    case "custsupname":
                        creditor.Name = aReader.ReadElementContentAsString();
                        break;

                    // C0914 contact person name
                    case "contact":
                        creditor.Contact = aReader.ReadElementContentAsString();
                        break;

                    // C0916 telephone
                    case "telephone":
                        creditor.Telephone = aReader.ReadElementContentAsString();
                        break;

                    // C0918 fax
                    case "fax":
                        creditor.Fax = aReader.ReadElementContentAsString();
                        break;

                    // C0920 e-mail address
                    case "email":
                        creditor.EMail = aReader.ReadElementContentAsString();
                        break;

                    // C0922 website url
                    case "website":
                        creditor.Website = aReader.ReadElementContentAsString();
                        break;

                    // C0924 chamber of commerce number
                    case "commercenr":
                        creditor.CommerceNumber = aReader.ReadElementContentAsString();
                        break;

                    // C0926 taxid
                    case "taxregident":
                        creditor.VATNumber = aReader.ReadElementContentAsString();
                        break;

                    // C0940/C0942
                    case "streetaddress":
                        using (XmlReader addressReader = aReader.ReadSubtree())
                        {
                            creditor.StreetAddress = AF3Reader.ReadAddress(addressReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    // C0944/C0942
                    case "postaladdress":
                        using (XmlReader addressReader = aReader.ReadSubtree())
                        {
                            creditor.PostalAddress = AF3Reader.ReadAddress(addressReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    case "bankaccount":
                        using (XmlReader bankAccReader = aReader.ReadSubtree())
                        {
                            // Each bankAccount element appends one entry, so a party with two
                            // accounts gets two, in file order. A bankAccount without bankAccNr
                            // appends an empty string.
                            creditor.BankAccountNumber.Add(AF3Reader.ReadBankAccount(bankAccReader));
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            return creditor;
        }

        /// <summary>
        /// Lazy iterator over every customerSupplier element after the reader's current position,
        /// at any depth. The search name is matched case-sensitively and must use the file's camel
        /// case, unlike the lowered names in the switch.
        /// </summary>
        public static IEnumerable<AF3_Creditor> ReadCreditors(XmlReader aReader)
        {
            // ReadToFollowing leaves the reader on the next matching start tag, or at the end of
            // input when none is left, which ends the loop.
            while (aReader.ReadToFollowing("customerSupplier"))
            {
                // The outer subtree limits the inner loop to this one element. Its first
                // MoveToContent lands on the element itself, which the switch then hands on
                // through a second subtree.
                using (XmlReader subReader = aReader.ReadSubtree())
                {
                    while (subReader.MoveToContent() != XmlNodeType.None)
                    {
                        switch (subReader.Name.ToLowerInvariant())
                        {
                            case "customersupplier":
                                using (XmlReader custReader = subReader.ReadSubtree())
                                {
                                    // The yield sits inside both using blocks, so the subtree
                                    // readers stay open until the caller asks for the next item or
                                    // disposes the enumerator. The creditor is fully read before
                                    // it is yielded.
                                    yield return AF3Reader.ReadCreditor(custReader);
                                }
                                XML.MoveToNextElement(subReader);
                                break;

                            default:
                                subReader.Skip();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same search and nesting as ReadCreditors but yields AF3_Debtor objects. Nothing
        /// here tells customers from suppliers, so every customerSupplier element that yields a
        /// creditor there yields a debtor here.
        /// </summary>
        public static IEnumerable<AF3_Debtor> ReadDebitors(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("customerSupplier"))
            {
                using (XmlReader subReader = aReader.ReadSubtree())
                {
                    while (subReader.MoveToContent() != XmlNodeType.None)
                    {
                        switch (subReader.Name.ToLowerInvariant())
                        {
                            case "customersupplier":
                                using (XmlReader custReader = subReader.ReadSubtree())
                                {
                                    yield return AF3Reader.ReadDebtor(custReader);
                                }
                                XML.MoveToNextElement(subReader);
                                break;

                            default:
                                subReader.Skip();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ReadCreditor element for element: the same names go to the same fields, with
        /// bank accounts appended in file order.
        /// </summary>
        public static AF3_Debtor ReadDebtor(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "customersupplier")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);
            AF3_Debtor aDeb = new AF3_Debtor();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "custsupid":
                        aDeb.ID = aReader.ReadElementContentAsString();
                        break;

                    case "custsupname":
                        aDeb.Name = aReader.ReadElementContentAsString();
                        break;

                    case "contact":
                        aDeb.Contact = aReader.ReadElementContentAsString();
                        break;

                    case "telephone":
                        aDeb.Telephone = aReader.ReadElementContentAsString();
                        break;

                    case "fax":
                        aDeb.Fax = aReader.ReadElementContentAsString();
                        break;

                    case "email":
                        aDeb.EMail = aReader.ReadElementContentAsString();
                        break;

                    case "website":
                        aDeb.Website = aReader.ReadElementContentAsString();
                        break;

                    case "commercenr":
                        aDeb.CommerceNumber = aReader.ReadElementContentAsString();
                        break;

                    case "taxregident":
                        aDeb.VATNumber = aReader.ReadElementContentAsString();
                        break;

                    case "streetaddress":
                        using (XmlReader addressReader = aReader.ReadSubtree())
                        {
                            aDeb.StreetAddress = AF3Reader.ReadAddress(addressReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    case "postaladdress":
                        using (XmlReader addressReader = aReader.ReadSubtree())
                        {
                            aDeb.PostalAddress = AF3Reader.ReadAddress(addressReader);
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    case "bankaccount":
                        using (XmlReader bankAccReader = aReader.ReadSubtree())
                        {
                            // Each bankAccount element appends one entry; a bankAccount without
                            // bankAccNr appends an empty string.
                            aDeb.BankAccountNumber.Add(AF3Reader.ReadBankAccount(bankAccReader));
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            return aDeb;
        }

        /// <summary>
        /// Reads the header's fiscal year, period dates, currency, creation date and software
        /// fields; other children are skipped.
        /// </summary>
        public static AF3_Header ReadHeader(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "header")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);

            AF3_Header aHeader = new AF3_Header();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    // C0300 faYear|yyyy
                    case "fiscalyear":
                        // Accepts either yyyy or a nine-character value containing a hyphen, such
                        // as yyyy-yyyy, and keeps its first four characters. Any other length
                        // throws ArgumentException, and non-digits in the kept part make int.Parse
                        // throw FormatException.
                        String readYear = Convert.ToString(aReader.ReadElementContentAsString());
                        if (readYear.Length == 9 && readYear.Contains("-"))
                        {
                            aHeader.FiscalYear = int.Parse(readYear.Substring(0, 4));
                        }
                        else if (readYear.Length == 4)
                        {
                            aHeader.FiscalYear = int.Parse(readYear);
                        }
                        else
                        {
                            throw new ArgumentException("De opmaak van het boekjaar voldoet niet aan de specificaties.");
                        }
                        break;

                    // C0305 dateFrom
                    case "startdate":
                        // DateTime.Parse applies the current culture's rules; a value it cannot
                        // read throws FormatException. The same holds for endDate and dateCreated.
                        aHeader.StartDate = DateTime.Parse(aReader.ReadElementContentAsString());
                        break;

                    // C0305 dateTo
                    case "enddate":
                        aHeader.EndDate = DateTime.Parse(aReader.ReadElementContentAsString());
                        break;

                    // C0309 currencyCode
                    case "curcode":
                        // AuditfileVersion is set to 3 only when curCode, softwareDesc or
                        // softwareVersion is present. A header with none of them leaves the
                        // version at its default.
                        aHeader.AuditfileVersion = 3;
                        aHeader.CurrencyCode = aReader.ReadElementContentAsString();
                        break;

                    // C3010 creationDate
                    case "datecreated":
                        aHeader.Created = DateTime.Parse(aReader.ReadElementContentAsString());
                        break;

                    // C3020 productID
                    case "softwaredesc":
                        aHeader.AuditfileVersion = 3;
                        aHeader.Package = aReader.ReadElementContentAsString();
                        break;

                    // C3030 productVersion - YearVersion
                    case "softwareversion":
                        aHeader.AuditfileVersion = 3;
                        aHeader.Version = aReader.ReadElementContentAsString();
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }
            return aHeader;
        }

        /// <summary>
        /// Reads a journal's id, description, type and offset account. Its transactions and any
        /// other children are skipped, so transactions are only available through ReadTransactions.
        /// </summary>
        public static AF3_Journal ReadJournal(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "journal")
            {
                throw new ArgumentException();
            }

            XML.MoveToNextElement(aReader);

            AF3_Journal aJournal = new AF3_Journal();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "jrnid":
                        aJournal.ID = aReader.ReadElementContentAsString();
                        break;

                    case "desc":
                        aJournal.Description = aReader.ReadElementContentAsString();
                        break;

                    case "jrntp":
                        aJournal.Type = aReader.ReadElementContentAsString();
                        break;

                    case "offsetaccid":
                        aJournal.OffsetAccount = aReader.ReadElementContentAsString();
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            return aJournal;
        }

        /// <summary>
        /// Lazy iterator using the same search pattern as ReadCreditors, here on journal elements
        /// with the exact case-sensitive name. Each yielded journal has been fully read.
        /// </summary>
        public static IEnumerable<AF3_Journal> ReadJournals(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("journal"))
            {
                using (XmlReader subReader = aReader.ReadSubtree())
                {
                    while (subReader.MoveToContent() != XmlNodeType.None)
                    {
                        switch (subReader.Name.ToLowerInvariant())
                        {
                            case "journal":
                                using (XmlReader journalReader = subReader.ReadSubtree())
                                {
                                    yield return ReadJournal(journalReader);
                                }
                                XML.MoveToNextElement(subReader);
                                break;

                            default:
                                subReader.Skip();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the id, description and type of one ledgerAccount element; other children are
        /// skipped.
        /// </summary>
        public static AF3_LedgerAccount ReadLedgerAccount(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "ledgeraccount")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);
            AF3_LedgerAccount aLedgerAccount = new AF3_LedgerAccount();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "accid":
                        aLedgerAccount.ID = aReader.ReadElementContentAsString();
                        break;

                    case "accdesc":
                        aLedgerAccount.Description = aReader.ReadElementContentAsString();
                        break;

                    case "acctp":
                        aLedgerAccount.Type = aReader.ReadElementContentAsString();
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            return aLedgerAccount;
        }

        /// <summary>
        /// Unlike the other iterators, it searches only once. Only the first generalLedger after
        /// the current position is read, and nothing is yielded when there is none. Only
        /// ledgerAccount children are yielded; other children are skipped.
        /// </summary>
        public static IEnumerable<AF3_LedgerAccount> ReadLedgerAccounts(XmlReader aReader)
        {
            if (aReader.ReadToFollowing("generalLedger"))
            {
                using (XmlReader AccsubReader = aReader.ReadSubtree())
                {
                    AccsubReader.MoveToContent();
                    if (AccsubReader.Name.ToLowerInvariant() != "generalledger")
                    {
                        throw new ArgumentException();
                    }
                    XML.MoveToNextElement(AccsubReader);
                    while (AccsubReader.MoveToContent() != XmlNodeType.None)
                    {
                        switch (AccsubReader.Name.ToLowerInvariant())
                        {
                            case "ledgeraccount":
                                using (XmlReader accountReader = AccsubReader.ReadSubtree())
                                {
                                    // Yielded inside the using block, so the subtree reader stays
                                    // open until the caller asks for the next account.
                                    yield return ReadLedgerAccount(accountReader);
                                }
                                XML.MoveToNextElement(AccsubReader);
                                break;

                            default:
                                AccsubReader.Skip();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one transaction and all its trLine children. aJournalID is stored on it because
        /// the journal id sits outside the transaction element.
        /// </summary>
        public static AF3_Transaction ReadTransaction(XmlReader aReader, String aJournalID)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "transaction")
            {
                throw new ArgumentException();
            }

            XML.MoveToNextElement(aReader);

            // The journal id is set before any child is read, so it is present even when the
            // transaction has no other fields.
            AF3_Transaction aTransaction = new AF3_Transaction() {
                JournalID = aJournalID };
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "nr":
                        aTransaction.ID = aReader.ReadElementContentAsString();
                        break;

                    case "desc":
                        aTransaction.Description = aReader.ReadElementContentAsString();
                        break;

                    case "periodnumber":
                        // The period number is kept as text and not parsed.
                        aTransaction.Period = aReader.ReadElementContentAsString();
                        break;

                    case "trdt":
                        // DateTime.Parse applies the current culture's rules; unreadable text
                        // throws FormatException.
                        aTransaction.TransactionDate = DateTime.Parse(aReader.ReadElementContentAsString());
                        break;

                    // An empty amnt here makes Decimal.Parse throw FormatException; it is not
                    // mapped to zero as on a line. The invariant culture sets the decimal separator.
                    case "amnt":
                        aTransaction.Amount = Decimal.Parse(aReader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
                        break;

                    case "amnttp":
                        aTransaction.AmountType = aReader.ReadElementContentAsString();
                        break;

                    case "sourceid":
                        aTransaction.SourceID = aReader.ReadElementContentAsString();
                        break;

                    case "trline":
                        using (XmlReader subReader = aReader.ReadSubtree())
                        {
                            // Lines are appended in file order, one per trLine element.
                            aTransaction.Lines.Add(AF3Reader.ReadTransactionLine(subReader));
                        }
                        XML.MoveToNextElement(aReader);
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }

            return aTransaction;
        }

        /// <summary>
        /// Reads one trLine element into an AF3_TransactionLine; children not listed are skipped.
        /// </summary>
        public static AF3_TransactionLine ReadTransactionLine(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "trline")
            {
                throw new ArgumentException();
            }

            XML.MoveToNextElement(aReader);

            AF3_TransactionLine aTransactionLine = new AF3_TransactionLine();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "nr":
                        aTransactionLine.ID = aReader.ReadElementContentAsString();
                        break;

                    case "accid":
                        aTransactionLine.Account = aReader.ReadElementContentAsString();
                        break;

                    case "docref":
                        aTransactionLine.Reference = aReader.ReadElementContentAsString();
                        break;

                    case "effdate":
                        // DateTime.Parse applies the current culture's rules; unreadable text
                        // throws FormatException.
                        aTransactionLine.EffectiveDate = DateTime.Parse(aReader.ReadElementContentAsString());
                        break;

                    case "desc":
                        aTransactionLine.Description = aReader.ReadElementContentAsString();
                        break;

                    case "amnt":
                        var amount = aReader.ReadElementContentAsString();
                        // An empty amnt becomes zero instead of throwing. Other values use
                        // decimal.Parse with the invariant culture, so "12.50" reads as 12.5 on
                        // every machine.
                        if (amount != "")
                        {
                            aTransactionLine.Amount = decimal.Parse(amount, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            aTransactionLine.Amount = decimal.Zero;
                        }
                        break;

                    case "amnttp":
                        aTransactionLine.AmountType = aReader.ReadElementContentAsString();
                        break;

                    case "custsupid":
                        aTransactionLine.CustSuplID = aReader.ReadElementContentAsString();
                        break;

                    case "invref":
                        aTransactionLine.InvoiceReference = aReader.ReadElementContentAsString();
                        break;

                    case "costid":
                        aTransactionLine.CostID = aReader.ReadElementContentAsString();
                        break;

                    case "prodid":
                        aTransactionLine.ProductID = aReader.ReadElementContentAsString();
                        break;

                    case "projid":
                        aTransactionLine.ProjectID = aReader.ReadElementContentAsString();
                        break;

                    case "artgrpid":
                        aTransactionLine.ArticleGroupID = aReader.ReadElementContentAsString();
                        break;

                    case "qntityid":
                        aTransactionLine.QuantityID = aReader.ReadElementContentAsString();
                        break;

                    case "qntity":
                        // Quantity and its unit id are kept as text, so no number format is
                        // applied to them.
                        aTransactionLine.Quantity = aReader.ReadElementContentAsString();
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }
            return aTransactionLine;
        }

        /// <summary>
        /// Walks every journal after the current position and yields its transactions one by one,
        /// each tagged with that journal's jrnID. Children other than jrnID and transaction are
        /// skipped.
        /// </summary>
        public static IEnumerable<AF3_Transaction> ReadTransactions(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("journal"))
            {
                // Reset for each journal, so no id carries over from the previous journal.
                String journalID = String.Empty;

                using (XmlReader subReader = aReader.ReadSubtree())
                {
                    subReader.MoveToContent();
                    if (subReader.Name.ToLowerInvariant() != "journal")
                    {
                        throw new ArgumentException();
                    }
                    XML.MoveToNextElement(subReader);

                    while (subReader.MoveToContent() != XmlNodeType.None)
                    {
                        switch (subReader.Name.ToLowerInvariant())
                        {
                            case "jrnid":
                                // The id only applies to transactions that come after it in the
                                // file; a transaction placed before jrnID is tagged with the empty
                                // string.
                                journalID = subReader.ReadElementContentAsString();
                                break;

                            case "transaction":
                                using (XmlReader transactionReader = subReader.ReadSubtree())
                                {
                                    // Yielded inside both using blocks; the transaction and all
                                    // its lines are fully read before the caller gets it.
                                    yield return ReadTransaction(transactionReader, journalID);
                                }
                                XML.MoveToNextElement(subReader);
                                break;

                            default:
                                subReader.Skip();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the id, description and the two account ids of one vatCode element; other children
        /// are skipped.
        /// </summary>
        public static AF3_VATCode ReadVatCode(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name.ToLowerInvariant() != "vatcode")
            {
                throw new ArgumentException();
            }
            XML.MoveToNextElement(aReader);

            AF3_VATCode aDeb = new AF3_VATCode();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "vatid":
                        aDeb.VatID = aReader.ReadElementContentAsString();
                        break;

                    case "vatdesc":
                        aDeb.Desc = aReader.ReadElementContentAsString();
                        break;

                    case "vattopayaccid":
                        aDeb.VatToPayAccID = aReader.ReadElementContentAsString();
                        break;

                    case "vattoclaimaccid":
                        aDeb.VatToClaimAccID = aReader.ReadElementContentAsString();
                        break;

                    default:
                        aReader.Skip();
                        break;
                }
            }
            return aDeb;
        }

        /// <summary>
        /// Lazy iterator using the same search pattern as ReadCreditors, on vatCode elements with
        /// the exact case-sensitive name.
        /// </summary>
        public static IEnumerable<AF3_VATCode> ReadVatCodes(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("vatCode"))
            {
                using (XmlReader subReader = aReader.ReadSubtree())
                {
                    while (subReader.MoveToContent() != XmlNodeType.None)
                    {
                        switch (subReader.Name.ToLowerInvariant())
                        {
                            case "vatcode":
                                using (XmlReader vatCodeReader = subReader.ReadSubtree())
                                {
                                    yield return AF3Reader.ReadVatCode(vatCodeReader);
                                }
                                XML.MoveToNextElement(subReader);
                                break;

                            default:
                                subReader.Skip();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called. It passes false, so the reader is not closed from
        /// the finalizer; only the field is cleared.
        /// </summary>
        ~AF3Reader()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Closes the wrapped reader, then stops the finalizer from running later for this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The protected dispose.
        /// </summary>
        /// <param name="aDisposing">
        /// Aan dispose zelf kan alleen worden meegegeven of het object aan het disposen is, omdat dispose ook
        /// wordt gebruikt om de functionaliteit te schoonen.
        /// </param>
        protected virtual void Dispose(Boolean aDisposing)
        {
            // The reader is closed only on an explicit Dispose. A second call does nothing more,
            // because the field is already null after the first one.
            if (aDisposing && this._reader != null)
            {
                this._reader.Close();
            }
            // Once this is null, the properties pass null to the static readers, which fail as
            // soon as they are enumerated.
            this._reader = null;
        }
    }
}
