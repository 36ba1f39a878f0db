// Stand-in for the BENCHLAB device library's Device_BENCHLAB and for the device behind it on a
// serial port, neither of which can be had here: a simulated device per port, with no serial I/O.
// Readings are computed anew at each update; the configuration lives in memory as a working and a
// saved copy, the calibration as an active table and two slots. The model is chosen per port by
// the environment variable BENCHLAB_SIM_MODELS, e.g. "COM3=BL1;COM9=BL2": a listed BL1 port
// simulates the earlier model, every other port a BENCHLAB 2 ("BL2").
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace BENCHLAB_Core;

public class Device_BENCHLAB
{
    public enum FAN_MODE : byte { TEMP_CONTROL = 0, FIXED = 1, EXTERNAL = 2 }

    public enum TEMP_SRC : byte { AUTO = 0, TS1 = 1, TS2 = 2, TS3 = 3, TS4 = 4, AMBIENT = 5 }

    public enum FAN_STOP : byte { OFF = 0, ON = 1 }

    public enum RGB_MODE : byte { OFF, STATIC, BREATHING, RAINBOW, WAVE, CYCLE, FLASH, COMET, TEMPERATURE, POWER }

    public enum RGB_DIRECTION : byte { CLOCKWISE = 0, COUNTER_CLOCKWISE = 1 }

    /// <summary>Thermistor beta value of a temperature probe.</summary>
    public enum TS_B : byte { B3380 = 0, B3435 = 1, B3950 = 2 }

    public enum BUTTON : byte { BUTTON_POWER, BUTTON_RESET, BUTTON_OTHER, BUTTON_5VSB }

    public struct FanConfigStruct
    {
        public FAN_MODE FanMode;
        public TEMP_SRC TempSource;
        /// <summary>Curve temperatures in tenths of a degree.</summary>
        public short[] Temp;
        public byte[] Duty;
        public byte RampStep;
        public byte FixedDuty;
        public byte MinDuty;
        public byte MaxDuty;
        public FAN_STOP FanStop;
    }

    public struct RGBConfigStruct
    {
        public RGB_MODE Mode;
        public byte Red;
        public byte Green;
        public byte Blue;
        public RGB_DIRECTION Direction;
        public byte Speed;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CalibrationValueStruct
    {
        public short Offset;
        public short GainOffset;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CalibrationStruct
    {
        public ushort Crc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = RailCount)]
        public CalibrationValueStruct[] Vin;
        public CalibrationValueStruct Vdd;
        public CalibrationValueStruct Vref;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ProbeCount)]
        public CalibrationValueStruct[] Ts;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ProbeCount, ArraySubType = UnmanagedType.U1)]
        public TS_B[] TsB;
        public CalibrationValueStruct Tamb;
        public CalibrationValueStruct Hum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = RailCount)]
        public CalibrationValueStruct[] PowerReadingVoltage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = RailCount)]
        public CalibrationValueStruct[] PowerReadingCurrent;
    }

    private const int FanProfileCount = 3;
    private const int FanCount = 9;
    private const int FanCurvePoints = 2;
    private const int RgbProfileCount = 2;
    private const int CalibrationSlotCount = 2;
    private const int RailCount = 3;
    private const int ProbeCount = 4;
    private const int MaxNameLength = 32;

    private static readonly string[] RailNames = { "12V", "5V", "3.3V" };
    private static readonly string[] RailShortNames = { "12", "5", "33" };
    private static readonly double[] RailVolts = { 12.0, 5.0, 3.3 };
    private static readonly double[] RailAmps = { 8.0, 3.0, 1.5 };

    private readonly DateTime _connectedAtUtc = DateTime.UtcNow;
    private Config _working = Config.Defaults();
    private Config _saved = Config.Defaults();
    private CalibrationStruct _calibration = DefaultCalibration();
    private readonly CalibrationStruct[] _calibrationSlots = { DefaultCalibration(), DefaultCalibration() };

    public Device_BENCHLAB(string port)
    {
        Port = port;
        Variant = ModelFor(port);
        ProductId = (byte)(Variant == "BL2" ? 0x02 : 0x01);
        Version = Variant == "BL2" ? 2 : 1;
        Name = Variant == "BL2" ? "BENCHLAB 2" : "BENCHLAB";
        UidString = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("BENCHLAB:" + port)), 0, 12);
        SensorList = CreateSensors();
    }

    public string Port { get; }
    public string UidString { get; }
    public string Name { get; private set; }
    public byte VendorId { get; } = 0xEE;
    public byte ProductId { get; }
    public int Version { get; }
    public string Variant { get; }
    public DeviceStatus Status { get; private set; } = DeviceStatus.Disconnected;
    public List<Sensor> SensorList { get; }

    /// <summary>Opens the simulated port; the device then answers until <see cref="Disconnect"/>.</summary>
    public bool Connect()
    {
        Status = DeviceStatus.Connected;
        return true;
    }

    /// <summary>Marks the device unplugged: its readings are no longer valid and every call fails.</summary>
    public void Disconnect()
    {
        Status = DeviceStatus.Disconnected;
        foreach (Sensor sensor in SensorList)
        {
            sensor.IsValid = false;
        }
    }

    public bool UpdateSensorsEventDriven()
    {
        if (Status != DeviceStatus.Connected) return false;

        double t = (DateTime.UtcNow - _connectedAtUtc).TotalSeconds;
        int id = 0;
        double totalPower = 0;
        var volts = new double[RailCount];
        for (int i = 0; i < RailCount; i++)
        {
            volts[i] = Calibrated(_calibration.Vin[i], RailVolts[i] * (1 + 0.004 * Math.Sin(t / 7 + i)) + Noise(0.005));
            Set(id++, volts[i]);
        }
        for (int i = 0; i < RailCount; i++)
        {
            double amps = Calibrated(_calibration.PowerReadingCurrent[i], RailAmps[i] * (1 + 0.3 * Math.Sin(t / 5 + i)) + Noise(0.02));
            Set(id++, amps);
            Set(RailCount * 2 + i, volts[i] * amps);
            totalPower += volts[i] * amps;
        }
        id += RailCount;

        var probes = new double[ProbeCount];
        for (int i = 0; i < ProbeCount; i++)
        {
            probes[i] = Calibrated(_calibration.Ts[i], 30 + 5 * Math.Sin(t / 20 + i) + totalPower / 50 + Noise(0.1));
            Set(id++, probes[i]);
        }
        double ambient = Calibrated(_calibration.Tamb, 24 + 0.5 * Math.Sin(t / 60) + Noise(0.05));
        Set(id++, ambient);
        Set(id++, Calibrated(_calibration.Hum, 40 + 3 * Math.Sin(t / 90) + Noise(0.2)));

        for (int fan = 0; fan < FanCount; fan++)
        {
            double duty = FanDuty(_working.Fans[fan], t, probes, ambient);
            Set(id + fan, duty == 0 ? 0 : 300 + duty * 17 + Noise(5));
            Set(id + FanCount + fan, duty);
        }
        return true;
    }

    public bool ReadFanConfig(int profile, int fan, out FanConfigStruct config)
    {
        config = default;
        if (!IsFan(profile, fan)) return false;
        config = Copy(_working.Fans[profile * FanCount + fan]);
        return true;
    }

    public bool WriteFanConfig(int profile, int fan, FanConfigStruct config)
    {
        if (!IsFan(profile, fan) || config.Temp?.Length != FanCurvePoints || config.Duty?.Length != FanCurvePoints) return false;
        _working.Fans[profile * FanCount + fan] = Copy(config);
        return true;
    }

    public bool ReadRgbConfig(int profile, out RGBConfigStruct config)
    {
        config = default;
        if (!IsRgb(profile)) return false;
        config = _working.Rgb[profile];
        return true;
    }

    public bool WriteRgbConfig(int profile, RGBConfigStruct config)
    {
        if (!IsRgb(profile)) return false;
        _working.Rgb[profile] = config;
        return true;
    }

    public bool ReadCalConfig(out CalibrationStruct config)
    {
        config = default;
        if (Status != DeviceStatus.Connected) return false;
        config = Copy(_calibration);
        return true;
    }

    public bool WriteCalConfig(CalibrationStruct config)
    {
        if (Status != DeviceStatus.Connected
            || config.Vin?.Length != RailCount || config.Ts?.Length != ProbeCount || config.TsB?.Length != ProbeCount
            || config.PowerReadingVoltage?.Length != RailCount || config.PowerReadingCurrent?.Length != RailCount)
        {
            return false;
        }
        _calibration = Copy(config);
        return true;
    }

    public bool LoadCalibration(int slot)
    {
        if (Status != DeviceStatus.Connected || slot is < 0 or >= CalibrationSlotCount) return false;
        _calibration = Copy(_calibrationSlots[slot]);
        return true;
    }

    public bool StoreCalibration(int slot)
    {
        if (Status != DeviceStatus.Connected || slot is < 0 or >= CalibrationSlotCount) return false;
        _calibrationSlots[slot] = Copy(_calibration);
        return true;
    }

    public bool SetFriendlyName(string name)
    {
        if (Status != DeviceStatus.Connected || string.IsNullOrEmpty(name) || name.Length > MaxNameLength) return false;
        Name = name;
        return true;
    }

    public bool SaveConfig()
    {
        if (Status != DeviceStatus.Connected) return false;
        _saved = _working.Copy();
        return true;
    }

    public bool LoadConfig()
    {
        if (Status != DeviceStatus.Connected) return false;
        _working = _saved.Copy();
        return true;
    }

    public bool ResetConfig()
    {
        if (Status != DeviceStatus.Connected) return false;
        _working = Config.Defaults();
        return true;
    }

    public bool SendButtonPress(BUTTON button)
    {
        return Status == DeviceStatus.Connected
            && Enum.IsDefined(button)
            && (button != BUTTON.BUTTON_5VSB || Variant == "BL2");
    }

    private bool IsFan(int profile, int fan) =>
        Status == DeviceStatus.Connected && profile is >= 0 and < FanProfileCount && fan is >= 0 and < FanCount;

    private bool IsRgb(int profile) => Status == DeviceStatus.Connected && profile is >= 0 and < RgbProfileCount;

    private void Set(int id, double value)
    {
        SensorList[id].Value = value;
        SensorList[id].IsValid = true;
    }

    private static double Noise(double amplitude) => (Random.Shared.NextDouble() * 2 - 1) * amplitude;

    /// <summary>Offset in thousandths of the unit, gain offset in ten-thousandths.</summary>
    private static double Calibrated(CalibrationValueStruct calibration, double raw) =>
        raw * (1 + calibration.GainOffset / 10000.0) + calibration.Offset / 1000.0;

    /// <summary>The duty (percent) that a fan's configuration asks for at this moment.</summary>
    private static double FanDuty(FanConfigStruct config, double t, double[] probes, double ambient)
    {
        double duty;
        switch (config.FanMode)
        {
            case FAN_MODE.FIXED:
                duty = config.FixedDuty;
                break;
            case FAN_MODE.EXTERNAL:
                // The PWM signal of the board's fan header.
                duty = 50 + 10 * Math.Sin(t / 10);
                break;
            default:
                double temp = config.TempSource switch
                {
                    TEMP_SRC.AUTO => probes.Max(),
                    TEMP_SRC.AMBIENT => ambient,
                    _ => probes[(int)config.TempSource - 1]
                };
                double t0 = config.Temp[0] / 10.0, t1 = config.Temp[1] / 10.0;
                if (temp < t0 && config.FanStop == FAN_STOP.ON) return 0;
                double share = t1 <= t0 ? (temp < t0 ? 0 : 1) : Math.Clamp((temp - t0) / (t1 - t0), 0, 1);
                duty = config.Duty[0] + share * (config.Duty[1] - config.Duty[0]);
                break;
        }
        return Math.Clamp(duty, config.MinDuty, Math.Max(config.MinDuty, config.MaxDuty));
    }

    private static string ModelFor(string port)
    {
        string models = Environment.GetEnvironmentVariable("BENCHLAB_SIM_MODELS") ?? string.Empty;
        foreach (string entry in models.Split(';', ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string[] pair = entry.Split('=', StringSplitOptions.TrimEntries);
            if (pair.Length == 2 && pair[0].Equals(port, StringComparison.OrdinalIgnoreCase)
                && pair[1].Equals("BL1", StringComparison.OrdinalIgnoreCase))
            {
                return "BL1";
            }
        }
        return "BL2";
    }

    private static List<Sensor> CreateSensors()
    {
        var sensors = new List<Sensor>();
        void Add(string shortName, string name, SensorType type) =>
            sensors.Add(new Sensor { Id = sensors.Count, ShortName = shortName, Name = name, Type = type, Value = double.NaN });

        for (int i = 0; i < RailCount; i++) Add("V" + RailShortNames[i], RailNames[i] + " Voltage", SensorType.Voltage);
        for (int i = 0; i < RailCount; i++) Add("I" + RailShortNames[i], RailNames[i] + " Current", SensorType.Current);
        for (int i = 0; i < RailCount; i++) Add("P" + RailShortNames[i], RailNames[i] + " Power", SensorType.Power);
        for (int i = 1; i <= ProbeCount; i++) Add("TS" + i, "Temperature Probe " + i, SensorType.Temperature);
        Add("TAMB", "Ambient Temperature", SensorType.Temperature);
        Add("HUM", "Humidity", SensorType.Humidity);
        for (int i = 1; i <= FanCount; i++) Add("FAN" + i, "Fan " + i + " Speed", SensorType.Fan);
        for (int i = 1; i <= FanCount; i++) Add("DUTY" + i, "Fan " + i + " Duty", SensorType.DutyCycle);
        return sensors;
    }

    private static FanConfigStruct Copy(FanConfigStruct config)
    {
        config.Temp = (short[])config.Temp.Clone();
        config.Duty = (byte[])config.Duty.Clone();
        return config;
    }

    private static CalibrationStruct Copy(CalibrationStruct config)
    {
        config.Vin = (CalibrationValueStruct[])config.Vin.Clone();
        config.Ts = (CalibrationValueStruct[])config.Ts.Clone();
        config.TsB = (TS_B[])config.TsB.Clone();
        config.PowerReadingVoltage = (CalibrationValueStruct[])config.PowerReadingVoltage.Clone();
        config.PowerReadingCurrent = (CalibrationValueStruct[])config.PowerReadingCurrent.Clone();
        return config;
    }

    private static CalibrationStruct DefaultCalibration() => new()
    {
        Vin = new CalibrationValueStruct[RailCount],
        Ts = new CalibrationValueStruct[ProbeCount],
        TsB = Enumerable.Repeat(TS_B.B3950, ProbeCount).ToArray(),
        PowerReadingVoltage = new CalibrationValueStruct[RailCount],
        PowerReadingCurrent = new CalibrationValueStruct[RailCount]
    };

    /// <summary>The fan and RGB settings: one working copy that the device runs on, one saved.</summary>
    private sealed class Config
    {
        public FanConfigStruct[] Fans = new FanConfigStruct[FanProfileCount * FanCount];
        public RGBConfigStruct[] Rgb = new RGBConfigStruct[RgbProfileCount];

        public static Config Defaults()
        {
            var config = new Config();
            for (int i = 0; i < config.Fans.Length; i++)
            {
                config.Fans[i] = new FanConfigStruct
                {
                    FanMode = FAN_MODE.TEMP_CONTROL,
                    TempSource = TEMP_SRC.AUTO,
                    Temp = new short[] { 300, 600 },
                    Duty = new byte[] { 30, 100 },
                    RampStep = 5,
                    FixedDuty = 50,
                    MinDuty = 20,
                    MaxDuty = 100,
                    FanStop = FAN_STOP.OFF
                };
            }
            for (int i = 0; i < config.Rgb.Length; i++)
            {
                config.Rgb[i] = new RGBConfigStruct { Mode = RGB_MODE.RAINBOW, Red = 255, Green = 255, Blue = 255, Speed = 128 };
            }
            return config;
        }

        public Config Copy() => new() { Fans = Fans.Select(Device_BENCHLAB.Copy).ToArray(), Rgb = (RGBConfigStruct[])Rgb.Clone() };
    }
}
