// Stand-in for DotNetNuke 4's data layer (DataProvider, provider configuration), backed by
// PostgreSQL through Npgsql. Only what the modules here call, plus the helpers the other
// stand-in classes use to run their own parameterised SQL.
namespace DotNetNuke.Data
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Text.RegularExpressions;
    using DotNetNuke.Framework.Providers;
    using Npgsql;

    public class DataProvider
    {
        private static readonly DataProvider objProvider = new DataProvider();
        // A string literal is kept as it is; a T-SQL [name] becomes "name".
        private static readonly Regex objQuoting = new Regex(@"'(?:[^']|'')*'|\[((?:[^\]]|\]\])*)\]");

        public static DataProvider Instance()
        {
            return objProvider;
        }

        /// <summary>Runs the caller's T-SQL; the reader closes its connection, null when the query fails.</summary>
        public IDataReader ExecuteSQL(string SQL)
        {
            try
            {
                // Only bracketed names are rewritten to double-quoted ones. DotNetNuke's SQL
                // Server provider instead replaces the {databaseOwner} and {objectQualifier}
                // tokens.
                return ExecuteReader(objQuoting.Replace(SQL, m => m.Groups[1].Success
                    ? "\"" + m.Groups[1].Value.Replace("]]", "]").Replace("\"", "\"\"") + "\""
                    : m.Value));
            }
            catch (DbException)
            {
                return null;
            }
        }

        /// <summary>Runs SQL whose values are given as @p0, @p1, ...</summary>
        internal IDataReader ExecuteReader(string sql, params object[] values)
        {
            NpgsqlCommand cmd = CreateCommand(sql, values);
            try
            {
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                cmd.Connection.Close();
                throw;
            }
        }

        internal int ExecuteNonQuery(string sql, params object[] values)
        {
            using (NpgsqlCommand cmd = CreateCommand(sql, values))
            using (cmd.Connection)
            {
                return cmd.ExecuteNonQuery();
            }
        }

        internal object ExecuteScalar(string sql, params object[] values)
        {
            using (NpgsqlCommand cmd = CreateCommand(sql, values))
            using (cmd.Connection)
            {
                return cmd.ExecuteScalar();
            }
        }

        private static NpgsqlCommand CreateCommand(string sql, object[] values)
        {
            ProviderConfiguration objConfig = ProviderConfiguration.GetProviderConfiguration("data");
            Provider objDefault = (Provider)objConfig.Providers[objConfig.DefaultProvider];
            string strName = objDefault.Attributes["connectionStringName"];
            NpgsqlConnection con = new NpgsqlConnection(ConfigurationManager.ConnectionStrings[strName].ConnectionString);
            con.Open();
            NpgsqlCommand cmd = new NpgsqlCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}

namespace DotNetNuke.Framework.Providers
{
    using System.Collections;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Xml;

    /// <summary>A provider section of web.config: dotnetnuke/{name}, with its providers.</summary>
    public class ProviderConfiguration
    {
        private readonly Hashtable objProviders = new Hashtable();

        public string DefaultProvider { get; private set; }

        public Hashtable Providers
        {
            get { return objProviders; }
        }

        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }

        internal static ProviderConfiguration Read(XmlNode node)
        {
            ProviderConfiguration objConfig = new ProviderConfiguration();
            objConfig.DefaultProvider = node.Attributes["defaultProvider"].Value;
            foreach (XmlNode add in node.SelectNodes("providers/add"))
            {
                Provider objProvider = new Provider();
                foreach (XmlAttribute attribute in add.Attributes)
                {
                    objProvider.Attributes[attribute.Name] = attribute.Value;
                }
                objConfig.Providers[objProvider.Attributes["name"]] = objProvider;
            }
            return objConfig;
        }
    }

    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object context, XmlNode section)
        {
            return ProviderConfiguration.Read(section);
        }
    }

    /// <summary>
    /// Holds only the attribute collection, whereas DotNetNuke's Provider also has Name and Type
    /// properties.
    /// </summary>
    public class Provider
    {
        private readonly NameValueCollection objAttributes = new NameValueCollection();

        public NameValueCollection Attributes
        {
            get { return objAttributes; }
        }
    }
}
