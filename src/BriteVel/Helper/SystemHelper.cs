/*
 * Builds hardware-based identifiers. It queries WMI for CPU, BIOS, motherboard and boot-disk
 * properties, reads network adapter MAC addresses, and MD5-hashes each value into dash-grouped
 * hex. GetHardwareIds returns one hash per source. GetUniqueComputerId hashes the BIOS, board and
 * disk values together once and caches the result in a static field for the rest of the process.
 * Identifier is the shared WMI query helper behind the CPU, BIOS, disk and board lookups.
 */
namespace BriteVel.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Security.Cryptography;
    using System.Text;

    internal class SystemHelper
    {
        /// <summary>
        /// Cache for GetUniqueComputerId; an empty value means it has not been computed yet.
        /// </summary>
        private static string fingerPrint = string.Empty;

        /// <summary>
        /// The order is fixed: CPU, BIOS, board, disk, then zero or more MAC hashes, so the list
        /// length depends on how many adapters qualify. A source that returns an empty string still
        /// contributes the hash of empty input.
        /// </summary>
        public static List<string> GetHardwareIds()
        {
            var IdsList = new List<string>();
            IdsList.Add(GetHash(CpuId()));
            IdsList.Add(GetHash(BiosId()));
            IdsList.Add(GetHash(BaseId()));
            IdsList.Add(GetHash(DiskId()));

            foreach (var MAC in MAC_Addresses_Ids() ?? new List<string>())
                IdsList.Add(GetHash(MAC));

            return IdsList;
        }

        private static bool CompareStringLists(List<string> listA, List<string> listB)
        {
            // Compare length
            if (listA.Count != listB.Count)
                return false;

            return listA.SequenceEqual(listB);
        }

        /// <summary>
        /// CPU and MAC values are left out, so this identifier does not depend on the processor or
        /// the network cards. If a WMI query throws, nothing is cached and the exception reaches
        /// the caller.
        /// </summary>
        public static string GetUniqueComputerId()
        {
            if (string.IsNullOrEmpty(fingerPrint))
                fingerPrint = GetHash("\nBIOS >> " + BiosId() + "\nBASE >> " + BaseId() + "\nDISK >> " + DiskId());

            return fingerPrint;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the string, so any non-ASCII character becomes '?' before
        /// hashing.
        /// </summary>
        private static string GetHash(string s)
        {
            var Provider = new MD5CryptoServiceProvider();
            var bytes = Encoding.ASCII.GetBytes(s);

            return GetHexString(Provider.ComputeHash(bytes));
        }

        /// <summary>
        /// Emits two uppercase hex digits per byte, high nibble first, and a dash after every
        /// second byte except the last. Bytes 0x1A, 0xF0, 0x03 give "1AF0-03", and a 16-byte MD5
        /// result gives 8 groups of 4 digits.
        /// </summary>
        private static string GetHexString(IList<byte> bt)
        {
            var s = string.Empty;
            for (var i = 0; i < bt.Count; i++)
            {
                var b = bt[i];
                var n = b & 15;
                var n1 = (b >> 4) & 15;

                // 0x41 is 'A', so nibble values 10 to 15 become A to F.
                if (n1 > 9)
                    s += ((char)(n1 - 10 + 0x41)).ToString(CultureInfo.InvariantCulture);
                else
                    s += n1.ToString(CultureInfo.InvariantCulture);

                if (n > 9)
                    s += ((char)(n - 10 + 0x41)).ToString(CultureInfo.InvariantCulture);
                else
                    s += n.ToString(CultureInfo.InvariantCulture);

                if (((i + 1) == bt.Count) || ((i + 1) % 2 != 0)) continue;
                s += "-";
            }

            return s;
        }

        /// <summary>
        /// Runs SELECT * on the given WMI class and returns one array per object, holding the
        /// requested properties in the order given; properties with no value come back as null.
        /// </summary>
        private static List<object[]> Identifier(string wmiClass, string[] wmiProperty)
        {
            var result = new List<object[]>();
            using (var mc = new ManagementObjectSearcher("SELECT * FROM " + wmiClass))
            {
                var numProperties = wmiProperty.Length;
                foreach (ManagementObject mo in mc.Get())
                {
                    var objArray = new object[numProperties];
                    for (var property = 0; property < numProperties; property++)
                        objArray[property] = mo[wmiProperty[property]];
                    result.Add(objArray);
                }
            }

            return result;
        }

        private static string CpuId()
        {
            //Uses first CPU identifier available in order of preference
            //Don't get all identifiers, as very time consuming
            var retVal = Identifier("Win32_Processor", new[] { "ProcessorId", "Name" });
            // Only the first processor is used. string.Join concatenates its ProcessorId and Name,
            // and a null value contributes nothing.
            return string.Join("", retVal.FirstOrDefault());
        }

        private static string BiosId()
            //BIOS Identifier
        {
            var retVal = Identifier("Win32_BIOS", new[] { "Manufacturer", "SerialNumber" });
            return string.Join("", retVal.FirstOrDefault());
        }

        private static string DiskId()
            //Main ( boot infected device ) Physical Hard Drive ID
        {
            // Picks the drive with the lowest Index, so indices 2, 0, 1 select index 0. It
            // concatenates that drive's model, serial and head count (not the index) and returns
            // an empty string when no drive is found.
            var retVal = Identifier("Win32_DiskDrive", new[] { "Model", "SerialNumber", "TotalHeads", "Index" });
            object[] firstDrive = null;
            var indexOfFirstDrive = int.MaxValue;
            foreach (var mo in retVal)
            {
                if (mo.Length != 4) continue;
                var bootDrivesIndex = int.Parse(mo[3].ToString());
                // The strict less-than keeps the first of any drives that share an index.
                if (bootDrivesIndex >= indexOfFirstDrive) continue;
                firstDrive = mo;
                indexOfFirstDrive = bootDrivesIndex;
            }

            return firstDrive != null && firstDrive.Length == 4
                ? string.Join("", new[] { firstDrive[0], firstDrive[1], firstDrive[2] })
                : string.Empty;
        }

        private static string BaseId()
            //Motherboard ID
        {
            var retVal = Identifier("Win32_BaseBoard", new[] { "Manufacturer", "SerialNumber" });
            return string.Join("", retVal.FirstOrDefault());
        }

        private static List<string> MAC_Addresses_Ids()
        {
            var list = new List<string>();
            var macAddress = string.Empty;

            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in adapters)
            {
                var isRightCard = false;

                switch (adapter.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.Ethernet3Megabit:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        // Only adapters of the listed Ethernet or Wi-Fi types faster than
                        // 10,000,000 bits per second count; all other types are skipped.
                        isRightCard = adapter.Speed > 10000000;
                        break;
                }

                if (isRightCard)
                {
                    macAddress = adapter.GetPhysicalAddress().ToString();
                    list.Add(macAddress);
                }


            }

            // Returns null rather than an empty list when no adapter qualifies; GetHardwareIds
            // substitutes an empty list in that case.
            if (list.Count > 0)
                return list;

            return null;
        }
    }
}
