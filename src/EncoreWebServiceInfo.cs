namespace RI.Encore.Web.Containers.ServiceAppMgmt
{
    /// <summary>
    /// Catalog type of a web service; the catalog keeps it as an integer
    /// </summary>
    public enum EncoreWebServiceCatalogTypes
    {
        None = 0
    }

    /// <summary>
    /// One service version of the web service catalog
    /// </summary>
    public class EncoreWebServiceInfo
    {
        public string ServiceName { get; set; }
        public string ServiceVersion { get; set; }
        public EncoreWebServiceCatalogTypes ServiceType { get; set; }
        public string ServiceLocation { get; set; }
    }
}
