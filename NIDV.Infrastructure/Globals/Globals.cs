using System;
using System.Configuration;
using System.IO;

namespace NIDV.Infrastructure.Globals
{
    public static class App
    {
        public static readonly string LOG_FILE = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NIDV", "NIDV.log");

        /// <summary>
        /// Begins with a separator, so it can follow a directory name.
        /// </summary>
        public static readonly string APPLICATION_EXE = Path.DirectorySeparatorChar + "NIDV.exe";
    }

    public static class Assembly
    {
        /// <summary>
        /// Set at start from the executable's version, as major.minor.revision.
        /// </summary>
        public static string EXE_VERSION { get; set; }

        /// <summary>
        /// The update manifest's address, from the UPDATE_URL entry of the app's App.config.
        /// </summary>
        public static readonly string UPDATE_URL = ConfigurationManager.AppSettings["UPDATE_URL"];
    }

    public static class RegistryConstants
    {
        public const string KEY_PATH = @"SOFTWARE\NIDV";
        public const string DEVICES_PATH = KEY_PATH + @"\Devices";
        public const string LOCALE_KEY_NAME = "Locale";
        public const string FIRST_TIME_INITIALIZED = "FirstTimeInitialized";
        public const string SMARTCARD_KEY = "SmartCardReader";
        public const string BARCODE_KEY = "BarcodeScanner";
        public const string MRZ_KEY = "MrzReader";
        public const string SERVICE_PORT = "ServicePort";
        public const string SERVICE_STATUS = "ServiceStatus";
        public const byte SERVICE_ENABLED = 1;
        public const byte SERVICE_DISABLED = 0;
        public const string ChipExportFilter = "ChipExportFilter";
    }

    public enum ReaderStatus
    {
        SUCCESS,
        NO_READER,
        NO_CARD,
        NO_READER_SAVED,
        UNKNOWN
    }
}
