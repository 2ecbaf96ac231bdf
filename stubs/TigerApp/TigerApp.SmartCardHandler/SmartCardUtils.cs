// Stand-in for the maker's TigerApp.SmartCardHandler library (not available): reads the device bench instead of
// smart card readers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceLib;

namespace TigerApp.SmartCardHandler
{
    /// <summary>
    /// Readers are the SmartCard lines of the bench's devices.txt (product name = reader name). A card is on a
    /// reader while the bench folder cards/&lt;reader&gt; exists: uuid.txt holds its UUID, the folders readonly,
    /// updateable and biometric its records (one file each, keyed by the file name without extension).
    /// </summary>
    public sealed partial class SmartCardUtils
    {
        private static readonly object _lock = new object();
        private static SmartCardUtils _instance;
        private BenchPoller _poller;
        private string _reader;
        private string _connected;
        private bool _cardPresent;

        public event EventHandler OnCardInserted;
        public event EventHandler OnCardRemoved;

        public static SmartCardUtils Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = new SmartCardUtils());
                }
            }
        }

        /// <summary>
        /// Stops monitoring and drops the instance; the next Instance starts afresh.
        /// </summary>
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

        /// <summary>
        /// The bench keeps no reader context: readers are read whenever they are asked for.
        /// </summary>
        public void Initialize()
        {
        }

        public string[] ReaderList
        {
            get
            {
                return Bench.ReadDevices().Where(d => d.Type == DevType.SmartCard)
                    .Select(d => d.Info.ProductName).ToArray();
            }
        }

        /// <summary>
        /// Watches the reader: a card put on or taken off raises OnCardInserted or OnCardRemoved.
        /// </summary>
        public void StartMonitoring(string reader, ref bool isCardPresent)
        {
            _reader = reader;
            isCardPresent = _cardPresent = IsCardOn(reader);
            if (_poller == null)
            {
                _poller = new BenchPoller(Watch);
            }
        }

        private void Watch()
        {
            bool present = IsCardOn(_reader);
            if (present == _cardPresent)
            {
                return;
            }
            _cardPresent = present;
            EventHandler handler = present ? OnCardInserted : OnCardRemoved;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// UUID of the card on the monitored reader, null when there is none.
        /// </summary>
        public string ReadUUID()
        {
            return IsCardOn(_reader) && File.Exists(CardPath(_reader, "uuid.txt"))
                ? File.ReadAllText(CardPath(_reader, "uuid.txt")).Trim() : null;
        }

        /// <summary>
        /// Connects to the card on the reader and reads its readonly records.
        /// </summary>
        public bool ReadReadonlyDataDetails(ref Dictionary<string, byte[]> records, string reader)
        {
            _connected = reader;
            return ReadRecords(ref records, "readonly");
        }

        public bool ReadUpdateableDataDetails(ref Dictionary<string, byte[]> records)
        {
            return ReadRecords(ref records, "updateable");
        }

        public bool ReadReadonlyBioDataDetails(ref Dictionary<string, byte[]> records)
        {
            return ReadRecords(ref records, "biometric");
        }

        /// <summary>
        /// The bench gives no exclusive access, so there is no transaction to end.
        /// </summary>
        public void EndTransaction()
        {
        }

        /// <summary>
        /// Disconnects from the card; reads fail until ReadReadonlyDataDetails connects again.
        /// </summary>
        public void DisposeReaderHandle()
        {
            _connected = null;
        }

        /// <summary>
        /// False when no card is connected or the card has no records of that set.
        /// </summary>
        private bool ReadRecords(ref Dictionary<string, byte[]> records, string set)
        {
            if (!IsCardOn(_connected) || !Directory.Exists(CardPath(_connected, set)))
            {
                return false;
            }
            records = records ?? new Dictionary<string, byte[]>();
            foreach (string file in Directory.GetFiles(CardPath(_connected, set)))
            {
                records[Path.GetFileNameWithoutExtension(file)] = File.ReadAllBytes(file);
            }
            return records.Count > 0;
        }

        private bool IsCardOn(string reader)
        {
            return reader != null && ReaderList.Contains(reader) && Directory.Exists(CardPath(reader, ""));
        }

        private static string CardPath(string reader, string name)
        {
            return Bench.PathOf("cards", reader, name);
        }
    }
}
