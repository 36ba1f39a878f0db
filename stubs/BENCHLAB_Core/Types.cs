// Stand-in for the BENCHLAB device library (BENCHLAB_Core), which can't be had here: the plain
// sensor and status types that the service reads. See Device_BENCHLAB.cs for the simulated device.
namespace BENCHLAB_Core;

public enum DeviceStatus
{
    Connected,
    Disconnected
}

public enum SensorType
{
    Voltage,
    Current,
    Power,
    Temperature,
    Humidity,
    Fan,
    DutyCycle
}

public class Sensor
{
    public int Id { get; set; }
    public string ShortName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public SensorType Type { get; set; }
    public double Value { get; set; }
    public bool IsValid { get; set; }
}

public static class Helper
{
    /// <summary>
    /// CRC-16/MODBUS: reflected polynomial 0xA001 (0x8005), initial value 0xFFFF, no final XOR.
    /// </summary>
    public static ushort CRC16_Calc(byte[] data, int offset, int length)
    {
        ushort crc = 0xFFFF;
        for (int i = offset; i < offset + length; i++)
        {
            crc ^= data[i];
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
        }
        return crc;
    }
}
