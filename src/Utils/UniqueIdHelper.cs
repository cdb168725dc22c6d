using System.Management;
using LantaVia.Storage;

namespace LantaVia.Utils;

/// <summary>
/// Identifies this machine: the motherboard serial or the processor id through WMI, and a stored
/// random id when neither can be had.
/// </summary>
public class UniqueIdHelper
{
    public string? GetMotherboardSerialNumber() => QueryWmi("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");

    public string? GetProcessorId() => QueryWmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");

    /// <summary>
    /// The id made on first use is kept in storage, so the device keeps one id across runs.
    /// </summary>
    public async Task<string> getUUIDInLast(ISmallDataStorage storage)
    {
        var id = await storage.GetDeviceId();
        if (string.IsNullOrWhiteSpace(id))
        {
            id = Guid.NewGuid().ToString();
            storage.StoreDeviceId(id);
        }
        return id;
    }

    /// <summary>
    /// Null when WMI is missing (off Windows) or the query fails or finds nothing.
    /// </summary>
    private static string? QueryWmi(string query, string property)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            foreach (var item in searcher.Get())
            {
                var value = item[property]?.ToString()?.Trim();
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
        }
        catch (Exception)
        {
        }
        return null;
    }
}
