/*
 * Converts BENCHLAB device, sensor and configuration objects into transfer records, and converts
 * configuration records back into firmware structs. The outbound mappers copy properties, turn
 * enums into their names or integer values, and replace non-finite readings with null. Each
 * inbound FromDto runs every check through Require, which throws ArgumentException on the first
 * failure, before it narrows ints to the struct's byte and short fields. Calibration arrays take
 * their lengths from a template struct, and the checksum is computed last by marshalling the
 * finished struct to bytes.
 */
using System.Runtime.InteropServices;
using BENCHLAB_Core;

namespace BL_Service.Api
{
    /// <summary>
    /// Maps between the device domain objects and the HTTP transfer objects.
    /// </summary>
    public static partial class DtoMapper
    {
        /// <summary>
        /// Both fan mappers use this scale, so values round-trip: a stored 452 becomes 45.2 on the
        /// way out and 452 on the way back.
        /// </summary>
        public const double FanTempScale = 10.0; // firmware stores °C × 10

        /// <summary>
        /// Status is sent as its enum name, and the sensor count is taken from the current
        /// SensorList.
        /// </summary>
        public static DeviceSummaryDto ToSummaryDto(Device_BENCHLAB device) => new DeviceSummaryDto(
            device.UidString, device.Name, device.ProductId, device.Port,
            device.Status.ToString(), device.SensorList.Count, device.Variant, device.Version);

        /// <summary>
        /// Embeds one SensorInfoDto per sensor, in SensorList order, next to the count.
        /// </summary>
        public static DeviceInfoDto ToInfoDto(Device_BENCHLAB device) => new DeviceInfoDto(
            device.UidString, device.Name, device.ProductId, device.VendorId, device.Port,
            device.Status.ToString(), device.Variant, device.Version, device.SensorList.Count,
            device.SensorList.Select(ToSensorInfoDto).ToList());

        public static SensorInfoDto ToSensorInfoDto(Sensor sensor) =>
            new SensorInfoDto(sensor.Id, sensor.ShortName, sensor.Name, sensor.Type.ToString());

        /// <summary>
        /// Unit is derived from the sensor type, and the value passes through CleanValue, so an
        /// invalid sensor still reports IsValid false but carries a null value.
        /// </summary>
        public static SensorReadingDto ToReadingDto(Sensor sensor) => new SensorReadingDto(
            sensor.Id, sensor.ShortName, sensor.Name, sensor.Type.ToString(),
            CleanValue(sensor), UnitFor(sensor.Type), sensor.IsValid);

        /// <summary>The sensor value with transport-level gaps removed (NaN/Infinity → null).</summary>
        public static double? CleanValue(Sensor sensor) =>
            sensor.IsValid && !double.IsNaN(sensor.Value) && !double.IsInfinity(sensor.Value)
                ? sensor.Value : null;

        public static SensorUnitDto ToUnitDto(Sensor sensor) => new SensorUnitDto(
            sensor.Id, sensor.ShortName, sensor.Name, sensor.Type.ToString(), UnitFor(sensor.Type));

        /// <summary>
        /// Humidity and DutyCycle share "%", and any type not listed maps to an empty string rather
        /// than throwing.
        /// </summary>
        public static string UnitFor(SensorType type) => type switch
        {
            SensorType.Voltage => "V",
            SensorType.Current => "A",
            SensorType.Power => "W",
            SensorType.Temperature => "°C",
            SensorType.Humidity => "%",
            SensorType.Fan => "RPM",
            SensorType.DutyCycle => "%",
            _ => ""
        };

        // --- Config structs ---

        public static FanConfigDto ToDto(Device_BENCHLAB.FanConfigStruct config) => new FanConfigDto(
            (int)config.FanMode,
            (int)config.TempSource,
            (config.Temp ?? Array.Empty<short>()).Select(t => t / FanTempScale).ToList(),
            (config.Duty ?? Array.Empty<byte>()).Select(d => (int)d).ToList(),
            config.RampStep,
            config.FixedDuty,
            config.MinDuty,
            config.MaxDuty,
            config.FanStop == Device_BENCHLAB.FAN_STOP.ON);

        public static Device_BENCHLAB.FanConfigStruct FromDto(FanConfigDto dto, int curvePoints)
        {
            // Checks run in this order and stop at the first failure, so a client sees one error
            // message per request.
            Require(dto.FanMode >= 0 && dto.FanMode <= 2, "fanMode must be 0 (temp control), 1 (fixed) or 2 (external).");
            Require(dto.TempSource >= 0 && dto.TempSource <= 5, "tempSource must be between 0 (auto) and 5 (ambient).");
            // The curve length comes from the caller rather than the DTO; a null list fails here,
            // which is why the loops below can use the null-forgiving operator.
            Require(dto.Temp != null && dto.Temp.Count == curvePoints,
                $"temp must contain exactly {curvePoints} values.");
            Require(dto.Duty != null && dto.Duty.Count == curvePoints,
                $"duty must contain exactly {curvePoints} values.");
            Require(dto.RampStep >= 0 && dto.RampStep <= 255, "rampStep must be between 0 and 255.");
            Require(dto.FixedDuty >= 0 && dto.FixedDuty <= 100, "fixedDuty must be between 0 and 100.");
            Require(dto.MinDuty >= 0 && dto.MinDuty <= 100, "minDuty must be between 0 and 100.");
            Require(dto.MaxDuty >= 0 && dto.MaxDuty <= 100, "maxDuty must be between 0 and 100.");
            // This cross-field check runs after the range checks, so an out-of-range minDuty is
            // reported as a range error first.
            Require(dto.MinDuty <= dto.MaxDuty, "minDuty must not exceed maxDuty.");

            var temp = new short[curvePoints];
            for (int i = 0; i < curvePoints; i++)
            {
                // Math.Round defaults to banker's rounding: 45.25 scales to 452.5 and rounds to
                // 452, while 45.35 gives 453.5 and rounds to 454.
                double scaled = Math.Round(dto.Temp![i] * FanTempScale);
                // The range check runs on the double before the cast, because casting an
                // out-of-range double to short would not signal an error; the usable span is about
                // ±3276.7 °C.
                Require(scaled >= short.MinValue && scaled <= short.MaxValue, $"temp[{i}] is out of range.");
                temp[i] = (short)scaled;
            }
            var duty = new byte[curvePoints];
            for (int i = 0; i < curvePoints; i++)
            {
                // Each point is checked individually, so the cast to byte cannot wrap.
                Require(dto.Duty![i] >= 0 && dto.Duty[i] <= 100, $"duty[{i}] must be between 0 and 100.");
                duty[i] = (byte)dto.Duty[i];
            }

            // The int-to-enum casts rely on the range checks above; C# would accept any int here
            // without complaint.
            return new Device_BENCHLAB.FanConfigStruct
            {
                FanMode = (Device_BENCHLAB.FAN_MODE)dto.FanMode,
                TempSource = (Device_BENCHLAB.TEMP_SRC)dto.TempSource,
                Temp = temp,
                Duty = duty,
                RampStep = (byte)dto.RampStep,
                FixedDuty = (byte)dto.FixedDuty,
                MinDuty = (byte)dto.MinDuty,
                MaxDuty = (byte)dto.MaxDuty,
                FanStop = dto.FanStop ? Device_BENCHLAB.FAN_STOP.ON : Device_BENCHLAB.FAN_STOP.OFF
            };
        }

        /// <summary>
        /// Enum fields are exposed as their underlying integers, matching the numeric ranges
        /// FromDto accepts.
        /// </summary>
        public static RgbConfigDto ToDto(Device_BENCHLAB.RGBConfigStruct config) =>
            new RgbConfigDto((int)config.Mode, config.Red, config.Green, config.Blue,
                (int)config.Direction, config.Speed);

        public static Device_BENCHLAB.RGBConfigStruct FromDto(RgbConfigDto dto)
        {
            // All six fields are bounded to byte range or an explicit enum range before any cast.
            Require(dto.Mode >= 0 && dto.Mode <= 9, "mode must be between 0 and 9.");
            Require(dto.Red >= 0 && dto.Red <= 255, "red must be between 0 and 255.");
            Require(dto.Green >= 0 && dto.Green <= 255, "green must be between 0 and 255.");
            Require(dto.Blue >= 0 && dto.Blue <= 255, "blue must be between 0 and 255.");
            Require(dto.Direction is 0 or 1, "direction must be 0 (clockwise) or 1 (counter-clockwise).");
            Require(dto.Speed >= 0 && dto.Speed <= 255, "speed must be between 0 and 255.");

            return new Device_BENCHLAB.RGBConfigStruct
            {
                Mode = (Device_BENCHLAB.RGB_MODE)dto.Mode,
                Red = (byte)dto.Red,
                Green = (byte)dto.Green,
                Blue = (byte)dto.Blue,
                Direction = (Device_BENCHLAB.RGB_DIRECTION)dto.Direction,
                Speed = (byte)dto.Speed
            };
        }

        /// <summary>
        /// Null arrays become empty lists, and TsB entries are exposed as their integer values.
        /// </summary>
        public static CalibrationDto ToDto(Device_BENCHLAB.CalibrationStruct config) => new CalibrationDto(
            config.Crc,
            ToDtoList(config.Vin),
            ToDto(config.Vdd),
            ToDto(config.Vref),
            ToDtoList(config.Ts),
            (config.TsB ?? Array.Empty<Device_BENCHLAB.TS_B>()).Select(b => (int)b).ToList(),
            ToDto(config.Tamb),
            ToDto(config.Hum),
            ToDtoList(config.PowerReadingVoltage),
            ToDtoList(config.PowerReadingCurrent));

        /// <summary>
        /// Builds a firmware structure from a calibration document. Arrays are sized by the device's own
        /// template; the checksum is recomputed locally.
        /// </summary>
        public static Device_BENCHLAB.CalibrationStruct FromDto(CalibrationDto dto, Device_BENCHLAB.CalibrationStruct template)
        {
            // A template array that is null yields an expected length of 0, so the matching DTO
            // list must then be empty.
            var result = new Device_BENCHLAB.CalibrationStruct
            {
                Crc = 0,                       // recomputed below — the checksum covers the rest of the struct
                Vin = FromDtoList(dto.Vin, template.Vin?.Length ?? 0, "vin"),
                Vdd = FromDto(dto.Vdd, "vdd"),
                Vref = FromDto(dto.Vref, "vref"),
                Ts = FromDtoList(dto.Ts, template.Ts?.Length ?? 0, "ts"),
                TsB = FromTsB(dto.TsB, template.TsB?.Length ?? 0),
                Tamb = FromDto(dto.Tamb, "tamb"),
                Hum = FromDto(dto.Hum, "hum"),
                PowerReadingVoltage = FromDtoList(dto.PowerReadingVoltage, template.PowerReadingVoltage?.Length ?? 0, "powerReadingVoltage"),
                PowerReadingCurrent = FromDtoList(dto.PowerReadingCurrent, template.PowerReadingCurrent?.Length ?? 0, "powerReadingCurrent")
            };
            // The checksum must be computed after every field is assigned, because ChecksumOf
            // marshals the whole struct; computing it earlier would hash default values.
            result.Crc = ChecksumOf(result);
            return result;
        }

        /// <summary>
        /// Recomputes the firmware checksum: CRC16 over every byte behind the checksum field.
        /// </summary>
        public static ushort ChecksumOf(Device_BENCHLAB.CalibrationStruct calibration)
        {
            // SizeOf measures the unmanaged marshalled layout, which is what the firmware byte
            // image uses, not the managed object size.
            int size = Marshal.SizeOf(calibration);
            var buffer = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(calibration, ptr, false);
                Marshal.Copy(ptr, buffer, 0, size);
            }
            finally
            {
                // Freeing in finally releases the native block even if marshalling throws.
                Marshal.FreeHGlobal(ptr);
            }
            // The span starts two bytes in and runs to the end: a 100-byte image is hashed from
            // offset 2 for 98 bytes, so the Crc value in the struct never affects the result.
            return Helper.CRC16_Calc(buffer, sizeof(ushort), buffer.Length - sizeof(ushort));
        }

        private static CalibrationValueDto ToDto(Device_BENCHLAB.CalibrationValueStruct value) =>
            new CalibrationValueDto(value.Offset, value.GainOffset);

        private static List<CalibrationValueDto> ToDtoList(Device_BENCHLAB.CalibrationValueStruct[]? values) =>
            (values ?? Array.Empty<Device_BENCHLAB.CalibrationValueStruct>()).Select(ToDto).ToList();

        /// <summary>
        /// The field label is threaded through to produce messages such as "ts[2].offset is out of
        /// range".
        /// </summary>
        private static Device_BENCHLAB.CalibrationValueStruct FromDto(CalibrationValueDto? dto, string field)
        {
            Require(dto is not null, $"{field} is required.");
            // Offsets are checked against short before the narrowing cast, so a value such as
            // 40000 is rejected instead of wrapping to a negative number.
            Require(dto!.Offset >= short.MinValue && dto.Offset <= short.MaxValue, $"{field}.offset is out of range.");
            Require(dto.GainOffset >= short.MinValue && dto.GainOffset <= short.MaxValue, $"{field}.gainOffset is out of range.");
            return new Device_BENCHLAB.CalibrationValueStruct { Offset = (short)dto.Offset, GainOffset = (short)dto.GainOffset };
        }

        private static Device_BENCHLAB.CalibrationValueStruct[] FromDtoList(IReadOnlyList<CalibrationValueDto>? values, int expected, string field)
        {
            // The expected count comes from the device template, not the client, so a document
            // from a device with different array sizes is rejected.
            Require(values is not null && values.Count == expected,
                $"{field} must contain exactly {expected} entries for this device.");
            var result = new Device_BENCHLAB.CalibrationValueStruct[expected];
            // Elements are converted in index order, so the first bad entry determines the error
            // message.
            for (int i = 0; i < expected; i++)
                result[i] = FromDto(values![i], $"{field}[{i}]");
            return result;
        }

        /// <summary>
        /// This is the single validation gate for every FromDto path; the message is meant to be
        /// returned to the caller as-is.
        /// </summary>
        private static void Require(bool condition, string message)
        {
            if (!condition) throw new ArgumentException(message);
        }
    }
}
