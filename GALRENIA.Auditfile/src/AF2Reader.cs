/*
 * Reads an XML audit file whose root is AuditFile and whose header declares auditfile version
 * clair2.00.00, and turns its sections into plain objects. The constructor validates the file
 * through CheckFormat, which also consumes the header. Every enumerable property then works on
 * that same forward-only XmlReader, so a section can be read only once, and only if the reader has
 * not already passed it. Each per-record method takes a reader positioned on one element, checks
 * its name and fills an object from the child elements, skipping children it does not know. The
 * enumerating methods find records with ReadToFollowing and pass each one to those methods through
 * ReadSubtree. Nested parts such as addresses, bank accounts and transaction lines are parsed the
 * same way from their own sub-readers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Takes ownership of the XmlReader given to the constructor and closes it in Dispose.
    /// </summary>
    public class AF2Reader : IDisposable
    {
        #region Static Methods
        /// <summary>
        /// Returns true only when the root element is named auditfile in any letter case and the
        /// header's auditfileVersion equals clair2.00.00, also ignoring case. h stays null when the
        /// root check fails. It receives the parsed header whenever ReadHeader ran, even if the
        /// version check then fails. On success the reader is left where ReadHeader stopped, and
        /// callers continue reading from there.
        /// </summary>
        public static bool CheckFormat(XmlReader aReader, out AF2_Header h)
        {
            h = null;

            // Root element should be "AuditFile"
            try
            {
                // Any exception from MoveToContent or from reading the name, such as an
                // XmlException on malformed input before the root, becomes a false result here.
                // Exceptions from the header parsing further down are not caught and reach the
                // caller.
                if (aReader.MoveToContent() != XmlNodeType.Element)
                    return false;
                if (aReader.Name.ToLowerInvariant() != "auditfile")
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            // To AuditFile element
            if (aReader.MoveToContent() != XmlNodeType.Element)
                return false;
            if (aReader.Name.ToLowerInvariant() != "auditfile")
                return false;

            // Read attributes of AuditFile element
            if (aReader.MoveToContent() != XmlNodeType.Element)
                return false;
            if (aReader.HasAttributes)
            {
                for (int i = 0; i < aReader.AttributeCount; i++)
                {
                    aReader.MoveToAttribute(i);
                    string att = aReader.Name.ToLower();
                    string val = aReader.ReadContentAsString();
                }
            }
            if (aReader.MoveToContent() != XmlNodeType.Element)
                return false;

            // Moves off the AuditFile element towards its first child. ReadHeader requires the
            // element reached to be header and throws ArgumentException otherwise, so a file with
            // a different first child fails with an exception rather than returning false.
            TALDAVIA.Base.XML.MoveToNextElement(aReader);
            h = ReadHeader(aReader);
            // The comparison ignores case, so CLAIR2.00.00 also passes. Any other version,
            // including the empty default when the element is missing, returns false while h still
            // holds the header.
            if (h.AuditfileVersion.ToLowerInvariant() != "clair2.00.00")
                return false;
            return true;
        }

        /// <summary>
        /// Parses a streetAddress or postalAddress element and throws ArgumentException for any
        /// other name. It folds number and numberExtention into Street instead of storing them
        /// separately.
        /// </summary>
        public static Address ReadAddress(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "streetAddress") && (aReader.Name != "postalAddress"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            Address result = new Address();
            string houseNr = string.Empty;
            string suffix = string.Empty;
            // Each case consumes its whole element, either through GetStringValue or Skip, and
            // that is what moves the loop forward. The closing address tag matches no case and
            // falls to Skip, after which MoveToContent reports None at the end of the sub-reader.
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name)
                {
                    case "streetname":
                        result.Street = GetStringValue(aReader);
                        break;
                    case "number":
                        houseNr = GetStringValue(aReader);
                        break;
                    case "numberExtention":
                        suffix = GetStringValue(aReader);
                        break;
                    case "city":
                        result.City = GetStringValue(aReader);
                        break;
                    case "postalCode":
                        result.PostalCode = GetStringValue(aReader);
                        break;
                    case "region":
                        result.Region = GetStringValue(aReader);
                        break;
                    case "country":
                        result.Country = GetStringValue(aReader);
                        break;
                    case "property":
                        result.Property = GetStringValue(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }

            // Example: streetname Main, number 12 and numberExtention B give Street "Main 12 B".
            // With no number the result is "Main B". With neither, Street stays the plain street
            // name.
            string adr = (houseNr != "") ? result.Street + " " + houseNr : result.Street;
            result.Street = (suffix != "") ? adr + " " + suffix : adr;
            return result;
        }

        /// <summary>
        /// Returns the text of the last bankAccNr child of a bankAccount element, or an empty
        /// string when there is none. All other children are skipped.
        /// </summary>
        public static string ReadBankAccount(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "bankAccount"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            string result = string.Empty;
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                if (name == "bankAccNr")
                {
                    result = GetStringValue(aReader);
                    // continue bypasses the Skip below, because GetStringValue has already moved
                    // past this element. Skipping as well would swallow the next sibling.
                    continue;
                }
                aReader.Skip();
            }
            return result;
        }

        /// <summary>
        /// Fills an AF2_Creditor from one customerSupplier element. Plain children are read as
        /// text, while address and bank account children are parsed through their own sub-readers.
        /// A text field keeps the last value when its element repeats, but every bankAccount
        /// element adds a list entry.
        /// </summary>
        public static AF2_Creditor ReadCreditor(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "customerSupplier"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            AF2_Creditor result = new AF2_Creditor();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                switch (name)
                {
                    case "custSupID":
                        result.ID = GetStringValue(aReader);
                        break;
                    case "custSupName":
                        result.Name = GetStringValue(aReader);
                        break;
                    case "contact":
                        result.Contact = GetStringValue(aReader);
                        break;
                    case "telephone":
                        result.Telephone = GetStringValue(aReader);
                        break;
                    case "fax":
                        result.Fax = GetStringValue(aReader);
                        break;
                    case "eMail":
                        result.EMail = GetStringValue(aReader);
                        break;
                    case "website":
                        result.Website = GetStringValue(aReader);
                        break;
                    case "commerceNr":
                        result.CommerceNumber = GetStringValue(aReader);
                        break;
                    case "taxRegIdent":
                        result.VATNumber = GetStringValue(aReader);
                        break;
                    case "streetAddress":
                        // Disposing the sub-reader leaves aReader on the address's end tag, so
                        // XML.MoveToNextElement is called to move past it before the loop reads
                        // the next child.
                        using (XmlReader adr = aReader.ReadSubtree())
                            result.StreetAddress = ReadAddress(adr);
                        XML.MoveToNextElement(aReader);
                        break;
                    case "postalAddress":
                        using (XmlReader adr = aReader.ReadSubtree())
                            result.PostalAddress = ReadAddress(adr);
                        XML.MoveToNextElement(aReader);
                        break;
                    case "bankAccount":
                        using (XmlReader adr = aReader.ReadSubtree())
                            result.BankAccountNumber.Add(ReadBankAccount(adr));
                        XML.MoveToNextElement(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Lazily yields one AF2_Creditor per customerSupplier element, from the current reader
        /// position to the end of the document. Nothing is read until enumeration starts. Each
        /// outer pass wraps the found element in a subtree whose first node is that element, so the
        /// inner loop handles that record. Closing the subtree leaves aReader on the record's end
        /// tag, and ReadToFollowing searches for the next record from there.
        /// </summary>
        public static IEnumerable<AF2_Creditor> ReadCreditors(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("customerSupplier"))
            {
                using (XmlReader subtree = aReader.ReadSubtree())
                {
                    while (subtree.MoveToContent() != XmlNodeType.None)
                    {
                        string name = subtree.Name;
                        if (name != "customerSupplier")
                        {
                            subtree.Skip();
                            continue;
                        }

                        using (XmlReader trans = subtree.ReadSubtree())
                            yield return ReadCreditor(trans);
                        XML.MoveToNextElement(subtree);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same scan as ReadCreditors over the same customerSupplier elements, but builds
        /// AF2_Debtor objects. Nothing in the XML is checked to tell debtors from creditors, so the
        /// list a record lands in depends only on which property the caller enumerates.
        /// </summary>
        public static IEnumerable<AF2_Debtor> ReadDebitors(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("customerSupplier"))
            {
                using (XmlReader subtree = aReader.ReadSubtree())
                {
                    while (subtree.MoveToContent() != XmlNodeType.None)
                    {
                        string name = subtree.Name;
                        if (name != "customerSupplier")
                        {
                            subtree.Skip();
                            continue;
                        }

                        using (XmlReader trans = subtree.ReadSubtree())
                            yield return ReadDebtor(trans);
                        XML.MoveToNextElement(subtree);
                    }
                }
            }
        }

        /// <summary>
        /// Parses field for field the same way as ReadCreditor, producing an AF2_Debtor.
        /// </summary>
        public static AF2_Debtor ReadDebtor(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "customerSupplier"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            AF2_Debtor result = new AF2_Debtor();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                switch (name)
                {
                    case "custSupID":
                        result.ID = GetStringValue(aReader);
                        break;
                    case "custSupName":
                        result.Name = GetStringValue(aReader);
                        break;
                    case "contact":
                        result.Contact = GetStringValue(aReader);
                        break;
                    case "telephone":
                        result.Telephone = GetStringValue(aReader);
                        break;
                    case "fax":
                        result.Fax = GetStringValue(aReader);
                        break;
                    case "eMail":
                        result.EMail = GetStringValue(aReader);
                        break;
                    case "website":
                        result.Website = GetStringValue(aReader);
                        break;
                    case "commerceNr":
                        result.CommerceNumber = GetStringValue(aReader);
                        break;
                    case "taxRegIdent":
                        result.VATNumber = GetStringValue(aReader);
                        break;
                    case "streetAddress":
                        using (XmlReader adr = aReader.ReadSubtree())
                            result.StreetAddress = ReadAddress(adr);
                        XML.MoveToNextElement(aReader);
                        break;
                    case "postalAddress":
                        using (XmlReader adr = aReader.ReadSubtree())
                            result.PostalAddress = ReadAddress(adr);
                        XML.MoveToNextElement(aReader);
                        break;
                    case "bankAccount":
                        using (XmlReader adr = aReader.ReadSubtree())
                            result.BankAccountNumber.Add(ReadBankAccount(adr));
                        XML.MoveToNextElement(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Matches the header element and its children ignoring letter case. It is given the
        /// document reader itself rather than a sub-reader, so the loop does not stop at header's
        /// end tag. That tag and later siblings are skipped until a generalLedger element is
        /// reached, and any sibling with a matching name is also read into the header. It returns
        /// on that generalLedger start tag, or reads to the end of the document when there is none.
        /// </summary>
        public static AF2_Header ReadHeader(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name.ToLowerInvariant() != "header"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            AF2_Header result = new AF2_Header();
            // The company address arrives as separate flat children. They are collected here and
            // attached as StreetAddress at either exit below.
            Address    adr = new Address();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                switch (aReader.Name.ToLowerInvariant())
                {
                    case "fiscalyear":
                        // Int32.Parse is not guarded, unlike the dates below. An empty or
                        // non-numeric fiscalYear throws FormatException out of CheckFormat and out
                        // of the constructor.
                        result.FiscalYear = Int32.Parse(GetStringValue(aReader));
                        break;
                    case "startdate":
                        // A date that fails to parse with the current culture falls back to
                        // MinValue for startDate and dateCreated and to MaxValue for endDate. This
                        // gives an open-ended period instead of an error.
                        try
                        {
                            result.StartDate = DateTime.Parse(GetStringValue(aReader));
                        }
                        catch (Exception)
                        {
                            result.StartDate = DateTime.MinValue;
                        }
                        break;
                    case "enddate":
                        try
                        {
                            result.EndDate = DateTime.Parse(GetStringValue(aReader));
                        }
                        catch (Exception)
                        {
                            result.EndDate = DateTime.MaxValue;
                        }
                        break;
                    case "currencycode":
                        result.CurrencyCode = GetStringValue(aReader);
                        break;
                    case "datecreated":
                        try
                        {
                            result.Created = DateTime.Parse(GetStringValue(aReader));
                        }
                        catch (Exception)
                        {
                            result.Created = DateTime.MinValue;
                        }
                        break;
                    case "productid":
                        result.Package = GetStringValue(aReader);
                        break;
                    case "productversion":
                        result.Version = GetStringValue(aReader);
                        break;
                    case "auditfileversion":  // mss typo in exact online XAF
                    case "auditfileversíon":
                        result.AuditfileVersion = GetStringValue(aReader);
                        break;
                    case "companyid":
                        result.CompanyID = GetStringValue(aReader);
                        // A present but empty companyID becomes a single space, so it differs both
                        // from an empty string and from the constructor's default of "1".
                        if (result.CompanyID.Length == 0)
                            result.CompanyID = " ";
                        break;
                    case "taxregistrationnr":
                        result.TaxRegionId = GetStringValue(aReader);
                        break;
                    case "companyname":
                        result.CompanyName = GetStringValue(aReader);
                        break;
                    case "companyaddress":
                        adr.Street = GetStringValue(aReader);
                        break;
                    case "companycity":
                        adr.City = GetStringValue(aReader);
                        break;
                    case "companypostalcode":
                        adr.PostalCode = GetStringValue(aReader);
                        break;
                    // Returning before reading generalLedger leaves the reader on its start tag,
                    // and ReadLedgerAccounts checks for exactly that position.
                    case "generalledger":
                        result.StreetAddress = adr;
                        return result;
                    default:
                        aReader.Skip(); 
                        break;
                }
            }
            result.StreetAddress = adr;
            return result;
        }

        /// <summary>
        /// Reads only the journal's own descriptive children. Its transaction children fall to
        /// Skip; ReadTransactions reads them in a separate pass.
        /// </summary>
        public static AF2_Journal ReadJournal(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "journal"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            AF2_Journal result = new AF2_Journal();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                switch (name)
                {
                    case "jrnID":
                        result.ID = GetStringValue(aReader);
                        break;
                    case "desc":
                        result.Description = GetStringValue(aReader);
                        break;
                    case "jrnTp":
                        result.Type = GetStringValue(aReader);
                        break;
                    case "offsetAccID":
                        result.OffsetAccount = GetStringValue(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same lazy pattern as ReadCreditors, keyed on journal elements.
        /// </summary>
        public static IEnumerable<AF2_Journal> ReadJournals(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("journal"))
            {
                using (XmlReader subtree = aReader.ReadSubtree())
                {
                    while (subtree.MoveToContent() != XmlNodeType.None)
                    {
                        string name = subtree.Name;
                        if (name != "journal")
                        {
                            subtree.Skip();
                            continue;
                        }

                        using (XmlReader journal = subtree.ReadSubtree())
                            yield return ReadJournal(journal);
                        XML.MoveToNextElement(subtree);
                    }
                }
            }
        }

        /// <summary>
        /// Fills an AF2_LedgerAccount from one ledgerAccount element. A missing accTp leaves the
        /// constructor's default type.
        /// </summary>
        public static AF2_LedgerAccount ReadLedgerAccount(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "ledgerAccount"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            AF2_LedgerAccount result = new AF2_LedgerAccount();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                switch (name)
                {
                    case "accID":
                        result.ID = GetStringValue(aReader);
                        break;
                    case "accDesc":
                        result.Description = GetStringValue(aReader);
                        break;
                    case "accTp":
                        result.Type = GetStringValue(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first generalLedger at or after the current position is read; ledgerAccount
        /// elements outside it are not returned.
        /// </summary>
        public static IEnumerable<AF2_LedgerAccount> ReadLedgerAccounts(XmlReader aReader)
        {
            // After construction the header scan has already stopped on a generalLedger start tag.
            // ReadToFollowing reads forward before it matches, so it would pass over that element;
            // the current node is therefore tested first.
            if ((aReader.NodeType == XmlNodeType.Element && aReader.Name == "generalLedger")
                || aReader.ReadToFollowing("generalLedger"))
            {
                using (XmlReader subtree = aReader.ReadSubtree())
                {
                    subtree.MoveToContent();
                    if ((subtree.Name != "generalLedger"))
                        throw new ArgumentException();

                    TALDAVIA.Base.XML.MoveToNextElement(subtree);

                    // Children other than ledgerAccount are skipped whole, including the closing
                    // generalLedger tag, which leads to the end of the sub-reader.
                    while (subtree.MoveToContent() != XmlNodeType.None)
                    {
                        string name = subtree.Name;
                        if (name != "ledgerAccount")
                        {
                            subtree.Skip();
                            continue;
                        }

                        using (XmlReader ledgerItem = subtree.ReadSubtree())
                            yield return ReadLedgerAccount(ledgerItem);
                        XML.MoveToNextElement(subtree);
                    }
                }
            }
        }

        /// <summary>
        /// aJournalID is stamped on the result. trDt is parsed with the current culture and amnt with
        /// the invariant culture; both throw on empty or malformed text.
        /// </summary>
        public static AF2_Transaction ReadTransaction(XmlReader aReader, string aJournalID)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "transaction"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            // The journal ID is set before any child is read, so it is present even on a
            // transaction with no children.
            AF2_Transaction result = new AF2_Transaction() { JournalID = aJournalID };
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                switch (name)
                {
                    case "nr":
                        result.ID = GetStringValue(aReader);
                        break;
                    case "desc":
                        result.Description = GetStringValue(aReader);
                        break;
                    case "periodNumber":
                        result.Period = GetStringValue(aReader);
                        break;
                    case "trDt":
                        result.TransactionDate = DateTime.Parse(GetStringValue(aReader));
                        break;
                    case "amnt":
                        result.Amount = Decimal.Parse(GetStringValue(aReader), CultureInfo.InvariantCulture);
                        break;
                    case "amntTp":
                        result.AmountType = GetStringValue(aReader);
                        break;
                    case "sourceID":
                        result.SourceID = GetStringValue(aReader);
                        break;
                    case "trLine":
                        // Each trLine adds one AF2_TransactionLine, in document order. Closing the
                        // line's sub-reader leaves aReader on its end tag, so it is moved past it
                        // next.
                        using (XmlReader line = aReader.ReadSubtree())
                            result.Lines.Add(ReadTransactionLine(line));
                        XML.MoveToNextElement(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Fills one AF2_TransactionLine from a trLine element. effDate is parsed with the current
        /// culture and throws on empty or malformed text, while amnt accepts an empty element.
        /// </summary>
        public static AF2_TransactionLine ReadTransactionLine(XmlReader aReader)
        {
            aReader.MoveToContent();
            if (aReader.Name != "trLine")
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            AF2_TransactionLine result = new AF2_TransactionLine();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                switch (name)
                {
                    case "nr":
                        result.ID = GetStringValue(aReader);
                        break;
                    case "accID":
                        result.Account = GetStringValue(aReader);
                        break;
                    case "docRef":
                        result.Reference = GetStringValue(aReader);
                        break;
                    case "effDate":
                        result.EffectiveDate = DateTime.Parse(GetStringValue(aReader));
                        break;
                    case "desc":
                        result.Description = GetStringValue(aReader);
                        break;
                    case "amnt":
                        string s = GetStringValue(aReader);
                        // An empty amnt element yields 0 instead of an exception. Non-empty text
                        // is parsed with the invariant culture, where the comma is a group
                        // separator, so "1,250.00" gives 1250.00.
                        if (s != "")
                            result.Amount = Decimal.Parse(s, CultureInfo.InvariantCulture);
                        else
                            result.Amount = 0.0M;
                        break;
                    case "amntTp":
                        result.AmountType = GetStringValue(aReader);
                        break;
                    case "custSupID":
                        result.CustSuplID = GetStringValue(aReader);
                        break;
                    case "invRef":
                        result.InvoiceReference = GetStringValue(aReader);
                        break;
                    case "costID":
                        result.CostID = GetStringValue(aReader);
                        break;
                    case "prodID":
                        result.ProductID = GetStringValue(aReader);
                        break;
                    case "projID":
                        result.ProjectID = GetStringValue(aReader);
                        break;
                    case "artGrpID":
                        result.ArticleGroupID = GetStringValue(aReader);
                        break;
                    case "qntityID":
                        result.QuantityID = GetStringValue(aReader);
                        break;
                    case "qntity":
                        // Quantity is stored as the raw text; no number parsing happens here.
                        result.Quantity = GetStringValue(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Lazily yields every transaction of every journal from the current reader position on,
        /// each stamped with its journal's jrnID. The ID used is whatever jrnID has been read so
        /// far inside the same journal, so a transaction that precedes jrnID gets an empty string.
        /// id is reset for each journal, so one journal's ID never carries into the next.
        /// </summary>
        public static IEnumerable<AF2_Transaction> ReadTransactions(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("journal"))
            {
                string id = string.Empty;
                using (XmlReader subtree = aReader.ReadSubtree())
                {
                    subtree.MoveToContent();
                    if ((subtree.Name != "journal"))
                        throw new ArgumentException();

                    TALDAVIA.Base.XML.MoveToNextElement(subtree);

                    while (subtree.MoveToContent() != XmlNodeType.None)
                    {
                        string name = subtree.Name;
                        if (name == "jrnID")
                            id = subtree.ReadElementContentAsString();
                        else if (name == "transaction")
                        {
                            using (XmlReader trans = subtree.ReadSubtree())
                                yield return ReadTransaction(trans, id);
                            // Closing the transaction sub-reader leaves the journal sub-reader on
                            // the transaction's end tag, which is moved past before the next
                            // child.
                            TALDAVIA.Base.XML.MoveToNextElement(subtree);
                        }
                        else
                            subtree.Skip();
                    }
                }
            }
        }

        /// <summary>
        /// Fills an AF2_VATCode from one vatCode element, using the same consume-each-child loop as
        /// ReadAddress.
        /// </summary>
        public static AF2_VATCode ReadVatCode(XmlReader aReader)
        {
            aReader.MoveToContent();
            if ((aReader.Name != "vatCode"))
                throw new ArgumentException();

            XML.MoveToNextElement(aReader);

            AF2_VATCode result = new AF2_VATCode();
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string name = aReader.Name;
                switch (name)
                {
                    case "vatID":
                        result.VatID = GetStringValue(aReader);
                        break;
                    case "vatDesc":
                        result.Desc = GetStringValue(aReader);
                        break;
                    case "vatToPayAccID":
                        result.VatToPayAccID = GetStringValue(aReader);
                        break;
                    case "vatToClaimAccID":
                        result.VatToClaimAccID = GetStringValue(aReader);
                        break;
                    default:
                        aReader.Skip();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same lazy pattern as ReadCreditors, keyed on vatCode elements.
        /// </summary>
        public static IEnumerable<AF2_VATCode> ReadVatCodes(XmlReader aReader)
        {
            while (aReader.ReadToFollowing("vatCode"))
            {
                using (XmlReader subtree = aReader.ReadSubtree())
                {
                    while (subtree.MoveToContent() != XmlNodeType.None)
                    {
                        string name = subtree.Name;
                        if (name != "vatCode")
                        {
                            subtree.Skip();
                            continue;
                        }

                        using (XmlReader vat = subtree.ReadSubtree())
                            yield return ReadVatCode(vat);
                        XML.MoveToNextElement(subtree);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current element's text and moves past its end tag, which is what lets each
        /// parsing loop advance. An empty element yields an empty string. An element with child
        /// elements makes ReadElementContentAsString throw an XmlException.
        /// </summary>
        public static string GetStringValue(XmlReader  aReader)
        {
            return aReader.ReadElementContentAsString();
        }
        #endregion

        #region Ctors and Dtor
        /// <summary>
        /// Validation consumes the header from aReader, so the properties start wherever
        /// CheckFormat left the reader: on the generalLedger start tag when one exists. A root or
        /// version mismatch throws System.Exception with the *ER01* message. A header that fails to
        /// parse throws its own exception instead.
        /// </summary>
        public AF2Reader(XmlReader aReader)
        {
            _reader = aReader;
            AF2_Header h = new AF2_Header();
            if (!CheckFormat(_reader, out h))
                throw new System.Exception("*ER01* File is not a correct formatted XAF 2.0 xml-file");
        }

        /// <summary>
        /// The finalizer passes false, so it only drops the reference and does not call Close on a
        /// reader that may already have been finalized.
        /// </summary>
        ~AF2Reader()
        {
            Dispose(false);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Closes the reader given to the constructor. Afterwards _reader is null, so the
        /// properties must be enumerated before disposing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Each access builds a new lazy iterator over the shared reader; nothing is read until
        /// enumeration, and each enumeration continues from wherever the previous one left the
        /// reader. Debtors and Creditors look for the same customerSupplier elements, and Journals
        /// and Transactions both look for journal elements. So only the first of each pair to be
        /// enumerated receives them.
        /// </summary>
        public IEnumerable<AF2_Debtor>              Debtors => ReadDebitors(_reader);
        public IEnumerable<AF2_Creditor>            Creditors => ReadCreditors(_reader);
        public IEnumerable<AF2_VATCode>             VatCodes => ReadVatCodes(_reader);
        public IEnumerable<AF2_Journal>             Journals => ReadJournals(_reader);
        public IEnumerable<AF2_Transaction>         Transactions => ReadTransactions(_reader);
        public IEnumerable<AF2_LedgerAccount>       LedgerAccounts => ReadLedgerAccounts(_reader);
        #endregion

        #region Protected Methods
        /// <summary>
        /// _reader is cleared on both paths, so a second Dispose finds it null and does not call
        /// Close again.
        /// </summary>
        protected virtual void Dispose(bool aDisposing)
        {
            if (aDisposing)
            {
                if (_reader != null)
                    _reader.Close();
            }
            _reader = null;
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// The single forward-only reader shared by every property. It is owned by this instance
        /// and closed in Dispose.
        /// </summary>
        private XmlReader _reader = null;
        #endregion
    }
}
