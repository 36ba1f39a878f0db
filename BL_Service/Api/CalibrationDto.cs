/*
 * Immutable record pairing an integer Crc with calibration values, most of them offset and
 * gain-offset pairs, some single, some in read-only lists.
 */
using System.Collections.Generic;

namespace BL_Service.Api;

/// <summary>
/// TsB is the only list holding plain integers rather than value pairs.
/// </summary>
public sealed record CalibrationDto(
    int Crc,
    IReadOnlyList<CalibrationValueDto> Vin,
    CalibrationValueDto Vdd,
    CalibrationValueDto Vref,
    IReadOnlyList<CalibrationValueDto> Ts,
    IReadOnlyList<int> TsB,
    CalibrationValueDto Tamb,
    CalibrationValueDto Hum,
    IReadOnlyList<CalibrationValueDto> PowerReadingVoltage,
    IReadOnlyList<CalibrationValueDto> PowerReadingCurrent);
