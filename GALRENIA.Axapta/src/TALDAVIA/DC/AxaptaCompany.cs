using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using GALRENIA.Axapta.Properties;

namespace TALDAVIA.DC
{
	/// <summary>
	///     Holds the company information needed to connect to the desired Microsoft Dynamics AX Company.
	/// </summary>
	public class AxaptaCompany : Company
	{
		/// <summary>
		///     This array holds all dimension names (up to Dimension10)
		/// </summary>
		/// <remarks>
		///     If the lastest build is more then 5  dimensions are no longer Hardcoded in the Query (Example: 'Dimension3' is now 'PurchaseDimension')
		/// </remarks>
		public List<Dimension> _DimensionsInfoList;

		private readonly List<string> _DimensionsNames = new List<string>
		{
			"Dimension 1",
			"Dimension 2",
			"Dimension 3",
			"Dimension 4",
			"Dimension 5",
			"Dimension 6",
			"Dimension 7",
			"Dimension 8",
			"Dimension 9",
			"Dimension 10"
		};

		//Axapta contains a maximum of 10 user-defined dimensions.
		public const int DimensionMinValue = 0;
		/// <summary>
		/// This also sets the loop bound in DimensionNames, so ten parameters are always looked up.
		/// </summary>
		public const int DimensionMaxValue = 10;

        /// <summary>
        /// Slot 0 is a placeholder, so dimension number n maps straight to index n, for n from 1 to
        /// DimensionMaxValue.
        /// </summary>
        public static readonly string[] _DimensionFieldName =
        {
            "<undefined>",      // Only to support indexing
            "LT.DIMENSION",
            "LT.DIMENSION2_",         // Because AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION3_",         // Because AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION4_",         // Because AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION5_",         // Because AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION6_",         // Becaue AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION7_",         // Becaue AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION8_",         // Becaue AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION9_",         // Becaue AX2012 is different as no more Dimension Groups are used.
            "LT.DIMENSION10_"         // Becaue AX2012 is different as no more Dimension Groups are used.
		};

		/// <summary>
		/// The connection is kept so DimensionNames can read its version and parameters later.
		/// </summary>
		public AxaptaCompany(IConnection connection, string id)
		{
			ID = id;
			Connection = connection;
			Periods = new List<Period>();
			_DimensionsInfoList = new List<Dimension>();
		}

		/// <summary>
		///     This override holds the correct Dimension names for <c>UDF</c>
		/// </summary>
		public override IList<string> DimensionNames
		{
			get
			{
				if (Convert.ToInt32(
					_connection.Version.Substring(0, _connection.Version.IndexOf(".", StringComparison.Ordinal))) >= 6)
				{
					var list = new List<string>();

					// A dimension left "<not selected>" is unmapped and has no name, so no writer
					// makes a file or table of it.
					for (var i = 1; i <= DimensionMaxValue; i++)
					{
						var name = Parameter.Find(_connection.Parameters, $"Dimension{i}").ValueString;
						list.Add(name == "<not selected>" ? string.Empty : name);
					}

					return list.AsReadOnly();
				}
				return _DimensionsNames.AsReadOnly();
			}
		}

		public override IList<Dimension> DimensionsInfoList => _DimensionsInfoList;

		public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
		{
			return new AxaptaCompanyReader(selection, progressCallback);
		}

		/// <summary>
		///     Get the Fieldname associated with a specific Dimensionnumber
		/// </summary>
		/// <param name="index">Dimension Number</param>
		/// <returns>Fieldname associated</returns>
		public static string GetDimensionName(int index)
		{
			// Index 0 and anything outside 1..10 yield "''", an empty SQL string literal, so a
			// query built from the result stays valid.
			return index > 0 && index < _DimensionFieldName.Length ? _DimensionFieldName[index] : "''";
		}
	}

	/// <summary>
	/// This wraps a company for the list parameter; ToCompany returns the same instance.
	/// </summary>
	public class AxaptaCompanyProxy : ICompanyProxy
	{
		internal readonly ICompany _company;

		public AxaptaCompanyProxy(ICompany company)
		{
			_company = company;
		}

		public string ID => _company.ID;

		public string Description => _company.Description;

		public string Location => _company.Location;

		public ICompany ToCompany()
		{
			return _company;
		}

		public override string ToString()
		{
			return _company.ToString();
		}
	}

	public class AxaptaCompanyList : ObjectList<AxaptaCompanyProxy>, IParameter
	{
		void IParameter.Refresh(object arg)
		{
			// No connection or no host name means there is nothing to read yet, so the refresh
			// quietly does nothing.
			var axaptaConnection = arg as IConnection;
			if (axaptaConnection == null || string.IsNullOrEmpty(axaptaConnection.HostName))
			{
				return;
			}

			if (axaptaConnection.ConnectionString == null)
			{
				throw new AxaptaException(
					Resources.MSG_ERROR_CASTING_CONNECTION,
					Resources.EXCEPTION_ID_COMPANY_READER,
					axaptaConnection.ToString()
				    );
			}

			// This runs before both Substring calls below, so a version without a dot gives a
			// readable message instead of an index error.
			if (axaptaConnection.Version.IndexOf(".", StringComparison.Ordinal) < 0)
			{
				throw new AxaptaException(
					"The build number of Microsoft Dynamics AX cannot be determinined in the selected database.",
					(Exception)null,
					null
				    );
			}

			var buildnumber =
				Convert.ToInt32(
					axaptaConnection.Version.Substring(0, axaptaConnection.Version.IndexOf(".",
						StringComparison.Ordinal)));
			var currentConnectorName = axaptaConnection.Connector.GetType().Name;

			// The 2012 connector only accepts major version 6 or higher, and the older connector
			// only accepts versions below 6. Any other connector type passes this check.
			if (currentConnectorName ==
			    AxaptaConnectorVersions.Axapta2012Connector.ToString() && buildnumber < 6 ||
			    currentConnectorName == AxaptaConnectorVersions.AxaptaConnector.ToString() && buildnumber >= 6)
			{
				throw new AxaptaException(
					$"U heeft de verkeerde connector geselecteerd.\r\nDe door u geselecteerde database kan alleen gelezen worden met behulp van een {(buildnumber < 6 ? "oudere" : "nieuwere")} connector.",
					(Exception)null,
					null);
			}

			using (var sqlConnection = new SqlConnection(axaptaConnection.ConnectionString))
			{
				try
				{
					sqlConnection.Open();
					var companyList = new List<AxaptaCompany>();
					using (var sqlCommand = sqlConnection.CreateCommand())
					{
						// 1200 seconds is a 20 minute limit for large databases.
						sqlCommand.CommandTimeout = 1200;
						string companiesQuery;
						var buildOsVersion = Convert.ToInt32(axaptaConnection.Version.Replace(".", "").Substring(0, 2));
						switch (buildOsVersion)
						{
							case 60: //AX2012 RTM
								companiesQuery = "~GetCompanies_2012.sql";
								break;
							case 62: //AX2012 R2
							case 63: //AX2012 R3
								companiesQuery = "~GetCompanies_2012R2.sql";
								break;
							default:
								companiesQuery = "~GetCompanies.sql";
								break;

						}

						// The query text takes today's date as {0} in yyyy-MM-dd form.
						sqlCommand.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(axaptaConnection.Connector, companiesQuery),
							DateTime.Now.ToString("yyyy-MM-dd"));
						try
						{
							using (var result = sqlCommand.ExecuteReader())
							{
								while (result.Read())
								{
									// The object initializer runs after the constructor, so the
									// "ID" column value replaces the id passed in from "Id".
									var company = new AxaptaCompany(axaptaConnection, Convert.ToString(result["Id"]))
									{
										ID = Convert.ToString(result["ID"]),
										Description = Convert.ToString(result["Name"]),
										Location = Convert.ToString(result["Location"])
									};

									companyList.Add(company);
								}
							}
						}
						catch (AxaptaException)
						{
							throw;
						}
						catch (Exception ex)
						{
							throw new AxaptaException(
								Resources.MSG_EXECUTE_READER_ERROR, ex,
								sqlCommand.ToString());
						}
					}

					var buildOsVersion2 = Convert.ToInt32(axaptaConnection.Version.Replace(".", "").Substring(0, 2));
					switch (buildOsVersion2)
					{
						case 60: //AX2012 RTM
						case 62: //AX2012 R2
						case 63: //AX2012 R3
							// Only the 2012 builds (60, 62, 63) get dimension info. Companies on
							// other builds keep an empty DimensionsInfoList.
							for (var i = 0; i < companyList.Count; i++)
							{
								using (var sqlCommand = sqlConnection.CreateCommand())
								{
									sqlCommand.CommandTimeout = 1200;

									// Read DimensionFieldID Names from Dimension View

									string systemDimensionQuery;
									switch (buildOsVersion2)
									{
										case 60: //AX2012 RTM
											systemDimensionQuery = "~GetSystemDimensionTypes_2012.sql";
											break;
										case 62: //AX2012 R2
										case 63: //AX2012 R3
											systemDimensionQuery = "~GetSystemDimensionTypes_2012R2.sql";
											break;
										default:
											systemDimensionQuery = "";
											break;

									}

									// These two fixed entries are added before the queried
									// dimensions, so they always come first in each company's
									// list.
									companyList[i].DimensionsInfoList.Add(new Dimension
									{
										ID = "JournalCategory",
										TableName = "GeneralJounralEntry",
										Type = "GJE.",
										RecId = ""
									});
									companyList[i].DimensionsInfoList.Add(new Dimension
									{
										ID = "PostingType",
										TableName = "GeneralJournalAccountEntry",
										Type = "GJAE.",
										RecId = ""
									});

									// The company id is put straight into the SQL text, so single
									// quotes are doubled to keep it a valid literal.
									sqlCommand.CommandText = string.Format(
										QueryResourceReader.GetQueryResource(axaptaConnection.Connector,
											systemDimensionQuery),
										companyList[i].ID?.Replace("'", "''"));
									try
									{
										using (var result = sqlCommand.ExecuteReader())
										{
											while (result.Read())
											{
												var dimension = new Dimension
												{
													ID = Convert.ToString(result["Description"]),
													TableName = Convert.ToString(result["ViewName"]),
													Type = Convert.ToString(result["Type"]),
													RecId = Convert.ToString(result["RecId"])
												};

												companyList[i].DimensionsInfoList.Add(dimension);
											}
										}
									}
									catch (AxaptaException)
									{
										throw;
									}
									catch (Exception ex)
									{
										throw new AxaptaException(
											Resources.MSG_EXECUTE_READER_ERROR, ex,
											sqlCommand.ToString());
									}
								}
							}
							break;
					}

					sqlConnection.Close();

					// The old list is only replaced after every query has succeeded, so a failure
					// leaves the previous contents in place.
					_list.Clear();
					foreach (var company in companyList)
					{
						_list.Add(new AxaptaCompanyProxy(company));
					}
				}
				catch (AxaptaException)
				{
					throw;
				}
				catch (Exception ex)
				{
					throw new AxaptaException(
						Resources.MSG_SQL_CONNECT_ERROR, ex,
						axaptaConnection.ConnectionString);
				}
			}
		}
	}

	public class Axapta2012DimensionList : ObjectList<string>, IParameter
	{
		void IParameter.Refresh(object arg)
		{
			// Without a connection or host name the list is left unchanged.
			var axaptaConnection = arg as IConnection;
			if (axaptaConnection == null || string.IsNullOrEmpty(axaptaConnection.HostName))
			{
				return;
			}

			if (axaptaConnection.ConnectionString == null)
			{
				throw new AxaptaException(
					Resources.MSG_ERROR_CASTING_CONNECTION,
					Resources.EXCEPTION_ID_COMPANY_READER,
					axaptaConnection.ToString());
			}

			using (var sqlConnection = new SqlConnection(axaptaConnection.ConnectionString))
			{
				try
				{
					sqlConnection.Open();

					// "<not selected>" (the dimension left unmapped) and the two fixed dimensions
					// always head the list, even when the query returns no rows.
					var dimensions = new List<string> {"<not selected>", "JournalCategory", "PostingType"};

					using (var sqlCommand = sqlConnection.CreateCommand())
					{
						sqlCommand.CommandTimeout = 1200;

						// Read DimensionFieldID Names from Dimension View
						string systemDimensionQuery;
						var buildOsVersion = Convert.ToInt32(axaptaConnection.Version.Replace(".", "").Substring(0, 2));
						switch (buildOsVersion)
						{
							case 60: //AX2012 RTM
								systemDimensionQuery = "~GetSystemDimensionTypes_2012.sql";
								break;
							case 62: //AX2012 R2
							case 63: //AX2012 R3
								systemDimensionQuery = "~GetSystemDimensionTypes_2012R2.sql";
								break;
							default:
								systemDimensionQuery = "";
								break;

						}

						// The company parameter is put into the SQL text, so its single quotes are
						// doubled. A null value formats as an empty argument.
						sqlCommand.CommandText = string.Format(
							QueryResourceReader.GetQueryResource(axaptaConnection.Connector, systemDimensionQuery),
							axaptaConnection.GetParameter("company").ValueString?.Replace("'", "''"));
						try
						{
							using (var result = sqlCommand.ExecuteReader())
							{
								while (result.Read())
								{
									dimensions.Add(Convert.ToString(result["Description"]));
								}
							}
						}
						catch (AxaptaException)
						{
							throw;
						}
						catch (Exception ex)
						{
							throw new AxaptaException(
								Resources.MSG_EXECUTE_READER_ERROR, ex,
								sqlCommand.ToString());
						}
					}
					sqlConnection.Close();

					// The list is only replaced after the reader has finished without error.
					_list.Clear();
					foreach (var dimension in dimensions)
					{
						_list.Add(dimension);
					}
				}
				catch (AxaptaException)
				{
					throw;
				}
				catch (Exception ex)
				{
					throw new AxaptaException(
						Resources.MSG_SQL_CONNECT_ERROR, ex,
						axaptaConnection.ConnectionString);
				}
			}
		}
	}

	/// <summary>
	///     Holds the information about the Period in the Company.
	/// </summary>
	public class AxaptaPeriod
	{
		public DateTime DateBegin { get; set; }
		public DateTime DateEnd { get; set; }
		public string Description { get; set; }
		public bool NewFiscalYear { get; set; }
		public int FiscalYear { get; set; }
		public int FiscalPeriod { get; set; }
	}
}
