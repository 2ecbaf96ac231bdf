// Stand-in for the maker's TigerApp.MRZReader library (not available): reads the device bench instead of an
// MRZ reader.
using System;
using DeviceLib;

namespace TigerApp.MRZReader
{
    /// <summary>
    /// One read of the MRZ reader: Status false for a failed read.
    /// </summary>
    public class MrzResponse
    {
        public bool Status { get; set; }
        public string MRZData { get; set; }
    }

    /// <summary>
    /// The selected reader is connected while an Mrz line of the bench's devices.txt has its VID and PID.
    /// A read is the text of the bench file mrz.txt, taken once while the reader is connected; an empty
    /// file is a failed read.
    /// </summary>
    public class MRZReader
    {
        private static readonly object _lock = new object();
        private static MRZReader _instance;
        private BenchPoller _poller;
        private bool _connected;

        public static MRZReader Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = new MRZReader());
                }
            }
        }

        public static void Close()
        {
            lock (_lock)
            {
                if (_instance != null && _instance._poller != null)
                {
                    _instance._poller.Dispose();
                }
                _instance = null;
            }
        }

        public DeviceInfo SelectedDevice { get; set; }

        public event Action<MrzResponse> OnReadMRZEvent;
        public event Action<bool> OnMrzDeviceConnected;

        public bool IsDeviceConnected
        {
            get { return Bench.IsPlugged(DevType.Mrz, SelectedDevice); }
        }

        /// <summary>
        /// Reports whether the selected reader is connected and watches it for reads and (dis)connection.
        /// </summary>
        public void ResetAllCom()
        {
            if (_poller != null)
            {
                _poller.Dispose();
            }
            _connected = IsDeviceConnected;
            if (OnMrzDeviceConnected != null)
            {
                OnMrzDeviceConnected(_connected);
            }
            _poller = new BenchPoller(Watch);
        }

        private void Watch()
        {
            bool connected = IsDeviceConnected;
            if (connected != _connected)
            {
                _connected = connected;
                if (OnMrzDeviceConnected != null)
                {
                    OnMrzDeviceConnected(connected);
                }
            }
            string text = connected ? Bench.Take("mrz.txt") : null;
            if (text != null)
            {
                text = text.Trim();
                if (OnReadMRZEvent != null)
                {
                    OnReadMRZEvent(new MrzResponse { Status = text.Length > 0, MRZData = text });
                }
            }
        }
    }
}
