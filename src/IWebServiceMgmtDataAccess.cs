using System.Collections.Generic;
using RI.Encore.Web.Containers.ServiceAppMgmt;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Data access of the web service catalog; failures are thrown as DataAccessException
    /// </summary>
    public interface IWebServiceMgmtDataAccess
    {
        /// <returns>The ServiceId of that name and version, 0 where there is none</returns>
        int GetWebServiceIdentifier(string serviceName, string serviceVersion);

        /// <returns>The versions of the service, in ServiceId order</returns>
        IList<EncoreWebServiceInfo> GetServiceVersions(string serviceName);

        /// <returns>Every service version of the catalog, in ServiceId order</returns>
        IList<EncoreWebServiceInfo> GetAllServices();

        /// <returns>The service version, or null where there is none</returns>
        EncoreWebServiceInfo GetServiceLocation(string serviceName, string serviceVersion);
    }
}
