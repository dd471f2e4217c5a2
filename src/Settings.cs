namespace VELTADEX.UTL
{
    using System;
    using System.Linq;

    /// <summary>
    /// Provê informações sobre a fonte de dados e recuperar configurações
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The logger is tagged with the ConnectionTools type rather than Settings, so entries from
        /// this class appear under that context.
        /// </summary>
        static readonly Serilog.ILogger log = Serilog.Log.ForContext(typeof(ConnectionTools));

        #region Private Fields

        /// <summary>
        /// A single process-wide lock serializes every database read and write of settings, so a
        /// read never overlaps a write in this process.
        /// </summary>
        private static readonly object _syncObj = new object();

        #endregion Private Fields

        #region Enums

        /// <summary>
        /// Each member's Description is the appSettings key that holds its data source. Local and
        /// Remote get the values 0 and 1, so an unset DataLocation means Local.
        /// </summary>
        public enum Location
        {
            /// <summary>
            /// Corresponde a configuração apontarno servidor local
            /// </summary>
            [Description("DBLOCAL")]
            Local,

            /// <summary>
            /// Corresponde a configuração apontarno servidor hml
            /// </summary>
            [Description("DBREMOTE")]
            Remote,

            /// <summary>
            /// Corresponde a configuração apontarno servidor Teste
            /// </summary>
            [Description("DBTESTE")]
            Test = 99,

            /// <summary>
            /// Corresponde a configuração apontarno servidor para criar as tabelas do projeto
            /// </summary>
            [Description("name=GCIUTLConnection")]
            Model = 98
        }

        #endregion Enums

        #region Properties

        /// <summary>
        /// The default is Local, so DataSource reads the "DBLOCAL" key until this is set.
        /// </summary>
        public static Location DataLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Retorna o caminho do App
        /// </summary>
        public static string ExecutablePath { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// This resolves in two steps: the location's Description becomes a key, and that key's
        /// appSettings value is returned. A missing key yields an empty string, not null.
        /// </summary>
        public static string DataSource
        {
            get
            {
                var dbKey = DataLocation.GetDescription();
                return GetAppSetting(dbKey);
            }
        }

        /// <summary>
        /// Everything before the first backslash is kept, so "srv01\SQLEXPRESS" becomes "srv01". A
        /// source with no backslash is returned unchanged.
        /// </summary>
        public static string Server
        {
            get
            {
                var source = DataSource;
                if (source.Contains(@"\"))
                {
                    source = source.Substring(0, source.IndexOf(@"\"));
                }
                return source;
            }
        }

        /// <summary>
        /// A missing key returns an empty string, so callers can't tell it apart from a key set to
        /// "".
        /// </summary>
        public static string GetAppSetting(string name)
        {
            string result = ConfigWrapper.AppSettings[name];
            if (result == null) return string.Empty;
            return result;
        }

        /// <summary>
        /// A missing entry returns an empty string, never null.
        /// </summary>
        public static string GetConnectionString(string name)
        {
            var connectionString = ConfigWrapper.ConnectionStrings[name];
            if (connectionString == null) return string.Empty;
            return connectionString.ConnectionString;
        }

        /// <summary>
        /// Obtem uma configuração de app.settings diretamente do DB
        /// </summary>
        /// <typeparam name="T">tipo da configuração</typeparam>
        /// <param name="name">chave da configuração no DB</param>
        /// <returns>Retorna o valor da configuração, se não achar, retornará o valor padrão do tipo</returns>
        public static T GetAppSettingDB<T>(string name)
        {
            // The default of T is returned when the key is absent, when the query or conversion
            // throws, or when the stored type name differs from T.
            T result = default;
            lock (_syncObj)
            {
                using (var context = new UTLDbContext())
                {
                    try
                    {
                        var setting = context.AppSettings.Where(x => x.Chave == name).FirstOrDefault();
                        // The stored Tipo must equal typeof(T).ToString() ignoring case. A value
                        // saved as System.Int32 and read as long therefore yields 0.
                        if (setting != null && setting.Tipo.Equals(typeof(T).ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // ChangeType uses the current culture, so a decimal stored under one
                            // culture may fail to parse under another. The failure is caught and
                            // logged.
                            return (T)System.Convert.ChangeType(setting.Valor, typeof(T));
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        return result;
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Define uma configuração de app.settings diretamente do DB
        /// </summary>
        /// <typeparam name="T">tipo da configuração</typeparam>
        /// <param name="name">chave da configuração no DB</param>
        /// <param name="value">valor da configuração</param>
        /// <returns>Retorna true se a configuração foi gravada, senão false</returns>
        public static bool SetAppSettingDB<T>(string name, T value)
        {
            lock (_syncObj)
            {
                using (var context = new UTLDbContext())
                {
                    try
                    {
                        var setting = context.AppSettings.Where(x => x.Chave == name).FirstOrDefault();
                        if (setting == null)
                        {
                            // A new row records typeof(T) as its Tipo, which later reads must
                            // match.
                            context.AppSettings.Add(new Models.AppSettings()
                            {
                                Chave = name,
                                Valor = value.ToString(),
                                Tipo = typeof(T).ToString(),
                            });
                        }
                        else
                        {
                            // An existing row keeps its original Tipo. Only Valor changes, so
                            // writing it with a different T leaves reads of that new type
                            // returning the default.
                            setting.Valor = value.ToString();
                            context.Entry(setting).State = System.Data.Entity.EntityState.Modified;
                        }
                        // Failures are logged and turned into false rather than thrown.
                        context.SaveChanges();

                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion Public Methods

        #region Private Classes

        private static class ConfigWrapper
        {
            public static System.Collections.Specialized.NameValueCollection AppSettings
            {
                get
                {
                    // Inside an ASP.NET request, web configuration is read. Otherwise the
                    // application's own config file is used.
                    return System.Web.HttpContext.Current == null ?
                    System.Configuration.ConfigurationManager.AppSettings : System.Web.Configuration.WebConfigurationManager.AppSettings;
                }
            }

            public static System.Configuration.ConnectionStringSettingsCollection ConnectionStrings
            {
                get
                {
                    return System.Web.HttpContext.Current == null ?
                    System.Configuration.ConfigurationManager.ConnectionStrings : System.Web.Configuration.WebConfigurationManager.ConnectionStrings;
                }
            }
        }

        #endregion Private Classes
    }
}
