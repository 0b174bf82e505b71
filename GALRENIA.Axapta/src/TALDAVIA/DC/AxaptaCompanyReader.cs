namespace TALDAVIA.DC
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Diagnostics;
	using System.Globalization;
	using Properties = GALRENIA.Axapta.Properties;
	using AccountingEntity = EntitySelectionFlags;

	public class AxaptaCompanyReader : ICompanyReader, IDisposable
	{
		private static AxaptaVersion _axVersion;

		private static readonly Dictionary<string, string> _journalCategories =
			new Dictionary<string, string>();

		private static readonly Dictionary<string, string> _postingTypes =
			new Dictionary<string, string>();

		private readonly string[] _dimensions = new string[10];

		private readonly Period _period_first;

		private readonly Period _period_last;

		private readonly List<Period> _period_table;

		private readonly AxaptaVersion _version;

		private readonly Dictionary<string, User> _users = new Dictionary<string, User>();

		private readonly Dictionary<string, UserGroup> _user_groups = new Dictionary<string, UserGroup>();

		private string _partition;

		private ImportProgressCallback _progressCallBack;

		private string dim_columns = string.Empty;

		private string dim_columns_sub = string.Empty;

		private string dim_std_columns = string.Empty;

		private string dim_std_columns_sub = string.Empty;

		private string companies = string.Empty;

		private System.Data.Common.DbConnection _connection;

		private Company company;

		private IConnection connection;

		private int numberOfDimensions;

		public AxaptaCompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
		{
			Selection = selection;
			company = (AxaptaCompany)Selection.Company;

			connection = company.Connection;
			switch (Convert.ToInt32(connection.Version.Replace(".", "").Substring(0, 2)))
			{
				case 63:
					_version = AxaptaVersion.Axapta2012R3;
					break;
				case 62:
					_version = AxaptaVersion.Axapta2012R2;
					break;
				case 60:
					_version = AxaptaVersion.Axapta2012;
					break;
				case 50:
					_version = AxaptaVersion.Axapta2009;
					break;
				default:
					_version = AxaptaVersion.Axapta4;
					break;
			}

			_axVersion = _version;

			if (connection == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			_progressCallBack = progressCallBack;


			try
			{
				_connection = new System.Data.SqlClient.SqlConnection(connection.ConnectionString);
				try
				{
					_connection.Open();

					GetVirtualCompany(company);
					_period_table = GetPeriodTable();
				}
				finally
				{
#if X64
					_connection.Dispose();
#else
                    if (_connection is IDisposable)
                    {
                        _connection.Dispose();
                    }
#endif
				}
			}
			catch (AxaptaException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
					e, connection.ConnectionString);
			}

			var periodFirstIndex =
				_period_table.FindIndex(aP =>
					aP.FinancialYear == Selection.General.YearPeriodFirst.Year &&
					aP.FinancialPeriod >= Selection.General.YearPeriodFirst.Period);
			if (periodFirstIndex >= 0)
			{
				_period_first = _period_table[periodFirstIndex];
			}

			var periodLastIndex =
				_period_table.FindLastIndex(aP =>
					aP.FinancialYear == Selection.General.YearPeriodLast.Year &&
					aP.FinancialPeriod <= Selection.General.YearPeriodLast.Period);

			if (periodLastIndex >= 0)
			{
				_period_last = _period_table[periodLastIndex];
			}

			if (periodFirstIndex < 0)
			{
				var firstBegin = new DateTime(Selection.General.YearPeriodFirst.Year, 1, 1);
				_period_first = new Period
				{
					DateBegin = firstBegin,
					DateEnd = firstBegin.AddMonths(1).AddSeconds(-1)
				};
			}

			if (periodLastIndex < 0)
			{
				var lastBegin = new DateTime(Selection.General.YearPeriodLast.Year, 12, 1);
				_period_last = new Period
				{
					DateBegin = lastBegin,
					DateEnd = lastBegin.AddMonths(1).AddSeconds(-1)
				};
			}

			if ((Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions)
			{
				if (_version >= AxaptaVersion.Axapta2012)
				{
					numberOfDimensions = 10;
					var queryResource = QueryResourceReader.GetQueryResource(company.Connection.Connector, "JournalEntries_Dimension_2012R2.sql");

					for (var i = 1; i <= numberOfDimensions; i++)
					{
						var dimension = Parameter
							.Find(Selection.Company.Connection.Parameters, $"Dimension{i}").ValueString;

						if (dimension == "<not selected>")
						{
							dim_columns += $"\r\n\tLT.DIM{i},";
							dim_columns_sub += $"\r\n\t\t\t''\t\t\t\t\t\t\t\t\t\t\t\t\t\t{"AS DIM" + i},";
							continue;
						}

						var info = FindDimension(company.DimensionsInfoList, dimension);
						var dimensionType = info.Type;
						var recId = info.RecId;
						var dimensionTableName = info.TableName;

						if (dimension.Length > 0)
						{
							dimensionTableName = dimensionType == "1" ? dimensionTableName : "DIMATTRIBUTE" + dimensionTableName;
						}
						
						if (!string.IsNullOrEmpty(recId))
						{
							dim_columns += $"\r\nLT.DIM{i},";
							dim_columns_sub += "\r\n" + string.Format(queryResource, "LedgerDimension", recId, i) + ",";
						}
						else
						{
							dim_columns += $"\r\nLT.DIM{i},";
							dim_std_columns_sub += $" \r\n{info.Type}{dimension}   AS DIM{i}" + ",";
						}
					}
				}
				else
				{
					try
					{
						_connection = new System.Data.SqlClient.SqlConnection(connection.ConnectionString);
						try
						{
							_connection.Open();

							using (var cmd =_connection.CreateCommand())
							{
								cmd.CommandTimeout = 1200;
								cmd.CommandText = string.Format(QueryResourceReader.
									GetQueryResource(company.Connection.Connector, "~GetDimensionsCount.sql"), companies);

								try
								{
									using (var rdr = cmd.ExecuteReader())
									{
										while (rdr.Read())
										{
											numberOfDimensions = GetInteger(rdr["NumberOfDimensions"]);
										}
									}
								}
								catch (Exception e)
								{
									throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
								}
							}
						}
						finally
						{
#if X64
							_connection.Dispose();
#else
                        if (_connection is IDisposable)
                        {
                            _connection.Dispose();
                        }
#endif
						}
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
							e, connection.ConnectionString);
					}

					for (var i = 0; i < numberOfDimensions; i++)
					{
						_dimensions[i] = AxaptaCompany._DimensionFieldName[i + 1];
						dim_columns += "," + _dimensions[i] + " AS DIM" + (i + 1) + "\n";
						dim_columns_sub += string.Format(",{0} \n", _dimensions[i]);
					}
				}
			}

			GetUsersAndUserGroups();

			_journalCategories.Clear();
			_postingTypes.Clear();

			GetJournalCategories();
			GetPostingTypes();
		}

		public ISelection Selection { get; private set; }
		public IEnumerable<AccountPayable> ReadAccountsPayable()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2009:
					case AxaptaVersion.Axapta2012:
						queryResource = "AccountsPayable.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "AccountsPayable_2012R2.sql";
						break;
					default:
						queryResource = "AccountsPayable.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition,
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")));
					}
					else
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")));
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var accountRecv = new AccountPayable();
					try
					{
						var invoiceDate = GetDateTime(rdr["InvoiceDate"]);
						// Amounts in Axapta are negative                    
						var invoiceAmount = decimal.MinusOne* GetDecimal(rdr["InvoiceAmount"]);
						var invoicePaidAmount = decimal.MinusOne * GetDecimal(rdr["InvoicePaidAmount"]);
						var currencyInvoiceAmount = decimal.MinusOne * GetDecimal(rdr["CurrencyInvoiceAmount"]);
						var currencyInvoicePaidAmount = decimal.MinusOne * GetDecimal(rdr["CurrencyInvoicePaidAmount"]);

						// Get period, based on date
						var currPeriod = FindPeriod(invoiceDate);

						// Fill accountrecv-object
						accountRecv.CreditorID = GetString(rdr["CreditorID"]);
						accountRecv.InvoiceDate = invoiceDate;
						accountRecv.InvoiceDueDate = GetDateTime(rdr["InvoiceDueDate"]);
						accountRecv.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
						accountRecv.InvoiceAmount = invoiceAmount;
						accountRecv.InvoiceOpenAmount = invoiceAmount - invoicePaidAmount;
						accountRecv.CurrencyCode = GetString(rdr["CurrencyCode"]);
						accountRecv.CurrencyInvoiceAmount = currencyInvoiceAmount;
						accountRecv.CurrencyInvoiceOpenAmount = currencyInvoiceAmount - currencyInvoicePaidAmount;
						accountRecv.Description = GetString(rdr["Description"]);
						accountRecv.FinancialYear = currPeriod.FinancialYear;
						accountRecv.FinancialPeriod = currPeriod.FinancialPeriod;
						accountRecv.UserID = GetString(rdr["UserID"]);
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return accountRecv;
				}
				rdr.Dispose();
				cmd.Dispose();
			}

		}
		public IEnumerable<AccountReceivable> ReadAccountsReceivable()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2009:
					case AxaptaVersion.Axapta2012:
						queryResource = "AccountsReceivable.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "AccountsReceivable_2012R2.sql";
						break;
					default:
						queryResource = "AccountsReceivable.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition,
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")));
					}
					else
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")));
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var accountRecv = new AccountReceivable();
					try
					{
						var invoiceDate = GetDateTime(rdr["InvoiceDate"]);
						var invoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
						var invoicePaidAmount = GetDecimal(rdr["InvoicePaidAmount"]);
						var currencyInvoiceAmount = GetDecimal(rdr["CurrencyInvoiceAmount"]);
						var currencyInvoicePaidAmount = GetDecimal(rdr["CurrencyInvoicePaidAmount"]);

						// Get period, based on date
						var currPeriod = FindPeriod(invoiceDate);

						// Fill accountrecv-object
						accountRecv.DebtorID = GetString(rdr["DebtorID"]);
						accountRecv.InvoiceDate = invoiceDate;
						accountRecv.InvoiceDueDate = GetDateTime(rdr["InvoiceDueDate"]);
						accountRecv.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
						accountRecv.InvoiceAmount = invoiceAmount;
						accountRecv.InvoiceOpenAmount = invoiceAmount - invoicePaidAmount;
						accountRecv.CurrencyCode = GetString(rdr["CurrencyCode"]);
						accountRecv.CurrencyInvoiceAmount = currencyInvoiceAmount;
						accountRecv.CurrencyInvoiceOpenAmount = currencyInvoiceAmount - currencyInvoicePaidAmount;
						accountRecv.Description = GetString(rdr["Description"]);
						accountRecv.FinancialYear = currPeriod.FinancialYear;
						accountRecv.FinancialPeriod = currPeriod.FinancialPeriod;
						accountRecv.UserID = GetString(rdr["UserID"]);
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return accountRecv;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}
		public IEnumerable<Creditor> ReadCreditors()
		{
			// Add a dummy Creditor to account for grouped entries
			yield return new Creditor { ID = "TALDAVIA_Grouped", CompanyName = "TALDAVIA_Grouped" };

			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2009:
						queryResource = "Creditors_50.sql";
						break;
					case AxaptaVersion.Axapta2012:
						queryResource = "Creditors_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "Creditors_2012R2.sql";
						break;
					default:
						queryResource = "Creditors.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition,
							SingleQuotes(DateTime.Now.ToString("yyyy-MM-dd")));
					}
					else
					{
						cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(connection.Connector, queryResource), companies);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var creditor = new Creditor();
					try
					{
						creditor.ID = GetString(rdr["Id"]);
						creditor.CompanyName = GetString(rdr["CompanyName"]);
						creditor.StreetAddress = new Address
						{
							Street = GetString(rdr["StreetAddressStreet"]),
							PostalCode = GetString(rdr["StreetAddressPostalCode"]),
							City = GetString(rdr["StreetAddressCity"]),
							Country = GetString(rdr["StreetAddressCountry"])
						};
						creditor.Telephone = GetString(rdr["Telephone"]);
						creditor.Fax = GetString(rdr["Fax"]);
						creditor.Email = GetString(rdr["Email"]);
						creditor.TermsOfPayment = GetString(rdr["TermsOfPayment"]);
						creditor.VATNumber = GetString(rdr["VATNumber"]);
						var bankAccount1 = GetString(rdr["BankAccount1"]);
						var bankAccount2 = GetString(rdr["BankAccount2"]);
						creditor.BankAccount.Add(bankAccount1);
						if (bankAccount2 != bankAccount1)
							creditor.BankAccount.Add(bankAccount2);
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return creditor;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public IEnumerable<CreditorEntry> ReadCreditorEntries()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
						queryResource = "CreditorEntries_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "CreditorEntries_2012R2.sql";
						break;
					default:
						queryResource = "CreditorEntries.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd")),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")));
					}
					else
					{
						var dateTimeColumnName = _version >= AxaptaVersion.Axapta2009
							? "CREATEDDATETIME"
							: "CREATEDDATE";

						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd")),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")),
							dateTimeColumnName);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var entry = new CreditorEntry();
					try
					{
						var date = GetDateTime(rdr["Date"]);
						var entryDate = GetDateTime(rdr["EntryDate"]);
						var total = GetDecimal(rdr["Amount"]);
						var vat = GetDecimal(rdr["VatAmount"]);
						var reduction = 0.0m; // Reduction amount is unknown

						var period = FindPeriod(date);

						var financialyear = date < _period_first.DateBegin ? Selection.General.YearPeriodFirst.Year : period.FinancialYear;
						var financialperiod = date < _period_first.DateBegin ? 0 : period.FinancialPeriod;

						entry.CreditorID = Convert.ToString(rdr["CreditorId"]);
						entry.JournalID = Convert.ToString(rdr["JournalId"]);
						entry.Reference = Convert.ToString(rdr["Reference"]);
						entry.Description = Convert.ToString(rdr["Description"]);
						entry.InvoiceNumber = Convert.ToString(rdr["InvoiceNumber"]);
						entry.EntryDate = entryDate;
						entry.DueDate = GetDateTime(rdr["DueDate"]);
						entry.InvoiceDate = date;
						entry.FinancialYear = financialyear;
						entry.FinancialPeriod = financialperiod;
						entry.TotalAmount = total;
						entry.VatAmount = vat;
						entry.ReductionAmount = reduction;
						entry.NettAmount = total - reduction - vat;
						entry.UserID = Convert.ToString(rdr["UserID"]);						
						entry.Type = (CreditorDebtorEntryType)rdr["MutationType"];
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return entry;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public IEnumerable<Debtor> ReadDebtors()
		{
			// Add a dummy Debtor to account for grouped entries
			yield return new Debtor { ID = "TALDAVIA_Grouped", CompanyName = "TALDAVIA_Grouped" };

			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR, e,
						cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2009:
						queryResource = "Debtors_50.sql";
						break;
					case AxaptaVersion.Axapta2012:
						queryResource = "Debtors_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "Debtors_2012R2.sql";
						break;
					default:
						queryResource = "Debtors.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition,
							SingleQuotes(DateTime.Now.ToString("yyyy-MM-dd")));
					}
				else
					{
						cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(connection.Connector, queryResource), companies);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;
				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var debtor = new Debtor();
					try
					{
						debtor.ID = GetString(rdr["Id"]);
						debtor.CompanyName = GetString(rdr["CompanyName"]);
						debtor.StreetAddress = new Address
						{
							Street = GetString(rdr["StreetAddressStreet"]),
							PostalCode = GetString(rdr["StreetAddressPostalCode"]),
							City = GetString(rdr["StreetAddressCity"]),
							Country = GetString(rdr["StreetAddressCountry"])
						};
						debtor.Telephone = GetString(rdr["Telephone"]);
						debtor.Fax = GetString(rdr["Fax"]);
						debtor.Email = GetString(rdr["Email"]);
						debtor.TermsOfPayment = GetString(rdr["TermsOfPayment"]);
						debtor.VATNumber = GetString(rdr["VATNumber"]);
						var bankAccount1 = GetString(rdr["BankAccount1"]);
						var bankAccount2 = GetString(rdr["BankAccount2"]);
						debtor.BankAccount.Add(bankAccount1);
						if (bankAccount2 != bankAccount1)
							debtor.BankAccount.Add(bankAccount2);
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return debtor;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public IEnumerable<DebtorEntry> ReadDebtorEntries()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
						queryResource = "DebtorEntries_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "DebtorEntries_2012R2.sql";
						break;
					default:
						queryResource = "DebtorEntries.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd")),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")));
					}
					else
					{
						var dateTimeColumnName = _version >= AxaptaVersion.Axapta2009
							? "CREATEDDATETIME"
							: "CREATEDDATE";

						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd")),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd")),
							dateTimeColumnName);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var entry = new DebtorEntry();
					try
					{
						var date = GetDateTime(rdr["Date"]);
						var entryDate = GetDateTime(rdr["EntryDate"]);
						var total = GetDecimal(rdr["Amount"]);
						var vat = GetDecimal(rdr["VatAmount"]);
						var reduction = 0.0m; // Reduction amount is unknown

						var period = FindPeriod(date);

						var financialyear = date < _period_first.DateBegin ? Selection.General.YearPeriodFirst.Year : period.FinancialYear;
						var financialperiod = date < _period_first.DateBegin ? 0 : period.FinancialPeriod;

						entry.DebtorID = Convert.ToString(rdr["DebtorId"]);
						entry.JournalID = Convert.ToString(rdr["JournalId"]);
						entry.Reference = Convert.ToString(rdr["Reference"]);
						entry.Description = Convert.ToString(rdr["Description"]);
						entry.InvoiceNumber = Convert.ToString(rdr["InvoiceNumber"]);
						entry.EntryDate = entryDate;
						entry.DueDate = GetDateTime(rdr["DueDate"]);
						entry.InvoiceDate = date;
						entry.FinancialYear = financialyear;
						entry.FinancialPeriod = financialperiod;
						entry.TotalAmount = total;
						entry.VatAmount = vat;
						entry.ReductionAmount = reduction;
						entry.NettAmount = total - reduction - vat;
						entry.UserID = Convert.ToString(rdr["UserID"]);
						entry.Type = (CreditorDebtorEntryType)rdr["MutationType"];
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return entry;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}
 
		public IEnumerable<LedgerAccount> ReadLedgerAccounts()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
						queryResource = "LedgerAccounts_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "LedgerAccounts_2012R2.sql";
						break;
					default:
						queryResource = "LedgerAccounts.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition);
					}
					else
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var account = new LedgerAccount();
					try
					{
						account.ID = Convert.ToString(rdr["Id"]);
						account.Description = Convert.ToString(rdr["Description"]);
						var accountType = Convert.ToInt32(rdr["Type"]);
						account.Type = accountType <= 2 ? LedgerAccountType.Balance : LedgerAccountType.ProfitAndLoss;
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return account;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public IEnumerable<Journal> ReadJournals()
		{
			// First add the known journal categories
			foreach (var pair in _journalCategories)
			{
				var type = (JournalType) (-1);
				switch (pair.Key)
				{
					case "2":
					case "6":
					case "8":  // Debit
						type = JournalType.Debit;
						break;
					case "3":
					case "14": // Credit
						type = JournalType.Credit;
						break;
					case "15":
					case "17": // Bank
						type = JournalType.Bank;
						break;
					default:
						type = JournalType.Miscellaneous;
						break;
				}
				
				yield return new Journal{ID = "TALDAVIA_CAT_" + pair.Key,Description = pair.Value,Type=type};
			}

			// Now do the same as always
			yield return new Journal { ID = "TALDAVIA", Description = "Opening balance", Type = JournalType.Miscellaneous };

			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
						queryResource = "Journals_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "Journals_2012R2.sql";
						break;
					default:
						queryResource = "Journals.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies,
							_partition);
					}
					else
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(connection.Connector, queryResource),
							companies);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var journalEntry = new Journal();
					var offsetAccountType = 0;
					var type = 0;
					try
					{
						journalEntry.ID = Convert.ToString(rdr["Id"]);
						journalEntry.Description = Convert.ToString(rdr["Description"]);
						journalEntry.LedgerAccountID = Convert.ToString(rdr["LedgerAccountId"]);
						if (_version >= AxaptaVersion.Axapta2012)
						{
							offsetAccountType = Convert.ToInt32(rdr["OffsetAccountType"]);
						}
						else
						{
							type = Convert.ToInt32(rdr["Type"]);
						}

						if (offsetAccountType == 1)
						{
							journalEntry.Type = JournalType.Debit;
						}
						else if (offsetAccountType == 2)
						{
							journalEntry.Type = JournalType.Credit;
						}
						else if (offsetAccountType == 6)
						{
							journalEntry.Type = JournalType.Bank;
						}
						else if (offsetAccountType == 15)
						{
							journalEntry.Type = JournalType.Bank;
						}
						else
						{
							switch (type)
							{
								case 4:
								case 7:
								case 15:
								case 16:
								case 17:
								case 18:
								case 19:
								case 21:
								case 22:
								case 23:
								case 24:
									journalEntry.Type = JournalType.Bank;
									break;
								case 2:
								case 8:
								case 10:
								case 11:
								case 12:
									journalEntry.Type = JournalType.Credit;
									break;
								default:
									journalEntry.Type = JournalType.Miscellaneous;
									break;
							}
						}
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return journalEntry;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
						queryResource = "JournalEntryDimensions.sql";
						break;
					default:
						queryResource = "JournalEntryDimensions.sql";
						break;
				}

				if (_version < AxaptaVersion.Axapta2012)
				{
					IDbCommand cmd;
					try
					{
						cmd = con.CreateCommand();
						cmd.CommandTimeout = 1200;
						cmd.CommandText = string.Format(QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource), companies);
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
							con.ConnectionString);
					}
					IDataReader rdr;

					try
					{
						rdr = cmd.ExecuteReader();
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
							cmd.CommandText);
					}
					while (rdr.Read())
					{
						var dimension = new JournalEntryDimension();
						try
						{
							dimension.ID = Convert.ToString(rdr["Id"]);
							dimension.Dimension = 1 + Convert.ToInt32(rdr["Dimension"]);
							dimension.Description = Convert.ToString(rdr["Description"]);
						}
						catch (AxaptaException)
						{
							throw;
						}
						catch (Exception e)
						{
							throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
						}
						yield return dimension;
					}
					rdr.Dispose();
					cmd.Dispose();
				}
				else if (_version >= AxaptaVersion.Axapta2012)
				{
					var partitionClause = $"\r\n\tPARTITION = {_partition}";
					var dataareaClause = $"\r\n\tDATAAREAID IN ({companies})";

					for (var i = 1; i <= numberOfDimensions; i++)
					{
						var cmd = con.CreateCommand();
						cmd.CommandTimeout = 1200;

						var dimension = Parameter
							.Find(Selection.Company.Connection.Parameters, $"Dimension{i}").ValueString;

						if (dimension != "<not selected>")
						{
							var info = FindDimension(company.DimensionsInfoList, dimension);
							var dimensionType = info.Type;
							var recId = info.RecId;
							var dimensionTableName = info.TableName;
							var sharedDimension = false;

							if (string.IsNullOrEmpty(recId))
							{
								if (dimension == "JournalCategory")
								{
									foreach (var pair in _journalCategories)
									{
										var jentryDim = new JournalEntryDimension
										{
											Dimension = i,
											ID = pair.Key,
											Description = pair.Value
										};
										yield return jentryDim;
									}
								}
								if (dimension == "PostingType")
								{
									foreach (var pair in _postingTypes)
									{
										var jentryDim = new JournalEntryDimension();
										jentryDim.Dimension = i;
										jentryDim.ID = pair.Key;
										jentryDim.Description = pair.Value;
										yield return jentryDim;
									}
								}
							} else
							{
								if (dimension.Length > 0 && !string.IsNullOrEmpty(recId))
								{
									dimensionTableName = dimensionType == "1"|| string.IsNullOrEmpty(recId) ? dimensionTableName : "DIMATTRIBUTE" + dimensionTableName;
								}
								try
								{
									cmd.CommandText = string.Format(QueryResourceReader.GetQueryResource(company.Connection.Connector,"~GetDimensionContainsDataarea.sql"), dimensionTableName);
									sharedDimension = Convert.ToBoolean(cmd.ExecuteScalar());
								} catch (Exception e)
								{
									throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
										con.ConnectionString);
								}

								var additionalWhereStatement = string.Empty;
								if (_version >= AxaptaVersion.Axapta2012R2 && sharedDimension)
								{
									additionalWhereStatement = $"WHERE{partitionClause}" + "\t\t\tAND" + dataareaClause;
								}
								else if (_version >= AxaptaVersion.Axapta2012R2 && !sharedDimension)
								{
									additionalWhereStatement = $"WHERE{partitionClause}";
								}
								else if (_version < AxaptaVersion.Axapta2012R2 && sharedDimension)
								{
									additionalWhereStatement = $"WHERE{dataareaClause}";
								}

								try
								{
									if (dimensionType == "1")
									{
										cmd.CommandText =
											string.Format(
												QueryResourceReader.GetQueryResource(company.Connection.Connector,
													"JournalEntryCustomDimension_2012.sql"), dimensionTableName.ToUpper(), recId);
									}
									else
									{
										cmd.CommandText =
											string.Format(
												QueryResourceReader.GetQueryResource(company.Connection.Connector,
													"JournalEntryDimension_2012.sql"), dimensionTableName.ToUpper(),additionalWhereStatement);
									}
								}
								catch (Exception e)
								{
									throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
										con.ConnectionString);
								}
								IDataReader rdr;

								try
								{
									rdr = cmd.ExecuteReader();
								}
								catch (Exception e)
								{
									throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
										cmd.CommandText);
								}
								while (rdr.Read())
								{
									var dimensionSet = new JournalEntryDimension();
									try
									{
										dimensionSet.Dimension = i;
										dimensionSet.ID = Convert.ToString(rdr["Dimension"]);
										dimensionSet.Description = Convert.ToString(rdr["Description"]);
									}
									catch (AxaptaException)
									{
										throw;
									}
									catch (Exception e)
									{
										throw new AxaptaException(
											Properties.Resources.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
									}
									yield return dimensionSet;
								}
								rdr.Dispose();
								cmd.Dispose();
							}

						}
					}
				}
			}
		}

		public IEnumerable<JournalEntry> ReadJournalEntries()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			if (Selection.General.ImportOpeningBalance)
			{
				for (var year = Selection.General.YearPeriodFirst.Year;
					year <= Selection.General.YearPeriodLast.Year; year++)
				{
					foreach (var journalEntry in ReadJournalEntriesOpeningBalance(year))
					{
						yield return journalEntry;
					}
				}
			}

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR, e,
						cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
						queryResource = "JournalEntries_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "JournalEntries_2012R2.sql";
						break;
					default:
						queryResource = "JournalEntries.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{

						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource),
							companies,
							_partition,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns : "",
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns_sub : "",
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_std_columns : "",
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_std_columns_sub : ""
							);
					}
					else if (_version >= AxaptaVersion.Axapta2012)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource),
							companies,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns : "",
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns_sub : "",
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_std_columns : "",
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_std_columns_sub : ""
							);
					}
					else
					{
						var dateTimeColumnName = _version >= AxaptaVersion.Axapta2009
							? "CREATEDDATETIME"
							: "CREATEDDATE";

						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource),
							companies,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns : "",
							(Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns_sub : "",
							dateTimeColumnName);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var date = GetDateTime(rdr["EffectiveDate"]);
					var period = FindPeriod(date);
					var journalEntry = new JournalEntry();
					try
					{
						journalEntry.ID = GetString(rdr["Id"]);
						journalEntry.JournalID = GetString(rdr["JournalId"]);
						journalEntry.LedgerAccountID = GetString(rdr["LedgerAccountId"]);
						journalEntry.Description = GetString(rdr["Description"]);
						journalEntry.EntryDate = GetDateTime(rdr["EntryDate"]);
						journalEntry.EffectiveDate = GetDateTime(rdr["EffectiveDate"]);
						journalEntry.DocumentDate = GetDateTime(rdr["DocumentDate"]);
						journalEntry.DebitAmount = GetDecimal(rdr["DebitAmount"]);
						journalEntry.CreditAmount = GetDecimal(rdr["CreditAmount"]);
						journalEntry.FinancialYear = period.FinancialYear;
						journalEntry.FinancialPeriod = period.FinancialPeriod;

						// Relation
						journalEntry.DebtorID = GetString(rdr["DebtorID"]);
						journalEntry.CreditorID = GetString(rdr["CreditorID"]);

						journalEntry.InvoiceNumber = GetString(rdr["InvoiceNumber"]);

						journalEntry.UserID = GetString(rdr["UserID"]);

						// Add dimensions
						if ((Selection.Entities & AccountingEntity.JournalEntryDimensions) ==
							AccountingEntity.JournalEntryDimensions)
						{
							for (var i = 1; i <= numberOfDimensions; i++)
							{
								journalEntry.Dimensions.Add(
									new JournalEntryDimension
									{
										Dimension = i,
										Description =
											"Global Dimension " + i + " Code",
										Value = GetString(rdr["DIM" + i]),
										ID = ((AXAPTA_Dimension)i).ToString()
									});
							}
						}
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
					}
					yield return journalEntry;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		private IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance(int aYear)
		{

			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
						queryResource = "JournalEntriesOpeningBalance_2012.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "JournalEntriesOpeningBalance_2012R2.sql";
						break;
					default:
						queryResource = "JournalEntriesOpeningBalance.sql";
						break;
				}
				
				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(
								company.Connection.Connector, queryResource),
							companies,
							_partition,
							aYear, (Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns_sub : ""
							, (Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_std_columns_sub : "");
					}
					else 
					{
						if (_version == AxaptaVersion.Axapta2012)
						{
							cmd.CommandText = string.Format(
								QueryResourceReader.GetQueryResource(
									company.Connection.Connector, queryResource),
								companies,
								aYear, (Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_columns_sub : ""
								, (Selection.Entities & AccountingEntity.JournalEntryDimensions) == AccountingEntity.JournalEntryDimensions ? dim_std_columns_sub : "");
						}
						else
						{
							cmd.CommandText = String.Format(
								QueryResourceReader.GetQueryResource(
									company.Connection.Connector, queryResource),
								companies,
								aYear,
								(Selection.Entities & AccountingEntity.JournalEntryDimensions) ==
								AccountingEntity.JournalEntryDimensions
									? dim_columns
									: "");
						}
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var journalEntry = new JournalEntry();
					try
					{
						journalEntry.JournalID = "TALDAVIA";
						journalEntry.ID = GetString(rdr["ID"]);
						journalEntry.LedgerAccountID = GetString(rdr["Account"]);
						journalEntry.Description = GetString(rdr["Description"]);
						journalEntry.EntryDate = GetDateTime(rdr["EntryDate"]);
						journalEntry.DocumentDate = GetDateTime(rdr["DocumentDate"]);
						journalEntry.EffectiveDate = GetDateTime(rdr["EffectiveDate"]);
						journalEntry.FinancialYear = aYear;
						journalEntry.FinancialPeriod = 0;
						journalEntry.DebitAmount = GetDecimal(rdr["DebitAmount"]);
						journalEntry.CreditAmount = GetDecimal(rdr["CreditAmount"]);

						// Add dimensions
						if ((Selection.Entities & AccountingEntity.JournalEntryDimensions) ==
							AccountingEntity.JournalEntryDimensions)
						{
							for (var i = 1; i <= numberOfDimensions; i++)
							{
								journalEntry.Dimensions.Add(
									new JournalEntryDimension
									{
										Dimension = i,
										Description =
											"Global Dimension " + i + " Code",
										Value = GetString(rdr["DIM" + i]),
										ID = ((AXAPTA_Dimension)i).ToString()
									});
							}
						}
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return journalEntry;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public IEnumerable<TaxCode> ReadTaxCodes()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "TaxCodes_2012R2.sql";
						break;
					default:
						queryResource = "TaxCodes.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(
								company.Connection.Connector,queryResource),
							companies,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							_partition);
					}
					else
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(
								company.Connection.Connector, queryResource),
							companies,
							SingleQuotes(_period_first.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
							SingleQuotes(_period_last.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture))
							);
					}
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var taxCode = new TaxCode();
					try
					{
						taxCode.ID = GetString(rdr["ID"]);
						taxCode.Description = GetString(rdr["Description"]);
						taxCode.Percentage = GetDouble(rdr["Percentage"]);
						taxCode.LedgerAccountPayable = GetString(rdr["LedgerAccountPayable"]);
						taxCode.LedgerAccountReceivable = GetString(rdr["LedgerAccountReceivable"]);
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}
					yield return taxCode;
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public IEnumerable<User> ReadUsers()
		{
			return _users.Values;
		}

		public IEnumerable<UserRight> ReadUserRights()
		{
			yield break;
		}

		public IEnumerable<UserGroup> ReadUserGroups()
		{
			return _user_groups.Values;
		}

		private void GetUsersAndUserGroups()
		{
			var cnn = company.Connection as AxaptaConnection;
			if (cnn == null)
				throw new AxaptaException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION,
					Properties.Resources.EXCEPTION_ID_COMPANY_READER, company.Description);

			using (var con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString, Selection.Company.Location))
			{
				try
				{
					con.Open();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_SQL_CONNECT_ERROR,
						e, cnn.ConnectionString);
				}

				string queryResource;
				switch (_version)
				{
					case AxaptaVersion.Axapta2012:
					case AxaptaVersion.Axapta2009:
						queryResource = "Users.sql";
						break;
					case AxaptaVersion.Axapta2012R2:
					case AxaptaVersion.Axapta2012R3:
						queryResource = "Users_2012R2.sql";
						break;
					default:
						queryResource = "Users.sql";
						break;
				}

				IDbCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;
					cmd.CommandText = _version >= AxaptaVersion.Axapta2012R2
						? string.Format(
							QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource),
							_partition)
						: QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource);
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, e,
						con.ConnectionString);
				}
				IDataReader rdr;

				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception e)
				{
					throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e,
						cmd.CommandText);
				}
				while (rdr.Read())
				{
					var user = new User();
					try
					{
						user.ID = Convert.ToString(rdr["Id"]);
						user.Name = Convert.ToString(rdr["Name"]);
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_GET_FIELD_ERROR, e,
							cmd.CommandText);
					}

					_users.Add(user.ID, user);
				}
				rdr.Dispose();
				cmd.Dispose();
			}
		}

		private List<Period> GetPeriodTable()
		{
			var periodTable = new List<Period>();

			string queryResource;
			switch (_version)
			{
				case AxaptaVersion.Axapta2012:
					queryResource = "Periods_2012.sql";
					break;
				case AxaptaVersion.Axapta2012R2:
				case AxaptaVersion.Axapta2012R3:
					queryResource = "Periods_2012R2.sql";
					break;
				default:
					queryResource = "Periods.sql";
					break;
			}

			try
			{
				using (var cmd = _connection.CreateCommand())
				{
					cmd.CommandTimeout = 1200;
					if (_version >= AxaptaVersion.Axapta2012R2)
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource),
							companies,
							_partition);
					}
					else
					{
						cmd.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource),
							companies);
					}

					try
					{
						using (var rdr = cmd.ExecuteReader())
						{
							while (rdr.Read())
							{
								var type = GetInteger(rdr["Type"]);
								PeriodType periodType;
								switch (type)
								{
									case 0:
										periodType = PeriodType.Year;
										break;
									case 1:
										periodType = PeriodType.Month;
										break;
									case 2:
										periodType = PeriodType.OpeningBalance;
										break;
									default:
										periodType = (PeriodType)(-1);
										break;
								}
								var period = new Period
								{
									Type = periodType,
									Description = GetString(rdr["Description"]),
									DateBegin = GetDateTime(rdr["DateBegin"]),
									DateEnd = GetDateTime(rdr["DateEnd"]),
								};
								periodTable.Add(period);
							}
						}
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR,
							e, cmd.ToString());
					}
				}
			}
			catch (AxaptaException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR,
					e, company.Description);
			}

			if (periodTable.Count > 0)
			{
				var finYear = periodTable[0].DateBegin.Year;
				var finPeriod = periodTable[0].DateBegin.Month;
				for (var pi = 0; pi < periodTable.Count; pi++)
				{
					if (periodTable[pi].Type == PeriodType.Year)
					{
						finYear = periodTable[pi].DateBegin.Year;
						finPeriod = 0;
					}
					periodTable[pi].FinancialYear = finYear;
					periodTable[pi].FinancialPeriod = finPeriod;
					finPeriod++;
				}
			}

			return periodTable;
		}

		private void GetVirtualCompany(Company company)
		{
			string queryResource;
			switch (_version)
			{
				case AxaptaVersion.Axapta2012:
					queryResource = "~GetVirtualCompany_2012.sql";
					break;
				case AxaptaVersion.Axapta2012R2:
				case AxaptaVersion.Axapta2012R3:
					queryResource = "~GetVirtualCompany_2012R2.sql";
					break;
				default:
					queryResource = "~GetVirtualCompany.sql";
					break;
			}

			try
			{
				using (var cmd = _connection.CreateCommand())
				{
					cmd.CommandTimeout = 1200;

					cmd.CommandText = string.Format(
						QueryResourceReader.GetQueryResource(company.Connection.Connector, queryResource),
						SingleQuotes(Selection.Company.ID));

					try
					{
						using (var rdr = cmd.ExecuteReader())
						{
							while (rdr.Read())
							{
								companies = SingleQuotes(GetString(rdr["ID"]));
								Selection.Company.Description = GetString(rdr["Description"]);
								if (_version >= AxaptaVersion.Axapta2012R2)
									_partition = GetString(rdr["Partition"]);
							}
						}
					}
					catch (AxaptaException)
					{
						throw;
					}
					catch (Exception e)
					{
						throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e, cmd.ToString());
					}
				}
			}
			catch (AxaptaException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new AxaptaException(Properties.Resources.MSG_EXECUTE_READER_ERROR, e, company.Description);
			}
		}

		public IEnumerable<Period> ReadPeriods()
		{
			var firstDateBeginIndex = _period_table
				.FindIndex(aP => (aP.FinancialYear == Selection.General.YearPeriodFirst.Year && aP.Type == PeriodType.Year));
			var lastDateEndIndex = _period_table
				.FindIndex(aP => (aP.FinancialYear == Selection.General.YearPeriodLast.Year && aP.Type == PeriodType.OpeningBalance));
			if (firstDateBeginIndex > -1 && lastDateEndIndex > -1)
			{
				for (var i = firstDateBeginIndex; i <= lastDateEndIndex; i++)
				{
					var period = new Period
					{
						Type = PeriodType.Month,
						DateBegin = _period_table[i].DateBegin,
						DateEnd = _period_table[i].DateEnd,
						FinancialPeriod = _period_table[i].FinancialPeriod,
						FinancialYear = _period_table[i].FinancialYear,
						Description = _period_table[i].Description
					};
					yield return period;
				}
			}
		}

		private Period FindPeriod(DateTime aDate)
		{
			var result = Period.Empty;

			var index = _period_table.BinarySearch(new Period {DateBegin = aDate, Type = PeriodType.Month},
				PeriodBeginDateComparer.Default);
			if (index < 0)
			{
				var fi = ~index - 1;
				if (fi >= 0 && fi < _period_table.Count)
					index = fi;
			}
			if (index >= 0 && aDate >= _period_table[index].DateBegin &&
				aDate <= _period_table[index].DateEnd)
			{
				result = _period_table[index];
			}

			return result;
		}

		[DebuggerStepThrough]
		private static decimal GetDecimal(object aV)
		{
			if (!Convert.IsDBNull(aV))
			{
				return Convert.ToDecimal(aV);
			}

			return decimal.Zero;
		}

		[DebuggerStepThrough]
		private static DateTime GetDateTime(object aV)
		{
			if (!Convert.IsDBNull(aV))
			{
				return Convert.ToDateTime(aV);
			}

			return DateTime.MinValue;
		}

		[DebuggerStepThrough]
		private static double GetDouble(object aV)
		{
			if (!Convert.IsDBNull(aV))
			{
				return Convert.ToDouble(aV);
			}

			return 0;
		}

		[DebuggerStepThrough]
		private static int GetInteger(object aV)
		{
			if (!Convert.IsDBNull(aV))
			{
				return Convert.ToInt32(aV);
			}

			return 0;
		}

		[DebuggerStepThrough]
		public static string GetString(object aV)
		{
			if (!Convert.IsDBNull(aV))
			{
				return Convert.ToString(aV).Trim();
			}

			return string.Empty;
		}

		[DebuggerStepThrough]
		private static string SingleQuotes(string aS)
		{
			return "'" + (aS ?? string.Empty).Replace("'", "''") + "'";
		}

		private static IDimension FindDimension(IEnumerable<Dimension> dimensionInfoList, string name)
		{
			foreach (var d in dimensionInfoList)
			{
				if (d.ID.Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return d;
				}
			}
			return new Dimension();
		}

		private static void GetJournalCategories()
		{
			if (_axVersion >= AxaptaVersion.Axapta4)
			{
				_journalCategories.Add("0", "None");
				_journalCategories.Add("1", "Transfer");
				_journalCategories.Add("2", "Sales order");
				_journalCategories.Add("3", "Purchase order");
				_journalCategories.Add("4", "Inventory");
				_journalCategories.Add("5", "Production");
				_journalCategories.Add("6", "Project");
				_journalCategories.Add("7", "Interest");
				_journalCategories.Add("8", "Customer");
				_journalCategories.Add("9", "Foreign currency revaluation");
				_journalCategories.Add("10", "Totaled");
				_journalCategories.Add("11", "Payroll");
				_journalCategories.Add("12", "Fixed assets");
				_journalCategories.Add("13", "Collection letter");
				_journalCategories.Add("14", "Vendor");
				_journalCategories.Add("15", "Payment");
				_journalCategories.Add("16", "Sales tax");
				_journalCategories.Add("17", "Bank");
				_journalCategories.Add("18", "Ledger accounting currency conversion");
				_journalCategories.Add("19", "Bill of exchange");
				_journalCategories.Add("20", "Promissory note");
				_journalCategories.Add("21", "Cost accounting");
				_journalCategories.Add("22", "Labor");
				_journalCategories.Add("23", "Fee");
				_journalCategories.Add("24", "Settlement");
			}
			if (_axVersion >= AxaptaVersion.Axapta2009)
			{
				_journalCategories.Add("25", "Allocation");
				_journalCategories.Add("26", "Elimination");
				_journalCategories.Add("27", "Cash discount");
				_journalCategories.Add("28", "Overpayment/underpayment");
				_journalCategories.Add("29", "Penny difference");
				_journalCategories.Add("30", "Intercompany settlement");
			}
			if (_axVersion >= AxaptaVersion.Axapta2012)
			{
				_journalCategories.Add("31", "Purchase requisition");
				_journalCategories.Add("32", "Inflation adjustment");
				_journalCategories.Add("33", "Prepayment application");
				_journalCategories.Add("34", "Ledger reporting currency conversion");
				_journalCategories.Add("35", "Write off");
				_journalCategories.Add("36", "General journal");
				_journalCategories.Add("79", "Fixed assets (Russia)");
				_journalCategories.Add("80", "AR amortization");
				_journalCategories.Add("81", "Deferrals");
				_journalCategories.Add("82", "AP amortization");
				_journalCategories.Add("83", "Advance adjustment");
				_journalCategories.Add("84", "Tax agent");
				_journalCategories.Add("85", "Currency conversion gain/loss");
				_journalCategories.Add("100", "Rebate credit note processing");
				_journalCategories.Add("101", "Rebate pass to AP");
				_journalCategories.Add("251", "Underpayment write off");
			}
		}

		private static void GetPostingTypes()
		{
			if (_axVersion >= AxaptaVersion.Axapta4)
			{
				_postingTypes.Add("0", "None");
				_postingTypes.Add("1", "Exchange rate gain");
				_postingTypes.Add("2", "Exchange rate loss");
				_postingTypes.Add("3", "Intercompany accounting");
				_postingTypes.Add("4", "Sales tax");
				_postingTypes.Add("5", "Sales tax rounding");
				_postingTypes.Add("6", "Allocation");
				_postingTypes.Add("7", "Investment tax");
				_postingTypes.Add("8", "Liquidity");
				_postingTypes.Add("9", "Penny difference in reporting currency");
				_postingTypes.Add("10", "Error account");
				_postingTypes.Add("11", "Penny difference in accounting currency");
				_postingTypes.Add("12", "Year-end result");
				_postingTypes.Add("13", "Close");
				_postingTypes.Add("14", "Ledger journal");
				_postingTypes.Add("15", "Cash discount");
				_postingTypes.Add("16", "Balance account for consolidation differences");
				_postingTypes.Add("17", "Payment fee");
				_postingTypes.Add("18", "Sales tax reporting");
				_postingTypes.Add("19", "Transfer of closing and opening transactions");
				_postingTypes.Add("20", "Bank");
				_postingTypes.Add("21", "Accounting currency conversion gain");
				_postingTypes.Add("22", "Accounting currency conversion loss");
				_postingTypes.Add("23", "Withholding tax");
				_postingTypes.Add("24", "Profit and loss account for consolidation differences");
				_postingTypes.Add("31", "Customer balance");
				_postingTypes.Add("32", "Customer revenue");
				_postingTypes.Add("33", "Customer interest");
				_postingTypes.Add("34", "Customer cash discount");
				_postingTypes.Add("35", "Customer collection letter fee");
				_postingTypes.Add("36", "Customer interest fee");
				_postingTypes.Add("37", "Customer invoice discount");
				_postingTypes.Add("38", "Customer payment");
				_postingTypes.Add("39", "Reimbursement");
				_postingTypes.Add("40", "Customer settlement");
				_postingTypes.Add("41", "Vendor balance");
				_postingTypes.Add("42", "Vendor incoming");
				_postingTypes.Add("43", "Vendor offset account");
				_postingTypes.Add("44", "Vendor interest");
				_postingTypes.Add("45", "Vendor cash discount");
				_postingTypes.Add("46", "Vendor disbursement");
				_postingTypes.Add("47", "Vendor invoice discount");
				_postingTypes.Add("48", "Vendor settlement");
				_postingTypes.Add("51", "Sales order revenue");
				_postingTypes.Add("52", "Sales order consumption");
				_postingTypes.Add("53", "Sales order discount");
				_postingTypes.Add("54", "Order cash");
				_postingTypes.Add("55", "Order, freight");
				_postingTypes.Add("56", "Order fee");
				_postingTypes.Add("57", "Sales order postage");
				_postingTypes.Add("58", "Order invoice rounding");
				_postingTypes.Add("59", "Order packing slip");
				_postingTypes.Add("60", "Order offset account packing slip");
				_postingTypes.Add("61", "Sales order issue");
				_postingTypes.Add("62", "Sales, commission");
				_postingTypes.Add("63", "Sales, commission offset");
				_postingTypes.Add("64", "Sales - packing slip revenue");
				_postingTypes.Add("65", "Sales - packing slip revenue offset");
				_postingTypes.Add("71", "Purchase expenditure for product");
				_postingTypes.Add("72", "Purchase, discount");
				_postingTypes.Add("73", "Purchase cash");
				_postingTypes.Add("74", "Purchase freight");
				_postingTypes.Add("75", "Purchase fee");
				_postingTypes.Add("76", "Purchase postage");
				_postingTypes.Add("77", "Purchase offset account");
				_postingTypes.Add("78", "Vendor invoice rounding-off");
				_postingTypes.Add("79", "Purchase charges, freight");
				_postingTypes.Add("80", "Purchase charges duty");
				_postingTypes.Add("81", "Purchase charges insurance");
				_postingTypes.Add("82", "Product receipt");
				_postingTypes.Add("83", "Purchase expenditure, un-invoiced");
				_postingTypes.Add("84", "Purchase, inventory receipt");
				_postingTypes.Add("85", "Purchase, fixed receipt price profit");
				_postingTypes.Add("86", "Purchase, fixed receipt price loss");
				_postingTypes.Add("87", "Purchase, fixed receipt price offset");
				_postingTypes.Add("91", "Inventory, inventory receipt");
				_postingTypes.Add("92", "Inventory, inventory issue");
				_postingTypes.Add("93", "Inventory, inventory profit");
				_postingTypes.Add("94", "Inventory, inventory loss");
				_postingTypes.Add("95", "Inventory, fixed receipt price profit");
				_postingTypes.Add("96", "Inventory, fixed receipt price loss");
				_postingTypes.Add("105", "Production, report as finished");
				_postingTypes.Add("106", "Production offset-account, report as finished");
				_postingTypes.Add("107", "Production issue");
				_postingTypes.Add("108", "Production offset account issue\t");
				_postingTypes.Add("109", "Production receipt");
				_postingTypes.Add("110", "Production offset account receipt");
				_postingTypes.Add("111", "Production offset account picking list");
				_postingTypes.Add("112", "Production, picking list");
				_postingTypes.Add("113", "Production - WIP");
				_postingTypes.Add("114", "Production WIP issue");
				_postingTypes.Add("115", "Production - resource issue");
				_postingTypes.Add("116", "Production scrap");
				_postingTypes.Add("117", "Production offset account, resource issue");
				_postingTypes.Add("118", "Production offset account, scrap");
				_postingTypes.Add("121", "Project - cost");
				_postingTypes.Add("122", "Project - payroll allocation");
				_postingTypes.Add("123", "Project - WIP cost");
				_postingTypes.Add("124", "Project - cost - item");
				_postingTypes.Add("125", "Project - WIP cost - Item");
				_postingTypes.Add("126", "Project - invoiced revenue");
				_postingTypes.Add("127", "Project - invoiced on-account");
				_postingTypes.Add("128", "Project - accrued revenue - sales value");
				_postingTypes.Add("129", "Project - WIP - sales value");
				_postingTypes.Add("130", "Project - accrued revenue - production");
				_postingTypes.Add("131", "Project - WIP - production");
				_postingTypes.Add("132", "Project - accrued revenue - profit");
				_postingTypes.Add("133", "Project - WIP - profit");
				_postingTypes.Add("134", "Never ledger");
				_postingTypes.Add("135", "Project - accrued loss");
				_postingTypes.Add("136", "Project - WIP - accrued loss");
				_postingTypes.Add("137", "Project - accrued revenue - on account");
				_postingTypes.Add("138", "Project - WIP invoiced - on account");
				_postingTypes.Add("139", "No ledger");
				_postingTypes.Add("141", "Wage debit account");
				_postingTypes.Add("142", "Payroll credit account");
				_postingTypes.Add("161", "Fixed assets, debit");
				_postingTypes.Add("162", "Fixed assets, credit");
				_postingTypes.Add("163", "Ledger journal - no offset account");
				_postingTypes.Add("201", "Purchase, charge");
				_postingTypes.Add("202", "Purchase, stock variation");
				_postingTypes.Add("203", "Purchase, accrual");
				_postingTypes.Add("204", "Accrued sales tax on receipt");
				_postingTypes.Add("205", "Purchase, product receipt purchase");
				_postingTypes.Add("206", "Sales, packing slip tax");
				_postingTypes.Add("207", "Accrued revenue - subscription");
				_postingTypes.Add("208", "WIP - subscription");
			}
			if (_axVersion >= AxaptaVersion.Axapta2009)
			{
				_postingTypes.Add("25", "Estimated indirect absorption offset");
				_postingTypes.Add("26", "Indirect absorption");
				_postingTypes.Add("27", "Indirect absorption offset");
				_postingTypes.Add("49", "Intercompany settlement");
				_postingTypes.Add("50", "Fixed asset issue");
				_postingTypes.Add("210", "Cost change variance");
				_postingTypes.Add("211", "System rounding");
				_postingTypes.Add("213", "Purchase price variance");
				_postingTypes.Add("216", "Production price variance");
				_postingTypes.Add("219", "Inventory inter-unit payable");
				_postingTypes.Add("220", "Inventory inter-unit receivable");
				_postingTypes.Add("221", "Estimated indirect absorption");
				_postingTypes.Add("222", "Production lot size variance");
				_postingTypes.Add("223", "Production quantity variance");
				_postingTypes.Add("224", "Production substitution variance");
				_postingTypes.Add("225", "Rounding variance");
				_postingTypes.Add("226", "Fixed asset receipt");
			}
			if (_axVersion >= AxaptaVersion.Axapta2012)
			{
				_postingTypes.Add("28", "Free text invoice");
				_postingTypes.Add("29", "Reporting currency conversion loss");
				_postingTypes.Add("30", "Reporting currency conversion gain");
				_postingTypes.Add("66", "Rebate");
				_postingTypes.Add("67", "Catch weight loss account");
				_postingTypes.Add("68", "Catch weight profit account\t");
				_postingTypes.Add("69", "Debit note");
				_postingTypes.Add("70", "Vendor fine");
				_postingTypes.Add("88", "Interunit - debit");
				_postingTypes.Add("89", "Interunit - credit");
				_postingTypes.Add("90", "Interim Transit");
				_postingTypes.Add("97", "Opening");
				_postingTypes.Add("98", "Pre-encumbrance");
				_postingTypes.Add("99", "Encumbrance");
				_postingTypes.Add("100", "AP invoice");
				_postingTypes.Add("101", "Budget");
				_postingTypes.Add("102", "Purchase order year-end close");
				_postingTypes.Add("103", "Inflation adjustment");
				_postingTypes.Add("119", "Lean service WIP receipt");
				_postingTypes.Add("120", "Lean service WIP clearing");
				_postingTypes.Add("146", "Employee payment");
				_postingTypes.Add("147", "Translation difference");
				_postingTypes.Add("148", "Petty cash");
				_postingTypes.Add("149", "Inventory, rounding - Loss");
				_postingTypes.Add("150", "Inventory, rounding - Profit");
				_postingTypes.Add("151", "Advance adjustment profit");
				_postingTypes.Add("152", "Advance adjustment loss");
				_postingTypes.Add("159", "Return sales order revenue");
				_postingTypes.Add("160", "Return sales order consumption");
				_postingTypes.Add("164", "Underpayment write off");
				_postingTypes.Add("165", "Amount difference gain");
				_postingTypes.Add("166", "Amount difference loss");
				_postingTypes.Add("175", "Miscellaneous");
				_postingTypes.Add("176", "Goods in transit");
				_postingTypes.Add("177", "Scrap");
				_postingTypes.Add("180", "VAT");
				_postingTypes.Add("181", "India sales tax");
				_postingTypes.Add("182", "Excise");
				_postingTypes.Add("183", "Service tax");
				_postingTypes.Add("184", "Customs");
				_postingTypes.Add("185", "Withholding tax (TDS)");
				_postingTypes.Add("186", "Withholding tax (TCS)");
				_postingTypes.Add("190", "Broker fee");
				_postingTypes.Add("195", "Payroll");
				_postingTypes.Add("200", "NDFL refund offset");
				_postingTypes.Add("209", "Withholding tax offset");
				_postingTypes.Add("212", "Prepayment");
				_postingTypes.Add("214", "Prepayment application");
				_postingTypes.Add("215", "Credit deferrals");
				_postingTypes.Add("217", "Sales order, items shipped");
				_postingTypes.Add("218", "Sales order, items shipped offset");
				_postingTypes.Add("227", "Employee balance");
				_postingTypes.Add("228", "Expense - transportation");
				_postingTypes.Add("229", "Expense - company CC clearing");
				_postingTypes.Add("230", "Expense - worker clearing");
				_postingTypes.Add("231", "Expense - worker advances");
				_postingTypes.Add("232", "Project - write off NTE");
				_postingTypes.Add("233", "Customer payment retention receivable");
				_postingTypes.Add("234", "Vendor retention");
				_postingTypes.Add("235", "Inventory cost revaluation");
				_postingTypes.Add("236", "Purchase expenditure for expense");
				_postingTypes.Add("237", "Price difference for moving average\t");
				_postingTypes.Add("238", "Cost revaluation for moving average\t");
				_postingTypes.Add("239", "Intercompany cost");
				_postingTypes.Add("240", "Intercompany revenue");
				_postingTypes.Add("241", "Fixed assets (Russia), debit");
				_postingTypes.Add("242", "Fixed assets (Russia), credit");
				_postingTypes.Add("243", "Debit deferrals\t");
				_postingTypes.Add("244", "Issue");
				_postingTypes.Add("245", "Receipt");
				_postingTypes.Add("246", "Unrealized gain");
				_postingTypes.Add("247", "Unrealized loss");
				_postingTypes.Add("248", "Customer fine");
				_postingTypes.Add("249", "Bank statement");
				_postingTypes.Add("250", "Tax adjustment - settlement");
				_postingTypes.Add("251", "Sales tax expense");
			}
		}

		~AxaptaCompanyReader()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_connection != null)
				{
					if (_connection.State == ConnectionState.Open)
						_connection.Close();
				}
			}
		}
	}
}
