// Stand-in for the hardware (not available here): the device bench, a folder of files that the device
// stand-ins (DeviceLib, TigerApp.SmartCardHandler, TigerApp.BarcodeScanner, TigerApp.MRZReader) read instead.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace DeviceLib
{
    /// <summary>
    /// A plugged-in device: one line of the bench's devices.txt.
    /// </summary>
    public class BenchDevice
    {
        public DevType Type { get; set; }
        public DeviceInfo Info { get; set; }

        public string Key
        {
            get { return (Type + "|" + Info.Vid + "|" + Info.Pid + "|" + Info.DevicePath).ToUpperInvariant(); }
        }
    }

    /// <summary>
    /// The device bench: the folder named by NIDV_DEVICE_BENCH (default "devices" beside the executable),
    /// read fresh on every call.
    /// </summary>
    public static class Bench
    {
        public static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("NIDV_DEVICE_BENCH");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices") : dir;
            }
        }

        public static string PathOf(params string[] parts)
        {
            return Path.Combine(new[] { Folder }.Concat(parts).ToArray());
        }

        public static string GuidOf(DevType type)
        {
            return ((DescriptionAttribute)typeof(DevType).GetField(type.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
        }

        /// <summary>
        /// Lines "Type | VID | PID | Product | Path [| closed]" of devices.txt; other lines are skipped.
        /// </summary>
        public static List<BenchDevice> ReadDevices()
        {
            var devices = new List<BenchDevice>();
            string file = PathOf("devices.txt");
            if (!File.Exists(file))
            {
                return devices;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('|').Select(s => s.Trim()).ToArray();
                DevType type;
                if (f.Length < 5 || !Enum.TryParse(f[0], true, out type))
                {
                    continue;
                }
                devices.Add(new BenchDevice
                {
                    Type = type,
                    Info = new DeviceInfo
                    {
                        Vid = f[1],
                        Pid = f[2],
                        ProductName = f[3],
                        Description = f[3],
                        DevicePath = f[4],
                        IsOpened = !(f.Length > 5 && f[5].Equals("closed", StringComparison.OrdinalIgnoreCase))
                    }
                });
            }
            return devices;
        }

        /// <summary>
        /// True when a device of the type with the VID and PID of the given one is plugged in.
        /// </summary>
        public static bool IsPlugged(DevType type, DeviceInfo device)
        {
            return device != null && ReadDevices().Any(d => d.Type == type
                && string.Equals(d.Info.Vid, device.Vid, StringComparison.OrdinalIgnoreCase)
                && string.Equals(d.Info.Pid, device.Pid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Text of a bench file, which is then deleted so that it is read once; null when there is none.
        /// </summary>
        public static string Take(string name)
        {
            string file = PathOf(name);
            if (!File.Exists(file))
            {
                return null;
            }
            string text;
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None)))
            {
                text = reader.ReadToEnd();
            }
            File.Delete(file);
            return text;
        }
    }

    /// <summary>
    /// Runs a check of the bench every 200 ms on a pool thread, one at a time, until disposed.
    /// </summary>
    public sealed class BenchPoller : IDisposable
    {
        private readonly Action _tick;
        private readonly Timer _timer;
        private int _busy;
        private volatile bool _stopped;

        public BenchPoller(Action tick)
        {
            _tick = tick;
            _timer = new Timer(Run, null, 200, 200);
        }

        private void Run(object state)
        {
            if (_stopped || Interlocked.Exchange(ref _busy, 1) == 1)
            {
                return;
            }
            try
            {
                _tick();
            }
            catch (Exception)
            {
                // A file being written or a failing handler ends this tick only. A bench file that could not be
                // read stays and is read again on the next tick; a scan or MRZ read already taken (and deleted),
                // or a device or card change already noted, is not raised again.
            }
            finally
            {
                _busy = 0;
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _timer.Dispose();
        }
    }
}
