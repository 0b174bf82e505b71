/*
 * Declares the reader's helper types, plus the properties that list dimension segments and periods
 * from the local database. ColumnIndex turns a ColumnMap and a prepared SQLiteCommand into
 * parallel arrays indexed by column position. These arrays flag amount fields and constants and
 * record each column's command parameter slot, and UpdateRecordIndex then links a result
 * DataTable's columns back to those positions. AllSegments walks each SAPCompany.Dimension from
 * CostCentre up to MAX, querying one text table per dimension and streaming ID and description
 * pairs. Periods first checks _failedEntities and throws when period import was marked as failed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.Common;
using System.Data;

using ERPConnect;
using ERPConnect.Utils;


using TALDAVIA.Base;
using TALDAVIA.Base.DynamicSQL;

using GALRENIA.SAP;
using Properties = GALRENIA.SAP.Properties;

namespace TALDAVIA.DC
{
    // SAPCompanyReader
    public partial class SAPCompanyReader : ICompanyReader, IDisposable
    {
        public enum CharacterType { All = 0, ControlCharacters = 1, SymbolCharacters = 2 }
        public enum FieldType { String = 0, StringList = 1, Integer = 2, Number = 3, Decimal = 4, DateTime = 5 }
        
        public delegate bool OnProcessTable(ReadTable table, string[] tableFields, bool processFirstChunk);

        /// <summary>
        /// Settings bundle; the two posting key dictionaries are readonly references, but their
        /// contents can still be changed.
        /// </summary>
        internal class SAPSettings
        {
            public string AreaCode = string.Empty;
            public string CountryCode = string.Empty;
            public string LanguageCode = string.Empty;
            public string LedgerType = string.Empty;

            public readonly Dictionary<string, string> PostingKey = new Dictionary<string, string>();
            public readonly Dictionary<string, string> PostingKeyPayment = new Dictionary<string, string>();

            public string VatCode = string.Empty;
        }

        internal partial class ColumnIndex
        {
            /// <summary>
            /// All arrays have length Count, so index i means the same column in each of them, in
            /// the ColumnMap's enumeration order.
            /// </summary>
            public ColumnIndex(SQLiteCommand command, ColumnMap columns)
            {
                this.Count = columns.Count;
                this.IsRate = new bool[this.Count];
                this.IsAmount = new bool[this.Count];
                this.IsConstant = new bool[this.Count];
                this.ConstantValue = new Object[this.Count];
                this.Parameter = new int[this.Count];
                this.Name = new string[this.Count];
                this.Record = new int[this.Count];

                int i = 0;

                foreach (Column col in columns)
                {
                    this.Name[i] = col.Name;

                    // The listed SAP fields hold currency amounts, prices or quantities and are
                    // flagged as amounts; matching is exact and case-sensitive, so "dmbtr" would
                    // not be flagged.
                    switch (col.Name) {
                    case "NETWR": // net value
                    case "SALK3": // total value
                    case "LBKUM": // total quantity
                    case "VERPR": // moving average price
                    case "STPRS": // standard price
                    case "SALKV": // value valuated with the last valuated price
                    case "DMBTR": // amount in local currency
                    case "WRBTR": // amount in document currency
                    case "MWSTS": // tax amount in document currency
                    case "WMWST": // tax amount in local currency
                    case "KLIMG":
                    case "KLIME":
                    case "FKIMG":
                    case "FKLMG":
                    case "HSLVT":
                    case "HSL01": // cumulative value in balance transaction currency for period 1
                    case "HSL02": // cumulative value in balance transaction currency for period 2
                    case "HSL03": // cumulative value in balance transaction currency for period 3
                    case "HSL04": // cumulative value in balance transaction currency for period 4
                    case "HSL05": // cumulative value in balance transaction currency for period 5
                    case "HSL06": // cumulative value in balance transaction currency for period 6
                    case "HSL07": // cumulative value in balance transaction currency for period 7
                    case "HSL08": // cumulative value in balance transaction currency for period 8
                    case "HSL09": // cumulative value in balance transaction currency for period 9
                    case "HSL10": // cumulative value in balance transaction currency for period 10
                    case "HSL11": // cumulative value in balance transaction currency for period 11
                    case "HSL12": // cumulative value in balance transaction currency for period 12
                    case "HSL13": // cumulative value in balance transaction currency for period 13
                    case "HSL14": // cumulative value in balance transaction currency for period 14
                    case "HSL15": // cumulative value in balance transaction currency for period 15
                    case "HSL16": // cumulative value in balance transaction currency for period 16
                        {
                            this.IsAmount[i] = true;
                        }
                        break;
                    }

                    // Constant columns store their value here, and the parameter lookup below
                    // still runs for them.
                    if (col is ConstantColumn)
                    {
                        this.IsConstant[i] = true;
                        this.ConstantValue[i] = ((ConstantColumn)col).Value;
                    }

                    // Each column is cast to Identifier, so a column of any other type throws
                    // InvalidCastException; a parameter that is not in the command is stored as
                    // -1.
                    this.Parameter[i] = command.Parameters.IndexOf(((Identifier)col).Parameter);
                    
                    i++;
                }
            }
            
            /// <summary>
            /// Precondition: the table must not have more columns than the map, because Record is
            /// sized to the map's column count.
            /// </summary>
            public void UpdateRecordIndex(DataTable table)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    DataColumn col = table.Columns[i];
                    string name = col.ColumnName;
                    
                    // Maps result column i to its ColumnMap position, or to -1 when the name is
                    // not in Name; e.g. Name {"BUKRS","DMBTR"} with table columns DMBTR, BUKRS
                    // gives Record {1, 0}.
                    this.Record[i] = Array.IndexOf<string>(this.Name, name);
                }
            }
        }

        /// <summary>
        /// Lazy: each dimension's query runs only when enumeration reaches it, so stopping early
        /// leaves the later tables unread.
        /// </summary>
        public IEnumerable<JournalEntryDimension> AllSegments
        {
            get
            {
                SelectStatementBuilder select = new SelectStatementBuilder();

                // Relies on the Dimension values being consecutive, so the loop visits the ten
                // entries from CostCentre to Company and result.Dimension runs from 1 to 10.
                for (SAPCompany.Dimension dimension = SAPCompany.Dimension.CostCentre; dimension < SAPCompany.Dimension.MAX; dimension++)
                {
                    select.Clear();

                    String table;
                    String id, name;

                    switch (dimension)
                    {
                    case SAPCompany.Dimension.CostCentre:
                        table = "CSKT";
                        id = "KOSTL";
                        name = "LTEXT";
                        break;

                    case SAPCompany.Dimension.CostObject:
                        table = "CKPHT";
                        id = "KSTRG";
                        name = "KTEXT";
                        break;

                    case SAPCompany.Dimension.ProfitCentre:
                        table = "CEPCT";
                        id = "PRCTR";
                        name = "LTEXT";
                        break;

                    case SAPCompany.Dimension.InternalOrder:
                        table = "AUFK";
                        id = "AUFNR";
                        name = "KTEXT";
                        break;

                    case SAPCompany.Dimension.BusinessArea:
                        table = "TGSBT";
                        id = "GSBER";
                        name = "GTEXT";
                        break;

                    case SAPCompany.Dimension.Plant:
                        table = "T001W";
                        id = "WERKS";
                        name = "NAME1";
                        break;

                    case SAPCompany.Dimension.WBSElement:
                        table = "PRPS";
                        id = "PSPNR";
                        name = "POST1";
                        break;

                    case SAPCompany.Dimension.NetworkNumber:
                        table = "AUFK";
                        id = "AUFNR";
                        name = "KTEXT";
                        // Network numbers share the AUFK table with internal orders and are told
                        // apart by this order-type filter.
                        select.Where = "AUTYP = '20'";
                        break;

                    case SAPCompany.Dimension.CreditControlArea:
                        table = "T014T";
                        id = "KKBER";
                        name = "KKBTX";
                        break;

                    case SAPCompany.Dimension.Company:
                        table = "T001";
                        id = "BUKRS";
                        name = "BUTXT";
                        break;

                    default:
                        throw new Exception();
                    }

                    select.Columns.Add(id);

                    // Keeps the same column from being selected twice if a table's ID and text
                    // column were the same field.
                    if (id != name)
                    {
                        select.Columns.Add(name);
                    }

                    select.From.Add(new Table(table));

                    DbCommand command;

                    try
                    {
                        command = select.ToCommand(new DbCommandFactory(LocalDB.CreateCommand));
                        // Twenty minutes, which converts to a timeout of 1200 seconds.
                        command.CommandTimeout = (int)TimeSpan.FromMinutes(20).TotalSeconds;
                    }
                    catch (Exception ex)
                    {
                        throw new SAPException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, Properties.Resources.MSG_ID_CREATE_COMMAND, _connection.ToString());
                    }

                    DbDataReader reader;

                    try
                    {
                        reader = command.ExecuteReader();
                    }
                    catch (Exception ex)
                    {
                        SAPException error = new SAPException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, Properties.Resources.MSG_ID_EXECUTE_READER, command.CommandText);
                        // The command is disposed here because the using block below has not yet
                        // taken ownership of it.
                        command.Dispose();
                        throw error;
                    }

                    // From here on, the command and the reader are disposed together when the
                    // dimension's rows run out or the caller abandons enumeration.
                    using (command)
                    using (reader)
                    {
				    while (reader.Read())
				    {
				    	JournalEntryDimension result = new JournalEntryDimension();

                        try
                        {
                            result.Dimension = (int)dimension;
                            result.ID = Convert.ToString(reader[id]);
                            result.Description = Convert.ToString(reader[name]);
                        }
                        catch (SAPException)
                        {
                            // SAPException passes through unchanged; any other failure while
                            // reading a field, such as a missing column, is wrapped together with
                            // the command's ToString text.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new SAPException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, Properties.Resources.MSG_ID_GET_FIELD, command.ToString());
                        }

				    	yield return result;
				    }
                    }
                }
            }
        }

        public IEnumerable<Period> Periods
        {
            get
            {
                // Enumerating periods throws at once when the PERIOD flag is set in
                // _failedEntities.
                if (_failedEntities.HasFlag(EntitySelectionFlags.PERIOD))
                {
                    throw new SAPException(string.Format(Properties.Resources.MSG_ENTITY_SKIPPED, EntitySelectionFlags.PERIOD), new Exception(string.Format("{0} is skipped", EntitySelectionFlags.PERIOD)), Properties.Resources.MSG_ID_SKIP_ENTITY, null);
                }

                using (DbCommand command = new SelectStatementBuilder().ToCommand(new DbCommandFactory(LocalDB.CreateCommand)))
                {
                    command.CommandTimeout = (int)TimeSpan.FromMinutes(20).TotalSeconds;

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield break;
                        }
                    }
                }
            }
        }
    }
}
