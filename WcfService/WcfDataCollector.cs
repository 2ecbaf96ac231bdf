using TigerApp.Model;

namespace WcfService
{
    /// <summary>
    /// Holds the data last read from each source. The data view models set it; the service
    /// serves whatever it holds when a request comes in.
    /// </summary>
    public sealed class WcfDataCollector
    {
        private static readonly WcfDataCollector _instance = new WcfDataCollector();

        private WcfDataCollector()
        {
        }

        public static WcfDataCollector Instance
        {
            get { return _instance; }
        }

        public Chip ChipData { get; set; }

        public Barcode BarcodeData { get; set; }

        public Mrz MrzData { get; set; }
    }
}
