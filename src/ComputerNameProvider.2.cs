using System;
using System.Net.NetworkInformation;

internal static class ComputerNameProvider
{
    public static string GetComputerName()
    {
        try
        {
            return IPGlobalProperties.GetIPGlobalProperties().HostName;
        }
        catch
        {
            return Environment.MachineName;
        }
    }
}
