/*
 * Converts values from an imported audit file into the program's internal codes.
 * GetAuditfileIdentification picks the source package from the header description. The type it
 * returns then steers how the debtor/creditor, journal, ledger and period helpers normalise fields
 * into single letters or digits. LedgerMutationsCorrections reads one DbDataReader row through the
 * private Get* converters and asks AF2DB whether the customer/supplier id belongs to a debtor or a
 * creditor. TestAndCorrAuditfile repairs the raw XML bytes before import. It writes the repaired
 * copy to one static temp path shared by every call.
 */
using System;
using System.Text;
using System.Data.Common;
using System.IO;
using System.Globalization;

namespace TALDAVIA.DC
{
  public class AF3Corrections
  {
    /// <summary>
    /// The explicit integer values are the numbers the type is stored as. NotSet (-1) is what
    /// identification returns when no description matches.
    /// </summary>
    public enum enmSoftwareType : int
    {
      NotSet = -1,
      Multivers = 2,
      Muis = 3,
      AccountView = 4,
      MKG = 10,
      ExactOnline = 28,
      Twinfield = 33,
      SnelStart = 52,
      SyntessPrisma = 56,
      WintreeFinancieel = 57,
      MicrosoftDynamicsAX = 58,
      ExactGlobeNext = 59,
      Unit4BusinessWorld = 60,
      Unit4Financials = 61,
      SapBusinessOne = 62,
    }

    NumberFormatInfo _numberFormatInfo = new NumberFormatInfo();

    /// <summary>
    /// Every call of TestAndCorrAuditfile deletes and recreates this same file, so its content only
    /// lives until the next call.
    /// </summary>
    private static string tempFile = Path.Combine(Path.GetTempPath(), "import.tmp.dat");

    public AF3Corrections()
    {
    }

    /// <summary>
    /// Matching is on the lower-cased description and the first test that matches wins. Leading
    /// spaces are not trimmed, so a description starting with a space matches none of the prefixes
    /// and gives NotSet. A null desc throws on ToLowerInvariant.
    /// </summary>
    public static enmSoftwareType GetAuditfileIdentification(string desc, string version)
    {
      string descLower = desc.ToLowerInvariant();
      string versionLower = version.ToLowerInvariant();

      // Unlike the prefix tests below, this one matches the word anywhere in the description.
      if (descLower.IndexOf("multivers") != -1) return enmSoftwareType.Multivers;
      if (descLower.StartsWith("accountview")) return enmSoftwareType.AccountView;
      if (descLower.StartsWith("mkg")) return enmSoftwareType.MKG;
      if (descLower.StartsWith("exact globe next")) return enmSoftwareType.ExactGlobeNext;
      if (descLower.StartsWith("exact online")) return enmSoftwareType.ExactOnline;
      if (descLower.StartsWith("twinfield")) return enmSoftwareType.Twinfield;
      if (descLower.StartsWith("imuis")) return enmSoftwareType.Muis;
      if (descLower.StartsWith("syntess prisma")) return enmSoftwareType.SyntessPrisma;
      // Two spellings of the prefix are accepted for the same member.
      if (descLower.StartsWith("snelstart!boek") || descLower.StartsWith("snelstartboek")) return enmSoftwareType.SnelStart;
      if (descLower.StartsWith("wintree financieel")) return enmSoftwareType.WintreeFinancieel;
      if (descLower.StartsWith("microsoft dynamics ax")) return enmSoftwareType.MicrosoftDynamicsAX;
      if (descLower.ToLower().StartsWith("unit4 agresso")) return enmSoftwareType.Unit4BusinessWorld;
      if (descLower.ToLower().StartsWith("coda auditfile")) return enmSoftwareType.Unit4Financials;
      if (descLower.ToLower().StartsWith("sap business one")) return enmSoftwareType.SapBusinessOne;

      return enmSoftwareType.NotSet;
    }

    public static string GetDebtorCreditorType(enmSoftwareType type, string custSupNr, string cstp, string custSupGrpID = null)
    {
      // Only the first character of cstp is used from here on. An empty cstp becomes a single
      // space so that the Substring calls further down cannot throw.
      string retVal = cstp.ToUpperInvariant();

      retVal = (retVal == string.Empty) ? " " : retVal.Substring(0, 1);

      if (type != enmSoftwareType.WintreeFinancieel)
      {
        // Input letter c becomes d and s becomes c, so the letter c changes meaning between input
        // and output. b is kept.
        if (retVal.ToLowerInvariant() == "c")
          retVal = "d";
        else if (retVal.ToLowerInvariant() == "s")
          retVal = "c";
        else if (retVal.ToLowerInvariant() == "b")
          retVal = "b";
      }
      else // Wintree
      {
        // For this type cstp only decides the result when custSupGrpID is null. Otherwise the
        // group id's first letter decides: k gives d, l gives c, anything else gives d.
        if (custSupGrpID != null)
        {
          if (custSupGrpID.ToLowerInvariant().StartsWith("k"))
            retVal = "d";
          else if (custSupGrpID.ToLowerInvariant().StartsWith("l"))
            retVal = "c";
          else
            retVal = "d";
        }
      }

      if (retVal.Substring(0, 1).ToLowerInvariant() == "d")
        retVal = "D";
      else if (retVal.Substring(0, 1).ToLowerInvariant() == "c")
        retVal = "C";
      else if (retVal.Substring(0, 1).ToLowerInvariant() == "b")
        retVal = "B";

      // Fallback when the type letter is unusable: the first letter of custSupNr decides. Example:
      // cstp "" and custSupNr "D100" gives " ", then "D". With cstp "x" and custSupNr "200", the
      // result stays "X".
      if (retVal != "D" && retVal != "C" && retVal != "B")
      {
        // A blank number is replaced so Substring(0, 1) has a character to read. The replacement
        // starts with neither D nor C, so the value stays unchanged.
        if (custSupNr.Trim() == string.Empty)
          custSupNr = "TALDAVIA-Unknown";

        if (custSupNr.ToUpperInvariant().Substring(0, 1) == "D")
          retVal = "D";

        if (custSupNr.ToUpperInvariant().Substring(0, 1) == "C")
          retVal = "C";

      }

      return retVal;
    }


    /// <summary>
    /// Only two types map letters to digits 1–4. For them an unlisted letter comes back lower-cased
    /// and unchanged, e.g. "K" under MKG returns "k". Every other type returns "4" whatever the
    /// input.
    /// </summary>
    public static string GetJournalType(enmSoftwareType type, string journalType)
    {
      string retVal = journalType.ToLowerInvariant();

      switch (type)
      {
        case enmSoftwareType.Multivers:
          switch (retVal)
          {
            case "k":
            case "b":
            case "g":
              retVal = "1";
              break;
            case "i":
              retVal = "2";
              break;
            case "v":
              retVal = "3";
              break;
            case "m":
            case "s":
              retVal = "4";
              break;
          }
          break;

        case enmSoftwareType.MKG:
          switch (retVal)
          {
            case "f":
              retVal = "1";
              break;
            case "i":
              retVal = "2";
              break;
            case "v":
              retVal = "3";
              break;
            case "m":
              retVal = "4";
              break;
          }
          break;

        default:
          retVal = "4";
          break;

      }
      return retVal;
    }

    /// <summary>
    /// Returns "1" or "2", or the sentinel "delete" for a blank Muis value, which callers must
    /// handle. Matching compares the whole lower-cased string, so "Balans " with a trailing space
    /// falls through to the default branch and gives "2".
    /// </summary>
    public static string GetGeneralLedgerType(enmSoftwareType type, string generalLedgerType)
    {
      string retVal = generalLedgerType.ToLowerInvariant();

      switch (type)
      {
        // Muis sets this @ the first level as 'A(activa)' and 'P(passiva)' | and valid values: 'B(Balans)', 'L(Lostrekening)'
        case enmSoftwareType.Muis:
          switch (retVal)
          {
            case "a":
            case "p":
              retVal = "1";
              break;
            case "b":
            case "l":
              retVal = "2";
              break;
            case "":
            case " ":
              retVal = "delete";
              break;
            default:
              retVal = "2";
              break;
          }
          break;

        // Multivers, AccountView, Twinfield, SnelStart, Exact Globe Next + (general default) also Exact Online
        default:

          switch (retVal)
          {
            //balansrekeningen
            case "balans":
            case "activa":
            case "passiva":
            case "debiteur":
            case "crediteur":

            //dutch translations
            case "blns":
            case "bal":
            case "balansrekening":
            case "bezittingen":
            case "schulden":
            case "vermogen":
              retVal = "1";
              break;

            //vergelijkings rekeningen
            case "kosten":
            case "resultaten":
            case "opbrengsten":
            case "vw":
            case "verlies en winstrekening":
            case "winst-en-verliesrekening":
            case "winst en verlies":
              retVal = "2";
              break;

            //all other
            default:
              // Apart from the listed words, only the single letter b counts as a balance account.
              // Anything else, including an empty string, is "2".
              if (retVal == "b")
                retVal = "1";
              else
                retVal = "2";
              break;
          }
          break;

      }
      return retVal;
     }

    /// <summary>
    /// Every column named below must exist in the reader, or the indexer throws. DBNull fields
    /// become empty strings, MinValue dates or zero amounts through the Get* converters.
    /// </summary>
    public static JournalEntry LedgerMutationsCorrections(enmSoftwareType type, DbDataReader rdr, AF2DB _db, int financialyear)
    {
      JournalEntry je = new JournalEntry();

      string custSupID  = GetString(rdr["custSupID" ]);
      je.ID             = GetString(rdr["docRef"]);
      je.LedgerAccountID = GetString(rdr["accID"]);
      je.JournalID      = GetString(rdr["jrnID"]);
      if (type == enmSoftwareType.MKG)
      {
        DateTime test = GetDateTime(rdr["effDate"]);
        // For MKG a date is only assigned when its year is after 1950. The MinValue returned for
        // empty or unparsable dates therefore leaves the JournalEntry field at its own default.
        if (test.Year > 1950)
          je.EffectiveDate = test;
        test = GetDateTime(rdr["transDt"]);
        if (test.Year > 1950)
          je.EntryDate = test;
      }
      else
      {
        je.EntryDate = GetDateTime(rdr["transDt"]);
        je.EffectiveDate = GetDateTime(rdr["effDate"]);
      }
      
      je.Description = GetString(rdr["desc" ]);
      je.FinancialYear = financialyear;
      // A DBNull period yields an empty string here, which PeriodCorrection turns into 0.
      je.FinancialPeriod = PeriodCorrection(type, rdr["transPer"].ToString());
      
      je.InvoiceNumber   = GetString(rdr["invRef"]);
      je.VATCode = GetString(rdr["vatID" ]);
      je.VATPercentage = GetString(rdr["vatPerc"]);
      je.CreditAmount = GetDecimal(rdr["creditAmnt"]);
      je.DebitAmount = GetDecimal(rdr["debitAmnt"]);
      je.VATAmount = GetDecimal(rdr["vatAmnt"]);

      // The debtor check comes first, so an id known as both gets only DebtorID. An id known as
      // neither sets no field.
      if (custSupID != string.Empty)
      {
        if (_db.IsDebtor(custSupID))
        {
          je.DebtorID = custSupID;
        }
        else if (_db.IsCreditor(custSupID))
        {
          je.CreditorID = custSupID;
        }
      }
      return je;
    }
    
    /// <summary>
    /// The type argument is not consulted. Blank or whitespace gives 0. Otherwise Convert.ToInt16
    /// parses, so " 3 " gives 3, while a non-numeric text or a value beyond the Int16 range throws.
    /// </summary>
    public static int PeriodCorrection(enmSoftwareType type, string period)
    {
      if (period.Trim() == string.Empty)
      // Wintree Financieel (and those alike)
      {
        return 0;
      }
      return Convert.ToInt16(period);
    }

    /// <summary>
    /// Only one type keeps its journal id. All other types use the ledger account id in its place.
    /// </summary>
    public static string JournalIDCorrection(enmSoftwareType type, string ledgerAccountId, string journalId)
    {
      if (type == enmSoftwareType.SnelStart)
      {
        return journalId;
      }
      return ledgerAccountId;
    }

    /// <summary>
    /// Keeps the first character and strips leading zeros from the rest. It then tries up to eight
    /// forms, adding one zero after the first character each round. Example: "D0042" tries "D42",
    /// "D042", then "D0042", returning the first AF2DB knows as a debtor or creditor. If none is
    /// known it returns the input.
    /// </summary>
    private static string ConvertExactGlobe2003CusSupID(string tempDebCred, AF2DB _db)
    {
      if (tempDebCred == string.Empty) return tempDebCred;
      string deelA = tempDebCred.Substring(0,1);
      string deelB = tempDebCred.Substring(1).TrimStart(new char[] { '0' });
      string deb_cred = deelA + deelB;
      // let us try the variations
      for (int i = 0; i < 8; i++)
      {
        if (_db.IsDebtor(deb_cred.ToString().Trim()) || _db.IsCreditor(deb_cred.ToString().Trim()))
        {
          return deb_cred.ToString().Trim();
        }
        deb_cred = deb_cred.Substring(0, 1) + "0" + deb_cred.Substring(1);
      }
      return tempDebCred;
    }


    /// <summary>
    /// Every other type gets an empty string.
    /// </summary>
    public static string docRefCorrection(enmSoftwareType type, string transactionID)
    {
      // Exact Online voegt "ALL-LINES-1, ALL-LINES-2 ....... ALL-LINES-5" aan elke transactieregel toe
      return (type == enmSoftwareType.ExactOnline) ? transactionID : string.Empty;
    }

    // AUX-FUNCTIONS
    /// <summary>
    /// Convert yyyy-mm-dd to datetime
    /// </summary>
    private static DateTime GetDateTime(object aV)
    {
      DateTime aDateTime = DateTime.MinValue;

      // Null and DBNull both turn into an empty string through Convert.ToString, so they also
      // return MinValue.
      if (Convert.ToString(aV).Trim() == string.Empty)
      {
        return DateTime.MinValue;
      }

      try
      {
        // Only the exact yyyy-MM-dd form parses. Any other layout, including a trailing time,
        // lands in the catch and yields MinValue.
        aDateTime = DateTime.ParseExact(Convert.ToString(aV), @"yyyy-MM-dd", CultureInfo.InvariantCulture);
      }
      catch (Exception)
      {
        return DateTime.MinValue;
      }

      return aDateTime;
    }

    /// <summary>
    /// convert string to decimal
    /// </summary>
    private static decimal GetDecimal(object aV)
    {
      // Null and DBNull give an empty string here, so they return zero like "nan".
      if (Convert.ToString(aV) == string.Empty || aV.ToString().ToLowerInvariant() == "nan")
      {
        return decimal.Zero;
      }
      NumberFormatInfo _numberFormatInfo = new NumberFormatInfo();
      _numberFormatInfo.NumberDecimalSeparator = ".";
      decimal d = default(decimal);
      try
      {
        // Commas become dots, so "1,5" parses as 1.5. "1.234,56" becomes "1.234.56", which fails
        // both parses and returns zero.
        d = Convert.ToDecimal(aV.ToString().Replace(",", "."), _numberFormatInfo);
      }
      catch (Exception)
      {
        try
        {
          // Reached for text the decimal parse rejects but the double parse accepts, such as
          // exponent notation: "1.5E2" gives 150. This path rounds to two decimals.
          d = (decimal)Convert.ToDouble(aV.ToString().Replace(",", "."), _numberFormatInfo);
          d = Math.Round(d, 2);
        }
        catch (Exception) { return decimal.Zero; }
      }
      return d;
    }

/// <summary>
    /// convert to double
    /// </summary>
    private static double GetDouble(object aV)
    {
      if (!Convert.IsDBNull(aV))
      {
        return (Convert.ToDouble(aV) );
      }
      return 0.0;

    }
 

    /// <summary>
    /// Convert string to int
    /// </summary>
    private static int GetInteger(object aV)
    {
      // DBNull converts to an empty string, so it already returns 0 at this check.
      if (Convert.ToString(aV) == string.Empty)
      {
        return 0;
      }
      if (!Convert.IsDBNull(aV))
      {
        return Convert.ToInt32(aV);
      }
      return 0;
    }

    /// <summary>
    /// convert to string
    /// </summary>
    private static string GetString(object aV)
    {
      if (!Convert.IsDBNull(aV))
        return Convert.ToString(aV);
      return string.Empty;
    }     
   
    // Auxiliary function to test and possibly correct the import file
    public static string TestAndCorrAuditfile(string xmlFileName)
    {
      // The standard three-byte UTF-8 prefix. When present it is copied to the output and also
      // disables the high-byte replacement below.
      byte[] prefixUtf8 = { 0xef, 0xbb, 0xbf };
      bool hasUtf8Prefix = false;

      if (File.Exists(tempFile)) File.Delete(tempFile);

      int nrC = 0;
      // Reads the file in chunks of up to 100000 bytes. The 110000-byte input buffer leaves room
      // for look-ahead reads. The output buffer is larger because each escaped '&' grows by four
      // bytes and the first chunk may get a header.
      using (var instream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read))
      {
        using (var outstream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
        {
          byte[] instring = new byte[110000];
          byte[] outstring = new byte[150000];
          int len;
          int n;
          bool first = true;

          //HACK HACK - reading a xml file with a attribute size OVER 100.000 bytes the file will (still) be corrupted, but wont come to this point anymore...
          while ((len = instream.Read(instring, 0, 100000)) > 0)
          {
            if (len >= 5)
            {
              //Check & try if a header is not broken on the 100k border. If so read some extra bytes.
              while ((instring[len - 5] == '&') || (instring[len - 4] == '&') || (instring[len - 3] == '&') || (instring[len - 2] == '&') || (instring[len - 1] == '&'))
              {
                n = instream.Read(instring, len, 5);
                if (n <= 0) break;
                len += n;
              }
            }

						int i = 0;
            int j = 0;
            if (first)
            {
              first = false;
              if (instring[0] == prefixUtf8[0] && instring[1] == prefixUtf8[1] && instring[2] == prefixUtf8[2])
              {
                hasUtf8Prefix = true;
                i = 0;
                for (; i < prefixUtf8.GetLength(0); i++)
                {
                  outstring[j++] = instring[i];
                }
              }
              if (!hasUtf8Prefix)
              {
                // Without the prefix, a utf-8 or iso-8859-1 encoding declaration in the first 500
                // bytes also sets the flag. Only the spellings listed are recognised.
                for (int pos = 0; pos < 500; pos++)
                {
                  if (TestString(instring, pos, @"=""utf-8""", false) || TestString(instring, pos, @"=""UTF-8""", false))
                    hasUtf8Prefix = true;
                  if (TestString(instring, pos, @"=""iso-8859-1""", false) || TestString(instring, pos, @"=""ISO-8859-1""", false))
                    hasUtf8Prefix = true;
                }
              }
              if (Encoding.ASCII.GetString(instring).IndexOf("<?xml") != -1)
              {
                // Skips any bytes before the declaration. nrC is set only if at least one byte was
                // skipped, so a file that already starts with its declaration is not marked as
                // changed here.
                while ((instring[i] != 0x3c || instring[i + 1] != 0x3f || instring[i + 2] != 0x78 || instring[i + 3] != 0x6d || instring[i + 4] != 0x6c) && i < len)
                {
                  if (nrC == 0)
                  {
                    nrC = 1;
                  }
                  i++;
                }
              }
              else
              {
                // No declaration was found anywhere in the chunk, so a fixed header is written
                // first and the file counts as changed.
                outstring[j++] = 0x3c;
                outstring[j++] = 0x3f;
                outstring[j++] = 0x78;
                outstring[j++] = 0x6d;
                outstring[j++] = 0x6c;
                outstring[j++] = 32;
                outstring[j++] = 0x76;
                outstring[j++] = 0x65;
                outstring[j++] = 0x72;
                outstring[j++] = 0x73;
                outstring[j++] = 0x69;
                outstring[j++] = 0x6f;
                outstring[j++] = 0x6e;
                outstring[j++] = 0x3d;
                outstring[j++] = 0x22;
                outstring[j++] = 0x31;
                outstring[j++] = 0x2e;
                outstring[j++] = 0x30;
                outstring[j++] = 0x22;
                outstring[j++] = 0x3f;
                outstring[j++] = 0x3e;
                if (nrC == 0)
                {
                  nrC = 1;
                }
              }
            }

            for (int pos = i; pos < len; pos++)
            {
              if (instring[pos] == '\xed' && instring[pos + 1] == 'o')
              {
                instring[pos] = (byte)'i';
              }
              // Without a known encoding, any byte with the high bit set becomes a space.
              if (!hasUtf8Prefix && (instring[pos] & 128) != 0)
              {
                instring[pos] = (byte)' ';
                nrC = 1;
              }
              // Every control byte, including tab, CR and LF, becomes a space and counts as a
              // change. Any file with line breaks is therefore rewritten and the temp path
              // returned.
              if (instring[pos] < (byte)' ')
              {
                instring[pos] = (byte)' ';
                nrC++;
              }
              outstring[j++] = instring[pos];
              // A bare '&' not followed by a listed entity name or '#' gets "amp;" appended. "A &
              // B" becomes "A &amp; B" while "&lt;" is kept. The comparison is case-sensitive, so
              // "&LT;" becomes "&amp;LT;".
              if (
                instring[pos] == (byte)'&'
                && !TestString(instring, pos, "quot;", true)
                && !TestString(instring, pos, "apos;", true)
                && !TestString(instring, pos, "lt;", true)
                && !TestString(instring, pos, "gt;", true)
                && !TestString(instring, pos, "#", true)
                && !TestString(instring, pos, "amp;", true)
                )
              {
                outstring[j++] = (byte)'a';
                outstring[j++] = (byte)'m';
                outstring[j++] = (byte)'p';
                outstring[j++] = (byte)';';
                nrC++;
              }
            }

            outstream.Write(outstring, 0, j);

          }
        }
      }

      // Callers must use the returned path: the temp file when any change was counted, otherwise
      // the original name, after the unchanged copy is deleted.
      if (nrC != 0)
      {
        return tempFile;
      }
      else
      {
        File.Delete(tempFile);
        return xmlFileName;
      }
    }

    /// <summary>
    /// Compares the pattern's characters, cast to bytes, against the buffer starting one byte after
    /// pos. It returns true only if all of them match. toLower lowers only the pattern, never the
    /// buffer.
    /// </summary>
    private static bool TestString(byte[] buffer, int pos, string p, bool toLower)
    {
      string tester = p;
      if (toLower) tester = p.ToLowerInvariant();
      byte[] test = new byte[tester.Length];
      int i = 0;
      foreach (var item in tester.ToCharArray())
      {
        test[i] = (byte)(item);
        if (test[i] != (buffer[pos + 1 + i]))
          return false;
        i++;
      }
      return true;
    }

  }
}
