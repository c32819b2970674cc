/*
 * Prints what the catalog holds for three command-line arguments: every service name, each version
 * of the named service with its type and location, and then the id, catalog type and location of
 * the named version. The location is worked out against the given request URL.
 */
using System;
using System.IO;
using System.Web;
using Encore.BL.ServiceAppMgmt;
using RI.Encore.Web.Containers.ServiceAppMgmt;

namespace Encore.Example
{
    /// <summary>
    /// Prints what the catalog holds for a service name, a version and a request URL
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The arguments must be exactly a service name, a version and a request URL. Any other
            // count prints the usage line and ends with exit code 2 before a manager is created.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe <service name> <version> <request URL>");
                Environment.Exit(2);
            }
            string serviceName = args[0], serviceVersion = args[1];
            WebServiceManager manager = WebServiceManager.Factory();
            // The request is built from the URL alone, with an empty file name and query string,
            // and its response writes to TextWriter.Null. This gives GetServiceLocation a request
            // URL to read without a running web server.
            HttpContext context = new HttpContext(new HttpRequest(String.Empty, args[2], String.Empty), new HttpResponse(TextWriter.Null));

            Console.WriteLine("Services: " + String.Join(", ", manager.GetAllServices()));
            Console.WriteLine("Versions of " + serviceName + ":");
            foreach (EncoreWebServiceInfo info in manager.GetServiceVersions(serviceName))
            {
                Console.WriteLine("  " + info.ServiceVersion + " type " + info.ServiceType + " at " + info.ServiceLocation);
            }
            Console.WriteLine("Id: " + manager.GetWebServiceId(serviceName, serviceVersion));
            Console.WriteLine("Type: " + manager.FindWebServiceCatalogType(serviceName, serviceVersion));
            Console.WriteLine("Location: " + manager.GetServiceLocation(serviceName, serviceVersion, context));
        }
    }
}
