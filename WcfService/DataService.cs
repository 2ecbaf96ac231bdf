using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json;

namespace WcfService
{
    [ServiceContract]
    public interface IDataService
    {
        [OperationContract]
        [WebGet(UriTemplate = "getdetails")]
        Stream GetDetails();
    }

    /// <summary>
    /// Answers GET /getdetails with the collector's chip, barcode and MRZ data as JSON
    /// (null for a source that has read nothing).
    /// </summary>
    public class DataService : IDataService
    {
        public Stream GetDetails()
        {
            var collector = WcfDataCollector.Instance;
            string json = JsonConvert.SerializeObject(new
            {
                collector.ChipData,
                collector.BarcodeData,
                collector.MrzData
            });

            WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
            return new MemoryStream(Encoding.UTF8.GetBytes(json));
        }
    }
}
