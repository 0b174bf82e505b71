namespace GALRENIA.JDE.Properties {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GALRENIA.JDE.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Company {0} has no control or data table..
        /// </summary>
        internal static string DBO_NO_CTL_OR_NO_DTA {
            get {
                return ResourceManager.GetString("DBO_NO_CTL_OR_NO_DTA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Company {0} has 0 or too many owners..
        /// </summary>
        internal static string DBO_NO_OR_TOO_MANY_OWNERS {
            get {
                return ResourceManager.GetString("DBO_NO_OR_TOO_MANY_OWNERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Company {0} library {1} have not exactly one control table (F0005) and one data table (F0010)..
        /// </summary>
        internal static string DBO_ONLY_ONE_CTL_AND_ONE_DTA {
            get {
                return ResourceManager.GetString("DBO_ONLY_ONE_CTL_AND_ONE_DTA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Company owner {0} repeated in different libraries..
        /// </summary>
        internal static string DBO_ONLY_ONE_OWNER {
            get {
                return ResourceManager.GetString("DBO_ONLY_ONE_OWNER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Company {0} owner is incorrect. Probably company not installed..
        /// </summary>
        internal static string DBO_OWNER_INCORRECT {
            get {
                return ResourceManager.GetString("DBO_OWNER_INCORRECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à CompanyReader.
        /// </summary>
        internal static string EXCEPTION_ID_COMPANY_READER {
            get {
                return ResourceManager.GetString("EXCEPTION_ID_COMPANY_READER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur Create Command.
        /// </summary>
        internal static string MSG_CREATE_COMMAND_ERROR {
            get {
                return ResourceManager.GetString("MSG_CREATE_COMMAND_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur à la convertion de la connexion JDE.
        /// </summary>
        internal static string MSG_ERROR_CASTING_CONNECTION {
            get {
                return ResourceManager.GetString("MSG_ERROR_CASTING_CONNECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Creation de la datasource exception.
        /// </summary>
        internal static string MSG_ERROR_DATABASEOWNER_MSSQL {
            get {
                return ResourceManager.GetString("MSG_ERROR_DATABASEOWNER_MSSQL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Create datasource error.
        /// </summary>
        internal static string MSG_ERROR_DATABASEOWNER_ORACLE {
            get {
                return ResourceManager.GetString("MSG_ERROR_DATABASEOWNER_ORACLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur Execute Reader.
        /// </summary>
        internal static string MSG_EXECUTE_READER_ERROR {
            get {
                return ResourceManager.GetString("MSG_EXECUTE_READER_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Colonne introuvable dans la source de données.
        /// </summary>
        internal static string MSG_GET_FIELD_ERROR {
            get {
                return ResourceManager.GetString("MSG_GET_FIELD_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Méthode serveur non reconnue.
        /// </summary>
        internal static string MSG_GET_QUERY_ERROR {
            get {
                return ResourceManager.GetString("MSG_GET_QUERY_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à GetJDEVersion + MSSQL exception.
        /// </summary>
        internal static string MSG_GET_VERSION_ERROR {
            get {
                return ResourceManager.GetString("MSG_GET_VERSION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Champ non-existant dans la requête source.
        /// </summary>
        internal static string MSG_NON_EXISTENT_FIELD_ERROR {
            get {
                return ResourceManager.GetString("MSG_NON_EXISTENT_FIELD_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur de connexion SQL serveur.
        /// </summary>
        internal static string MSG_SQL_CONNECT_ERROR {
            get {
                return ResourceManager.GetString("MSG_SQL_CONNECT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filter date d&apos;écriture Détail AP.
        /// </summary>
        internal static string PAR_AP_DETAIL_CHECK_DATE_LABEL {
            get {
                return ResourceManager.GetString("PAR_AP_DETAIL_CHECK_DATE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filter date d&apos;écriture Détail AP.
        /// </summary>
        internal static string PAR_AP_DETAIL_CHECK_DATE_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_AP_DETAIL_CHECK_DATE_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de détail Dettes fournisseurs.
        /// </summary>
        internal static string PAR_AP_DETAIL_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_AP_DETAIL_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de détail Gros Dettes fournisseurs.
        /// </summary>
        internal static string PAR_AP_MASTER_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_AP_MASTER_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filter date d&apos;écriture Détail AR.
        /// </summary>
        internal static string PAR_AR_DETAIL_CHECK_DATE_LABEL {
            get {
                return ResourceManager.GetString("PAR_AR_DETAIL_CHECK_DATE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filter date d&apos;écriture Détail AR.
        /// </summary>
        internal static string PAR_AR_DETAIL_CHECK_DATE_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_AR_DETAIL_CHECK_DATE_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de détail Créances clients.
        /// </summary>
        internal static string PAR_AR_DETAIL_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_AR_DETAIL_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de détail Gros Créances clients.
        /// </summary>
        internal static string PAR_AR_MASTER_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_AR_MASTER_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Société.
        /// </summary>
        internal static string PAR_COMPANY_LABEL {
            get {
                return ResourceManager.GetString("PAR_COMPANY_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Societe.
        /// </summary>
        internal static string PAR_COMPANY_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_COMPANY_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Types de documents à lisible.
        /// </summary>
        internal static string PAR_GL_EXTRACT_READABLE_DOCUMENT_TYPES_LABEL {
            get {
                return ResourceManager.GetString("PAR_GL_EXTRACT_READABLE_DOCUMENT_TYPES_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Types de documents à lisible:&lt;br/&gt;A3: Paiement AP&lt;br/&gt;DS: relevé de déposit&lt;br/&gt;RB: DI GL&lt;br/&gt;RT: Remboursement voyage.
        /// </summary>
        internal static string PAR_GL_EXTRACT_READABLE_DOCUMENT_TYPES_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_GL_EXTRACT_READABLE_DOCUMENT_TYPES_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Usage des noms réels.
        /// </summary>
        internal static string PAR_GL_EXTRACT_REAL_USERNAMES_LABEL {
            get {
                return ResourceManager.GetString("PAR_GL_EXTRACT_REAL_USERNAMES_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Indique si les noms réels seront utilisé pour les noms d&apos;utilisateurs.
        /// </summary>
        internal static string PAR_GL_EXTRACT_REAL_USERNAMES_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_GL_EXTRACT_REAL_USERNAMES_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Grand livre.
        /// </summary>
        internal static string PAR_GL_LEADING_LEDGER_LABEL {
            get {
                return ResourceManager.GetString("PAR_GL_LEADING_LEDGER_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Grand livre autorisé par défaut. (PAHOOK).
        /// </summary>
        internal static string PAR_GL_LEADING_LEDGER_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_GL_LEADING_LEDGER_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unité d&apos;affaires.
        /// </summary>
        internal static string PAR_INV_BUSINESS_UNIT_LABEL {
            get {
                return ResourceManager.GetString("PAR_INV_BUSINESS_UNIT_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unité d&apos;affaires.
        /// </summary>
        internal static string PAR_INV_BUSINESS_UNIT_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_INV_BUSINESS_UNIT_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filter Date d&apos;écriture.
        /// </summary>
        internal static string PAR_INV_SALES_DATE_FIRST_LABEL {
            get {
                return ResourceManager.GetString("PAR_INV_SALES_DATE_FIRST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date minimum du filter Filtre date d&apos;écriture.
        /// </summary>
        internal static string PAR_INV_SALES_DATE_FIRST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_INV_SALES_DATE_FIRST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date de fin.
        /// </summary>
        internal static string PAR_INV_SALES_DATE_LAST_LABEL {
            get {
                return ResourceManager.GetString("PAR_INV_SALES_DATE_LAST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date maximum du filter Date de fin.
        /// </summary>
        internal static string PAR_INV_SALES_DATE_LAST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_INV_SALES_DATE_LAST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de transaction ventes.
        /// </summary>
        internal static string PAR_INV_SALES_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_INV_SALES_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date des stocks.
        /// </summary>
        internal static string PAR_INV_STOCK_CHECK_DATE_LABEL {
            get {
                return ResourceManager.GetString("PAR_INV_STOCK_CHECK_DATE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filter Date Transaction des stocks.
        /// </summary>
        internal static string PAR_INV_STOCK_CHECK_DATE_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_INV_STOCK_CHECK_DATE_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de transaction stocks.
        /// </summary>
        internal static string PAR_INV_STOCK_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_INV_STOCK_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de transaction journal.
        /// </summary>
        internal static string PAR_JE_DETAIL_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_JE_DETAIL_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période.
        /// </summary>
        internal static string PAR_JE_PERIOD_FIRST_LABEL {
            get {
                return ResourceManager.GetString("PAR_JE_PERIOD_FIRST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période comptable de début.
        /// </summary>
        internal static string PAR_JE_PERIOD_FIRST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_JE_PERIOD_FIRST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période.
        /// </summary>
        internal static string PAR_JE_PERIOD_LAST_LABEL {
            get {
                return ResourceManager.GetString("PAR_JE_PERIOD_LAST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période comptable de fin.
        /// </summary>
        internal static string PAR_JE_PERIOD_LAST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_JE_PERIOD_LAST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année fin exercice.
        /// </summary>
        internal static string PAR_JE_YEAR_FIRST_LABEL {
            get {
                return ResourceManager.GetString("PAR_JE_YEAR_FIRST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année de fin exercice de début.
        /// </summary>
        internal static string PAR_JE_YEAR_FIRST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_JE_YEAR_FIRST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année fin exercice.
        /// </summary>
        internal static string PAR_JE_YEAR_LAST_LABEL {
            get {
                return ResourceManager.GetString("PAR_JE_YEAR_LAST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année de fin exercice comptable de fin.
        /// </summary>
        internal static string PAR_JE_YEAR_LAST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_JE_YEAR_LAST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filtre date d&apos;écriture.
        /// </summary>
        internal static string PAR_SIMPLE_AP_AR_CHECK_DATE_LABEL {
            get {
                return ResourceManager.GetString("PAR_SIMPLE_AP_AR_CHECK_DATE_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année de.
        /// </summary>
        internal static string PAR_SIMPLE_TB_JE_FROM_LABEL {
            get {
                return ResourceManager.GetString("PAR_SIMPLE_TB_JE_FROM_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année à.
        /// </summary>
        internal static string PAR_SIMPLE_TB_JE_TO_LABEL {
            get {
                return ResourceManager.GetString("PAR_SIMPLE_TB_JE_TO_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Préfixe.
        /// </summary>
        internal static string PAR_TABLE_PREFIX_LABEL {
            get {
                return ResourceManager.GetString("PAR_TABLE_PREFIX_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Préfixe pour les noms des tables utilisés à la place du préfixe par défaut F (FGLPOST, FGLACA...) Si vous voulez C (CGLPOST, CGLACA...).
        /// </summary>
        internal static string PAR_TABLE_PREFIX_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_TABLE_PREFIX_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytique de transaction balance de vérification.
        /// </summary>
        internal static string PAR_TB_DETAIL_UDF_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_TB_DETAIL_UDF_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période.
        /// </summary>
        internal static string PAR_TB_PERIOD_FIRST_LABEL {
            get {
                return ResourceManager.GetString("PAR_TB_PERIOD_FIRST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période comptable de début.
        /// </summary>
        internal static string PAR_TB_PERIOD_FIRST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_TB_PERIOD_FIRST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période.
        /// </summary>
        internal static string PAR_TB_PERIOD_LAST_LABEL {
            get {
                return ResourceManager.GetString("PAR_TB_PERIOD_LAST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période comptable de fin.
        /// </summary>
        internal static string PAR_TB_PERIOD_LAST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_TB_PERIOD_LAST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année fin exercice.
        /// </summary>
        internal static string PAR_TB_YEAR_FIRST_LABEL {
            get {
                return ResourceManager.GetString("PAR_TB_YEAR_FIRST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année de fin exercice de début.
        /// </summary>
        internal static string PAR_TB_YEAR_FIRST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_TB_YEAR_FIRST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année fin exercice.
        /// </summary>
        internal static string PAR_TB_YEAR_LAST_LABEL {
            get {
                return ResourceManager.GetString("PAR_TB_YEAR_LAST_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Année de fin exercice comptable de fin.
        /// </summary>
        internal static string PAR_TB_YEAR_LAST_TOOLTIP {
            get {
                return ResourceManager.GetString("PAR_TB_YEAR_LAST_TOOLTIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Analytiques de détail à extraire.
        /// </summary>
        internal static string PAR_UDF_LABEL {
            get {
                return ResourceManager.GetString("PAR_UDF_LABEL", resourceCulture);
            }
        }
        
        internal static string String {
            get {
                return ResourceManager.GetString("String", resourceCulture);
            }
        }
        
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à GL balanced by accounting period&quot;;.
        /// </summary>
        internal static string String2 {
            get {
                return ResourceManager.GetString("String2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à GL balanced by accounting period&quot;;.
        /// </summary>
        internal static string String3 {
            get {
                return ResourceManager.GetString("String3", resourceCulture);
            }
        }
    }
}
