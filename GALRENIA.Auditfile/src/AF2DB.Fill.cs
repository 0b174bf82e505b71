using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
	//-----------xxx-----------xxx-----------xxx------------
	public class AF2DB : IDisposable
	{
		/// <summary>
		/// Column names of _previousTable, added to every builder for that table.
		/// </summary>
		private string[] _currentFields;
		private DbConnection _connection;
		private int _recCount;
		/// <summary>
		/// The table whose columns are cached. It is compared with each builder's Into to decide
		/// whether to commit.
		/// </summary>
		private string _previousTable = string.Empty;
		/// <summary>
		/// Relation id mapped to "D", "C" or "" after correction. Filled by the customer loader and
		/// read by IsDebtor and IsCreditor.
		/// </summary>
		private Dictionary<string, string> _relation = new Dictionary<string, string>();
		/// <summary>
		/// Key is the trimmed journal id followed by the trimmed transaction id. Value is the
		/// two-digit period followed by the date.
		/// </summary>
		private Dictionary<string, string> _transaction = new Dictionary<string, string>();
		private string file = string.Empty;
		private DbTransaction _trans;
		/// <summary>
		/// NotSet until LoadHeader identifies the software.
		/// </summary>
		protected AF2Corrections.enmSoftwareType _auditfileIdent = AF2Corrections.enmSoftwareType.NotSet;
		/// <summary>
		/// Kept for TransactionLine so its columns are read once.
		/// </summary>
		private InsertStatementBuilder isb = new InsertStatementBuilder();
		/// <summary>
		/// Set once the starting-balance journal row exists. Shared by both kinds of
		/// opening-balance line.
		/// </summary>
		private bool create_TALDAVIA_StartingBalance = false;
		/// <summary>
		/// Per-line VAT state filled by the VAT loaders and reset at the start of each line.
		/// </summary>
		private int nrVats;
		private string vatID;
		private string vatPerc;
		private string vatAmnt;
		private string vatAmntTp;
		private decimal vatAmnt_decimal;
		/// <summary>
		/// Lines stored with an empty period since the last fix-up update.
		/// </summary>
		private int _entries_Without_Period = 0;

		//-----------xxx-----------xxx-----------xxx------------
		/// <summary>
		/// Constructor
		/// </summary>
		public AF2DB()
		{
			// The file name is fixed in the temp folder, so every new instance deletes and
			// rebuilds the same database.
			file = Path.Combine(Path.GetTempPath(), "import.tmp.db3");
			if (File.Exists(file))
			{
				File.Delete(file);
			}

			// Synchronous writes are off, trading durability for insert speed on a temporary file.
			// SyncMode is marked obsolete, hence the suppressed CS0612 warning.
			var cb = new System.Data.SQLite.SQLiteConnectionStringBuilder()
			{
				DataSource = file,
#pragma warning disable CS0612
				SyncMode = System.Data.SQLite.SynchronizationModes.Off
#pragma warning restore CS0612
			};

			_connection = new System.Data.SQLite.SQLiteConnection(cb.ConnectionString);
			_connection.Open();
			using (var cmd = _connection.CreateCommand())
			{
				// 1200 seconds is 20 minutes. The same limit is set on every command in this
				// class.
				cmd.CommandTimeout = 1200;
				string script;
				using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.Auditfile.CreateScript.sql"))
				{
					if (stream == null)
					{
						throw new ArgumentException();
					}

					using (var sr = new StreamReader(stream))
					{
						script = sr.ReadToEnd();
					}
				}

				cmd.CommandText = script;
				// The whole schema script runs inside one transaction and is committed after it
				// has executed.
				var trans1 = _connection.BeginTransaction();
				var reader = cmd.ExecuteReader();
				trans1.Commit();
			}
		}

		//-----------xxx-----------xxx-----------xxx------------
		public bool IsDebtor(string id)
		{
			// True for relations stored as "D" or with an empty type. An empty type makes a
			// relation count as both debtor and creditor. Unknown ids give false. Stored ids are
			// trimmed and the lookup is case-sensitive, so pass a trimmed id.
			string type = string.Empty;
			if (_relation.TryGetValue(id, out type))
			{
				if (type == "D" || type == "")
				{
					return true;
				}
			}

			return false;
		}

		//-----------xxx-----------xxx-----------xxx------------
		public string GetTransPeriodAndDate(string jrnid, string transactionid)
		{
			// Returns null for a transaction that was not loaded. The key joins the trimmed ids
			// with nothing between them: journal "70" and transaction "12" give "7012".
			if (!_transaction.ContainsKey(jrnid.Trim() + transactionid.Trim()))
			{
				return null;
			}

			// Returns the period number padded left with 0 and cut to 2 digits,
			// followed by the transaction date.
			string f = string.Empty;
			_transaction.TryGetValue(jrnid.Trim() + transactionid.Trim(), out f);
			return f;
		}

		//-----------xxx-----------xxx-----------xxx------------
		public bool IsCreditor(string id)
		{
			// Mirror of IsDebtor for "C". An empty type also returns true, and unknown ids give
			// false.
			string type = string.Empty;
			if (_relation.TryGetValue(id, out type))
			{
				if (type == "C" || type == "")
				{
					return true;
				}
			}

			return false;
		}

		//-----------xxx-----------xxx-----------xxx------------
		private void LoadCompany(System.Xml.XmlReader aReader)
		{
			// The company element carries nested sections. The Company row is inserted only after
			// all children are read, so it follows every row they write.
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("company"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "Company";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(_connection.CreateCommand))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "companyident":
						case "companyname":
						case "taxregistrationcountry":
						case "taxregident":
							{
								// The parameter name is built from the element name as written in
								// the XML, not the lowered form.
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						case "streetaddress":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									Address a = new Address();
									a = LoadAddress(newReader, "streetaddress");
									var p = new Identifier("Sstreetname").Parameter;
									cmd.Parameters[p].Value = a.Street;
									p = new Identifier("Sproperty").Parameter;
									cmd.Parameters[p].Value = a.Property;
									p = new Identifier("Scity").Parameter;
									cmd.Parameters[p].Value = a.City;
									p = new Identifier("SpostalCode").Parameter;
									cmd.Parameters[p].Value = a.PostalCode;
									p = new Identifier("Sregion").Parameter;
									cmd.Parameters[p].Value = a.Region;
									p = new Identifier("Scountry").Parameter;
									cmd.Parameters[p].Value = a.Country;
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						case "postaladdress":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									Address a = new Address();
									a = LoadAddress(newReader, "postaladdress");
									var p = new Identifier("Pstreetname").Parameter;
									cmd.Parameters[p].Value = a.Street;
									p = new Identifier("Pproperty").Parameter;
									cmd.Parameters[p].Value = a.Property;
									p = new Identifier("Pcity").Parameter;
									cmd.Parameters[p].Value = a.City;
									p = new Identifier("PpostalCode").Parameter;
									cmd.Parameters[p].Value = a.PostalCode;
									p = new Identifier("Pregion").Parameter;
									cmd.Parameters[p].Value = a.Region;
									p = new Identifier("Pcountry").Parameter;
									cmd.Parameters[p].Value = a.Country;
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break; ;

						case "customerssuppliers":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadCustomerSuppliers(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break; ;

						case "generalledger":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadGeneralLedger(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break; ;

						case "vatcodes":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadVatCodes(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						case "periods":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadPeriods(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						case "openingbalance":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadOpeningBalance(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;
						case "transactions":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									LoadTransactions(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;
						default:
							aReader.Skip();
							break;
					}
				}

				// Nested loaders have switched tables by now. This command keeps the column list
				// it took at the start.
				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the CustomerSuppliers element.
		/// </summary>
		/// <remarks>
		/// <para>The CustomerSuppliers element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="CustomerSupplier"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadCustomerSuppliers(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("customerssuppliers"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				var name = aReader.Name.ToLowerInvariant();
				if (name.Equals("customersupplier"))
				{
					using (var newReader = aReader.ReadSubtree())
					{
						LoadCustomerSuppliersCustomerSupplier(newReader);
					}

					TALDAVIA.Base.XML.MoveToNextElement(aReader);
				}
				else
				{
					aReader.Skip();
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the CustomerSupplier element.
		/// </summary>
		/// <remarks>
		/// <para>The CustomerSupplier element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="CscustSupID"/></term></item>
		/// <item><term><see cref="CscustSupName"/></term></item>
		/// <item><term><see cref="Cstype"/></term></item>
		/// <item><term><see cref="Cscontact"/></term></item>
		/// <item><term><see cref="Cstelephone"/></term></item>
		/// <item><term><see cref="Csfax"/></term></item>
		/// <item><term><see cref="CseMail"/></term></item>
		/// <item><term><see cref="Cswebsite"/></term></item>
		/// <item><term><see cref="Cs_TaxRegistration"/></term></item>
		/// <item><term><see cref="Cs_StreetAddress"/></term></item>
		/// <item><term><see cref="Cs_PostalAddress"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadCustomerSuppliersCustomerSupplier(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("customersupplier"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "CustomerSupplier";
			this.GetMetaData(isb);

			// Id and type are held back so the corrected type can be written after all children
			// are read.
			var type = string.Empty;
			var custsupid = string.Empty;
			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;

				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "custsupid":
							custsupid = GetString(aReader);
							MakeParam(cmd, "custSupID", custsupid);
							break;

						case "companyname":
							MakeParam(cmd, "custSupName", this.GetString(aReader));
							break;

						case "type":
							type = this.GetString(aReader);
							break;

						case "email":
							MakeParam(cmd, "eMail", this.GetString(aReader));
							break;

						case "contact":
						case "telephone":
						case "fax":
						case "website":
							MakeParam(cmd, aReader.Name.ToLowerInvariant(), this.GetString(aReader));
							break;

						case "taxregistrationnr":
							MakeParam(cmd, "taxRegIdent", this.GetString(aReader));
							break;

						case "streetaddress":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									Address a = new Address();
									a = LoadAddress(newReader, "streetaddress");
									var p = new Identifier("Sstreetname").Parameter;
									cmd.Parameters[p].Value = a.Street;
									p = new Identifier("Sproperty").Parameter;
									cmd.Parameters[p].Value = a.Property;
									p = new Identifier("Scity").Parameter;
									cmd.Parameters[p].Value = a.City;
									p = new Identifier("SpostalCode").Parameter;
									cmd.Parameters[p].Value = a.PostalCode;
									p = new Identifier("Sregion").Parameter;
									cmd.Parameters[p].Value = a.Region;
									p = new Identifier("Scountry").Parameter;
									cmd.Parameters[p].Value = a.Country;
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						case "postaladdress":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									Address a = new Address();
									a = LoadAddress(newReader, "postaladdress");
									var p = new Identifier("Pstreetname").Parameter;
									cmd.Parameters[p].Value = a.Street;
									p = new Identifier("Pproperty").Parameter;
									cmd.Parameters[p].Value = a.Property;
									p = new Identifier("Pcity").Parameter;
									cmd.Parameters[p].Value = a.City;
									p = new Identifier("PpostalCode").Parameter;
									cmd.Parameters[p].Value = a.PostalCode;
									p = new Identifier("Pregion").Parameter;
									cmd.Parameters[p].Value = a.Region;
									p = new Identifier("Pcountry").Parameter;
									cmd.Parameters[p].Value = a.Country;
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				// The corrected type depends on _auditfileIdent, which LoadHeader sets. Customers
				// read before the header are corrected with NotSet.
				type = AF2Corrections.GetDebtorCreditorType(_auditfileIdent, custsupid, type);

				// Only "D", "C" and "" are recorded for IsDebtor and IsCreditor. Any other value
				// is still written to the row. A repeated id keeps the type of its first
				// occurrence.
				if (type == "D")
				{
					if (!_relation.ContainsKey(custsupid))
					{
						_relation.Add(custsupid, "D");
					}
				}
				else if (type == "C")
				{
					if (!_relation.ContainsKey(custsupid))
					{
						_relation.Add(custsupid, "C");
					}
				}
				else if (type == "")
				{
					if (!_relation.ContainsKey(custsupid))
					{
						_relation.Add(custsupid, "");
					}
				}

				var typeParam = new Identifier("csTp").Parameter;
				// The stored type is the corrected one, so the row and _relation agree.
				cmd.Parameters[typeParam].Value = type;
				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the BankAccount element.
		/// </summary>
		/// <remarks>
		/// <para>The BankAccount element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="BankAccNr"/></term></item>
		/// <item><term><see cref="BankIdCd"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private List<string> LoadBanks(XmlReader aReader)
		{
			// Account numbers and bank id codes go into one list in document order, with nothing
			// marking which is which.
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("bankaccount"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			List<string> banks = new List<string>();
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "bankaccnr":
					case "bankidcd":
						banks.Add(this.GetString(aReader));
						break;

					default:
						aReader.Skip();
						break;
				}
			}
			return banks;
		}

		/// <summary>
		/// Processes the child nodes of the GeneralLedger element.
		/// </summary>
		/// <remarks>
		/// <para>The GeneralLedger element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="LedgerAccount"/></term></item>
		/// <item><term><see cref="glTaxonomies"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadGeneralLedger(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("generalledger"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				var name = aReader.Name.ToLowerInvariant();
				if (name.Equals("ledgeraccount"))
				{
					using (var newReader = aReader.ReadSubtree())
					{
						LoadGeneralLedgerAccount(newReader);
					}

					TALDAVIA.Base.XML.MoveToNextElement(aReader);
				}
				else if (name.Equals("taxonomies"))
				{
					using (var newReader = aReader.ReadSubtree())
					{
						LoadGeneralLedgerTaxonomies(newReader);
					}

					TALDAVIA.Base.XML.MoveToNextElement(aReader);
				}
				else
				{
					aReader.Skip();
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the LedgerAccount element.
		/// </summary>
		/// <remarks>
		/// <para>The LedgerAccount element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="accID"/></term></item>
		/// <item><term><see cref="accDesc"/></term></item>
		/// <item><term><see cref="accTp"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadGeneralLedgerAccount(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("ledgeraccount"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "GeneralLedger";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "accountid":
							MakeParam(cmd, "accID", GetString(aReader));
							break;

						case "accountdesc":
							MakeParam(cmd, "accDesc", GetString(aReader));
							break;

						case "accounttype":
							MakeParam(cmd, "accTp", GetString(aReader));
							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		//-----------xxx-----------xxx-----------xxx------------
		private string GetString(XmlReader aReader)
		{
			string s = string.Empty;
			// ReadElementContentAsString moves past the end tag, so callers need no extra move. An
			// element with child elements throws XmlException. Values are trimmed, so
			// whitespace-only text becomes "".
			s = aReader.ReadElementContentAsString().Trim();
			return s;
		}

		/// <summary>
		/// Processes the child nodes of the GLbasics element.
		/// </summary>
		/// <remarks>
		/// <para>The GLbasics element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Basic"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadGeneralLedgerBasics(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("basics"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "basic":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								LoadBasics(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);
						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the Basic element.
		/// </summary>
		/// <remarks>
		/// <para>The Basic element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="basicType"/></term></item>
		/// <item><term><see cref="basicID"/></term></item>
		/// <item><term><see cref="basicDesc"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadBasics(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("basic"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "Basics";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "basictype":
						case "basicid":
						case "basicdesc":
							{
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the glTaxonomies element.
		/// </summary>
		/// <remarks>
		/// <para>The glTaxonomies element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Taxonomy"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadGeneralLedgerTaxonomies(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("taxonomies"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "taxonomy":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								LoadGeneralLedgerTaxonomiesTaxonomy(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);
						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the Taxonomy element.
		/// </summary>
		/// <remarks>
		/// <para>The Taxonomy element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Taxoref"/></term></item>
		/// <item><term><see cref="Taxoelement"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadGeneralLedgerTaxonomiesTaxonomy(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("taxonomy"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "taxoref":
						{
							var p = new Identifier(aReader.Name).Parameter;
							var s = this.GetString(aReader);
						}

						break;

					case "taxoelement":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								LoadGeneralLedgerTaxonomiesTaxonomyElement(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);
						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the Taxoelement element.
		/// </summary>
		/// <remarks>
		/// <para>The Taxoelement element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="txCd"/></term></item>
		/// <item><term><see cref="txClusCd"/></term></item>
		/// <item><term><see cref="glAccID"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadGeneralLedgerTaxonomiesTaxonomyElement(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("taxoelement"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "txcd":
					case "txcluscd":
					case "glaccid":
						{
							var p = new Identifier(aReader.Name).Parameter;
							var s = this.GetString(aReader);
						}

						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the OpeningBalance element.
		/// </summary>
		/// <remarks>
		/// <para>The OpeningBalance element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="OBDate"/></term></item>
		/// <item><term><see cref="OBDesc"/></term></item>
		/// <item><term><see cref="OBLinescount"/></term></item>
		/// <item><term><see cref="OBTotalDebit"/></term></item>
		/// <item><term><see cref="OBTotalCredit"/></term></item>
		/// <item><term><see cref="OBLine"/></term></item>
		/// <item><term><see cref="OBSubledgers"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadOpeningBalance(XmlReader aReader)
		{
			// The OpeningBalance row is written after its lines and subledgers.
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("openingbalance"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "OpeningBalance";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "opbaldate":
						case "opbaldesc":
						case "linescount":
						case "totaldebit":
						case "totalcredit":
							{
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						case "obline":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadOpeningBalanceLine(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						case "obsubledgers":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadOpeningBalanceSubledgers(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the OBLine element.
		/// </summary>
		/// <remarks>
		/// <para>The OBLine element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="OBL_nr"/></term></item>
		/// <item><term><see cref="OBL_accID"/></term></item>
		/// <item><term><see cref="OBL_amnt"/></term></item>
		/// <item><term><see cref="OBL_amntTp"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadOpeningBalanceLine(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("obline"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "OpeningBalanceLine";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(_connection.CreateCommand))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "nr":
						case "accid":
						case "amnt":
						case "amnttp":
							{
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				// The starting-balance journal is written once, before the first opening-balance
				// line of either kind, because the flag is shared with subledger lines. Its insert
				// switches the current table to Journal, which commits the rows written so far.
				if (create_TALDAVIA_StartingBalance == false)
				{
					create_TALDAVIA_StartingBalance = true;
					Create_StartingBalance_Journal();
				}

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the OBSubledgers element.
		/// </summary>
		/// <remarks>
		/// <para>The OBSubledgers element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="OBSubledger"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadOpeningBalanceSubledgers(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("obsubledgers"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "obsubledger":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								this.LoadOpeningBalanceSubledgersSubledger(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);

						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the OBSubledger element.
		/// </summary>
		/// <remarks>
		/// <para>The OBSubledger element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="OBSLsbTp"/></term></item>
		/// <item><term><see cref="OBSLsbDesc"/></term></item>
		/// <item><term><see cref="OBSLlinescount"/></term></item>
		/// <item><term><see cref="OBSLtotalDebit"/></term></item>
		/// <item><term><see cref="OBSLtotalCredit"/></term></item>
		/// <item><term><see cref="OBSBline"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadOpeningBalanceSubledgersSubledger(XmlReader aReader)
		{
			// The subledger row is written after its lines.
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("obsubledger"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "OpeningBalanceSubledger";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "sbtype":
						case "sbdesc":
						case "linescount":
						case "totaldebit":
						case "totalcredit":
							{
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						case "obsbline":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadOpeningBalanceSubLedgersSubledgerLine(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the openingbalance subledger child element.
		/// </summary>
		/// <remarks>
		/// <para>The OBSBline element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="OBSLnr"/></term></item>
		/// <item><term><see cref="OBSLaccID"/></term></item>
		/// <item><term><see cref="OBSLdesc"/></term></item>
		/// <item><term><see cref="OBSLamnt"/></term></item>
		/// <item><term><see cref="OBSLamntTp"/></term></item>
		/// <item><term><see cref="OBSLbalAccID"/></term></item>
		/// <item><term><see cref="OBSLdocRef"/></term></item>
		/// <item><term><see cref="OBSLrecRef"/></term></item>
		/// <item><term><see cref="OBSLcustSupID"/></term></item>
		/// <item><term><see cref="OBSLinvref"/></term></item>
		/// <item><term><see cref="OBSLinvtp"/></term></item>
		/// <item><term><see cref="OBSLinvdt"/></term></item>
		/// <item><term><see cref="OBSLcostID"/></term></item>
		/// <item><term><see cref="OBSLprodID"/></term></item>
		/// <item><term><see cref="OBSLprojID"/></term></item>
		/// <item><term><see cref="OBSLartgrpID"/></term></item>
		/// <item><term><see cref="OBSLqntityID"/></term></item>
		/// <item><term><see cref="OBSLqntity"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadOpeningBalanceSubLedgersSubledgerLine(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("obsbline"))
			{
				throw new ArgumentException();
			}

			// Same once-only journal as for opening-balance lines. Whichever kind of line comes
			// first creates it.
			if (create_TALDAVIA_StartingBalance == false)
			{
				create_TALDAVIA_StartingBalance = true;
				Create_StartingBalance_Journal();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "OpeningBalanceSubledgerLine";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "nr":
						case "oblinenr":
						case "desc":
						case "amnt":
						case "amnttp":
						case "docref":
						case "recref":
						case "custsupid":
						case "invref":
						case "invtp":
						case "invdt":
						case "costid":
						case "prodid":
						case "projid":
						case "artgrpid":
						case "qntityid":
						case "qntity":
							{
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the Period element.
		/// </summary>
		/// <remarks>
		/// <para>The Period element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="periodNumber"/></term></item>
		/// <item><term><see cref="periodDesc"/></term></item>
		/// <item><term><see cref="startDatePeriod"/></term></item>
		/// <item><term><see cref="startTimePeriod"/></term></item>
		/// <item><term><see cref="endDatePeriod"/></term></item>
		/// <item><term><see cref="endTimePeriod"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadPeriod(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("period"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "Periods";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "periodnumber":
						case "perioddesc":
						case "startdateperiod":
						case "starttimeperiod":
						case "enddateperiod":
						case "endtimeperiod":

							var p = new Identifier(aReader.Name).Parameter;
							var s = this.GetString(aReader);
							cmd.Parameters[p].Value = s;
							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the Periods element.
		/// </summary>
		/// <remarks>
		/// <para>The Periods element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Period"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadPeriods(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("periods"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "period":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								this.LoadPeriod(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);

						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		//-----------xxx-----------xxx-----------xxx------------
		private Address LoadAddress(XmlReader aReader, string tag)
		{
			aReader.MoveToContent();
			// The tag must be passed in lower case, because the element name is lowered before the
			// compare.
			if (!aReader.Name.ToLowerInvariant().Equals(tag))
			{
				throw new ArgumentException();
			}

			Address address = new Address();
			var num = string.Empty;
			var numAdd = string.Empty;

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "address":
						// Only the street goes through GetString and is trimmed. The other parts
						// are kept as read.
						address.Street = GetString(aReader);
						break;

					case "property":
						address.Property = aReader.ReadElementContentAsString();
						break;

					case "city":
						address.City = aReader.ReadElementContentAsString();
						break;

					case "postalcode":
						address.PostalCode = aReader.ReadElementContentAsString();
						break;

					case "region":
						address.Region = aReader.ReadElementContentAsString();
						break;

					case "country":
						address.Country = aReader.ReadElementContentAsString();
						break;

					default:
						aReader.Skip();
						break;
				}
			}

			if (num != string.Empty)
			{
				address.Street = address.Street + " " + num;
			}

			if (numAdd != string.Empty)
			{
				address.Street = address.Street + numAdd;
			}

			return address;
		}

		/// <summary>
		/// Processes the child nodes of the Transactions element.
		/// </summary>
		/// <remarks>
		/// <para>The Transactions element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Journal"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactions(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("transactions"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "journal":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								this.LoadTransactionsJournal(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);

						break;

					default:
						aReader.Skip();
						break;
				}
			}

			// Commits the last batch so transaction rows are written before returning.
			// _previousTable is left as is, so a later write to that same table does not start a
			// new transaction.
			if (_trans != null)
			{
				_trans.Commit();
				_trans = null;
			}
		}

		/// <summary>
		/// Processes the child nodes of the Journal element. 
		/// </summary>
		/// <remarks>
		/// <para>The Journal element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="journalID"/></term></item>
		/// <item><term><see cref="desc"/></term></item>
		/// <item><term><see cref="jrnTp"/></term></item>
		/// <item><term><see cref="Transaction"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsJournal(XmlReader aReader)
		{
			// The journal row is inserted after all its transactions. journalID must come before
			// the transaction elements in the XML, or those transactions and their lines get an
			// empty journal id.
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("journal"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "Journal";
			this.GetMetaData(isb);

			var transNum = string.Empty;
			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "journalid":
							// Not trimmed, unlike the other values. The lookup key is trimmed
							// later, but the stored rows keep the text as read.
							transNum = aReader.ReadElementContentAsString();
							MakeParam(cmd, "jrnID", transNum);
							break;

						case "description":
							MakeParam(cmd, "desc", GetString(aReader));
							break;

						case "type":
							MakeParam(cmd, "jrnTp", GetString(aReader));
							break;

						case "transaction":
							using (var newReader = aReader.ReadSubtree())
							{
								LoadTransactionsJournalTransaction(newReader, transNum);
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the Transaction element. 
		/// </summary>
		/// <remarks>
		/// <para>The Transaction element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="transID"/></term></item>
		/// <item><term><see cref="trDesc"/></term></item>
		/// <item><term><see cref="PerNumber"/></term></item>
		/// <item><term><see cref="trDt"/></term></item>
		/// <item><term><see cref="SourcID"/></term></item>
		/// <item><term><see cref="Line"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsJournalTransaction(XmlReader aReader, string jrnID)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("transaction"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "TransactionHeader";
			this.GetMetaData(isb);

			var transPeriod = string.Empty;
			var transactionDate = string.Empty;
			var transID = string.Empty;
			var description = string.Empty;

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "transactionid":
							transID = GetString(aReader);
							MakeParam(cmd, "nr", transID);
							break;

						case "description":
							description = GetString(aReader);
							MakeParam(cmd, "desc", description);
							break;

						case "period":
							transPeriod = GetString(aReader);
							MakeParam(cmd, "periodNumber", transPeriod);
							break;

						case "transactiondate":
							transactionDate = GetString(aReader);
							MakeParam(cmd, "trDt", transactionDate);
							break;

						case "sourceid":
							MakeParam(cmd, "sourceID", GetString(aReader));
							break;

						case "line":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									// Date, period and description are passed as read so far.
									// Elements that come after this line in the XML do not reach
									// it. A missing period is filled in when the transaction ends;
									// the date and description are not.
									LoadTransactionsJournalTransactionLine(newReader, jrnID, transactionDate, transPeriod.ToString(), description);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				// Key for the transaction: period number padded left with 0 and cut to 2 digits, followed by the date.
				var f = transPeriod.PadLeft(2, '0').Substring(0, 2) + transactionDate.Trim();
				// The first entry for a key wins. Example: period "7" gives "07" followed by the
				// trimmed date; "123" is cut to "12"; an empty period gives "00".
				if (!_transaction.ContainsKey(jrnID.Trim() + transID.Trim()))
				{
					_transaction.Add(jrnID.Trim() + transID.Trim(), f);
				}

				// Give lines stored without a period the period of this transaction.
				if (_entries_Without_Period != 0 && transPeriod != string.Empty)
				{
					using (var cmdd = _connection.CreateCommand())
					{
						cmdd.CommandTimeout = 1200;
						cmdd.CommandText = "update TransactionLine SET transPer = @transPer WHERE transPer = ''";
						var periodParam = cmdd.CreateParameter();
						periodParam.ParameterName = "@transPer";
						periodParam.Value = transPeriod.ToString();
						cmdd.Parameters.Add(periodParam);
						_entries_Without_Period = 0;
						cmdd.ExecuteReader();
					}
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the Line element. 
		/// </summary>
		/// <remarks>
		/// <para>The Line element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Nr"/></term></item>
		/// <item><term><see cref="AccID"/></term></item>
		/// <item><term><see cref="curCode"/></term></item>
		/// <item><term><see cref="curAmnt"/></term></item>
		/// <item><term><see cref="debitAmnt"/></term></item>
		/// <item><term><see cref="creditAmnt"/></term></item>
		/// <item><term><see cref="docRef"/></term></item>
		/// <item><term><see cref="effDate"/></term></item>
		/// <item><term><see cref="custSupID"/></term></item>
		/// <item><term><see cref="vatID"/></term></item>
		/// <item><term><see cref="vatPerc"/></term></item>
		/// <item><term><see cref="vatAmnt"/></term></item>
		/// <item><term><see cref="afVatAmntTp"/></term></item>
		/// <item><term><see cref="costID"/></term></item>
		/// <item><term><see cref="prodID"/></term></item>
		/// <item><term><see cref="projID"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsJournalTransactionLine(XmlReader aReader, string jrnID, string transactionDate, string period, string description)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("line"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			// The TransactionLine builder is kept in a field and built once. Later lines reuse its
			// column list without calling GetMetaData, so no commit happens between lines. They
			// are written while the transaction begun at the latest table switch is open.
			if (isb.Into != "TransactionLine")
			{
				isb = new InsertStatementBuilder();
				isb.Into = "TransactionLine";
				this.GetMetaData(isb);
			}

			// VAT state lives in fields that the VAT loader fills. Resetting it here keeps codes
			// and amounts of the previous line from carrying over. nrVats counts code elements
			// across all VAT children of this line.
			vatID = string.Empty;
			vatPerc = string.Empty;
			vatAmnt = string.Empty;
			vatAmnt_decimal = 0;
			vatAmntTp = string.Empty;
			nrVats = 0;
			string s = string.Empty;
			bool descriptionSet = false;

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;

				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "recordid":
							MakeParam(cmd, "nr", GetString(aReader));
							break;

						case "accountid":
							MakeParam(cmd, "accID", GetString(aReader));
							break;

						case "documentid":
							MakeParam(cmd, "docRef", GetString(aReader));
							break;

						case "effectivedate":
							MakeParam(cmd, "effDate", GetString(aReader));
							break;

						// An empty line description is not used. The transaction description read
						// so far takes its place further down.
						case "description":
							s = GetString(aReader);
							if (s != string.Empty)
							{
								descriptionSet = true;
								MakeParam(cmd, "desc", s);
							}
							break;

						case "custsupid":
							MakeParam(cmd, "custSupID", GetString(aReader));
							break;

						case "debitamount":
							MakeParam(cmd, "debitAmnt", GetString(aReader));
							break;

						case "creditamount":
							MakeParam(cmd, "creditAmnt", GetString(aReader));
							break;

						case "costdesc":
							MakeParam(cmd, "costID", GetString(aReader));
							break;

						case "productdesc":
							MakeParam(cmd, "prodID", GetString(aReader));
							break;

						case "projectdesc":
							MakeParam(cmd, "projID", GetString(aReader));
							break;

						case "vat":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadTransactionsJournalTransactionLineVAT(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						case "currency":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadTransactionsJournalTransactionLineCurrency(newReader, cmd);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				// Several VAT codes on one line: store the summed amount under a combined code.
				if (nrVats > 1)
				{
					// Without this, vatID holds the last code read. Example: two VAT elements with
					// amounts "10.50" and "2.25" give this code, an empty percentage and 12.75.
					vatID = "U4SALD";
					vatPerc = "";
				}

				// Count lines without a period
				if (period == string.Empty)
				{
					// Counts lines that wait for the fix-up update when the transaction ends.
					_entries_Without_Period += 1;
				}

				cmd.Parameters[new Identifier("jrnID").Parameter].Value = jrnID;
				// The period is stored as given, not padded. Padding applies only to the lookup
				// value.
				cmd.Parameters[new Identifier("transPer").Parameter].Value = period;
				cmd.Parameters[new Identifier("transDt").Parameter].Value = transactionDate;
				if (!descriptionSet)
				{
					MakeParam(cmd, "desc", description);
				}
				var p = new Identifier("vatID").Parameter;
				cmd.Parameters[p].Value = vatID;
				p = new Identifier("vatPerc").Parameter;
				cmd.Parameters[p].Value = vatPerc;
				p = new Identifier("vatAmnt").Parameter;
				NumberFormatInfo fOverride = new NumberFormatInfo();
				fOverride.NumberDecimalSeparator = ".";
				// Written with "." as decimal separator whatever the thread culture is. A line
				// with no VAT amount stores "0".
				cmd.Parameters[p].Value = Convert.ToString(vatAmnt_decimal, fOverride);
				p = new Identifier("vatAmntTp").Parameter;
				cmd.Parameters[p].Value = vatAmntTp;

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the Currency element. 
		/// </summary>
		/// <remarks>
		/// <para>The Currency element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="CurrencyCode"/></term></item>
		/// <item><term><see cref="CurrencyDebit"/></term></item>
		/// <item><term><see cref="CurrencyCredit"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsJournalTransactionLineCurrency(XmlReader aReader, DbCommand cmd)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("currency"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "currencycode":
						MakeParam(cmd, "curCode", GetString(aReader));
						break;

					// Debit and credit both go to curAmnt. When both are present, the one later in
					// the XML is kept.
					case "currencydebitamount":
						MakeParam(cmd, "curAmnt", GetString(aReader));
						break;

					case "currencycreditamount":
						MakeParam(cmd, "curAmnt", GetString(aReader));
						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the VAT element.
		/// </summary>
		/// <remarks>
		/// <para>The VAT element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="VatID"/></term></item>
		/// <item><term><see cref="VatPerc"/></term></item>
		/// <item><term><see cref="VatAmnt"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsJournalTransactionLineVAT(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("vat"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "vatcode":
						vatID = GetString(aReader);
						nrVats += 1;
						break;

					case "vatpercentage":
						vatPerc = GetString(aReader);
						break;

					case "vatamount":
						vatAmnt = GetString(aReader);
						NumberFormatInfo fOverride = new NumberFormatInfo();
						fOverride.NumberDecimalSeparator = ".";
						try
						{
							// Amounts of all VAT elements on one line are summed.
							// Convert.ToDecimal parses with NumberStyles.Number, so a comma is a
							// group separator: "1,250.00" gives 1250.00. An empty or malformed
							// amount throws, is caught and adds nothing.
							vatAmnt_decimal = vatAmnt_decimal + Convert.ToDecimal(vatAmnt, fOverride);
						}
						catch (Exception)
						{
							// Amounts that cannot be parsed are ignored.
						}
						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the SubLedgers element.
		/// </summary>
		/// <remarks>
		/// <para>The SubLedgers element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="SBSubLedger"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsSubLedgers(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("subledgers"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "subledger":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								this.LoadTransactionsSubLedgersSubLedger(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);

						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the SubLedger element.
		/// </summary>
		/// <remarks>
		/// <para>The SubLedger element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="SBSLsbTp"/></term></item>
		/// <item><term><see cref="SBSLsbDesc"/></term></item>
		/// <item><term><see cref="SBSLlinescount"/></term></item>
		/// <item><term><see cref="SBSLtotalDebit"/></term></item>
		/// <item><term><see cref="SBSLtotalCredit"/></term></item>
		/// <item><term><see cref="SBSsbLine"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsSubLedgersSubLedger(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("subledger"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "SubledgerHeader";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "sbtype":
						case "sbdesc":
						case "linescount":
						case "totaldebit":
						case "totalcredit":
							{
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						case "sbline":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadTransactionsSubLedgersSubLedgerLine(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);
							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the SBSL element.
		/// </summary>
		/// <remarks>
		/// <para>The SBSL element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="SBSLnr"/></term></item>
		/// <item><term><see cref="SBSLjrnID"/></term></item>
		/// <item><term><see cref="SBSLtrNr"/></term></item>
		/// <item><term><see cref="SBSLtrLineNr"/></term></item>
		/// <item><term><see cref="SBSLdesc"/></term></item>
		/// <item><term><see cref="SBSLamnt"/></term></item>
		/// <item><term><see cref="SBSLamntTp"/></term></item>
		/// <item><term><see cref="SBSLdocRef"/></term></item>
		/// <item><term><see cref="SBSLrecRef"/></term></item>
		/// <item><term><see cref="SBSLcustSupID"/></term></item>
		/// <item><term><see cref="SBSLinvref"/></term></item>
		/// <item><term><see cref="SBSLinvpursaltp"/></term></item>
		/// <item><term><see cref="SBSLinvtp"/></term></item>
		/// <item><term><see cref="SBSLinvdt"/></term></item>
		/// <item><term><see cref="SBSLinvduedt"/></term></item>
		/// <item><term><see cref="SBSLmuttp"/></term></item>
		/// <item><term><see cref="SBSLcostID"/></term></item>
		/// <item><term><see cref="SBSLprodID"/></term></item>
		/// <item><term><see cref="SBSLprojID"/></term></item>
		/// <item><term><see cref="SBSLartgrpID"/></term></item>
		/// <item><term><see cref="SBSLqntityID"/></term></item>
		/// <item><term><see cref="SBSLqntity"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsSubLedgersSubLedgerLine(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("sbLine"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "SubledgerLine";
			this.GetMetaData(isb);

			// Same VAT reset as for transaction lines. Here vatAmntTp is also read from the VAT
			// element.
			vatID = string.Empty;
			vatPerc = string.Empty;
			vatAmnt = string.Empty;
			vatAmnt_decimal = 0;
			vatAmntTp = string.Empty;
			nrVats = 0;

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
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
						case "custsupid":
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
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						case "vat":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadTransactionsSubLedgersSubLedgerLineVAT(newReader);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break;

						case "currency":
							{
								using (var newReader = aReader.ReadSubtree())
								{
									this.LoadTransactionsSubLedgersSubLedgerLineCurrency(newReader, cmd);
								}
							}

							TALDAVIA.Base.XML.MoveToNextElement(aReader);

							break; ;

						default:
							aReader.Skip();
							break;
					}
				}

				// Several VAT codes on one line: store the summed amount under a combined code.
				if (nrVats > 1)
				{
					vatID = "U4SALD";
					vatPerc = "";
				}

				var param = new Identifier("vatID").Parameter;
				cmd.Parameters[param].Value = vatID;
				param = new Identifier("vatPerc").Parameter;
				cmd.Parameters[param].Value = vatPerc;
				param = new Identifier("vatAmnt").Parameter;
				NumberFormatInfo fOverride = new NumberFormatInfo();
				fOverride.NumberDecimalSeparator = ".";
				// Same formatting as for transaction lines: "." separator, "0" when no amount was
				// read.
				cmd.Parameters[param].Value = Convert.ToString(vatAmnt_decimal, fOverride);
				param = new Identifier("vatAmntTp").Parameter;
				cmd.Parameters[param].Value = vatAmntTp;

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Processes the child nodes of the Currency element.
		/// </summary>
		/// <remarks>
		/// <para>The Currency element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="SBSLcurCode"/></term></item>
		/// <item><term><see cref="SBSLcurAmnt"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsSubLedgersSubLedgerLineCurrency(XmlReader aReader, DbCommand cmd)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("currency"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "curcode":
					case "curamnt":
						{
							var p = new Identifier(aReader.Name).Parameter;
							var s = this.GetString(aReader);
							cmd.Parameters[p].Value = s;
						}

						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the VAT element.
		/// </summary>
		/// <remarks>
		/// <para>The VAT element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="SBVT_VatID"/></term></item>
		/// <item><term><see cref="SBVT_VatPerc"/></term></item>
		/// <item><term><see cref="SBVT_VatAmnt"/></term></item>
		/// <item><term><see cref="SBVT_VatAmntTp"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadTransactionsSubLedgersSubLedgerLineVAT(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("vat"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "vatid":
						vatID = GetString(aReader);
						nrVats += 1;
						break;

					case "vatperc":
						vatPerc = GetString(aReader);
						break;

					case "vatamnt":
						vatAmnt = GetString(aReader);
						NumberFormatInfo fOverride = new NumberFormatInfo();
						fOverride.NumberDecimalSeparator = ".";
						try
						{
							// Same summing and parsing rules as for transaction lines.
							vatAmnt_decimal = vatAmnt_decimal + Convert.ToDecimal(vatAmnt, fOverride);
						}
						catch (Exception)
						{
							// Amounts that cannot be parsed are ignored.
						}
						break;

					case "vatamnttp":
						vatAmntTp = GetString(aReader);
						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the VATCodes element.
		/// </summary>
		/// <remarks>
		/// <para>The VATCodes element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="VAT_VatCode"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadVatCodes(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("vatcodes"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "vatcode":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								this.LoadVatCodesCode(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);

						break;

					default:
						aReader.Skip();
						break;
				}
			}
		}

		/// <summary>
		/// Processes the child nodes of the VatCode element.
		/// </summary>
		/// <remarks>
		/// <para>The VatCode element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="VATdef_VatID"/></term></item>
		/// <item><term><see cref="VATdef_VatDesc"/></term></item>
		/// <item><term><see cref="VAT_AccID1"/></term></item>
		/// <item><term><see cref="VAT_AccID2"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadVatCodesCode(XmlReader aReader)
		{
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("vatcode"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "VATCodes";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "vatid":
						case "vatdesc":
						case "vattopayaccid":
						case "vattoclaimaccid":
							{
								var p = new Identifier(aReader.Name).Parameter;
								var s = this.GetString(aReader);
								cmd.Parameters[p].Value = s;
							}

							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Creates the journal that holds the starting balance.
		/// </summary>
		private void Create_StartingBalance_Journal()
		{
			// Journal id "TALDAVIA", type "M". The callers' flag keeps this to one row.
			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "Journal";
			this.GetMetaData(isb);

			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				cmd.Parameters[new Identifier("jrnID").Parameter].Value = "TALDAVIA";
				cmd.Parameters[new Identifier("desc").Parameter].Value = "Starting Balance";
				cmd.Parameters[new Identifier("jrnTp").Parameter].Value = "M";
				cmd.ExecuteNonQuery();
			}
		}

		//-----------xxx-----------xxx-----------xxx------------
		private void GetMetaData(InsertStatementBuilder isb)
		{
			// Column names are cached per table. Changing to another table commits the open
			// transaction and begins a new one. So all rows written while one table stays current
			// share a transaction, and every switch commits, including switches made by nested
			// loaders. A call for the current table only adds the cached names and leaves the
			// transaction alone.
			if (this._previousTable != isb.Into)
			{
				this._previousTable = isb.Into;
				using (var cmd = _connection.CreateCommand())
				{
					cmd.CommandTimeout = 1200;
					if (_trans != null)
					{
						_trans.Commit();
						this._recCount = 0;
					}

					_trans = _connection.BeginTransaction();
					// WHERE 1 = 0 returns no rows, only the schema, so the names come back in
					// table column order.
					cmd.CommandText = string.Format("SELECT * FROM {0} WHERE 1 = 0", isb.Into);

					var res = cmd.ExecuteReader();
					_currentFields = null;
					_currentFields = new string[res.FieldCount];
					for (int i = 0; i < res.FieldCount; i++)
					{
						_currentFields[i] = res.GetName(i);
					}
				}
			}
			var t = isb.Columns;
			// Every builder gets all columns of the table, so each insert names every column,
			// whether or not the XML supplied a value.
			t.Add(_currentFields);
		}

		/// <summary>
		/// Processes the child nodes of the header element.
		/// </summary>
		/// <remarks>
		/// <para>The header element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="AuditFileVersion"/></term></item>
		/// <item><term><see cref="CompanyID"/></term></item>
		/// <item><term><see cref="TaxRegId"/></term></item>
		/// <item><term><see cref="CompanyName"/></term></item>
		/// <item><term><see cref="CompanyAdress"/></term></item>
		/// <item><term><see cref="CompanyCity"/></term></item>
		/// <item><term><see cref="CompanyPostalCode"/></term></item>
		/// <item><term><see cref="FiscalYear"/></term></item>
		/// <item><term><see cref="CurrencyCode"/></term></item>
		/// <item><term><see cref="SoftwareDesc"/></term></item>
		/// <item><term><see cref="SoftwareVersion"/></term></item>
		/// <item><term><see cref="StartDate"/></term></item>
		/// <item><term><see cref="EndDate"/></term></item>
		/// <item><term><see cref="DateCreated"/></term></item>
		/// </list>
		/// </remarks>
		/// <param name="aReader"></param>
		private void LoadHeader(XmlReader aReader)
		{
			// The header values go to two rows: the Header table and a Company row built from the
			// header's company fields.
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("header"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);

			InsertStatementBuilder isb = new InsertStatementBuilder();
			isb.Into = "Header";
			this.GetMetaData(isb);

			var version = string.Empty;
			var CompanyID = string.Empty;
			var TaxRegId = string.Empty;
			var CompanyName = string.Empty;
			var CompanyAdress = string.Empty;
			var CompanyCity = string.Empty;
			var CompanyPostalCode = string.Empty;
			var SoftwareDesc = string.Empty;
			var SoftwareVersion = string.Empty;
			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				while (aReader.MoveToContent() != XmlNodeType.None)
				{
					switch (aReader.Name.ToLowerInvariant())
					{
						case "auditfileversion":
							version = GetString(aReader);
							break;

						case "companyid":
							CompanyID = GetString(aReader);
							break;

						case "taxregistrationnr":
							TaxRegId = GetString(aReader);
							break;

						case "companyname":
							CompanyName = GetString(aReader);
							break;

						case "companyaddress":
							CompanyAdress = GetString(aReader);
							break;

						case "companycity":
							CompanyCity = GetString(aReader);
							break;

						case "companypostalcode":
							CompanyPostalCode = GetString(aReader);
							break;

						case "fiscalyear":
							MakeParam(cmd, "fiscalYear", GetString(aReader));
							break;

						case "currencycode":
							MakeParam(cmd, "curCode", GetString(aReader));
							break;

						case "productid":
							SoftwareDesc = GetString(aReader);
							MakeParam(cmd, "softwareDesc", SoftwareDesc);
							break;

						case "productversion":
							SoftwareVersion = GetString(aReader);
							MakeParam(cmd, "softwareVersion", SoftwareVersion);
							break;

						case "startdate":
							MakeParam(cmd, "startDate", GetString(aReader));
							break;

						case "enddate":
							MakeParam(cmd, "endDate", GetString(aReader));
							break;

						case "datecreated":
							MakeParam(cmd, "dateCreated", GetString(aReader));
							break;

						default:
							aReader.Skip();
							break;
					}
				}

				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}

			isb = new InsertStatementBuilder();
			isb.Into = "Company";
			this.GetMetaData(isb);
			// The software identification comes from the product id and version. It drives the
			// type corrections for customers loaded after the header.
			_auditfileIdent = AF2Corrections.GetAuditfileIdentification(SoftwareDesc, SoftwareVersion);
			using (var cmd = isb.ToCommand(() => this._connection.CreateCommand()))
			{
				cmd.CommandTimeout = 1200;
				MakeParam(cmd, "companyIdent", CompanyID);
				MakeParam(cmd, "companyName", CompanyName);
				MakeParam(cmd, "taxRegIdent", TaxRegId);
				MakeParam(cmd, "SstreetName", CompanyAdress);
				MakeParam(cmd, "Scity", CompanyCity);
				MakeParam(cmd, "SpostalCode", CompanyPostalCode);
				this._recCount += 1;
				cmd.ExecuteNonQuery();
			}
		}

		//-----------xxx-----------xxx-----------xxx------------
		/// <summary>
		/// Make parameter.
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="pname"></param>
		/// <param name="pvalue"></param>
		private void MakeParam(DbCommand cmd, string pname, string pvalue)
		{
			var p = new Identifier(pname).Parameter;
			cmd.Parameters[p].Value = pvalue;
		}

		/// <summary>
		/// Loads an audit file from disk.
		/// </summary>
		/// <param name="aFileName"></param>
		/// <returns></returns>
		public static AF2DB Load(string aFileName)
		{
			// CloseInput makes closing the XmlReader also close the file stream.
			return Load(XmlReader.Create(aFileName, new XmlReaderSettings { CloseInput = true }));
		}

		/// <summary>
		/// Processes the child nodes of the root AuditFile element. Load database statements.
		/// </summary>
		/// <remarks>
		/// <para>The auditfile element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Header"/></term></item>
		/// <item><term><see cref="GeneralLedger"/></term></item>
		/// <item><term><see cref="CustomerSuppliers"/></term></item>
		/// <item><term><see cref="Transactions"/></term></item>
		/// </list>
		/// </remarks>
		public static AF2DB Load(XmlReader aReader)
		{
			// At this level only header, generalledger, customerssuppliers and transactions are
			// read. Other root children are skipped. The header should come before
			// customerssuppliers so the software identification is known when types are corrected.
			aReader.MoveToContent();
			// Element names are lowered before every compare in this class, so they match in any
			// case.
			if (!aReader.Name.ToLowerInvariant().Equals("auditfile"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			AF2DB db = new AF2DB();
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "header":
						{
							// ReadSubtree confines the child loader to this element. When the
							// subtree reader is disposed, the outer reader is on the element's end
							// tag, and MoveToNextElement moves on from there.
							using (var newReader = aReader.ReadSubtree())
							{
								db.LoadHeader(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);
						break;

					case "generalledger":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								db.LoadGeneralLedger(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);

						break;

					case "customerssuppliers":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								db.LoadCustomerSuppliers(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);

						break;

					case "transactions":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								db.LoadTransactions(newReader);
							}
						}
						TALDAVIA.Base.XML.MoveToNextElement(aReader);
						break;

					default:
						aReader.Skip();
						break;
				}
			}
			// Reached after every child has loaded. The returned instance owns the temporary
			// database and must be disposed.
			aReader.Close();
			return db;
		}

		/// <summary>
		/// Loads an audit file from disk.
		/// </summary>
		/// <param name="aFileName"></param>
		/// <returns></returns>
		public static AF2DB Readheader(string aFileName)
		{
			using (var reader = XmlReader.Create(aFileName, new XmlReaderSettings { CloseInput = true }))
			{
				return ReadHeader(reader);
			}
		}

		/// <summary>
		/// Processes the child nodes of the root AuditFile element. Only read header and company.
		/// </summary>
		/// <remarks>
		/// <para>The auditfile element can contain the following child elements:</para>
		/// <list type="bullet">
		/// <item><term><see cref="Header"/></term></item>
		/// <item><term><see cref="Company"/></term></item>
		/// </list>
		/// </remarks>
		public static AF2DB ReadHeader(XmlReader aReader)
		{
			// Reads only header and company, and leaves the reader open for the caller.
			aReader.MoveToContent();
			if (!aReader.Name.ToLowerInvariant().Equals("auditfile"))
			{
				throw new ArgumentException();
			}

			TALDAVIA.Base.XML.MoveToNextElement(aReader);
			AF2DB db = new AF2DB();
			while (aReader.MoveToContent() != XmlNodeType.None)
			{
				switch (aReader.Name.ToLowerInvariant())
				{
					case "header":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								db.LoadHeader(newReader);
							}
						}

						TALDAVIA.Base.XML.MoveToNextElement(aReader);
						break;

					case "company":
						{
							using (var newReader = aReader.ReadSubtree())
							{
								db.LoadCompany(newReader);
							}
						}
						TALDAVIA.Base.XML.MoveToNextElement(aReader);
						break;
					default:
						aReader.Skip();
						break;
				}
			}
			return db;
		}

		//-----------xxx-----------xxx-----------xxx------------
		/// <summary>
		/// In case not called.
		/// Destructor
		/// </summary>
		~AF2DB()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Implement IDisposable.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Implement IDisposable.
		/// </summary>
		/// <param name="aDisposing"></param>
		protected virtual void Dispose(bool aDisposing)
		{
			// Only an explicit Dispose commits pending rows, closes the connection and deletes the
			// file. From the finalizer none of this happens, and the file stays until a new
			// instance deletes it.
			if (aDisposing)
			{
				if (_trans != null)
				{
					_trans.Commit();
					_trans = null;

				}
				if (_connection != null)
				{
					// Dispose of unmanaged resources.
					_connection.Close();
					// The connection is disposed before the file is deleted, so this instance no
					// longer holds the file open.
					_connection.Dispose();
					_connection = null;

					// Delete file!
					System.IO.File.Delete(file);
				}
			}

			// Free any other managed objects here.
			this._connection = null;
		}
	}
}
