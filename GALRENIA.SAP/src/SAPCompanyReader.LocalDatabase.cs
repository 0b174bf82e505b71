/*
 * Builds a new local SQLite database file and creates the table layout that the reader's local
 * copies of SAP tables are stored in. LocalDBCreate deletes any file at _local_fn, opens a fresh
 * connection with journaling and syncing off, and takes an exclusive lock. For each table it then
 * fills one reused CreateStatementBuilder, renders it to a CREATE statement, and passes that text
 * through AddPrimaryKey to append a composite key before running it. AddPrefixedColumns adds the
 * dotted names that carry a table prefix, such as extra BSEG columns, without duplicating columns
 * already present.
 */
using System;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
    public partial class SAPCompanyReader : ICompanyReader, IDisposable
    {
        #region Internal Methods

        internal void LocalDBCreate()
        {
            // The existing file is deleted rather than reused, so every call starts from an empty
            // database and any rows from an earlier run are lost.
            if (System.IO.File.Exists(_local_fn)) System.IO.File.Delete(_local_fn);

            // With JournalMode and SyncMode off, SQLite writes no rollback journal and does not
            // flush to disk on commit. This speeds up bulk loading, but a crash during a write can
            // leave the file unusable. PageSize is 4096 bytes, and CacheSize is the page-cache
            // setting passed to SQLite.
            var cs = new System.Data.SQLite.SQLiteConnectionStringBuilder()
            {
                DataSource = _local_fn,
                CacheSize = 4096,
                PageSize = 4096,
                JournalMode = System.Data.SQLite.SQLiteJournalModeEnum.Off,
                SyncMode = System.Data.SQLite.SynchronizationModes.Off
            };
            // The connection is kept in the field, so it stays open after this method returns and
            // is used for later work on the local tables.
            _local_db = new System.Data.SQLite.SQLiteConnection(cs.ConnectionString);
            LocalDB.Open();

            using (var cmd = LocalDB.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                // In exclusive locking mode, once this connection acquires a lock on the file it
                // does not release it. Other connections or processes cannot use the file while
                // this one holds it.
                cmd.CommandText = "PRAGMA locking_mode = EXCLUSIVE;";
                cmd.ExecuteNonQuery();
            }

            using (var cmd = LocalDB.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                // One builder serves every table below, and each table's block begins with Clear.
                // Column Values are set before sb.ToString(), because that call produces the
                // CREATE text.
                var sb = new TALDAVIA.Base.DynamicSQL.CreateStatementBuilder();

                sb.Clear(); sb.Table = "ADRP"; sb.Columns.Add(_adrpFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "PERSNUMBER, DATE_FROM, NATION");
                cmd.ExecuteNonQuery();

                // BKPF's key is BELNR plus GJAHR. The numeric 0 values and the one-space BELNR
                // value are handed to the builder with the column list.
                sb.Clear(); sb.Table = "BKPF"; sb.Columns.Add(_bkpfFields); sb.Columns["GJAHR"].Value = 0; sb.Columns["MONAT"].Value = 0; sb.Columns["BELNR"].Value = " ";
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "BELNR, GJAHR");
                cmd.ExecuteNonQuery();

                // BSAD and BSAK share _BSXX_Fields and differ by their partner column set. Their
                // nine-column keys differ only in the first column, KUNNR for BSAD and LIFNR for
                // BSAK. Each statement is built and executed on one line.
                sb.Clear(); sb.Table = "BSAD"; sb.Columns.Add(_BSXD_Fields); sb.Columns.Add(_BSXX_Fields); sb.Columns["GJAHR"].Value = 0; sb.Columns["MONAT"].Value = 0; sb.Columns["DMBTR"].Value = 0; sb.Columns["WRBTR"].Value = 0; sb.Columns["MWSTS"].Value = 0; sb.Columns["WMWST"].Value = 0; sb.Columns["BELNR"].Value = " "; cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "KUNNR, UMSKS, UMSKZ, AUGDT, AUGBL, ZUONR, GJAHR, BELNR, BUZEI"); cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "BSAK"; sb.Columns.Add(_BSXK_Fields); sb.Columns.Add(_BSXX_Fields); sb.Columns["GJAHR"].Value = 0; sb.Columns["MONAT"].Value = 0; sb.Columns["DMBTR"].Value = 0; sb.Columns["WRBTR"].Value = 0; sb.Columns["MWSTS"].Value = 0; sb.Columns["WMWST"].Value = 0; sb.Columns["BELNR"].Value = " "; cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "LIFNR, UMSKS, UMSKZ, AUGDT, AUGBL, ZUONR, GJAHR, BELNR, BUZEI"); cmd.ExecuteNonQuery();

                
                sb.Clear(); sb.Table = "BSEG"; sb.Columns.Add(_bsegFields);
                // Only names with the "BSEG." prefix are taken, with the five-character prefix
                // removed; for example, "BSEG.XYZ" is added as column "XYZ". No Contains check is
                // made here, unlike in AddPrefixedColumns.
                foreach (var glDetailUDF in SAPCompany._dimension_field_name)
                    if (glDetailUDF.StartsWith("BSEG.")) sb.Columns.Add(glDetailUDF.Substring(5)); // count of 'BSEG.' is 5
                // These Values are set after the extra columns are added. The names GJAHR, BUZEI
                // and so on therefore have to exist among the columns by this point for the
                // indexer lookups.
                sb.Columns["GJAHR"].Value = 0; sb.Columns["BUZEI"].Value = 0; sb.Columns["DMBTR"].Value = 0; sb.Columns["WRBTR"].Value = 0; sb.Columns["MWSTS"].Value = 0; sb.Columns["WMWST"].Value = 0; sb.Columns["BELNR"].Value = " ";
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "BELNR, GJAHR, BUZEI");
                cmd.ExecuteNonQuery();

                // BSEG_ADD starts from the same _bsegFields as BSEG, without the MWSTS and WMWST
                // values. It gets its extra columns from _glDetailUDFName through
                // AddPrefixedColumns, which adds the dot to "BSEG" itself and skips columns that
                // already exist.
                sb.Clear(); sb.Table = "BSEG_ADD"; sb.Columns.Add(_bsegFields); sb.Columns["GJAHR"].Value = 0; ; sb.Columns["BUZEI"].Value = 0; sb.Columns["DMBTR"].Value = 0; sb.Columns["WRBTR"].Value = 0; sb.Columns["BELNR"].Value = " "; AddPrefixedColumns(sb, SAPCompany._glDetailUDFName, "BSEG");
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "BELNR, GJAHR, BUZEI");
                cmd.ExecuteNonQuery();

                // BSID and BSIK use the same column sets, values and keys as BSAD and BSAK above.
                sb.Clear(); sb.Table = "BSID"; sb.Columns.Add(_BSXD_Fields); sb.Columns.Add(_BSXX_Fields); sb.Columns["GJAHR"].Value = 0; sb.Columns["MONAT"].Value = 0; sb.Columns["DMBTR"].Value = 0; sb.Columns["WRBTR"].Value = 0; sb.Columns["MWSTS"].Value = 0; sb.Columns["WMWST"].Value = 0; sb.Columns["BELNR"].Value = " "; cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "KUNNR, UMSKS, UMSKZ, AUGDT, AUGBL, ZUONR, GJAHR, BELNR, BUZEI"); cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "BSIK"; sb.Columns.Add(_BSXK_Fields); sb.Columns.Add(_BSXX_Fields); sb.Columns["GJAHR"].Value = 0; sb.Columns["MONAT"].Value = 0; sb.Columns["DMBTR"].Value = 0; sb.Columns["WRBTR"].Value = 0; sb.Columns["MWSTS"].Value = 0; sb.Columns["WMWST"].Value = 0; sb.Columns["BELNR"].Value = " "; cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "LIFNR, UMSKS, UMSKZ, AUGDT, AUGBL, ZUONR, GJAHR, BELNR, BUZEI"); cmd.ExecuteNonQuery();
                
                sb.Clear(); sb.Table = "GLT0"; sb.Columns.Add(_glt0Fields); sb.Columns["RYEAR"].Value = 0; sb.Columns["HSLVT"].Value = 0; sb.Columns["RPMAX"].Value = 0;
                // The format gives two digits, so i = 3 yields "HSL03". This loop covers HSL01
                // through HSL16, and all sixteen must be among _glt0Fields.
                for (int i = 1; i <= 16; i++)
                    sb.Columns[string.Format("HSL{0:D02}", i)].Value = 0;
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "RVERS, RYEAR, RACCT, RBUSA, RTCUR, DRCRK, RPMAX");
                cmd.ExecuteNonQuery();
                // The primary key leads with RVERS and RYEAR, so a lookup on RACCT alone cannot
                // use it. This separate index covers that case.
                cmd.CommandText = "CREATE INDEX [I_GLT0] ON [GLT0](RACCT);";
                cmd.ExecuteNonQuery();

                sb.Clear(); sb.Table = "KNA1"; sb.Columns.Add(_kna1Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "KUNNR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "KNB1"; sb.Columns.Add(_knb1Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "KUNNR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "LFA1"; sb.Columns.Add(_lfa1Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "LIFNR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "LFB1"; sb.Columns.Add(_lfb1Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "LIFNR");
                cmd.ExecuteNonQuery();

                sb.Clear(); sb.Table = "SKA1"; sb.Columns.Add(_ska1Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "SAKNR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "SKAT"; sb.Columns.Add(_skatFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "SAKNR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "SKB1"; sb.Columns.Add(_skb1Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "SAKNR");
                cmd.ExecuteNonQuery();

                // The key has no spaces after its commas. AddPrimaryKey copies the key text as it
                // is, so spacing does not matter.
                sb.Clear(); sb.Table = "FAGLFLEXA"; sb.Columns.Add(_faglflexaFields); sb.Columns["RYEAR"].Value = 0; sb.Columns["POPER"].Value = 0; sb.Columns["DOCNR"].Value = " ";
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "RYEAR,DOCNR,POPER,RLDNR,DOCLN");
                cmd.ExecuteNonQuery();
                // The primary key begins RYEAR, DOCNR, so it cannot serve a filter on RYEAR plus
                // POPER past its first column. This index covers that pair.
                cmd.CommandText = "CREATE INDEX [I_FAGLFLEXA2] ON [FAGLFLEXA](RYEAR,POPER);";
                cmd.ExecuteNonQuery();

                sb.Clear(); sb.Table = "FAGLFLEXT"; sb.Columns.Add(_faglflextFields); sb.Columns["RYEAR"].Value = 0; sb.Columns["HSLVT"].Value = 0; sb.Columns["RPMAX"].Value = 0; 
                // This is the same HSL01 to HSL16 loop as for GLT0, so _faglflextFields must
                // contain all sixteen names.
                for (int i = 1; i <= 16; i++)
                    sb.Columns[string.Format("HSL{0:D02}", i)].Value = 0;
                // The twelve-column key makes one row per year, the nine OBJNR parts, DRCRK and
                // RPMAX combination. A duplicate of that combination is rejected on insert.
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "RYEAR, OBJNR00, OBJNR01, OBJNR02, OBJNR03, OBJNR04, OBJNR05, OBJNR06, OBJNR07, OBJNR08, DRCRK, RPMAX");
                cmd.ExecuteNonQuery();
                // RACCT is not part of FAGLFLEXT's key, so lookups by account need this index.
                cmd.CommandText = "CREATE INDEX [I_FAGLFLEXT] ON [FAGLFLEXT](RACCT);";
                cmd.ExecuteNonQuery();

                sb.Clear(); sb.Table = "FAGL_011PC"; sb.Columns.Add(_fagl_011pcFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "VERSN, ID");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "FAGL_011QT"; sb.Columns.Add(_fagl_011qtFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "ERGSL,TXTYP,ZEILE,TXT45");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "FAGL_011ZC"; sb.Columns.Add(_fagl_011zcFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "ERGSL,VONKT");
                cmd.ExecuteNonQuery();

                sb.Clear(); sb.Table = "T003T"; sb.Columns.Add(_t003tFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "BLART");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "T007S"; sb.Columns.Add(_t007sFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "MWSKZ");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "UST04"; sb.Columns.Add(_ust04Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "BNAME, PROFILE");
                cmd.ExecuteNonQuery();

                sb.Clear(); sb.Table = "USR11"; sb.Columns.Add(_usr11Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "PROFN, AKTPS");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "USR21"; sb.Columns.Add(_usr21Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "BNAME");
                cmd.ExecuteNonQuery();

                sb.Clear(); sb.Table = "CSKT"; sb.Columns.Add(_csktFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "KOSTL");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "CKPHT"; sb.Columns.Add(_ckphtFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "KSTRG");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "CEPCT"; sb.Columns.Add(_cepctFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "PRCTR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "AUFK"; sb.Columns.Add(_aufkFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "AUFNR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "TGSBT"; sb.Columns.Add(_tgsbtFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "GSBER");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "T001W"; sb.Columns.Add(_t001wFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "WERKS");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "PRPS"; sb.Columns.Add(_prpsFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "PSPNR");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "T014T"; sb.Columns.Add(_t014tFields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "KKBER");
                cmd.ExecuteNonQuery();
                sb.Clear(); sb.Table = "T001"; sb.Columns.Add(_t001Fields);
                cmd.CommandText = sb.ToString(); cmd.CommandText = AddPrimaryKey(cmd.CommandText, "BUKRS");
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Drops the last character of sql, expected to be the closing parenthesis of the column
        /// list, and appends the key clause plus a new closing parenthesis. For example, "CREATE
        /// TABLE T (A, B)" with key "A" becomes "CREATE TABLE T (A, B, PRIMARY KEY (A))". An empty
        /// sql makes Substring throw, and a trailing ';' or space would be cut off in place of the
        /// parenthesis.
        /// </summary>
        private static string AddPrimaryKey(string sql, string key)
        {
            return sql.Substring(0, sql.Length - 1) + string.Format(", PRIMARY KEY ({0}))", key);
        }

        /// <summary>
        /// Adds each name in columnNames that begins with prefix plus a dot to sb, with that prefix
        /// removed.
        /// </summary>
        private static void AddPrefixedColumns(TALDAVIA.Base.DynamicSQL.StatementBuilder sb, string[] columnNames, string prefix)
        {
            // The dot is appended only when missing, so "BSEG" and "BSEG." both match names such
            // as "BSEG.XYZ".
            if (!prefix.EndsWith(".")) prefix = prefix += ".";

            for (int i = 1; i < columnNames.Length; i++)
            {
                var column = columnNames[i];
                if (!column.StartsWith(prefix)) continue;
                // Cutting by prefix.Length removes the dot as well, so "BSEG.XYZ" becomes "XYZ".
                column = column.Substring(prefix.Length);
                // The Contains check keeps a prefixed name that repeats a column already in sb
                // from being added a second time, for example one already present from
                // _bsegFields.
                if (!sb.Columns.Contains(column)) sb.Columns.Add(column);
            }
        }
        #endregion
    }
}
