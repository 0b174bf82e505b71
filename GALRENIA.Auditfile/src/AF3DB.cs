using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Xml;

using TALDAVIA.Base;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
    /// <summary>
    /// AF3DB represent a Audit File 3.x as a database. The insert, update, delete
    /// functions are those of the final database (not yet implemented as of this writing).
    /// 
    /// It is not a data contract because it does not define the structure of an Audit File
    /// (there is no need for it, this is already known).
    /// </summary>
    /// <remarks>
    /// For more information on the subject of Audit Files please visit
    /// [http://nl.wikipedia.org/wiki/SAF-T](SAF-T).
    /// </remarks>
    public class AF3DB : IDisposable
    {
        /// <summary>
        /// Default construction. Creates the AF3DB instance.
        /// </summary>
        public AF3DB()
        {
            // first make sure no old file exits
            file = Path.Combine(Path.GetTempPath(), "import.tmp.db3");
            // The path is fixed, so a file left by an earlier run is removed first and the create
            // script always runs against an empty database.
            if (File.Exists(file))
            {
                File.Delete(file);
            }

            // build the connection object
            SQLiteConnectionStringBuilder cb = new SQLiteConnectionStringBuilder
            {
                DataSource = file,
                SyncMode = SynchronizationModes.Off
            };

            // create and open the connection
            _connection = new SQLiteConnection(cb.ConnectionString);
            // Synchronous mode is off, so SQLite does not wait for the disk after each commit,
            // which speeds the bulk import. The database is temporary and is deleted on Dispose.
            _connection.Open();
            using (DbCommand cmd = _connection.CreateCommand())
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                // load the CreateScript
                CreateStatementBuilder csb = new CreateStatementBuilder();
                using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.Auditfile.CreateScript.sql"))
                {
                    // The schema comes from an embedded resource. A resource name that does not
                    // match yields a null stream, which is reported as ArgumentException.
                    if (s == null) throw new ArgumentException();
                    using (StreamReader sr = new StreamReader(s))
                    {
                        cmd.CommandText = sr.ReadToEnd();
                    }
                }

                // start up the file database with the schema
                DbTransaction transaction = _connection.BeginTransaction();
                // The script is committed before any loader runs, so GetMetaData can read the
                // columns of every table.
                cmd.ExecuteReader();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Check the AF3File to see if the DebitCredit Type implies that it represents a debtor.
        /// </summary>
        /// <param name="id">The CustomerSupplier ID</param>
        /// <returns>
        /// True is representing a debtor; otherwise false
        /// </returns>
        public bool IsDebtor(string id)
        {
            string debitCredit = string.Empty;

            if (_relation.TryGetValue(id, out debitCredit))
            {
                // A relation whose stored type is empty counts as both debtor and creditor. An ID
                // that is not in the dictionary, including one stored only under the "?" prefix,
                // returns false.
                if ((debitCredit == "D") || (debitCredit == "B") || (debitCredit == ""))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get the stored value for the Transaction with the parts of the key.
        /// </summary>
        /// <param name="jrnid">THe journal ID that was used in combination with the transaction ID to create the key</param>
        /// <param name="transactionid">The transaction ID that was used in combination with the journal ID to create the key</param>
        public string GetTransPeriodAndDate(string jrnid, string transactionid)
        {
            // The key is the trimmed journal ID followed directly by the trimmed transaction ID: "
            // 70 " and "123" give "70123". An unknown key returns null.
            if (!_transaction.ContainsKey(jrnid.Trim() + transactionid.Trim())) return null;
            string transwithorwithout = string.Empty;
            _transaction.TryGetValue(jrnid.Trim() + transactionid.Trim(), out transwithorwithout);
            return transwithorwithout;
        }

        /// <summary>
        /// Check the AF3File to see if the DebitCredit Type implies that it represents a creditor.
        /// </summary>
        /// <param name="id">The CustomerSupplier ID</param>
        /// <returns>
        /// True is representing a creditor; otherwise false.
        /// </returns>
        public bool IsCreditor(string id)
        {
            string debitCredit = string.Empty;

            if (_relation.TryGetValue(id, out debitCredit))
            {
                // As in IsDebtor, an empty type counts as a match, and an unknown ID returns
                // false.
                if ((debitCredit == "C") || (debitCredit == "B") || (debitCredit == ""))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Load the Company element from the XmlReader into the database.
        /// </summary>
        /// <param name="aReader">The XmlReader positioned at the Company element.</param>
        private void LoadCompany(XmlReader aReader)
        {
            // Builds one Company row while recursing into the nested sections. The Company insert
            // runs only after the whole element is read, so the rows for customers, ledger, VAT
            // codes, periods, opening balance and transactions are all written before it.
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("company"))
            {
                // Every loader checks its element name case-insensitively and throws
                // ArgumentException when the reader is positioned anywhere else.
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "Company";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                // The reader is a subtree reader, so MoveToContent returns None once the Company
                // element has been read, and that ends the loop.
                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string attributeName = aReader.Name.ToLowerInvariant();
                    switch (attributeName)
                    {
                        case "companyident":
                        case "companyname":
                        case "taxregistrationcountry":
                        case "taxregident":
                            {
                                // we can take all the attributes and add them as is
                                Identifier id = new Identifier(aReader.Name);
                                // ReadElementContentAsString leaves the reader past the end tag,
                                // so no extra move is needed here, unlike in the subtree cases.
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "streetaddress":
                            {
                                // After the subtree reader is disposed, the outer reader sits on
                                // this element's end tag, and the MoveToNextElement call below
                                // steps past it.
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    Address address = new Address();
                                    address = LoadAddress(subTreeReader, "streetaddress");

                                    // Street address fields go to the columns prefixed S, and the
                                    // postal address fields below go to those prefixed P.
                                    Identifier id = new Identifier("Sstreetname");
                                    cmd.Parameters[id.Parameter].Value = address.Street;

                                    id = new Identifier("Sproperty");
                                    cmd.Parameters[id.Parameter].Value = address.Property;

                                    id = new Identifier("Scity");
                                    cmd.Parameters[id.Parameter].Value = address.City;

                                    id = new Identifier("SpostalCode");
                                    cmd.Parameters[id.Parameter].Value = address.PostalCode;

                                    id = new Identifier("Sregion");
                                    cmd.Parameters[id.Parameter].Value = address.Region;

                                    id = new Identifier("Scountry");
                                    cmd.Parameters[id.Parameter].Value = address.Country;
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "postaladdress":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    Address address = new Address();
                                    address = LoadAddress(subTreeReader, "postaladdress");

                                    Identifier id = new Identifier("Pstreetname");
                                    cmd.Parameters[id.Parameter].Value = address.Street;

                                    id = new Identifier("Pproperty");
                                    cmd.Parameters[id.Parameter].Value = address.Property;

                                    id = new Identifier("Pcity");
                                    cmd.Parameters[id.Parameter].Value = address.City;

                                    id = new Identifier("PpostalCode");
                                    cmd.Parameters[id.Parameter].Value = address.PostalCode;

                                    id = new Identifier("Pregion");
                                    cmd.Parameters[id.Parameter].Value = address.Region;

                                    id = new Identifier("Pcountry");
                                    cmd.Parameters[id.Parameter].Value = address.Country;
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "customerssuppliers":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    LoadCustomerSuppliers(subTreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "generalledger":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    LoadGeneralLedger(subTreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "vatcodes":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    LoadVatCodes(subTreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "periods":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    LoadPeriods(subTreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "openingbalance":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    LoadOpeningBalance(subTreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "transactions":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    LoadTransactions(subTreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                // Skip steps over the whole unknown element, children included, so
                                // the loop resumes at the next sibling.
                                aReader.Skip();
                                break;
                            }
                    }
                }

                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadCustomerSuppliers(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("customerssuppliers"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "customersupplier":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadCustomerSuppliersCustomerSupplier(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadCustomerSuppliersCustomerSupplier(System.Xml.XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("customersupplier"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "CustomerSupplier";

            // populate with the metadata
            GetMetaData(isb);

            // make sure defaults are set
            string csTp = string.Empty;
            string customerSupplierID = string.Empty;
            string elementName = string.Empty;

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "custsupid":
                        case "custsupname":
                        case "contact":
                        case "telephone":
                        case "fax":
                        case "email":
                        case "website":
                        case "commercenr":
                        case "taxregistrationcountry":
                        case "taxregident":
                        case "relationshipid":
                        case "custsupgrpid":
                            {
                                // we can take all the atributes and add them as is
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;

                                // if id then save for later
                                if (elementName == "custsupid")
                                {
                                    customerSupplierID = value;
                                }

                                if (elementName == "custsupgrpid")
                                {
                                    // The correction receives the custSupID read so far, so
                                    // custSupID must come before custSupGrpID within the element,
                                    // or the correction sees an empty ID. Its result replaces
                                    // csTp, so whichever of custSupGrpID and custSupTp comes last
                                    // decides the type.
                                    csTp = AF3Corrections.GetDebtorCreditorType(_auditfileIdent, customerSupplierID, csTp, value);
                                }

                                break;
                            }
                        case "cstp":
                            {
                                csTp = AF3Corrections.GetDebtorCreditorType(_auditfileIdent, customerSupplierID, csTp);
                                aReader.Skip();
                                break;
                            }
                        case "custsuptp":
                            {
                                // The custSupTp text is passed as the current type, and the
                                // returned value overwrites whatever an earlier custSupGrpID
                                // produced.
                                csTp = AF3Corrections.GetDebtorCreditorType(_auditfileIdent, customerSupplierID, aReader.ReadElementContentAsString());
                                break;
                            }
                        case "streetaddress":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    Address address = new Address();
                                    address = LoadAddress(subTreeReader, "streetaddress");

                                    Identifier id = new Identifier("Sstreetname");
                                    cmd.Parameters[id.Parameter].Value = address.Street;

                                    id = new Identifier("Sproperty");
                                    cmd.Parameters[id.Parameter].Value = address.Property;

                                    id = new Identifier("Scity");
                                    cmd.Parameters[id.Parameter].Value = address.City;

                                    id = new Identifier("SpostalCode");
                                    cmd.Parameters[id.Parameter].Value = address.PostalCode;

                                    id = new Identifier("Sregion");
                                    cmd.Parameters[id.Parameter].Value = address.Region;

                                    id = new Identifier("Scountry");
                                    cmd.Parameters[id.Parameter].Value = address.Country;
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "postaladdress":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    Address address = new Address();
                                    address = LoadAddress(subTreeReader, "postaladdress");

                                    Identifier id = new Identifier("Pstreetname");
                                    cmd.Parameters[id.Parameter].Value = address.Street;

                                    id = new Identifier("Pproperty");
                                    cmd.Parameters[id.Parameter].Value = address.Property;

                                    id = new Identifier("Pcity");
                                    cmd.Parameters[id.Parameter].Value = address.City;

                                    id = new Identifier("PpostalCode");
                                    cmd.Parameters[id.Parameter].Value = address.PostalCode;

                                    id = new Identifier("Pregion");
                                    cmd.Parameters[id.Parameter].Value = address.Region;

                                    id = new Identifier("Pcountry");
                                    cmd.Parameters[id.Parameter].Value = address.Country;
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "bankaccount":
                            {
                                using (XmlReader subTreeReader = aReader.ReadSubtree())
                                {
                                    List<string> bankAccounts = new List<string>();
                                    bankAccounts = LoadBanks(subTreeReader);
                                    // bankAccNr1 and bankAccNr2 take the first two list entries
                                    // whatever their kind. bankAccNr "A" followed by bankIdCd "B"
                                    // stores "A" and "B", and any third entry is dropped.
                                    if (bankAccounts.Count > 0)
                                    {
                                        Identifier id = new Identifier("bankAccNr1");
                                        cmd.Parameters[id.Parameter].Value = bankAccounts[0];
                                    }
                                    if (bankAccounts.Count > 1)
                                    {
                                        Identifier id = new Identifier("bankAccNr2");
                                        cmd.Parameters[id.Parameter].Value = bankAccounts[1];
                                    }
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }

                // there are some tests where the GrpID and the csTp is different
                // in this case if the csTp is null then we take the first letter
                // of the customerSuppplier ID which is configured to D for debtor
                // C for Creditor and B for Both.
                if (csTp == string.Empty)
                {
                    // Only "D" and "C" are taken from the first letter, compared
                    // case-insensitively. "d100" gives "D" and "C20" gives "C". "B5" or "100"
                    // leave csTp empty, which IsDebtor and IsCreditor both treat as a match.
                    if (customerSupplierID.Substring(0, 1).ToUpper() == "D")
                    {
                        csTp = "D";
                    }
                    else if (customerSupplierID.Substring(0, 1).ToUpper() == "C")
                    {
                        csTp = "C";
                    }
                }
                // populate the dependent dictionary with the ID and the csTp.
                try
                {
                    // Dictionary.Add throws on a repeated custSupID. The repeat is kept under the
                    // ID prefixed with "?", so lookups by the plain ID keep the type of the first
                    // occurrence.
                    _relation.Add(customerSupplierID, csTp);
                }
                catch (Exception)
                {
                    _relation["?" + customerSupplierID] = csTp;
                }

                Identifier idCsTp = new Identifier("csTp");
                // csTp is written after the loop, so the row gets the final type from all
                // corrections and from the first-letter fallback.
                cmd.Parameters[idCsTp.Parameter].Value = csTp;

                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private List<string> LoadBanks(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("bankaccount"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);

            // now create the datastructures with all the bank account numbers
            // there are no attributes on the element
            List<string> tempList = new List<string>();

            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "bankaccnr":
                    case "bankidcd":
                        {
                            // bankAccNr and bankIdCd values go into one list in file order.
                            tempList.Add(aReader.ReadElementContentAsString());
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
            return tempList;
        }

        private void LoadGeneralLedger(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("generalledger"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "ledgeraccount":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadGeneralLedgerAccount(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    case "basics":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadGeneralLedgerBasics(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    case "taxonomies":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadGeneralLedgerTaxonomies(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadGeneralLedgerAccount(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("ledgeraccount"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "GeneralLedger";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        // Note that there is no support for taxes on general ledger account level
                        case "accid":
                        case "accdesc":
                        case "acctp":
                        case "leadreference":
                        case "leadcrossref":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadGeneralLedgerBasics(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("basics"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "basic":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadBasics(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadBasics(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("basic"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "Basics";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "basictype":
                        case "basicid":
                        case "basicdesc":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadGeneralLedgerTaxonomies(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("taxonomies"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "taxonomy":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadGeneralLedgerTaxonomiesTaxonomy(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadGeneralLedgerTaxonomiesTaxonomy(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("taxonomy"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "taxoref":
                        {
                            Identifier id = new Identifier(aReader.Name);
                            string value = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "taxoelement":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadGeneralLedgerTaxonomiesTaxonomyElement(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }

            }
        }

        private void LoadGeneralLedgerTaxonomiesTaxonomyElement(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("taxoelement"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "txcd":
                    case "txcluscd":
                    case "glaccid":
                        {
                            Identifier id = new Identifier(aReader.Name);
                            string value = aReader.ReadElementContentAsString();
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadOpeningBalance(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("openingbalance"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "OpeningBalance";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                // The OpeningBalance row is inserted after its lines and subledgers. The starting
                // balance journal and every line row are therefore written before it.
                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "opbaldate":
                        case "opbaldesc":
                        case "linescount":
                        case "totaldebit":
                        case "totalcredit":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "obline":
                            {
                                // _includeOpeningBalance is static and set only by Load(string,
                                // bool), so every instance uses the value from the most recent
                                // such call. When it is false, obLine elements add no
                                // OpeningBalanceLine rows, and the starting balance journal
                                // appears only if opening-balance subledger lines exist.
                                if (_includeOpeningBalance) 
                                {
                                    using (XmlReader subtreeReader = aReader.ReadSubtree())
                                    {
                                        LoadOpeningBalanceLine(subtreeReader);
                                    }
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "obsubledgers":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    LoadOpeningBalanceSubledgers(subtreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadOpeningBalanceLine(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("obline"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "OpeningBalanceLine";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "nr":
                        case "accid":
                        case "amnt":
                        case "amnttp":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;
                // The starting balance journal is created once per instance, on the first
                // opening-balance line, and before that line's own insert.
                if (!create_TALDAVIA_StartingBalance)
                {
                    create_TALDAVIA_StartingBalance = true;
                    // create the journal
                    Create_StartingBalance_Journal();
                }
                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadOpeningBalanceSubledgers(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("obsubledgers"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "obsubledger":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadOpeningBalanceSubledgersSubledger(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadOpeningBalanceSubledgersSubledger(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("obsubledger"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "OpeningBalanceSubledger";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "sbdesc":
                        case "linescount":
                        case "totaldebit":
                        case "totalcredit":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "sbtype":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                // subledgerType is a field that this subledger's lines read when
                                // they are inserted, so sbType must come before the first
                                // obSbLine. It is not cleared between subledgers, so lines read
                                // before sbType get the previous subledger's type.
                                subledgerType = value;
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "obsbline":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    LoadOpeningBalanceSubLedgersSubledgerLine(subtreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadOpeningBalanceSubLedgersSubledgerLine(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("obsbline"))
            {
                throw new ArgumentException();
            }

            // This shares its flag with LoadOpeningBalanceLine, so whichever kind of
            // opening-balance line comes first creates the journal, and the other kind never
            // creates it a second time.
            if (!create_TALDAVIA_StartingBalance)
            {
                create_TALDAVIA_StartingBalance = true;
                // create the journal,
                // This starting balance belongs only with the OB);
                Create_StartingBalance_Journal();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "OpeningBalanceSubledgerLine";

            // populate with the metadata
            GetMetaData(isb);

            string OBcustSupId = string.Empty;

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "nr":
                        case "oblinenr":
                        case "desc":
                        case "amnt":
                        case "amnttp":
                        case "docref":
                        case "recref":
                        case "invref":
                        case "invtp":
                        case "invdt":
                        case "invduedt":
                        case "costid":
                        case "prodid":
                        case "projid":
                        case "artgrpid":
                        case "qntityid":
                        case "qntity":
                        case "muttp":
                        case "invpursaltp":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "custsupid":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                OBcustSupId = value;
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                Identifier subLedgerType = new Identifier("subledgerType");
                cmd.Parameters[subLedgerType.Parameter].Value = subledgerType;
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
                // Runs after the line insert, using the type of the enclosing subledger to widen
                // the relation's stored type.
                ReSet_CustSupTp(subledgerType, OBcustSupId);
            }
        }

        private void LoadPeriod(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("period"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "Periods";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "periodnumber":
                        case "perioddesc":
                        case "startdateperiod":
                        case "starttimeperiod":
                        case "enddateperiod":
                        case "endtimeperiod":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadPeriods(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("periods"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "period":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadPeriod(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private Address LoadAddress(XmlReader aReader, string tag)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals(tag))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            Address address = new Address();

            // house number and extension are separated out
            string number = string.Empty;
            string numberextension = string.Empty;

            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "streetname":
                        {
                            address.Street = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "number":
                        {
                            number = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "numberextension":
                        {
                            numberextension = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "property":
                        {
                            address.Property = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "city":
                        {
                            address.City = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "postalcode":
                        {
                            address.PostalCode = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "region":
                        {
                            address.Region = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "country":
                        {
                            address.Country = aReader.ReadElementContentAsString();
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }

            // Number and extension are folded into Street: "Main", "12" and "a" give "Main 12a".
            // The extension is appended without a space. A number without a street gives " 12".
            if (number != string.Empty)
            {
                address.Street = address.Street + " " + number;
            }

            if (numberextension != string.Empty)
            {
                address.Street += numberextension;
            }

            return address;
        }

        private void LoadTransactions(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("transactions"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "linescount":
                    case "totaldebit":
                    case "totalcredit":
                        {
                            Identifier id = new Identifier(aReader.Name);
                            string value = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "journal":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadTransactionsJournal(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    case "subledgers":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadTransactionsSubLedgers(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadTransactionsJournal(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("journal"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "Journal";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            string JournalID = string.Empty;
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                // The Journal row is inserted only after the loop, so its transactions, header
                // rows and lines all precede it in the database.
                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "jrnid":
                        case "desc":
                        case "jrntp":
                        case "offsetaccid":
                        case "bankaccnr":
                            {
                                string elementname = aReader.Name.ToLowerInvariant();
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                if (elementname == "jrnid")
                                {
                                    JournalID = value;
                                }
                                break;
                            }
                        case "transaction":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    // JournalID holds whatever jrnID has been read so far. jrnID
                                    // must therefore precede the first transaction, or the
                                    // transactions are stored with an empty journal ID. The
                                    // Journal row itself is inserted only after all its
                                    // transactions.
                                    LoadTransactionsJournalTransaction(subtreeReader, JournalID);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadTransactionsJournalTransaction(XmlReader aReader, string jrnID)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("transaction"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isbLinePer = new InsertStatementBuilder();
            isbLinePer.Into = "SubledgerLinePeriod";
            GetMetaData(isbLinePer);
            DbCommand cmdLinePer = isbLinePer.ToCommand(_connection.CreateCommand);
            cmdLinePer.CommandTimeout = COMMANDTIMEOUT;

            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "TransactionHeader";
            GetMetaData(isb);
            int period = 0;
            string entryDate = string.Empty;

            // The TransactionHeader row is inserted only after the loop, so all of its
            // TransactionLine rows are written before it.
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                // sourceID is a field that every trLine of this transaction writes into its row.
                // Clearing it here stops a transaction without a sourceId from passing on the
                // previous transaction's value.
                sourceID = string.Empty;
                // create the statement
                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "nr":
                        case "desc":
                        case "periodnumber":
                        case "trdt":
                        case "amnt":
                        case "amnttp":
                        case "sourceid":
                            {
                                string elementname = aReader.Name.ToLowerInvariant();
                                Identifier id = new Identifier(elementname);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                // periodNumber and trDt must come before the first trLine. Each
                                // line receives the values read so far, so a line read earlier
                                // gets period "0" and an empty date. A periodNumber that is not an
                                // integer, including an empty one, makes Convert.ToInt32 throw
                                // FormatException, which ends the import.
                                if (elementname == "periodnumber") { period = Convert.ToInt32(value); }
                                if (elementname == "trdt") { entryDate = value; }

                                // transactionID is a field. After the loop it keys the
                                // SubledgerLinePeriod row, and each line's docRef correction also
                                // reads it. So nr has to come before the trLine elements for the
                                // lines to see this transaction's number.
                                if (elementname == "nr") { transactionID = value; }
                                if (elementname == "sourceid") { sourceID = value; }
                                break;
                            }
                        case "trline":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    // Lines get period.ToString(), so period 3 reaches the
                                    // TransactionLine row as "3", while the SubledgerLinePeriod
                                    // row below stores "03".
                                    LoadTransactionsJournalTransactionLine(subtreeReader, jrnID, entryDate, period.ToString());
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
                // This row is written after the TransactionHeader insert and uses the trimmed
                // journal ID and transaction number. If its insert throws, the exception is
                // swallowed below and the header and lines already written stay in place.
                Identifier lnjrnID = new Identifier("jrnID");
                cmdLinePer.Parameters[lnjrnID.Parameter].Value = jrnID.Trim();
                Identifier lntrNr = new Identifier("trNr");
                cmdLinePer.Parameters[lntrNr.Parameter].Value = transactionID.Trim();
                Identifier lnperiod = new Identifier("period");
                // "d2" pads to two digits: period 3 becomes "03", and period 12 stays "12".
                cmdLinePer.Parameters[lnperiod.Parameter].Value = period.ToString("d2");
                Identifier lnentryDate = new Identifier("entryDate");
                cmdLinePer.Parameters[lnentryDate.Parameter].Value = entryDate.Trim();

                try
                { 
                    cmdLinePer.ExecuteNonQuery(); 
                }
                catch (Exception Ex)
                {
                    //Sometimes the Original journal transactions are not correclty "parentheses balanced"
                    //Note that this whole construction is related to make a correct and balanced trialbalance from original file.
                    //Taxes are seperated from these amounts.
                    //When the taxes don't calculate correctly the 'Parentheses' are unbalaced.
                    return;
                }
            }
        }

        private void LoadTransactionsJournalTransactionLine(XmlReader aReader, string jrnID,string transactionDate, string period)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("trline"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "TransactionLine";

            // populate with the metadata
            GetMetaData(isb);

            // The VAT loader fills these fields, so they are cleared here; otherwise one line
            // would carry the VAT of the line before it. The subledger line loader shares the same
            // fields and clears them the same way.
            vatID = string.Empty;
            vatPerc = string.Empty;
            vatAmnt = string.Empty;
            vatAmnt_decimal = 0;
            vatAmntTp = string.Empty;
            nrVats = 0;

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "nr":
                        case "docref":
                        case "desc":
                        case "amnt":
                        case "amnttp":
                        case "custsupid":
                        case "invref":
                        case "costid":
                        case "prodid":
                        case "projid":
                        case "artgrpid":
                        case "qntityid":
                        case "qntity":
                        case "accid":
                        case "effdate":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "vat":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    LoadTransactionsJournalTransactionLineVAT(subtreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }

                        case "currency":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    // Currency values are written straight into this line's
                                    // command, so they end up in the same TransactionLine row.
                                    LoadTransactionsJournalTransactionLineCurrency(subtreeReader, cmd);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }

                // A count above one means the line held more than one VAT element with a vatID.
                // vatID and vatPerc still hold the last element's values. The ID becomes "U4SALD"
                // and the percentage is cleared, while vatAmnt_decimal already holds the sum of
                // every element's amount.
                if (nrVats > 1)
                {
                    vatID = "U4SALD";
                    vatPerc = "";
                }
                // Journal ID, period and date come from the caller, not from the trLine element.
                // Every line therefore gets the header values that had been read before it.
                cmd.Parameters[new Identifier("jrnID").Parameter].Value = jrnID;
                cmd.Parameters[new Identifier("transPer").Parameter].Value = period;
                cmd.Parameters[new Identifier("transDt").Parameter].Value = transactionDate;
                cmd.Parameters[new Identifier("sourceID").Parameter].Value = sourceID;

                // This test reads the raw text of the last vatAmnt, not the summed amount. With
                // vatPerc "21.000" and vatAmnt "0.00", the ID and the percentage are blanked. With
                // vatPerc "0.000" and vatAmnt "0.00", both stay, so a zero-rate code survives.
                // Text such as "0" or "0.000" does not equal "0.00", so it leaves both in place.
                // When several VAT elements already set vatPerc to "" above, a last amount of
                // "0.00" blanks "U4SALD" as well.
                if ((vatPerc != "0.000") && (vatAmnt == "0.00"))
                {
                    vatID = "";
                    vatPerc = "";
                }

                Identifier idV = new Identifier("vatID");
                cmd.Parameters[idV.Parameter].Value = vatID;

                idV = new Identifier("vatPerc");
                cmd.Parameters[idV.Parameter].Value = vatPerc;

                idV = new Identifier("vatAmnt");
                NumberFormatInfo numberFormatN = new NumberFormatInfo();
                numberFormatN.NumberDecimalSeparator = ".";
                // The summed amount is written with "." as decimal separator whatever the thread
                // culture is. A decimal keeps its scale, so 21.00 plus 4.50 is stored as "25.50",
                // and a line with no VAT element is stored as "0".
                cmd.Parameters[idV.Parameter].Value = Convert.ToString(vatAmnt_decimal, numberFormatN);

                idV = new Identifier("vatAmntTp");
                cmd.Parameters[idV.Parameter].Value = vatAmntTp;

                // correct the docRef sometime is the "internal" when empty(Mostly the case when AF3.2)
                // so we make it transactionID instead.
                string docRef = AF3Corrections.docRefCorrection(_auditfileIdent, transactionID);
                // The correction works from the transactionID field, which holds the nr of the
                // enclosing transaction. A non-empty result overwrites any docRef read from the
                // line itself, because it is applied after the loop.
                if (docRef != string.Empty)
                {
                    Identifier id = new Identifier("docRef");
                    cmd.Parameters[id.Parameter].Value = docRef;
                }

                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadTransactionsJournalTransactionLineCurrency(XmlReader aReader, DbCommand cmd)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("currency"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "curcode":
                    case "curamnt":
                        {
                            Identifier id = new Identifier(aReader.Name);
                            string value = aReader.ReadElementContentAsString();
                            cmd.Parameters[id.Parameter].Value = value;
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadTransactionsJournalTransactionLineVAT(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("vat"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "vatid":
                        {
                            vatID = aReader.ReadElementContentAsString();
                            // nrVats counts vatID elements only. A VAT element without a vatID
                            // still adds its amount, but it does not push the line into the
                            // "U4SALD" case.
                            nrVats++;
                            break;
                        }
                    case "vatperc":
                        {
                            vatPerc = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "vatamnt":
                        {
                            vatAmnt = aReader.ReadElementContentAsString();
                            NumberFormatInfo numberFormatTemp = new NumberFormatInfo();
                            numberFormatTemp.NumberDecimalSeparator = ".";
                            try
                            {
                                // Amounts are added rather than replaced, so several VAT elements
                                // on one line accumulate; the caller resets the sum at the start
                                // of each line. The fixed "." separator stops "21.50" from being
                                // read as 2150 under a culture that uses a decimal comma. Text
                                // that does not parse adds nothing to the sum, but it stays in
                                // vatAmnt for the "0.00" test made after the line is read.
                                vatAmnt_decimal += Convert.ToDecimal(vatAmnt, numberFormatTemp);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                    case "vatamnttp":
                        {
                            vatAmntTp = aReader.ReadElementContentAsString();
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadTransactionsSubLedgers(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("subledgers"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "subledger":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadTransactionsSubLedgersSubLedger(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadTransactionsSubLedgersSubLedger(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("subledger"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "SubledgerHeader";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                // The SubledgerHeader row is inserted after all of its lines.
                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "sbdesc":
                        case "linescount":
                        case "totaldebit":
                        case "totalcredit":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "sbtype":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                // As with opening-balance subledgers, sbType must precede the
                                // first sbLine. Lines read earlier get the type left by the
                                // previous subledger, because the field is never cleared.
                                subledgerType = value;
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "sbline":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    LoadTransactionsSubLedgersSubLedgerLine(subtreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }

                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        private void LoadTransactionsSubLedgersSubLedgerLine(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("sbline")) 
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "SubledgerLine";

            // populate with the metadata
            GetMetaData(isb);

            // The VAT fields are shared with the journal line loader and are cleared here for the
            // same reason, so a subledger line never inherits VAT read for another line.
            vatID = string.Empty;
            vatPerc = string.Empty;
            vatAmnt = string.Empty;
            vatAmnt_decimal = 0;
            vatAmntTp = string.Empty;
            nrVats = 0;

            string custSupID = string.Empty;
            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "nr":
                        case "jrnid":
                        case "trnr":
                        case "trlinenr":
                        case "desc":
                        case "amnt":
                        case "amnttp":
                        case "docref":
                        case "recref":
                        case "invref":
                        case "invpursaltp":
                        case "invtp":
                        case "invdt":
                        case "invduedt":
                        case "muttp":
                        case "costid":
                        case "prodid":
                        case "projid":
                        case "artgrpid":
                        case "qntityid":
                        case "qntity":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "custsupid":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                custSupID = value;
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        case "vat":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    LoadTransactionsSubLedgersSubLedgerLineVAT(subtreeReader);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        case "currency":
                            {
                                using (XmlReader subtreeReader = aReader.ReadSubtree())
                                {
                                    LoadTransactionsSubLedgersSubLedgerLineCurrency(subtreeReader, cmd);
                                }

                                // move to the next element
                                XML.MoveToNextElement(aReader);
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // idenified differences in the vat handling here
                if (nrVats > 1)
                {
                    vatID = "U4SALD";
                    vatPerc = "";
                }

                // add the values for the VAT
                Identifier idV = new Identifier("vatID");
                cmd.Parameters[idV.Parameter].Value = vatID;

                idV = new Identifier("vatPerc");
                cmd.Parameters[idV.Parameter].Value = vatPerc;

                idV = new Identifier("vatAmnt");
                NumberFormatInfo numberFormatN = new NumberFormatInfo();
                numberFormatN.NumberDecimalSeparator = ".";
                cmd.Parameters[idV.Parameter].Value = Convert.ToString(vatAmnt_decimal, numberFormatN);

                idV = new Identifier("vatAmntTp");
                cmd.Parameters[idV.Parameter].Value = vatAmntTp;

                idV = new Identifier("subledgerType");
                cmd.Parameters[idV.Parameter].Value = subledgerType;
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
                // Runs after the line insert, using the type of the enclosing subledger to widen
                // the relation's stored type in both the table and the dictionary.
                ReSet_CustSupTp(subledgerType, custSupID);
            }
        }

        private void LoadTransactionsSubLedgersSubLedgerLineCurrency(XmlReader aReader, DbCommand cmd)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("currency"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "curcode":
                    case "curamnt":
                        {
                            Identifier id = new Identifier(aReader.Name);
                            string value = aReader.ReadElementContentAsString();
                            cmd.Parameters[id.Parameter].Value = value;
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadTransactionsSubLedgersSubLedgerLineVAT(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("vat"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "vatid":
                        {
                            vatID = aReader.ReadElementContentAsString();
                            // As on journal lines, only vatID elements are counted. More than one
                            // of them turns the stored ID into "U4SALD".
                            nrVats++;
                            break;
                        }
                    case "vatperc":
                        {
                            vatPerc = aReader.ReadElementContentAsString();
                            break;
                        }
                    case "vatamnt":
                        {
                            vatAmnt = aReader.ReadElementContentAsString();
                            NumberFormatInfo numberFormatTemp = new NumberFormatInfo();
                            numberFormatTemp.NumberDecimalSeparator = ".";
                            try
                            {
                                // Same accumulation as on journal lines: each VAT element's amount
                                // is added to the line's running sum, and text that does not parse
                                // adds nothing.
                                vatAmnt_decimal += Convert.ToDecimal(vatAmnt, numberFormatTemp);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                    case "vatamnttp":
                        {
                            vatAmntTp = aReader.ReadElementContentAsString();
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadVatCodes(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("vatcodes"))
            {
                throw new ArgumentException();
            }

            // move to the first child element
            XML.MoveToNextElement(aReader);
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "vatcode":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                LoadVatCodesCode(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }
        }

        private void LoadVatCodesCode(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("vatcode"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "VATCodes";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "vatid":
                        case "vatdesc":
                        case "vattopayaccid":
                        case "vattoclaimaccid":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                string value = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = value;
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();
            }
        }

        /* Note: Public functionss */
        /// <summary>
        /// Release all resources used by this import object and remove the temporary database file.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of the current import object.
        /// </summary>
        /// <param name="aDisposing">Indicate whether there is a Dispose to perform.</param>
        protected virtual void Dispose(bool aDisposing)
        {
            // Managed cleanup only happens on an explicit Dispose. The finalizer passes false, so
            // it neither closes the connection nor deletes the temporary file.
            if (aDisposing)
            {
                // close any transaction
                if (_trans != null)
                {
                    _trans.Commit();
                    _trans = null;
                }

                if (_connection != null)
                {
                    // The connection is closed before the delete, because the file cannot be
                    // removed while SQLite still holds it open.
                    _connection.Close();
                    _connection = null;
                    // clean up the file
                    File.Delete(file);
                }
            }
            _connection = null;
        }
        /// <summary>
        /// Destructor to release all resources.
        /// </summary>
        ~AF3DB()
        {
            Dispose(false);
        }
        /// <summary>
        /// Load the Audit file from the specified filename and return it as an AF3DB object.
        /// </summary>
        /// <param name="aFileName">THe filename of the AF3 file to be imported as a file database</param>
        /// <returns>The AF3DB object</returns>
        /// <remarks>
        /// This function wraps the "real" Load function and accepts a filepath instead of a XmlReader.
        /// </remarks>
        public static AF3DB Load(string aFileName, bool isOb)
        {
            // The flag is static, so every load in the process, concurrent or later, shares this
            // value.
            _includeOpeningBalance = isOb;
            // CloseInput makes closing the reader also close the file that the reader opened.
            return Load(XmlReader.Create(aFileName, new XmlReaderSettings { CloseInput = true }), isOb);
        }
        /// <summary>
        /// Load the Audit file from the XmlReader and return it as an AF3DB object.
        /// </summary>
        /// <param name="aReader">The XmlReader that represents the AF file.</param>
        /// <returns>The AF3DB object</returns>
        /// <remarks>
        /// This function expects the top element (AuditFile) to already have been accessed.
        /// 
        /// The library assumes the Audit file is in good order and does not validate against
        /// the XSD schema. It only relies on the tag names.
        /// 
        /// The cancel for importing a AuditFile is via aborting the thead or via canceling the
        /// XmlReader.
        /// 
        /// For more information on the subject of Audit Files please visit
        /// [http://nl.wikipedia.org/wiki/SAF-T](SAF-T).
        /// </remarks>
        public static AF3DB Load(XmlReader aReader,bool isOb)
        {
            // advance the reader
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("auditfile"))
            {
                // The root is checked before the database object is created, so a file with the
                // wrong root throws before the temporary file is touched.
                throw new ArgumentException();
            }

            // move to the first child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the database object
            AF3DB aAF3DB = new AF3DB();

            // use a transaction to make this more efficient
            DbTransaction trans = aAF3DB._connection.BeginTransaction();

            // parse the reader for info
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                // Every insert of the import runs inside the single transaction opened above, and
                // all of them are committed together after the last element.
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "header":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                aAF3DB.LoadHeader(subtreeReader);
                            }
                            XML.MoveToNextElement(aReader);

                            break;
                        }
                    case "company":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                aAF3DB.LoadCompany(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }

            // commit the transaction
            trans.Commit();

            // The reader is closed only after a successful run. With the file-name overload,
            // CloseInput makes this close the file stream as well.
            aReader.Close();

            // done
            return aAF3DB;
        }
        /// <summary>
        /// Load the Audit file from a filename and return the header as an AF3DB object.
        /// </summary>
        /// <param name="aFileName">The filename of the AF3 file to be imported as a file database</param>
        /// <returns>The AF3DB object</returns>
        /// <remarks>
        /// This function wraps the "real" Load function and accepts a filepath instead of a XmlReader.
        /// </remarks>
        public static AF3DB Readheader(string aFileName)
        {
            return Load(XmlReader.Create(aFileName, new XmlReaderSettings { CloseInput = true }),_includeOpeningBalance);
        }

        /// <summary>
        /// Load the Audit file from the XmlReader and return it as an AF3DB object.
        /// </summary>
        /// <param name="aReader">The XmlReader that represents the AF file.</param>
        /// <returns>The AF3DB object</returns>
        /// <remarks>
        /// This function expects the top element (AuditFile) to already have been accessed.
        /// 
        /// The library assumes the Audit file is in good order and does not validate against
        /// the XSD schema. It only relies on the tag names.
        /// 
        /// The cancel for importing a AuditFile is via aborting the thead or via canceling the
        /// XmlReader.
        /// 
        /// For more information on the subject of Audit Files please visit
        /// [http://nl.wikipedia.org/wiki/SAF-T](SAF-T).
        /// </remarks>
        public static AF3DB ReadHeader(XmlReader aReader)
        {
            // advance the reader
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("auditfile"))
            {
                throw new ArgumentException();
            }

            // move to the first child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the database object
            AF3DB aAF3DB = new AF3DB();

            // parse the reader for info
            while (aReader.MoveToContent() != XmlNodeType.None)
            {
                // Unlike Load, no transaction is opened here, so each insert commits on its own,
                // and the reader is left open for the caller.
                string elementName = aReader.Name.ToLowerInvariant();
                switch (elementName)
                {
                    case "header":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                aAF3DB.LoadHeader(subtreeReader);
                            }
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    case "company":
                        {
                            using (XmlReader subtreeReader = aReader.ReadSubtree())
                            {
                                aAF3DB.LoadCompany(subtreeReader);
                            }

                            // move to the next element
                            XML.MoveToNextElement(aReader);
                            break;
                        }
                    default:
                        {
                            aReader.Skip();
                            break;
                        }
                }
            }

            // done
            return aAF3DB;
        }
        /* Note: private functions */

        private void Create_StartingBalance_Journal()
        {
            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            // Writes one Journal row with jrnID "TALDAVIA", description "Starting Balance" and
            // type "M". The callers' create_TALDAVIA_StartingBalance flag limits it to one row per
            // instance.
            isb.Into = "Journal";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                cmd.Parameters[new Identifier("jrnID").Parameter].Value = "TALDAVIA";
                cmd.Parameters[new Identifier("desc").Parameter].Value = "Starting Balance";
                cmd.Parameters[new Identifier("jrnTp").Parameter].Value = "M";

                // execute the command
                cmd.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Fills the builder's column list from the live table schema. The column names are cached
        /// for the last table only. A run of rows for one table queries the schema once, while
        /// alternating tables, such as a journal and its transactions, query it on every switch.
        /// </summary>
        private void GetMetaData(InsertStatementBuilder isb)
        {
            // see if we need to do an intermediate commit
            if ((_recCount > 200) && (_trans != null))
            {
                _trans.Commit();
                _recCount = 0;
                _trans = _connection.BeginTransaction();
            }

            // use schema to build the dynamic SQL
            if (_previousTable != isb.Into)
            {
                _previousTable = isb.Into;
                using (DbCommand cmd = _connection.CreateCommand())
                {
                    // setup the command
                    cmd.CommandTimeout = COMMANDTIMEOUT;

                    // WHERE 1 = 0 returns no rows but still exposes every column name of the
                    // table.
                    cmd.CommandText = string.Format("SELECT * FROM {0} WHERE 1 = 0", isb.Into);
                    using (DbDataReader r = cmd.ExecuteReader())
                    {
                    _currentFields = null;
                    // A fresh array is allocated on every table change. A builder that already
                    // received the previous array keeps its columns when a nested loader switches
                    // the cache to another table.
                    _currentFields = new string[r.FieldCount];
                    for (int i = 0; i < r.FieldCount; ++i)
                    {
                        _currentFields[i] = r.GetName(i);
                    }
                    }
                }
            }

            isb.Columns.Add(_currentFields);
        }

        /// <summary>
        /// Writes the single Header row and then sets _auditfileIdent from softwareDesc and
        /// softwareVersion. The customer/supplier type correction and the docRef correction both
        /// read that value. Header must therefore be read before Company; if Company comes first,
        /// those corrections run with NotSet.
        /// </summary>
        private void LoadHeader(XmlReader aReader)
        {
            aReader.MoveToContent();

            // verify that the reader is at the correct location
            if (!aReader.Name.ToLowerInvariant().Equals("header"))
            {
                throw new ArgumentException();
            }

            // move to the child element; current should have no attributes
            XML.MoveToNextElement(aReader);

            // create the dynamic SQL
            InsertStatementBuilder isb = new InsertStatementBuilder();
            isb.Into = "Header";

            // populate with the metadata
            GetMetaData(isb);

            // create the statement
            // initialisation of file's software version. We can take all the attributes and add them as is
            string softVersion = string.Empty;
            string softDescription = string.Empty;
            string dateCreated = string.Empty;
            
            using (DbCommand cmd = isb.ToCommand(_connection.CreateCommand))
            {
                // setup the command
                cmd.CommandTimeout = COMMANDTIMEOUT;

                while (aReader.MoveToContent() != XmlNodeType.None)
                {
                    string elementName = aReader.Name.ToLowerInvariant();
                    switch (elementName)
                    {
                        case "fiscalyear":
                        case "startdate":
                        case "enddate":
                        case "curcode":
                        case "datecreated":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                dateCreated= aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = dateCreated;
                                break;
                            }
                        case "softwaredesc":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                softDescription = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = softDescription;
                                break;
                            }
                        case "softwareversion":
                            {
                                Identifier id = new Identifier(aReader.Name);
                                softVersion = aReader.ReadElementContentAsString();
                                cmd.Parameters[id.Parameter].Value = softVersion;
                                break;
                            }
                        default:
                            {
                                aReader.Skip();
                                break;
                            }
                    }
                }
                // increase the recordcount
                _recCount++;

                // execute the command
                cmd.ExecuteNonQuery();

                // Identification of Software packagage - needed for corrections
                _auditfileIdent = AF3Corrections.GetAuditfileIdentification(softDescription, softVersion);
            }
        }

        /// <summary>
        /// Widens a relation's stored type when it appears on a subledger line. For "SU", a type of
        /// "C" or empty becomes "C", and "D" or "B" becomes "B". For "CU", "D" or empty becomes
        /// "D", and "C" or "B" becomes "B". "CS" always gives "B". For example, a relation stored
        /// as "D" that appears in an "SU" subledger becomes "B". Blank IDs are ignored.
        /// </summary>
        private void ReSet_CustSupTp(string subledgerType, string custSupID)
        {
            // fiscalcsTp = das = debtor/debit; creditor/sales; supplier/sales
            //              cus = debtor/debit; supplier/debit; creditor/supplier

            if (custSupID.Trim().Length > 0)
            {

                #region "Check if custSupID is in the customerSuppliers"
                
                
                string sqls = "SELECT {0} FROM CustomerSupplier WHERE custSupID = @custSupID";
                
                using (DbCommand cmdtab = _connection.CreateCommand())
                {
                    cmdtab.CommandText = string.Format(sqls, "COUNT(*)");        //Check if tABLE HAS only 1 entry(AND NOT SAY 2 OR MORE)
                    AddParameter(cmdtab, "@custSupID", custSupID);
                    using (DbDataReader rtab = cmdtab.ExecuteReader())
                    {
                        rtab.Read();
                        // A custSupID that is stored more than once, or not at all, is left
                        // unchanged, so the UPDATE below never touches more than one row.
                        if (rtab[0].ToString() != "1") { return; };     //Check if tABLE HAS only 1 entry(AND NOT SAY 2 OR MORE)
                    }
                }
                #endregion

                string csTp = string.Empty;
                using (DbCommand cmd = _connection.CreateCommand())
                {
                    cmd.CommandText = string.Format(sqls, "csTp");      //cstp. from CustomerSupplier
                    AddParameter(cmd, "@custSupID", custSupID);
                    cmd.CommandTimeout = COMMANDTIMEOUT;
                    using (DbDataReader r = cmd.ExecuteReader())
                    {
                        r.Read();
                        if (r[0].ToString() != "1")
                        {
                            string S_CusDeb = r["csTp"].ToString().Trim();
                            if (subledgerType == "SU")
                            {
                                if ((S_CusDeb == "C") || (S_CusDeb == "")) { csTp = "C"; }
                                else if ((S_CusDeb == "D") || (S_CusDeb == "B")) { csTp = "B"; }
                            }
                            else if (subledgerType == "CU")
                            {
                                if ((S_CusDeb == "D") || (S_CusDeb == "")) { csTp = "D"; }
                                else if ((S_CusDeb == "C") || (S_CusDeb == "B")) { csTp = "B"; }
                            }
                            else if (subledgerType == "CS")
                            {
                                csTp = "B";
                            }
                            // Any other subledger type leaves csTp empty. The table row is then
                            // not updated, but the dictionary entry below is still replaced with
                            // the empty value.
                            if (csTp != string.Empty)
                            {
                                using (DbCommand cmdup = _connection.CreateCommand())
                                {

                                    cmdup.CommandText = "UPDATE CustomerSupplier SET csTp = @csTp WHERE custSupID = @custSupID";
                                    AddParameter(cmdup, "@csTp", csTp);
                                    AddParameter(cmdup, "@custSupID", custSupID);
                                    cmdup.CommandTimeout = COMMANDTIMEOUT;
                                    cmdup.ExecuteNonQuery();
                                }
                            }

                            // Just remove the record, re-Add it with the correct values from the file.
                            _relation.Remove(custSupID);
                            // Remove returns false for a missing key without throwing, so the Add
                            // never meets a duplicate and the entry always ends up holding csTp.
                            _relation.Add(custSupID, csTp);
                        }
                    }
                }
            }
        }

        private static void AddParameter(DbCommand cmd, string name, object value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }

        /* Note: protected fieds and properties */
        protected const int COMMANDTIMEOUT = 1200;
        /// <summary>
        /// NotSet until LoadHeader runs. The corrections called while reading customers and
        /// transaction lines see whatever value it holds at that moment.
        /// </summary>
        protected AF3Corrections.enmSoftwareType _auditfileIdent = AF3Corrections.enmSoftwareType.NotSet;
        /* Note: private fields and properties */
        private string[] _currentFields;
        private string _previousTable = string.Empty;
        private DbConnection _connection;
        private int _recCount;
        private DbTransaction _trans;

        /// <summary>
        /// Set once the TALDAVIA journal row exists, so that row is written at most once per
        /// instance.
        /// </summary>
        private bool create_TALDAVIA_StartingBalance = false;

        /// <summary>
        /// VAT state of the line being read, shared by the journal and subledger line loaders and
        /// cleared at the start of each line.
        /// </summary>
        private int nrVats;
        private string vatID;
        private string vatPerc;
        private string vatAmnt;
        private string vatAmntTp;
        private decimal vatAmnt_decimal;
        /// <summary>
        /// Type of the subledger being read. Its lines store it, and ReSet_CustSupTp uses it.
        /// </summary>
        private string subledgerType;
        /// <summary>
        /// Set from each transaction's nr. It keys the SubledgerLinePeriod row and feeds the docRef
        /// correction.
        /// </summary>
        private string transactionID;
        private string sourceID;    // for check if a invoice xml

        /// <summary>
        /// Static, so the value is shared by every instance and set only by Load(string, bool).
        /// </summary>
        private static bool _includeOpeningBalance;

        private string file = string.Empty;
        /// <summary>
        /// Maps custSupID to "D", "C", "B" or empty. A repeated ID is stored under "?" plus the ID.
        /// </summary>
        private Dictionary<string, string> _relation = new Dictionary<string, string>();
        private Dictionary<string, string> _transaction = new Dictionary<string, string>();
    }
}
