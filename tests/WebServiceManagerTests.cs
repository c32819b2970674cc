/*
 * Tests WebServiceManager against a live PostgreSQL catalog. Before each test, the constructor
 * empties WebServiceCatalog, restarts its identity and inserts four rows, so ServiceIds 1 to 4 are
 * A 1.0, A 2.0, B 1.0 and C 1.0. A test that needs different settings calls RunConfigured, which
 * rewrites System.Web.dll.config and runs Report in a new AppDomain. The test then compares the
 * string Report leaves there: a returned value or an exception's type name.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using Encore.BL.ServiceAppMgmt;
using Npgsql;
using RI.Encore.Web.Containers.ServiceAppMgmt;
using Xunit;

namespace Encore.Tests
{
    public class WebServiceManagerTests
    {
        /// <summary>
        /// Settings is used as an anchor. Replacing it with itself plus add elements inserts those
        /// settings at the start of appSettings. Debug adds DebugServiceLocation, a URL under key
        /// A, and AVersion 2.0.
        /// </summary>
        private const string Settings = "<appSettings>";
        private const string Debug = Settings + "<add key=\"DebugServiceLocation\" value=\"true\" /><add key=\"A\" value=\"http://debug.test/a.svc\" /><add key=\"AVersion\" value=\"2.0\" />";

        public WebServiceManagerTests()
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Encore"].ConnectionString))
            {
                connection.Open();
                // RESTART IDENTITY makes the ServiceIds below follow insertion order from 1. The
                // expected id 2 for A 2.0 relies on this.
                new NpgsqlCommand("TRUNCATE WebServiceCatalog RESTART IDENTITY", connection).ExecuteNonQuery();
                foreach (string row in new[] { "A 1.0 1 /a/v1.svc", "A 2.0 1 /a/v2.svc", "B 1.0 1 /b.svc", "C 1.0 2 /c.svc" })
                {
                    // Each row string holds name, version, type and location separated by single
                    // spaces. The type is parsed to int for the integer ServiceType column.
                    string[] values = row.Split(' ');
                    NpgsqlCommand insert = new NpgsqlCommand("INSERT INTO WebServiceCatalog (ServiceName, ServiceVersion, ServiceType, ServiceLocation) VALUES (@name, @version, @type, @location)", connection);
                    insert.Parameters.AddWithValue("name", values[0]);
                    insert.Parameters.AddWithValue("version", values[1]);
                    insert.Parameters.AddWithValue("type", int.Parse(values[2]));
                    insert.Parameters.AddWithValue("location", values[3]);
                    insert.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void FactoryCreatesTheConfiguredDataAccess()
        {
            Assert.NotNull(WebServiceManager.Factory());
            // The replacement turns the configured data-access type value into "Unused", and the
            // test expects Factory to throw EncoreNetException.
            Assert.Equal("EncoreNetException", RunConfigured("\"WebServiceMgmtDataAccess\"", "\"Unused\"", () => Report(() => WebServiceManager.Factory())));
        }

        [Fact]
        public void GetWebServiceIdGivesTheServiceIdOrZero()
        {
            Assert.Equal(2, WebServiceManager.Factory().GetWebServiceId("A", "2.0"));
            Assert.Equal(0, WebServiceManager.Factory().GetWebServiceId("A", "3.0"));
            // With port 1 the connection fails. The expected "0" shows GetWebServiceId gives 0
            // instead of throwing, unlike GetAllServices below, which surfaces
            // DataAccessException.
            Assert.Equal("0", RunConfigured("Port=5432", "Port=1", () => Report(() => WebServiceManager.Factory().GetWebServiceId("A", "2.0"))));
        }

        [Fact]
        public void FindWebServiceCatalogTypeGivesTheVersionsTypeOrNone()
        {
            // C 1.0 was stored with type 2, which is not a named member, so the expected value is
            // the cast. A version that is not stored gives None.
            Assert.Equal((EncoreWebServiceCatalogTypes)2, WebServiceManager.Factory().FindWebServiceCatalogType("C", "1.0"));
            Assert.Equal(EncoreWebServiceCatalogTypes.None, WebServiceManager.Factory().FindWebServiceCatalogType("C", "2.0"));
        }

        [Fact]
        public void GetAllServicesGivesEachServiceOnce()
        {
            // A has two catalog rows but is expected once, so the names come back distinct, in
            // ServiceId order.
            Assert.Equal(new[] { "A", "B", "C" }, WebServiceManager.Factory().GetAllServices());
            Assert.Equal("DataAccessException", RunConfigured("Port=5432", "Port=1", () => Report(() => WebServiceManager.Factory().GetAllServices())));
        }

        [Fact]
        public void GetServiceVersionsGivesTheNamedServiceOnly()
        {
            Assert.Equal(new[] { "1.0", "2.0" }, WebServiceManager.Factory().GetServiceVersions("A").Select(info => info.ServiceVersion));
        }

        [Fact]
        public void GetServiceLocationJoinsTheRequestHostAndTheStoredLocation()
        {
            // The request is http on port 8080 under /app, yet the expected result is https on the
            // bare host followed by the stored path. An unknown service is expected to give an
            // empty string.
            Assert.Equal("https://shop.test/a/v2.svc", Location("A", "2.0"));
            Assert.Equal(String.Empty, Location("D", "1.0"));
            // nonSecureSchemeRequired keeps the scheme http. pathVersioningRequired with Version
            // v7 inserts /v7 before the stored path.
            Assert.Equal("http://shop.test/a/v2.svc", RunConfigured(Settings, Settings + "<add key=\"nonSecureSchemeRequired\" value=\"true\" />", () => Report(() => Location("A", "2.0"))));
            Assert.Equal("https://shop.test/v7/a/v2.svc", RunConfigured(Settings, Settings + "<add key=\"pathVersioningRequired\" value=\"true\" /><add key=\"Version\" value=\"v7\" />", () => Report(() => Location("A", "2.0"))));
        }

        [Fact]
        public void DebugLocationOverridesOnlyTheConfiguredVersion()
        {
            // With the Debug settings, A 2.0 matches AVersion and is expected to give the
            // configured URL unchanged. A 1.0 does not match and falls back to the request host
            // plus the catalog path.
            Assert.Equal("http://debug.test/a.svc", RunConfigured(Settings, Debug, () => Report(() => Location("A", "2.0"))));
            Assert.Equal("https://shop.test/a/v1.svc", RunConfigured(Settings, Debug, () => Report(() => Location("A", "1.0"))));
        }

        private static string Location(string serviceName, string serviceVersion)
        {
            // The port and the /app/page.aspx path are included so the expected results show they
            // are dropped.
            HttpRequest request = new HttpRequest(String.Empty, "http://shop.test:8080/app/page.aspx", String.Empty);
            return WebServiceManager.Factory().GetServiceLocation(serviceName, serviceVersion, new HttpContext(request, new HttpResponse(TextWriter.Null)));
        }

        // Leaves what the call returns, or the name of the exception it throws, as the AppDomain's "result".
        private static void Report(Func<object> call)
        {
            object result;
            try
            {
                // The result is kept as a string, and an exception as its type name, so it can
                // cross back to the calling AppDomain through GetData.
                result = Convert.ToString(call());
            }
            catch (System.Exception ex)
            {
                result = ex.GetType().Name;
            }
            // Called through DoCallBack, the current domain is the one RunConfigured created,
            // which is where it reads "result".
            AppDomain.CurrentDomain.SetData("result", result);
        }

        // Runs the call in a new AppDomain whose configuration is this one's with find replaced. Once System.Web is
        // loaded, Mono reads the settings from System.Web.dll.config beside the tests (a test host has no entry
        // assembly), so that file holds the changed configuration while the call runs. The AppDomain is not unloaded:
        // Mono aborts when Npgsql loads into a new AppDomain after one that used it was unloaded.
        private static object RunConfigured(string find, string replace, CrossAppDomainDelegate call)
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Web.dll.config");
            string original = File.ReadAllText(config);
            // Replace changes every occurrence of find. If find is absent, the call runs with the
            // unchanged settings.
            File.WriteAllText(config, original.Replace(find, replace));
            // ApplicationBase is the test directory so the new domain can load the test
            // assemblies. ConfigurationFile points at the rewritten file.
            AppDomain domain = AppDomain.CreateDomain("configured", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.DoCallBack(call);
                // DoCallBack returns only after the call finishes, so "result" is already set
                // here.
                return domain.GetData("result");
            }
            finally
            {
                // The original file is restored in finally, so later tests read the unchanged
                // settings even when the call throws.
                File.WriteAllText(config, original);
            }
        }
    }
}
