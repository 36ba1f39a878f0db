using BENCHLAB_Core;

namespace BL_Service.Api
{
    public static partial class DtoMapper
    {
        /// <summary>
        /// The thermistor beta values of a calibration document: exactly the template's count,
        /// each a defined <see cref="Device_BENCHLAB.TS_B"/>.
        /// </summary>
        private static Device_BENCHLAB.TS_B[] FromTsB(IReadOnlyList<int>? values, int expected)
        {
            Require(values is not null && values.Count == expected,
                $"tsB must contain exactly {expected} entries for this device.");
            var result = new Device_BENCHLAB.TS_B[expected];
            for (int i = 0; i < expected; i++)
            {
                int value = values![i];
                Require(value is >= byte.MinValue and <= byte.MaxValue && Enum.IsDefined((Device_BENCHLAB.TS_B)value),
                    $"tsB[{i}] is not a known thermistor type.");
                result[i] = (Device_BENCHLAB.TS_B)value;
            }
            return result;
        }
    }
}
