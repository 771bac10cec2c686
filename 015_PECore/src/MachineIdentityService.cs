/*
 * Keeps one serial number per machine, derived from a network adapter MAC address or from the
 * Windows installation id, and stores it in a small key=value file. The first read of Source or
 * SerialNumber loads the file, trying the per-user copy before the all-users copy. If neither copy
 * holds a serial, it takes the legacy serial or generates a new one and writes both copies.
 * ChangeSource regenerates the serial under the same lock and rewrites both copies.
 * PreviewSerialNumber runs the same generation path but stores nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using PECore.Helpers;

namespace PECore
{
    public static class MachineIdentityService
    {
        /// <summary>
        /// The file holds two lines, one starting "source=" and one starting "serial=", and it
        /// lives under appFolderName in both the per-user and the all-users data folders.
        /// </summary>
        private const string configFileName = "machine.cfg";
        private const string appFolderName = "ProjectEstimator";
        private const string sourceKey = "source=";
        private const string serialKey = "serial=";
        private const string windowsSourceValue = "windows";
        private const string macSourceValue = "mac";
        /// <summary>
        /// Used as the raw id only when no adapter MAC can be read at all, so every machine that
        /// reaches that point derives the same serial number.
        /// </summary>
        private const string escapeMacAddress = "00:1A:2B:3C:4D:5E";

        /// <summary>
        /// Serialises loading, ChangeSource and config writes so the two static fields and the two
        /// files are changed together.
        /// </summary>
        private static readonly object configLock = new object();

        /// <summary>
        /// A null or empty value means "not loaded yet": EnsureLoaded uses a non-empty serialNumber
        /// as its loaded flag, so this field must be assigned last.
        /// </summary>
        private static string serialNumber;
        private static MachineIdentitySource source;

        /// <summary>
        /// Активният източник както е записан във файла с конфигурация.
        /// </summary>
        public static MachineIdentitySource Source
        {
            get
            {
                // The first access may read files, query WMI or the registry, and write the
                // config, so it can be slow.
                EnsureLoaded();
                return source;
            }
        }

        /// <summary>
        /// Серийният номер, записан във файла за съответния източник.
        /// </summary>
        public static string SerialNumber
        {
            get
            {
                EnsureLoaded();
                return serialNumber;
            }
        }

        /// <summary>
        /// Меня източника, генерира новия сериен номер и го записва.
        /// </summary>
        public static string ChangeSource(MachineIdentitySource newSource)
        {
            // Generation and both writes happen inside the lock so a concurrent load or change
            // cannot interleave. The fields are updated even when WriteConfig could not write
            // either file, so the new source still holds for the rest of this run.
            lock (configLock)
            {
                string newSerialNumber = GenerateSerialNumber(newSource);
                WriteConfig(newSource, newSerialNumber);
                source = newSource;
                serialNumber = newSerialNumber;
            }

            // Logged outside the lock. The value written to the log is whatever serialNumber holds
            // at this point.
            ErrorTrace.Info($"Сменен източник на серийния номер: {newSource}, нов номер: {serialNumber}");
            return serialNumber;
        }

        /// <summary>
        /// Изчислява серийния номер за даден източник без да променя запазеното състояние.
        /// Използва се при смяна на източника, за да се покаже потребителя какъв ще стане новият номер.
        /// </summary>
        public static string PreviewSerialNumber(MachineIdentitySource previewSource)
        {
            // Takes no lock and writes nothing, and each call queries WMI or the registry again.
            return GenerateSerialNumber(previewSource);
        }

        private static void EnsureLoaded()
        {
            // Lock-free fast path: once a serial has been stored, later reads never take the lock.
            if (!string.IsNullOrEmpty(serialNumber))
            {
                return;
            }

            lock (configLock)
            {
                // Checked again under the lock because another thread may have finished loading
                // while this one waited.
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    return;
                }

                // These defaults are kept only if neither file yields a serial, and in that case
                // the branch below overwrites them.
                MachineIdentitySource loadedSource = MachineIdentitySource.MacAddress;
                string loadedSerialNumber = string.Empty;

                // локален път (LocalAppData) първо, после общ (ProgramData)
                bool found = TryReadConfig(LocalConfigPath, ref loadedSource, ref loadedSerialNumber)
                    || TryReadConfig(CommonConfigPath, ref loadedSource, ref loadedSerialNumber);

                // Neither file yielded a serial: the legacy serial is kept with source MacAddress,
                // a MAC-based one is generated only if there is no legacy serial, and the result
                // is written out so later runs find it in the config.
                if (!found)
                {
                    loadedSource = MachineIdentitySource.MacAddress;
                    loadedSerialNumber = SerialNumberHelper.ReadLegacySerialNumber();

                    if (string.IsNullOrEmpty(loadedSerialNumber))
                    {
                        loadedSerialNumber = GenerateSerialNumber(loadedSource);
                    }

                    WriteConfig(loadedSource, loadedSerialNumber);
                }

                // source is assigned before serialNumber because a non-empty serialNumber is what
                // lets later callers skip the lock.
                source = loadedSource;
                serialNumber = loadedSerialNumber;
            }
        }

        /// <summary>
        /// Returns false, leaving the ref arguments untouched, when the file is missing, cannot be
        /// read, or has no serial, so the caller can move on to the next path. Keys match by prefix
        /// ignoring case, and if a key repeats, the last line wins.
        /// </summary>
        private static bool TryReadConfig(string path, ref MachineIdentitySource readSource, ref string readSerialNumber)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                string[] lines = File.ReadAllLines(path);
                MachineIdentitySource parsedSource = MachineIdentitySource.MacAddress;
                string parsedSerial = string.Empty;

                foreach (string line in lines)
                {
                    if (line.StartsWith(sourceKey, StringComparison.OrdinalIgnoreCase))
                    {
                        string value = line.Substring(sourceKey.Length).Trim();
                        // Only the exact lowercase value "windows" selects WindowsInstallation.
                        // "Windows" or any other text falls back to MacAddress.
                        parsedSource = value == windowsSourceValue
                            ? MachineIdentitySource.WindowsInstallation
                            : MachineIdentitySource.MacAddress;
                    }
                    else if (line.StartsWith(serialKey, StringComparison.OrdinalIgnoreCase))
                    {
                        parsedSerial = line.Substring(serialKey.Length).Trim();
                    }
                }

                // A file with a source line but no serial counts as absent, so the other path or
                // the legacy fallback is used.
                if (string.IsNullOrEmpty(parsedSerial))
                {
                    return false;
                }

                readSource = parsedSource;
                readSerialNumber = parsedSerial;
                return true;
            }
            catch
            {
                // Any read or parse exception is treated the same as a missing file.
                return false;
            }
        }

        /// <summary>
        /// Writes two lines joined by Environment.NewLine, for example "source=mac" and then
        /// "serial=" followed by the value, to the all-users copy first and then to the per-user
        /// copy.
        /// </summary>
        private static void WriteConfig(MachineIdentitySource sourceForWriting, string serialNumberForWriting)
        {
            string content = string.Join(Environment.NewLine,
                sourceKey + (sourceForWriting == MachineIdentitySource.WindowsInstallation
                    ? windowsSourceValue
                    : macSourceValue),
                serialKey + serialNumberForWriting);

            // и двата пътя — така config-ът преживява преинсталация
            TryWriteFile(CommonConfigPath, content);
            // Each write fails on its own without stopping the other, so a user without write
            // access to the common folder still gets the local copy.
            TryWriteFile(LocalConfigPath, content);
        }

        /// <summary>
        /// Creates the folder if needed. Any exception, such as access denied, is swallowed and
        /// leaves that copy unwritten.
        /// </summary>
        private static void TryWriteFile(string path, string content)
        {
            try
            {
                string directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(path, content);
            }
            catch
            {
                // няма достъп до този път — другият път (или fallback към legacy) го покрива
            }
        }

        /// <summary>
        /// Both paths are rebuilt from Environment.GetFolderPath on every access.
        /// </summary>
        private static string CommonConfigPath => BuildConfigPath(Environment.SpecialFolder.CommonApplicationData);
        private static string LocalConfigPath => BuildConfigPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// For example, LocalApplicationData gives that folder plus "ProjectEstimator\machine.cfg".
        /// </summary>
        private static string BuildConfigPath(Environment.SpecialFolder folder)
        {
            string appDataPath = Path.Combine(Environment.GetFolderPath(folder), appFolderName);
            return Path.Combine(appDataPath, configFileName);
        }

        /// <summary>
        /// Preview, ChangeSource and first-time creation all go through here: the raw id is picked
        /// by source and then passed to SerialNumberHelper.GenerateSerialNumber.
        /// </summary>
        private static string GenerateSerialNumber(MachineIdentitySource sourceForGenerating)
        {
            string rawId = sourceForGenerating == MachineIdentitySource.WindowsInstallation
                ? GetWindowsInstallationId()
                : GetMacAddress();

            return SerialNumberHelper.GenerateSerialNumber(rawId);
        }

        /// <summary>
        /// Връща MAC адреса на най-постоянния физически мрежов адаптер.
        /// PCI устройствата (on-board Ethernet) получават по-висок приоритет от USB/WiFi,
        /// тъй като рядко сменят идентификатора си.
        /// </summary>
        private static string GetMacAddress()
        {
            // bestPnpId holds the ranking score, which is the PNP id prefixed with "0" or "1", not
            // the raw id.
            string bestMac = string.Empty;
            string bestPnpId = string.Empty;

            try
            {
                // WMI already excludes adapters without a MAC and non-physical ones. The PNP
                // prefix check below narrows the set further to PCI and USB devices.
                string query =
                    "SELECT MACAddress, PNPDeviceID FROM Win32_NetworkAdapter " +
                    "WHERE MACAddress IS NOT NULL AND PhysicalAdapter = TRUE";

                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        object macObj = obj["MACAddress"];
                        object pnpObj = obj["PNPDeviceID"];

                        if (macObj == null || pnpObj == null)
                        {
                            continue;
                        }

                        string pnpId = pnpObj.ToString();

                        // клавиатури, BT устройства и др. — не са мрежови адаптери
                        if (!IsPhysicalDevice(pnpId))
                        {
                            continue;
                        }

                        // PCI (on-board NIC) винаги печели пред USB/WiFi
                        string score = pnpId.StartsWith(@"PCI\", StringComparison.OrdinalIgnoreCase)
                            ? "0" + pnpId
                            : "1" + pnpId;

                        // The lowest score wins under ordinal comparison. "0PCI\..." always beats
                        // "1USB\...", and among devices on the same bus the smaller PNP id wins,
                        // so the chosen adapter does not depend on the order WMI returns them in.
                        if (bestMac.Length == 0 || string.CompareOrdinal(score, bestPnpId) < 0)
                        {
                            bestPnpId = score;
                            bestMac = macObj.ToString();
                        }
                    }
                }
            }
            catch
            {
                // ще се впише резервният сигурен MAC
            }

            if (!string.IsNullOrEmpty(bestMac))
            {
                return bestMac;
            }

            // Reached when the query failed or no adapter passed the filters.
            return GetAnyMacAddress();
        }

        /// <summary>
        /// Проверява дали PNPDeviceID е от физическо устройство - PCI или USB.
        /// Виртуални адаптери (Hyper-V, VMware, TAP, WAN Miniport), мои и други PnP устройства
        /// имат различни prefixes и се отхвърлят.
        /// </summary>
        private static bool IsPhysicalDevice(string deviceId)
        {
            return deviceId.StartsWith(@"PCI\", StringComparison.OrdinalIgnoreCase)
                || deviceId.StartsWith(@"USB\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Takes the first non-empty MAC in WMI order with no physical-adapter or PNP filter, so it
        /// may pick a virtual adapter. If it finds none, or the query throws, it returns the fixed
        /// constant.
        /// </summary>
        private static string GetAnyMacAddress()
        {
            try
            {
                var searcher = new ManagementObjectSearcher(
                    "SELECT MACAddress FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL");

                foreach (ManagementBaseObject mo in searcher.Get())
                {
                    object macObj = ((ManagementObject)mo)["MACAddress"];

                    if (macObj != null && !string.IsNullOrEmpty(macObj.ToString()))
                    {
                        return macObj.ToString();
                    }
                }
            }
            catch
            {
                // резервен вариант
            }

            return escapeMacAddress;
        }

        /// <summary>
        /// Инсталационен идентификатор, отличен за всяка инсталация дори със същия хардуер.
        /// Първо пробва MachineGuid от реестъра (най-надежден), след ProductId.
        /// </summary>
        private static string GetWindowsInstallationId()
        {
            string id = ReadRegistryValue(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid");

            if (string.IsNullOrEmpty(id))
            {
                id = ReadRegistryValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId");
            }

            if (string.IsNullOrEmpty(id))
            {
                // Last resort, used when neither registry value is readable. The serial then
                // follows the computer name and changes if the machine is renamed.
                id = Environment.MachineName;
            }

            return id;
        }

        /// <summary>
        /// Opens HKLM through the 64-bit view so that a 32-bit process reads the native keys and is
        /// not redirected to WOW6432Node. A missing key, a missing value or an exception all give
        /// an empty string, which makes the caller try its next source.
        /// </summary>
        private static string ReadRegistryValue(string keyPath, string valueName)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    if (key == null)
                    {
                        return string.Empty;
                    }

                    object value = key.GetValue(valueName);
                    return value != null ? value.ToString() : string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
