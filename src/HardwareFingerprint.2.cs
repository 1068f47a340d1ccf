using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

// 获取硬件信息：主板序列号，CPU序列号，硬盘序列号
// 获取硬件信息，以固定序列号生成机器码
internal class HardwareFingerprint
{
    private static string myKey = string.Empty;

    public static string GetHardwareId()
    {
        if (string.IsNullOrEmpty(myKey))
        {
            var plainText = "Bo1991" + GetBIOSSerialNumber() + "Lo0223" + GetHardDiskID() + "Mr1109" + GetCPUID();
            myKey = CalculateMD5Hash(plainText);
        }

        return myKey;
    }

    private static string CalculateMD5Hash(string input)
    {
        var md5 = new MD5CryptoServiceProvider();
        var inputBytes = Encoding.ASCII.GetBytes(input);
        var md5Bytes = md5.ComputeHash(inputBytes);

        return BitConverterToString(md5Bytes);
    }

    private static string BitConverterToString(IList<byte> bytes)
    {
        var result = string.Empty;
        for (var i = 0; i < bytes.Count; i++)
        {
            var b = bytes[i];
            int i1 = b & 0x0f;
            var i2 = (b >> 4) & 0x0f;
            if (i2 > 9)
                result = result + (char)((i2 - 10) + 'A');
            else
                result = result + i2;

            if (i1 > 9)
                result = result + (char)((i1 - 10) + 'A');
            else
                result = result + i1;

            if ((i + 1) != bytes.Count && (i + 1) % 2 == 0)
                result = result + "-";
        }

        return result;
    }

    private static List<object[]> GetPropertyValuesFromManagementObject(string wmiClass, string[] wmiProperties)
    {
        var result = new List<object[]>();

        using (var wmi = new ManagementObjectSearcher("SELECT * FROM " + wmiClass + ""))
        {
            var count = wmiProperties.Length;
            foreach (var managementBaseObject in wmi.Get())
            {
                var values = new Object[count];
                var managementObject = (ManagementObject)managementBaseObject;
                for (var i = 0; i < count; i++)
                {
                    values[i] = managementObject[wmiProperties[i]];
                }
                result.Add(values);
            }
        }

        return result;
    }

    // CPU序列号
    private static string GetCPUID()
    {
        var wmiClass = "Win32_Processor";
        var wmiProperties = new string[] {"ProcessorId", "Name"};
        var getpropertyValue = GetPropertyValuesFromManagementObject(wmiClass, wmiProperties);
        return string.Format("{0}-{1}", getpropertyValue.FirstOrDefault());
    }

    // 硬盘序列号
    private static string GetHardDiskID()
    {
        var wmiClass = "Win32_PhysicalMedia";
        var wmiProperties = new string[] { "SerialNumber", "Tag" };
        var getpropertyValue = GetPropertyValuesFromManagementObject(wmiClass, wmiProperties);
        return string.Format("{0}-{1}", getpropertyValue.FirstOrDefault());
    }

    // 主板序列号
    private static string GetBIOSSerialNumber()
    {
        var wmiClass = "Win32_BIOS";
        var wmiProperties = new string[] { "SerialNumber", "SMBIOSBIOSVersion", "UUID" , "Version"};
        var getpropertyValue = GetPropertyValuesFromManagementObject(wmiClass, wmiProperties);

        object[] value = null;
        var minOrder = int.MaxValue;
        foreach (var item in getpropertyValue)
        {
            if (item.Length != 4)
                continue;

            var order = Convert.ToInt32(item[3].ToString());
            if (order < minOrder)
            {
                value = item;
                minOrder = order;
            }
        }

        if (value != null && value.Length == 4) 
            return string.Format("{0}-{1}-{2}-{0}", value[0], value[1], value[2]);
        else
            return string.Empty;
    }
}
