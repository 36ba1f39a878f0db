/*
 * Immutable records for fan settings, nested into a profile-and-fan entry.
 */
using System.Collections.Generic;

namespace BL_Service.Api;

/// <summary>
/// Temp and Duty list lengths are not checked against each other here.
/// </summary>
public sealed record FanConfigDto(
    int FanMode,
    int TempSource,
    IReadOnlyList<double> Temp,
    IReadOnlyList<int> Duty,
    int RampStep,
    int FixedDuty,
    int MinDuty,
    int MaxDuty,
    bool FanStop
);

public sealed record FanConfigEntryDto(
    int Profile,
    int Fan,
    FanConfigDto Config
);
