// Stand-in for the maker's TigerApp.BarcodeScanner library (not available): reads the device bench instead of a
// barcode scanner.
using System;
using DeviceLib;

namespace TigerApp.BarcodeScanner
{
    /// <summary>
    /// The selected scanner is connected while a Barcode line of the bench's devices.txt has its VID and PID.
    /// A scan is the text of the bench file barcode.txt, taken once while the scanner is connected and reset.
    /// </summary>
    public class BarcodeScanner
    {
        private static readonly object _lock = new object();
        private static BarcodeScanner _instance;
        private BenchPoller _poller;
        private bool _connected;

        public static BarcodeScanner Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = new BarcodeScanner());
                }
            }
        }

        public static void Close()
        {
            lock (_lock)
            {
                if (_instance != null)
                {
                    _instance.DisposeAllBarcodeDevs();
                }
                _instance = null;
            }
        }

        public DeviceInfo SelectedDevice { get; set; }

        public event Action<string> OnBarcodeDataReceived;
        public event Action<bool> OnBarcodeConnected;
        public event Action<bool> OnBarcodeReadStarted;

        public bool IsDeviceConnected
        {
            get { return Bench.IsPlugged(DevType.Barcode, SelectedDevice); }
        }

        /// <summary>
        /// Reports whether the selected scanner is connected and watches it for scans and (dis)connection.
        /// </summary>
        public void ResetBarcodeDevs()
        {
            DisposeAllBarcodeDevs();
            _connected = IsDeviceConnected;
            if (OnBarcodeConnected != null)
            {
                OnBarcodeConnected(_connected);
            }
            if (SelectedDevice != null)
            {
                _poller = new BenchPoller(Watch);
            }
        }

        /// <summary>
        /// Stops watching the scanner until ResetBarcodeDevs.
        /// </summary>
        public void DisposeAllBarcodeDevs()
        {
            if (_poller != null)
            {
                _poller.Dispose();
                _poller = null;
            }
        }

        private void Watch()
        {
            bool connected = IsDeviceConnected;
            if (connected != _connected)
            {
                _connected = connected;
                if (OnBarcodeConnected != null)
                {
                    OnBarcodeConnected(connected);
                }
            }
            string scan = connected ? Bench.Take("barcode.txt") : null;
            if (scan != null)
            {
                if (OnBarcodeReadStarted != null)
                {
                    OnBarcodeReadStarted(true);
                }
                if (OnBarcodeDataReceived != null)
                {
                    OnBarcodeDataReceived(scan.TrimEnd('\r', '\n'));
                }
            }
        }
    }
}
