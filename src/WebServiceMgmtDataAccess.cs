/*
 * Reads the PostgreSQL WebServiceCatalog table for the four catalog queries. Each query is built
 * by joining the shared SELECT and WHERE fragments with an ORDER BY clause. Every query runs
 * through Execute, which opens a new connection for each call, binds @name and @version, and wraps
 * any failure in DataAccessException. ReadServices turns the returned rows into a list, and the
 * single-row lookups take its first element.
 */
#region using...
using System;
using System.Collections.Generic;
using System.Configuration;
using Encore.DAL.Interface;
using Encore.Exception;
using Npgsql;
using RI.Encore.Web.Containers.ServiceAppMgmt;
#endregion

namespace Encore.DAL
{
    /// <summary>
    /// Data access of the web service catalog on PostgreSQL, through the connection string "Encore"
    /// </summary>
    public class WebServiceMgmtDataAccess : IWebServiceMgmtDataAccess
    {
        #region private data members
        private const string SelectServices = "SELECT ServiceName, ServiceVersion, ServiceType, ServiceLocation FROM WebServiceCatalog ";
        private const string ByName = "WHERE ServiceName = @name ";
        private const string ByNameAndVersion = ByName + "AND ServiceVersion = @version ";
        /// <summary>
        /// The connection string is read once, when the object is constructed. A missing "Encore"
        /// entry therefore fails construction, outside Execute's wrapping, rather than failing a
        /// query.
        /// </summary>
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["Encore"].ConnectionString;
        #endregion

        #region Methods
        public int GetWebServiceIdentifier(string serviceName, string serviceVersion)
        {
            // ORDER BY ServiceId with LIMIT 1 picks the lowest id if a name and version repeat.
            // With no row, ExecuteScalar gives null, which becomes 0. The cast expects the column
            // to come back as a 32-bit integer.
            object serviceId = Execute("SELECT ServiceId FROM WebServiceCatalog " + ByNameAndVersion + "ORDER BY ServiceId LIMIT 1",
                serviceName, serviceVersion, command => command.ExecuteScalar());
            return serviceId == null ? 0 : (int)serviceId;
        }

        public IList<EncoreWebServiceInfo> GetServiceVersions(string serviceName)
        {
            // Execute still binds @version, as NULL, even though this SQL never uses it.
            return ReadServices(ByName, serviceName, null);
        }

        public IList<EncoreWebServiceInfo> GetAllServices()
        {
            // The empty filter selects every row, so a service with several versions appears once
            // per version.
            return ReadServices(String.Empty, null, null);
        }

        public EncoreWebServiceInfo GetServiceLocation(string serviceName, string serviceVersion)
        {
            IList<EncoreWebServiceInfo> services = ReadServices(ByNameAndVersion, serviceName, serviceVersion);
            // If a name and version pair is stored more than once, the row with the lowest
            // ServiceId is returned.
            return services.Count == 0 ? null : services[0];
        }

        /// <summary>
        /// Reads the catalog rows that the filter selects, in ServiceId order
        /// </summary>
        private IList<EncoreWebServiceInfo> ReadServices(string filter, string serviceName, string serviceVersion)
        {
            // The filter must be empty or end in a space, because ORDER BY is appended directly
            // after it.
            return Execute(SelectServices + filter + "ORDER BY ServiceId", serviceName, serviceVersion, command =>
            {
                IList<EncoreWebServiceInfo> services = new List<EncoreWebServiceInfo>();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, in SelectServices' order. The stored
                        // integer is cast to the enum without checking that it is a named member,
                        // so 2 becomes (EncoreWebServiceCatalogTypes)2. A NULL location becomes
                        // null.
                        services.Add(new EncoreWebServiceInfo
                        {
                            ServiceName = reader.GetString(0),
                            ServiceVersion = reader.GetString(1),
                            ServiceType = (EncoreWebServiceCatalogTypes)reader.GetInt32(2),
                            ServiceLocation = reader.IsDBNull(3) ? null : reader.GetString(3)
                        });
                    }
                }
                // The list is complete and the reader disposed before the connection is closed, so
                // callers never hold a live reader.
                return services;
            });
        }

        /// <summary>
        /// Runs the query with @name and @version on a new connection; any failure is thrown as DataAccessException
        /// </summary>
        private T Execute<T>(string sql, string serviceName, string serviceVersion, Func<NpgsqlCommand, T> read)
        {
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    // A null argument is bound as DBNull. An "= @name" comparison with NULL
                    // matches no row.
                    command.Parameters.AddWithValue("name", (object)serviceName ?? DBNull.Value);
                    command.Parameters.AddWithValue("version", (object)serviceVersion ?? DBNull.Value);
                    // Parameters are bound before the connection opens. The command and connection
                    // are disposed once read returns, so read must finish with the results inside
                    // the call.
                    connection.Open();
                    return read(command);
                }
            }
            catch (System.Exception ex)
            {
                // Every exception, whether from opening the connection, the query or the row
                // conversion, reaches the caller as DataAccessException with the cause as
                // InnerException.
                throw new DataAccessException("WebServiceMgmtDataAccess could not query the web service catalog", ex);
            }
        }
        #endregion Methods
    }
}
