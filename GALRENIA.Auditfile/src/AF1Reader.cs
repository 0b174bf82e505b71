/*
 * Reads an XML audit file with forward-only XmlReader cursors and turns its elements into AF1
 * record objects: customer/supplier records (as debtors or creditors), VAT codes, journals,
 * transactions with their lines, and general-ledger accounts. CheckFormat separately checks a
 * fixed-width header line and ReadHeader parses it. Each plural Read method is a lazy iterator
 * that finds the next matching element with ReadToFollowing, wraps it in a subtree reader and
 * hands that to the single-record Read method. The single-record method walks the children by name
 * and skips the rest. All iterators advance the same forward-only reader, so each enumeration
 * starts where the last one stopped, and the reader moves only as items are pulled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using TALDAVIA.Base;

namespace TALDAVIA.DC {
  public class AF1Reader : IDisposable {
    /// <summary>
    /// Shared by every enumeration property below; Dispose(true) closes it, while the finalizer
    /// path only drops the reference.
    /// </summary>
    private XmlReader _reader = null;

    /// <summary>
    /// Each property builds a fresh lazy iterator over the shared reader, so nothing is read until
    /// enumeration. Debtors and Creditors both look for customerSupplier elements, so enumerating
    /// one after the other finds only the elements the first left unread.
    /// </summary>
    public IEnumerable<AF1_Debtor> Debtors { get { return AF1Reader.ReadDebitors(_reader); } }
    public IEnumerable<AF1_Creditor> Creditors { get { return AF1Reader.ReadCreditors(_reader); } }
    public IEnumerable<AF1_VATCode> VatCodes { get { return AF1Reader.ReadVatCodes(_reader); } }
    public IEnumerable<AF1_Journal> Journals { get { return AF1Reader.ReadJournals(_reader); } }
    public IEnumerable<AF1_Transaction> Transactions { get { return AF1Reader.ReadTransactions(_reader); } }
    public IEnumerable<AF1_LedgerAccount> LedgerAccounts { get { return AF1Reader.ReadLedgerAccounts(_reader); } }

    /// <summary>
    /// Returns true and a parsed header only when the file's first line starts with the expected
    /// 12-character tag; otherwise it returns false with an empty AF1_Header.
    /// </summary>
    public static Boolean CheckFormat(String fileName, out AF1_Header h) {
      String s = String.Empty;
      try {
        // Only the first line is read, decoded with the platform default encoding rather than
        // UTF-8.
        StreamReader sr = new System.IO.StreamReader(fileName, Encoding.Default);
        s = sr.ReadLine() ?? String.Empty;
        sr.Close();
      } catch (Exception) {
        h = new AF1_Header();

        return (false);
      }
      // Padding to 15 keeps Substring(0, 12) in range for a short first line. An empty file reads
      // as String.Empty, pads to blanks and then fails the comparison below.
      s = s.PadRight(15);
      // Lowercasing first makes the check case-insensitive, so a line starting "CLAIR1.00.00"
      // passes as well.
      if (s.Substring(0, 12).ToLowerInvariant() != "clair1.00.00") {
        h = new AF1_Header();
        return (false);
      }
      // The padded line goes to ReadHeader, which pads it again and cuts it into fixed-width
      // fields.
      h = ReadHeader(s);
      return (true);
    }

    /// <summary>
    /// Expects a reader positioned at a streetAddress or postalAddress element, normally a subtree
    /// reader, and collects its known children into one Address.
    /// </summary>
    public static Address ReadAddress(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      // Both address kinds share one layout, so either element name is accepted and anything else
      // throws ArgumentException.
      if (((aReader.Name != "streetAddress") && (aReader.Name != "postalAddress"))) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      Address a = new Address();
      // House number and extension are kept apart and joined onto the street after the loop,
      // because they may appear before or after streetname.
      String n = String.Empty;
      String nx = String.Empty;
      // GetStringValue moves past each child it reads. When the reader lands on the address's own
      // end tag, the default branch skips it, which runs the subtree reader to its end and stops
      // the loop.
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "streetname": {
              a.Street = GetStringValue(aReader);
              break;
            }
          case "number": {
              n = GetStringValue(aReader);
              break;
            }
          case "numberExtention": {
              nx = GetStringValue(aReader);
              break;
            }
          case "city": {
              a.City = GetStringValue(aReader);
              break;
            }
          case "postalCode": {
              a.PostalCode = GetStringValue(aReader);
              break;
            }
          case "region": {
              a.Region = GetStringValue(aReader);
              break;
            }
          case "property": {
              a.Property = GetStringValue(aReader);
              break;
            }
          case "country": {
              a.Country = GetStringValue(aReader);
              break;
            }
          // Unknown children are skipped whole, including any nested content. A repeated known
          // child simply overwrites the earlier value.
          default: {
              aReader.Skip();
              break;
            }
        }
      }
      // Parts are joined with single spaces and only when non-empty. For example, streetname
      // "Main", number "12" and numberExtention "A" give "Main 12 A", while an empty number with
      // extension "A" gives "Main A".
      String s = n != "" ? a.Street + " " + n : a.Street;
      a.Street = nx != "" ? s + " " + nx : s;
      return a;
    }

    /// <summary>
    /// Returns the text of the last bankAccNr child, or String.Empty when there is none; other
    /// children are ignored.
    /// </summary>
    public static String ReadBankAccount(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      if ((aReader.Name != "bankAccount")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      String res = String.Empty;
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "bankAccNr": {
              res = GetStringValue(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }
      return res;
    }

    /// <summary>
    /// Maps one customerSupplier element into an AF1_Creditor. The mapping is the same as
    /// ReadDebtor; only the result type differs.
    /// </summary>
    public static AF1_Creditor ReadCreditor(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      if ((aReader.Name != "customerSupplier")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      AF1_Creditor f = new AF1_Creditor();
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "custSupID": {
              f.ID = GetStringValue(aReader);
              break;
            }
          case "custSupName": {
              f.Name = GetStringValue(aReader);
              break;
            }
          case "contact": {
              f.Contact = GetStringValue(aReader);
              break;
            }
          case "telephone": {
              f.Telephone = GetStringValue(aReader);
              break;
            }
          case "fax": {
              f.Fax = GetStringValue(aReader);
              break;
            }
          case "eMail": {
              f.EMail = GetStringValue(aReader);
              break;
            }
          case "website": {
              f.Website = GetStringValue(aReader);
              break;
            }
          case "commerceNr": {
              f.CommerceNumber = GetStringValue(aReader);
              break;
            }
          case "taxRegIdent": {
              f.VATNumber = GetStringValue(aReader);
              break;
            }
          // Nested structures are read through ReadSubtree, so ReadAddress cannot move past its
          // own element. Disposing the subtree reader leaves the outer reader on that element's
          // end tag before the loop continues.
          case "streetAddress": {
              using (XmlReader xr = aReader.ReadSubtree()) {
                f.StreetAddress = AF1Reader.ReadAddress(xr);
              }
              TALDAVIA.Base.XML.MoveToNextElement(aReader);
              break;
            }
          case "postalAddress": {
              using (XmlReader xr2 = aReader.ReadSubtree()) {
                f.PostalAddress = AF1Reader.ReadAddress(xr2);
              }
              TALDAVIA.Base.XML.MoveToNextElement(aReader);
              break;
            }
          // Each bankAccount element adds one entry to the list, unlike the scalar fields, where a
          // later element replaces an earlier one.
          case "bankAccount": {
              using (XmlReader xr3 = aReader.ReadSubtree()) {
                f.BankAccountNumber.Add(AF1Reader.ReadBankAccount(xr3));
              }
              TALDAVIA.Base.XML.MoveToNextElement(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }

      return f;
    }

    /// <summary>
    /// Yields one AF1_Creditor for every customerSupplier element found from the reader's current
    /// position onward, without filtering by any field.
    /// </summary>
    public static IEnumerable<AF1_Creditor> ReadCreditors(System.Xml.XmlReader aReader) {
      while (aReader.ReadToFollowing("customerSupplier")) {
        // The yield sits inside both using blocks, so the subtree readers stay open while the
        // caller handles each item. Disposing the enumerator early disposes them as well.
        using (XmlReader xr = aReader.ReadSubtree()) {
          while (xr.MoveToContent() != XmlNodeType.None) {
            switch (xr.Name) {
              case "customerSupplier": {
                  using (XmlReader yr = xr.ReadSubtree()) {
                    yield return AF1Reader.ReadCreditor(yr);
                  }
                  // After the record's subtree reader closes, the outer subtree is left at the
                  // record's end. The loop then ends when that subtree reports XmlNodeType.None,
                  // and ReadToFollowing resumes the search on the main reader.
                  TALDAVIA.Base.XML.MoveToNextElement(xr);
                  break;
                }
              default: {
                  xr.Skip();
                  break;
                }
            }
          } // end while
        }
      }
      yield break;
    }

    /// <summary>
    /// Reads the same customerSupplier elements as ReadCreditors but builds AF1_Debtor objects, so
    /// which list a record lands in depends only on which method the caller uses.
    /// </summary>
    public static IEnumerable<AF1_Debtor> ReadDebitors(System.Xml.XmlReader aReader) {
      while (aReader.ReadToFollowing("customerSupplier")) {
        using (XmlReader xr = aReader.ReadSubtree()) {
          while (xr.MoveToContent() != XmlNodeType.None) {
            switch (xr.Name) {
              case "customerSupplier": {
                  using (XmlReader yr = xr.ReadSubtree()) {
                    yield return AF1Reader.ReadDebtor(yr);
                  }
                  TALDAVIA.Base.XML.MoveToNextElement(xr);
                  break;
                }
              default: {
                  xr.Skip();
                  break;
                }
            }
          } // end while
        }
      }
      yield break;
    }

    /// <summary>
    /// Maps one customerSupplier element into an AF1_Debtor with the same child-to-field mapping as
    /// ReadCreditor.
    /// </summary>
    public static AF1_Debtor ReadDebtor(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      if ((aReader.Name != "customerSupplier")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      AF1_Debtor f = new AF1_Debtor();
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "custSupID": {
              f.ID = GetStringValue(aReader);
              break;
            }
          case "custSupName": {
              f.Name = GetStringValue(aReader);
              break;
            }
          case "contact": {
              f.Contact = GetStringValue(aReader);
              break;
            }
          case "telephone": {
              f.Telephone = GetStringValue(aReader);
              break;
            }
          case "fax": {
              f.Fax = GetStringValue(aReader);
              break;
            }
          case "eMail": {
              f.EMail = GetStringValue(aReader);
              break;
            }
          case "website": {
              f.Website = GetStringValue(aReader);
              break;
            }
          case "commerceNr": {
              f.CommerceNumber = GetStringValue(aReader);
              break;
            }
          case "taxRegIdent": {
              f.VATNumber = GetStringValue(aReader);
              break;
            }
          case "streetAddress": {
              using (XmlReader xr = aReader.ReadSubtree()) {
                f.StreetAddress = AF1Reader.ReadAddress(xr);
              }
              TALDAVIA.Base.XML.MoveToNextElement(aReader);
              break;
            }
          case "postalAddress": {
              using (XmlReader xr2 = aReader.ReadSubtree()) {
                f.PostalAddress = AF1Reader.ReadAddress(xr2);
              }
              TALDAVIA.Base.XML.MoveToNextElement(aReader);
              break;
            }
          case "bankAccount": {
              using (XmlReader xr3 = aReader.ReadSubtree()) {
                f.BankAccountNumber.Add(AF1Reader.ReadBankAccount(xr3));
              }
              TALDAVIA.Base.XML.MoveToNextElement(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }
      return f;
    }

    /// <summary>
    /// Cuts a fixed-width header line into fields by character position and trims each one.
    /// </summary>
    public static AF1_Header ReadHeader(String header) {
      // Padding to 280 keeps every Substring below in range. A line that holds only the
      // 12-character tag therefore gives blank fields and CompanyID "0".
      header = header.PadRight(280, ' ');
      AF1_Header f = new AF1_Header();
      TALDAVIA.Address a = new Address();
      f.AuditfileVersion = header.Substring(0, 12).Trim();
      f.Package = header.Substring(12, 50).Trim();
      f.CompanyID = header.Substring(62, 20).Trim();
      // An empty company ID is stored as "0", so the field is never left empty.
      if (f.CompanyID == String.Empty) {
        f.CompanyID = "0";
      }
      // Characters 232–241 are parsed with Convert.ToDateTime, which uses the current culture. A
      // blank or unparsable date becomes DateTime.MinValue instead of failing.
      try {
        f.Created = Convert.ToDateTime(header.Substring(232, 10));
      } catch (Exception) {
        f.Created = DateTime.MinValue;
      }
      // Version takes the same 50 characters as Package.
      f.Version = header.Substring(12, 50).Trim();
      f.CompanyName = header.Substring(112, 50).Trim();
      a.Street = header.Substring(162, 30).Trim();
      a.City = header.Substring(192, 30).Trim();
      f.HasPackageBeenSeenBefore = false;
      f.StreetAddress = a;
      // The software type is identified from the package text and the 15 characters at position
      // 82. That same slice is then handed to CorrectFinancialYear.
      AF1Corrections.enmSoftwareType t1 = AF1Corrections.GetAuditfileIdentification(header.Substring(12, 50), String.Empty, header.Substring(82, 15));
      // Unlike the created date, a corrected year that Convert.ToInt16 cannot convert is not
      // caught here, so the exception leaves the method.
      f.FiscalYear = Convert.ToInt16(AF1DB.CorrectFinancialYear(header.Substring(82, 15), t1));
      return f;
    }

    /// <summary>
    /// Maps one journal element into an AF1_Journal. Child transaction elements fall into the
    /// default branch and are skipped, so this reads only the journal's own fields.
    /// </summary>
    public static AF1_Journal ReadJournal(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      if ((aReader.Name != "journal")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      AF1_Journal f = new AF1_Journal();
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "jrnID": {
              f.ID = GetStringValue(aReader);
              break;
            }
          case "desc": {
              f.Description = GetStringValue(aReader);
              break;
            }
          case "jrnTp": {
              f.Type = GetStringValue(aReader);
              break;
            }
          case "offsetAccID": {
              f.OffsetAccount = GetStringValue(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }

      return f;
    }

    /// <summary>
    /// Yields one AF1_Journal per journal element, with the same subtree pattern as ReadCreditors.
    /// The transactions inside each journal are passed over, not read.
    /// </summary>
    public static IEnumerable<AF1_Journal> ReadJournals(System.Xml.XmlReader aReader) {
      while (aReader.ReadToFollowing("journal")) {
        using (XmlReader xr = aReader.ReadSubtree()) {
          while (xr.MoveToContent() != XmlNodeType.None) {
            switch (xr.Name) {
              case "journal": {
                  using (XmlReader yr = xr.ReadSubtree()) {
                    yield return AF1Reader.ReadJournal(yr);
                  }
                  TALDAVIA.Base.XML.MoveToNextElement(xr);
                  break;
                }
              default: {
                  xr.Skip();
                  break;
                }
            }
          } // end while
        }
      }
      yield break;
    }

    public static AF1_LedgerAccount ReadLedgerAccount(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      if ((aReader.Name != "ledgerAccount")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      AF1_LedgerAccount r = new AF1_LedgerAccount();
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "accID": {
            r.ID = GetStringValue(aReader);
            break;
          }
          case "accDesc": {
              r.Description = GetStringValue(aReader);
              break;
            }
          case "accTp": {
              r.Type = GetStringValue(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }

      return r;
    }

    /// <summary>
    /// Only the first generalLedger element is searched, because this is an if rather than a loop.
    /// Its ledgerAccount children are yielded in order, and other children are skipped.
    /// </summary>
    public static IEnumerable<AF1_LedgerAccount> ReadLedgerAccounts(System.Xml.XmlReader aReader) {
      if (aReader.ReadToFollowing("generalLedger")) {
        using (XmlReader xr = aReader.ReadSubtree()) {
          xr.MoveToContent();
          if ((xr.Name != "generalLedger")) {
            throw new ArgumentException();
          }
          // This reader checks and steps past the generalLedger root before looping, so only its
          // children reach the switch. The other list readers instead match their root element
          // inside the switch.
          TALDAVIA.Base.XML.MoveToNextElement(xr);
            while (xr.MoveToContent() != XmlNodeType.None) {
            switch (xr.Name) {
              case "ledgerAccount": {
                  using (XmlReader yr = xr.ReadSubtree()) {
                    yield return AF1Reader.ReadLedgerAccount(yr);
                  }
                  TALDAVIA.Base.XML.MoveToNextElement(xr);
                  break;
                }
              default: {
                  xr.Skip();
                  break;
                }
            }
          } // end while
        }
      }
      yield break;
    }

    /// <summary>
    /// Builds one AF1_Transaction tagged with the journal ID supplied by the caller. Its trLine
    /// children are collected in document order.
    /// </summary>
    public static AF1_Transaction ReadTransaction(System.Xml.XmlReader aReader, String aJournalID) {
      aReader.MoveToContent();
      if ((aReader.Name != "transaction")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      AF1_Transaction t = new AF1_Transaction() { JournalID = aJournalID };
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "nr": {
              t.ID = GetStringValue(aReader);
              break;
            }
          case "desc": {
              t.Description = GetStringValue(aReader);
              break;
            }
          case "periodNumber": {
              t.Period = GetStringValue(aReader);
              break;
            }
          case "trDt": {
              // DateTime.Parse uses the current culture, so the same date text can parse
              // differently on different machines. Invalid or empty text throws.
              t.TransactionDate = DateTime.Parse(GetStringValue(aReader));
              break;
            }
          case "amnt": {
              // The invariant culture reads a dot as the decimal separator. An empty amount throws
              // here, while transaction lines treat it as zero.
              t.Amount = Decimal.Parse(GetStringValue(aReader), CultureInfo.InvariantCulture);
              break;
            }
          case "amntTp": {
              t.AmountType = GetStringValue(aReader);
              break;
            }
          case "sourceID": {
            t.SourceID = GetStringValue(aReader);
            break;
            }
          // Each trLine is read through its own subtree and appended, so Lines keeps the file's
          // order.
          case "trLine": {
              using (XmlReader xr = aReader.ReadSubtree()) {
                t.Lines.Add(AF1Reader.ReadTransactionLine(xr));
              }
              TALDAVIA.Base.XML.MoveToNextElement(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }
      return t;
    }

    /// <summary>
    /// Maps one trLine element into an AF1_TransactionLine; unknown children are skipped.
    /// </summary>
    public static AF1_TransactionLine ReadTransactionLine(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      if ((aReader.Name != "trLine")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      AF1_TransactionLine l = new AF1_TransactionLine();
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "nr": {
              l.ID = GetStringValue(aReader);
              break;
            }
          case "accID": {
              l.Account = GetStringValue(aReader);
              break;
            }
          case "docRef": {
              l.Reference = GetStringValue(aReader);
              break;
            }
          case "effDate": {
              // Same current-culture parsing as the transaction date; empty or invalid text
              // throws.
              l.EffectiveDate = DateTime.Parse(GetStringValue(aReader));
              break;
            }
          case "desc": {
              l.Description = GetStringValue(aReader);
              break;
            }
          case "amnt": {
              String s = GetStringValue(aReader);
              // An empty amnt element gives Decimal.Zero rather than an exception. Non-empty text
              // is parsed with the invariant culture, so "12.50" reads as twelve and a half.
              if (s != "")
                l.Amount = Decimal.Parse(s, CultureInfo.InvariantCulture);
              else
                l.Amount = Decimal.Zero;
              break;
            }
          case "amntTp": {
              l.AmountType = GetStringValue(aReader);
              break;
            }
          case "custSupID": {
              l.CustSuplID = GetStringValue(aReader);
              break;
            }
          case "invRef": {
              l.InvoiceReference = GetStringValue(aReader);
              break;
            }
          case "costID": {
              l.CostID = GetStringValue(aReader);
              break;
            }
          case "prodID": {
              l.ProductID = GetStringValue(aReader);
              break;
            }
          case "projID": {
              l.ProjectID = GetStringValue(aReader);
            break;
            }
          case "artGrpID": {
              l.ArticleGroupID = GetStringValue(aReader);
              break;
            }
          case "qntityID": {
              l.QuantityID = GetStringValue(aReader);
              break;
            }
          case "qntity": {
              // Quantity is stored as raw text, not converted to a number.
              l.Quantity = GetStringValue(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }
      return l;
    }

    /// <summary>
    /// Walks every journal element and yields its transactions, each tagged with that journal's
    /// jrnID.
    /// </summary>
    public static IEnumerable<AF1_Transaction> ReadTransactions(System.Xml.XmlReader aReader) {
      while (aReader.ReadToFollowing("journal")) {
        // The journal ID starts empty for each journal, so transactions never inherit the ID of a
        // previous journal.
        String id = String.Empty;
        using (XmlReader xr = aReader.ReadSubtree()) {
          xr.MoveToContent();
          if ((xr.Name != "journal")) {
            throw new ArgumentException();
          }
          TALDAVIA.Base.XML.MoveToNextElement(xr);
          while (xr.MoveToContent() != XmlNodeType.None) {
            switch (xr.Name) {
              case "jrnID": {
                  // A transaction takes whatever jrnID has been read so far. Transactions that
                  // appear before the jrnID element therefore get an empty journal ID.
                  id = xr.ReadElementContentAsString();
                  break;
                }
              case "transaction": {
                  using (XmlReader yr = xr.ReadSubtree()) {
                    yield return AF1Reader.ReadTransaction(yr, id);
                  }
                  TALDAVIA.Base.XML.MoveToNextElement(xr);
                  break;
                }
              default: {
                  xr.Skip();
                  break;
                }
            }
          } // end while
        }
      }
      yield break;
    }

    /// <summary>
    /// Maps one vatCode element into an AF1_VATCode; unknown children are skipped.
    /// </summary>
    public static AF1_VATCode ReadVatCode(System.Xml.XmlReader aReader) {
      aReader.MoveToContent();
      if ((aReader.Name != "vatCode")) {
        throw new ArgumentException();
      }
      TALDAVIA.Base.XML.MoveToNextElement(aReader);

      // now process the data
      AF1_VATCode r = new AF1_VATCode();
      while (aReader.MoveToContent() != XmlNodeType.None) {
        switch (aReader.Name) {
          case "vatID": {
              r.VatID = GetStringValue(aReader);
              break;
            }
          case "vatDesc": {
              r.Desc = GetStringValue(aReader);
              break;
            }
          case "vatToPayAccID": {
              r.VatToPayAccID = GetStringValue(aReader);
              break;
            }
          case "vatToClaimAccID": {
              r.VatToClaimAccID = GetStringValue(aReader);
              break;
            }
          default: {
              aReader.Skip();
              break;
            }
        }
      }

      return r;
    }

    /// <summary>
    /// Yields one AF1_VATCode per vatCode element from the reader's current position onward, with
    /// the same subtree pattern as the other list readers.
    /// </summary>
    public static IEnumerable<AF1_VATCode> ReadVatCodes(System.Xml.XmlReader aReader) {
      while (aReader.ReadToFollowing("vatCode")) {
        using (XmlReader xr = aReader.ReadSubtree()) {
          while (xr.MoveToContent() != XmlNodeType.None) {
            switch (xr.Name) {
              case "vatCode": {
                  using (XmlReader yr = xr.ReadSubtree()) {
                    yield return AF1Reader.ReadVatCode(yr);
                  }
                  TALDAVIA.Base.XML.MoveToNextElement(xr);
                  break;
                }
              default: {
                  xr.Skip();
                  break;
                }
            }
          } // end while
        }
      }
      yield break;
    }

    /// <summary>
    /// ReadElementContentAsString returns the element's text, or an empty string for an empty
    /// element, and moves past its end tag. It throws when the element contains child elements.
    /// </summary>
    public static String GetStringValue(System.Xml.XmlReader aReader) {
      return aReader.ReadElementContentAsString();
    }

    #region IDisposable Members

    /// <summary>
    /// The finalizer passes false, so it only clears the field and never calls Close on the reader.
    /// </summary>
    ~AF1Reader() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      // The finalizer is suppressed after an explicit dispose because the reader has already been
      // closed.
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool aDisposing) {
      if (aDisposing) {
        // Next, clean up managed resources.
        if (_reader != null)
          _reader.Close();
      }

      // The field is cleared on both paths, so a second Dispose call finds null and closes
      // nothing.
      _reader = null;
    }
    #endregion // End of IDisposable Members
  }

}
