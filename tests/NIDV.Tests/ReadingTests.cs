/*
 * Drives the chip, barcode and MRZ reading pages, the MRZ parser and the exporter against a
 * per-test bench folder and registry settings. NewBench writes devices.txt, points
 * NIDV_DEVICE_BENCH at the folder and closes the three device singletons. PutCard lays out a card
 * as cards/<reader>/<set>/<record>.txt files holding key=value lines. The registry value for each
 * device kind decides which listed device a page uses; scans are written to barcode.txt or mrz.txt
 * and awaited with WaitFor. Results are checked on the view model and also in
 * WcfDataCollector.Instance, the object whose fields the service returns, as well as through
 * CommandHelper and Mediator.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using NIDV.Infrastructure.Globals;
using NIDV.Manager;
using NIDV.View;
using NIDV.ViewModel;
using TigerApp.BarcodeScanner;
using TigerApp.Localization.Language;
using TigerApp.Model;
using TigerApp.MRZReader;
using TigerApp.MrzDecoder.core;
using TigerApp.MrzDecoder.record;
using TigerApp.ShellService.Commands;
using TigerApp.ShellService.Mediators;
using TigerApp.ShellService.MVVM;
using TigerApp.SmartCardHandler;
using TigerApp.Utility.WinRegistry;
using WcfService;
using Xunit;

namespace NIDV.Tests
{
    public class ReadingTests : TestBase, IDisposable
    {
        /// <summary>
        /// Each view only holds its view model; the view models need nothing more from it.
        /// </summary>
        private class ChipView : IChipDataView { public IViewModel ViewModel { get; set; } }
        private class BarcodeView : IBarcodeDataView { public IViewModel ViewModel { get; set; } }
        private class MrzView : IMRZDataView { public IViewModel ViewModel { get; set; } }

        // TD1 of NID 1234567890 (longer than 9: goes on in the optional data), born 31/01/90, expires 31/01/30.
        private const string Td1 = "IDBGD123456789<07<<<<<<<<<<<<<\n9001310M3001318BGD<<<<<<<<<<<0\nKARIM<<ABDUL<RAHMAN<<<<<<<<<<<";

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder name.
        /// </summary>
        private readonly string _bench = Path.Combine(Path.GetTempPath(), "nidv-bench-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The Exists check is needed because the parser tests never create the folder.
            if (Directory.Exists(_bench))
                Directory.Delete(_bench, true);
        }

        /// <summary>A fresh bench with these devices.txt lines; device singletons start afresh on it.</summary>
        private void NewBench(params string[] devices)
        {
            Directory.CreateDirectory(_bench);
            // WriteAllLines ends every line with a newline, so the line appended at 361 starts on
            // a line of its own.
            File.WriteAllLines(Path.Combine(_bench, "devices.txt"), devices);
            Environment.SetEnvironmentVariable("NIDV_DEVICE_BENCH", _bench);
            SmartCardUtils.Close();
            BarcodeScanner.Close();
            MRZReader.Close();
        }

        private void PutCard(string reader, string set, string record, string text)
        {
            // CreateDirectory makes every missing level and does nothing for levels that already
            // exist. Several records can therefore be put on the same card and set.
            var dir = Path.Combine(_bench, "cards", reader, set);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, record + ".txt"), text);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times, 50 ms apart (about 5 s). The final assertion makes a timeout
            // fail the test rather than let it go on.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static string T(string key)
        {
            // Popup texts are compared with the same translation the pages look up, so the
            // assertions hold whatever the current language is.
            return TranslationManager.Instance.Translate(key);
        }

        [Fact]
        public async Task ChipReadingFollowsReaderAndCard()
        {
            // Both readers share the same ids and only Reader B gets a card. The saved reader name
            // alone therefore decides which reader is read.
            NewBench("SmartCard | 072F | 90CC | Reader A | usb#a", "SmartCard | 072F | 90CC | Reader B | usb#b");
            PutCard("Reader B", "readonly", "personal", "NewNid=1234567890\nNameEnglish=ABDUL KARIM\r\nDateOfBirth=1990-01-31\n");
            PutCard("Reader B", "updateable", "address", "PresentAddress=House 1, Road 2, Dhaka");
            // Binary fields such as fingerprints are stored in a record as Base64 text.
            PutCard("Reader B", "biometric", "fingers", "RightIndexFinger=" + Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            var vm = new ChipDataViewModel(new ChipView(), new CompositionContainer());
            vm.RegisterCommands();

            // One view model is prepared four times as the registry fills in. Nothing saved gives
            // NO_READER_SAVED, and a name not in devices.txt gives NO_READER. A listed reader
            // without a card gives NO_CARD, and the reader holding the card gives SUCCESS.
            Assert.Equal(ReaderStatus.NO_READER_SAVED, await vm.PrepareViewModel());
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY, "Reader C");
            Assert.Equal(ReaderStatus.NO_READER, await vm.PrepareViewModel());
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY, "Reader A");
            Assert.Equal(ReaderStatus.NO_CARD, await vm.PrepareViewModel());
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY, "Reader B");
            Assert.Equal(ReaderStatus.SUCCESS, await vm.PrepareViewModel());
            // Read-only data is shown as soon as PrepareViewModel returns.
            Assert.True(vm.IsShowReadonlyData);
            Assert.Equal("1234567890", vm.ChipDetails.NewNid);
            Assert.Equal(new DateTime(1990, 1, 31), vm.ChipDetails.DateOfBirth);

            // The updateable and biometric sets arrive after the read-only one, so the test waits
            // for the fingerprint and for the collector to hold ChipDetails before checking the
            // address.
            WaitFor(() => WcfDataCollector.Instance.ChipData == vm.ChipDetails && vm.ChipDetails.RightIndexFinger != null);
            Assert.Equal("House 1, Road 2, Dhaka", vm.ChipDetails.PresentAddress);
            // Both commands are expected to be enabled once the whole card has been read.
            Assert.True(CommandHelper.Instance["NextCommand"].CanExecute(null));
            Assert.True(CommandHelper.Instance["ExportCommand"].CanExecute(null));

            // Once removed, the view no longer follows the readers.
            vm.OnRemoveView();
            var changed = new List<string>();
            // The handler is attached after OnRemoveView, so only changes raised after removal are
            // recorded.
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // A new reader line is added after removal. The one-second sleep gives any late
            // reaction time to show up, and the empty list shows that none did.
            File.AppendAllText(Path.Combine(_bench, "devices.txt"), "SmartCard | 072F | 90CC | Reader C | usb#c\n");
            Thread.Sleep(1000);
            Assert.Empty(changed);
        }

        /// <summary>A UI thread's message loop: what is posted to it runs in turn on that one thread.</summary>
        private sealed class UiThread : SynchronizationContext
        {
            /// <summary>
            /// BlockingCollection uses a FIFO queue by default, so posted work runs in the order it
            /// was posted.
            /// </summary>
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

            public UiThread(Action start)
            {
                new Thread(() =>
                {
                    // The thread installs itself as the current context before running start.
                    // Awaits inside start then resume through Post onto this same thread.
                    SetSynchronizationContext(this);
                    start();
                    // GetConsumingEnumerable blocks while the queue is empty, and nothing calls
                    // CompleteAdding. The loop therefore runs for the life of the process, and
                    // IsBackground keeps it from stopping the process from exiting.
                    foreach (var work in _queue.GetConsumingEnumerable())
                        work();
                }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // Post only queues the work. Send is not overridden, so the base class runs Send
                // callbacks inline on the caller's thread.
                _queue.Add(() => d(state));
            }
        }

        [Fact]
        public void OverlappingChipReadsOnTheUiThreadBothFinish()
        {
            NewBench("SmartCard | 072F | 90CC | Reader A | usb#a");
            PutCard("Reader A", "readonly", "personal", "NewNid=1234567890");
            PutCard("Reader A", "updateable", "address", "PresentAddress=House 1, Road 2, Dhaka");
            PutCard("Reader A", "biometric", "fingers", "RightIndexFinger=AQID");
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY, "Reader A");
            ChipDataViewModel vm = null;
            // Both variables are assigned on the UI thread and read by WaitFor on the test thread.
            Task<ReaderStatus>[] reads = null;
            // Two reads on the UI thread, as when setup is done while a device arrival is reading.
            new UiThread(() =>
            {
                vm = new ChipDataViewModel(new ChipView(), new CompositionContainer());
                // The second read starts before the first has finished, both on the same thread.
                // Both are expected to succeed, not to fail or hang.
                reads = new[] { vm.PrepareViewModel(), vm.PrepareViewModel() };
            });

            // The null check covers the time before the UI thread has run start.
            WaitFor(() => reads != null && reads.All(r => r.IsCompleted) && vm.ChipDetails.RightIndexFinger != null);
            Assert.All(reads, r => Assert.Equal(ReaderStatus.SUCCESS, r.Result));
            vm.OnRemoveView();
        }

        [Fact]
        public async Task CardWithBadRecordsIsResetAndAskedForAgain()
        {
            NewBench("SmartCard | 072F | 90CC | Reader A | usb#a");
            // The date here is dd/MM/yyyy, unlike the yyyy-MM-dd that parses in the first test.
            PutCard("Reader A", "readonly", "personal", "NewNid=1234567890\nDateOfBirth=31/01/1990");
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.SMARTCARD_KEY, "Reader A");
            var vm = new ChipDataViewModel(new ChipView(), new CompositionContainer());

            // The status is still SUCCESS, but NewNid is null and the read-only data stays hidden.
            // A record that fails to parse therefore discards all its values, and the user is
            // asked to put the card in again.
            Assert.Equal(ReaderStatus.SUCCESS, await vm.PrepareViewModel());
            Assert.Null(vm.ChipDetails.NewNid);
            Assert.False(vm.IsShowReadonlyData);
            Assert.Equal(T("PleaseInsertCardToReaderCorrectly"), vm.PopupMessage);
            vm.OnRemoveView();
        }

        [Fact]
        public void BarcodeScanFillsDataOrSaysWrongBarcode()
        {
            NewBench("Barcode | 0C2E | 0B61 | Scanner | usb#scanner");
            var vm = new BarcodeDataViewModel(new BarcodeView());
            // No barcode entry is saved yet, so the page reports "not configured" and shows the
            // device setup panel.
            vm.PrepareViewModel();
            Assert.Equal(T("BarcodeNotConfigured"), vm.PopupMessage);
            Assert.True(vm.IsDeviceConfigVisible);

            var notified = false;
            // The NOTIFY_BC handler is registered before the scanner is configured; a good scan is
            // expected to raise it.
            Mediator.Instance.RegisterHandler<bool>("NOTIFY_BC", b => notified = true);
            // The barcode entry is saved in a "VID:…;PID:…" form with the same ids as the
            // devices.txt line.
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.BARCODE_KEY, "VID:0C2E;PID:0B61");
            vm.PrepareViewModel();
            Assert.Equal(T("PleaseReadBarcode"), vm.PopupMessage);

            // Scan text made of nid, name and dob tags is expected to fill the page's BarcodeData
            // and the collector's BarcodeData alike.
            File.WriteAllText(Path.Combine(_bench, "barcode.txt"), "<nid>1234567890</nid><name>ABDUL KARIM</name><dob>1990-01-31</dob>");
            WaitFor(() => vm.IsShowBarcodeData);
            Assert.Equal("ABDUL KARIM", vm.BarcodeData.Name);
            Assert.Equal("1234567890", WcfDataCollector.Instance.BarcodeData.NewNid);
            Assert.True(notified);

            // Text without those tags hides the shown data and gives the WrongBarcode popup.
            File.WriteAllText(Path.Combine(_bench, "barcode.txt"), "https://example.org/not-a-card");
            WaitFor(() => !vm.IsShowBarcodeData);
            Assert.Equal(T("WrongBarcode"), vm.PopupMessage);
            vm.OnRemoveView();
        }

        [Fact]
        public void MrzReadFillsDataOrReportsTheFault()
        {
            NewBench("Mrz | 0403 | 6001 | MRZ reader | usb#mrz");
            RegistryUtility.WriteRegistryKey(RegistryConstants.DEVICES_PATH, RegistryConstants.MRZ_KEY, "VID:0403;PID:6001");
            var vm = new MRZDataViewModel(new MrzView());
            vm.PrepareViewModel();
            Assert.Equal(T("PleaseReadMRZ"), vm.PopupMessage);

            // The surname comes first in the third line, but Name is expected as the given names
            // followed by the surname. Both dates are expected as dd/MM/yy.
            File.WriteAllText(Path.Combine(_bench, "mrz.txt"), Td1);
            WaitFor(() => vm.IsShowMrzData);
            Assert.Equal("ABDUL RAHMAN KARIM", vm.MrzData.Name);
            Assert.Equal("1234567890", vm.MrzData.Nid);
            Assert.Equal("31/01/90", vm.MrzData.DateOfBirth);
            Assert.Equal("31/01/30", vm.MrzData.DateOfExpiry);
            // Assert.Same checks that the collector holds the very object on the page, not a copy.
            Assert.Same(vm.MrzData, WcfDataCollector.Instance.MrzData);

            // Text that does not parse hides the data and gives MRZParseError.
            File.WriteAllText(Path.Combine(_bench, "mrz.txt"), "NOT<AN<MRZ");
            WaitFor(() => !vm.IsShowMrzData);
            Assert.Equal(T("MRZParseError"), vm.PopupMessage);

            // An empty file counts as a read error and gives ErrReading, a different message from
            // a parse failure.
            File.WriteAllText(Path.Combine(_bench, "mrz.txt"), "");
            WaitFor(() => vm.PopupMessage == T("ErrReading"));
            vm.OnRemoveView();
        }

        [Fact]
        public void MrzParserReadsTd1()
        {
            // The parser must accept \r\n line endings as well as the \n used elsewhere.
            var td1 = MrzParser.parse(Td1.Replace("\n", "\r\n"), true);
            Assert.Equal(MrzSex.Male, td1.Sex);
            Assert.Equal("BGD", td1.Nationality);
            // A wrong check digit only fails when check digits are validated.
            Assert.Equal("1234567890", MrzParser.parse(Td1.Replace("9001310M", "9001311M"), false).DocumentNumber);
        }

        /// <summary>
        /// Each row changes one thing in Td1, and validated parsing must throw for each. The
        /// changes are a wrong birth-date check digit, a thirteenth month, an unknown sex letter,
        /// lower-case name letters, and a missing third line.
        /// </summary>
        [Theory]
        [InlineData("IDBGD123456789<07<<<<<<<<<<<<<\n9001311M3001318BGD<<<<<<<<<<<0\nKARIM<<ABDUL<RAHMAN<<<<<<<<<<<")]
        [InlineData("IDBGD123456789<07<<<<<<<<<<<<<\n9013315M3001318BGD<<<<<<<<<<<8\nKARIM<<ABDUL<RAHMAN<<<<<<<<<<<")]
        [InlineData("IDBGD123456789<07<<<<<<<<<<<<<\n9001310Q3001318BGD<<<<<<<<<<<0\nKARIM<<ABDUL<RAHMAN<<<<<<<<<<<")]
        [InlineData("IDBGD123456789<07<<<<<<<<<<<<<\n9001310M3001318BGD<<<<<<<<<<<0\nKarim<<ABDUL<RAHMAN<<<<<<<<<<<")]
        [InlineData("IDBGD123456789<07<<<<<<<<<<<<<\n9001310M3001318BGD<<<<<<<<<<<0")]
        public void MalformedMrzIsRefused(string mrz)
        {
            // With check digits validated, every row must end in MrzParseException, not a partial
            // record.
            Assert.Throws<MrzParseException>(() => MrzParser.parse(mrz, true));
        }

        [Fact]
        public void ChipIsExportedAsTextJsonAndXml()
        {
            var chip = new Chip { NewNid = "1234567890", NameEnglish = "ABDUL KARIM", DateOfBirth = new DateTime(1990, 1, 31), Photo = new byte[] { 1, 2, 3 } };
            var path = Path.Combine(Directory.CreateDirectory(_bench).FullName, "export");

            // The text export writes one "Name: value" line per property, with dates as yyyy-MM-dd
            // and byte arrays as Base64.
            DataExporter.ExportDataToText(chip, path + ".txt");
            var text = File.ReadAllLines(path + ".txt");
            Assert.Contains("NewNid: 1234567890", text);
            Assert.Contains("DateOfBirth: 1990-01-31", text);
            Assert.Contains("Photo: AQID", text);

            DataExporter.ExportDataToJson(chip, path + ".json");
            // The JSON and XML files are read back with Newtonsoft.Json and XmlSerializer, so each
            // export must round-trip through those standard readers.
            var json = JsonConvert.DeserializeObject<Chip>(File.ReadAllText(path + ".json"));
            DataExporter.ExportDataToXml(chip, path + ".xml");
            Chip xml;
            using (var reader = new StreamReader(path + ".xml"))
                xml = (Chip)new XmlSerializer(typeof(Chip)).Deserialize(reader);
            foreach (var read in new[] { json, xml })
            {
                Assert.Equal(chip.NewNid, read.NewNid);
                Assert.Equal(chip.NameEnglish, read.NameEnglish);
                Assert.Equal(chip.DateOfBirth, read.DateOfBirth);
                // xUnit compares arrays element by element, so the photo must come back with the
                // same bytes.
                Assert.Equal(chip.Photo, read.Photo);
            }
        }
    }
}
