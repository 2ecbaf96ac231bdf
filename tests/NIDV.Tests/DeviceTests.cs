/*
 * Drives the smartcard and MRZ test screens against a temporary bench folder that the
 * NIDV_DEVICE_BENCH environment variable points to. Each test instance gets its own folder. The
 * constructor and Dispose close both device singletons, so nothing opened in one test carries into
 * the next. A test writes devices.txt lines (kind, two ids matching Vid and Pid, a description
 * matching the reader name, and a path), then puts a card folder or an mrz.txt. It then polls the
 * view model's Data until the screen catches up.
 */
using System;
using System.IO;
using System.Threading;
using DeviceLib;
using NIDV.View;
using NIDV.ViewModel;
using TigerApp.MRZReader;
using TigerApp.ShellService.MVVM;
using TigerApp.SmartCardHandler;
using Xunit;

namespace NIDV.Tests
{
    /// <summary>
    /// The device test screens, driven by a device bench of their own.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        private const string Reader = "Desk Card Reader 0";
        /// <summary>
        /// The "N" format gives a Guid with no dashes, so repeated or parallel runs get separate
        /// folders.
        /// </summary>
        private readonly string _bench = Path.Combine(Path.GetTempPath(), "nidv-bench-" + Guid.NewGuid().ToString("N"));

        private class SmartCardView : ITestSmartCardView
        {
            public IViewModel ViewModel { get; set; }
        }

        private class MrzView : ITestMrzView
        {
            public IViewModel ViewModel { get; set; }
        }

        public DeviceTests()
        {
            Directory.CreateDirectory(_bench);
            Environment.SetEnvironmentVariable("NIDV_DEVICE_BENCH", _bench);
            // Both singletons are closed after the variable is set, so they start again on this
            // test's folder.
            SmartCardUtils.Close();
            MRZReader.Close();
        }

        public void Dispose()
        {
            SmartCardUtils.Close();
            MRZReader.Close();
            // The recursive delete also removes the cards folder and anything still in it.
            Directory.Delete(_bench, true);
        }

        /// <summary>
        /// Writes a bench file whole, by renaming, as the README asks.
        /// </summary>
        private void Put(string name, string text)
        {
            string file = Path.Combine(_bench, name);
            // Writing to a .tmp name and then moving it into place means the devices.txt or
            // mrz.txt name never points at a half-written file.
            File.WriteAllText(file + ".tmp", text);
            File.Move(file + ".tmp", file);
        }

        /// <summary>
        /// Puts a card on the reader by moving a ready card folder in.
        /// </summary>
        private void PutCard(string uuid)
        {
            // The card folder is built beside the cards folder, with uuid.txt already inside. It
            // is then moved to cards/<reader> in one step, so the reader never looks like it holds
            // an empty card.
            string card = Path.Combine(_bench, uuid);
            Directory.CreateDirectory(card);
            File.WriteAllText(Path.Combine(card, "uuid.txt"), uuid);
            Directory.CreateDirectory(Path.Combine(_bench, "cards"));
            Directory.Move(card, Path.Combine(_bench, "cards", Reader));
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls up to 50 times, 100 ms apart (about 5 s). The final call to done() means a
            // condition met during the last sleep still counts.
            for (int i = 0; i < 50 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            return done();
        }

        private static TestSmartCardViewModel LoadSmartCardTest()
        {
            var vm = new TestSmartCardViewModel(new SmartCardView());
            // The reader is picked by a Description equal to the name used in devices.txt and in
            // the card's folder path.
            vm.Initialize(new DeviceInfo { Description = Reader });
            vm.OnLoad();
            return vm;
        }

        [Fact]
        public void SmartCardTestShowsUuidOfCardOnReaderAndOfCardPutOnLater()
        {
            Put("devices.txt", "SmartCard | 076B | 3031 | " + Reader + " | usb-reader-1\n");
            PutCard("04A1B2C3");
            var vm = LoadSmartCardTest();
            // A card already on the reader is read during OnLoad itself, so Data is set without
            // waiting.
            Assert.Equal("UUID: 04A1B2C3", vm.Data);
            // OnClosing ends the first view model before a second one is loaded on the same
            // reader.
            vm.OnClosing();

            // Deleting the cards folder removes the card, so the next load finds an empty reader.
            // It also frees the target path for the next PutCard move.
            Directory.Delete(Path.Combine(_bench, "cards"), true);
            vm = LoadSmartCardTest();
            // With no card, Data is an empty string, not null.
            Assert.Equal(string.Empty, vm.Data);
            PutCard("04D5E6F7");
            // A card put on after loading reaches Data only later, so the test polls instead of
            // asserting at once.
            Assert.True(WaitFor(() => vm.Data == "UUID: 04D5E6F7"));
            vm.OnClosing();
        }

        [Fact]
        public void MrzTestShowsTextReadAndClearsItOnFailedRead()
        {
            // The three MRZ lines are joined with \n and compared without the trailing newline
            // that is written at 245. The screen is therefore expected to drop that final newline.
            const string mrz = "I<BGD1234567890<<<<<<<<<<<<<<<\n8501012F3001012BGD<<<<<<<<<<<4\nDOE<<JANE<<<<<<<<<<<<<<<<<<<<<";
            Put("devices.txt", "Mrz | 0403 | 6001 | Page Reader | COM3\n");
            var vm = new TestMrzViewModel(new MrzView());
            vm.Initialize(new DeviceInfo { Vid = "0403", Pid = "6001" });
            vm.OnLoad();

            Put("mrz.txt", mrz + "\n");
            Assert.True(WaitFor(() => vm.Data == mrz));
            // An empty mrz.txt is a failed read, and Data is expected to clear back to an empty
            // string.
            Put("mrz.txt", string.Empty);
            Assert.True(WaitFor(() => vm.Data == string.Empty));
            vm.OnClosing();
        }
    }
}
