namespace BL_Service.Api;

/// <summary>Offset plus Gain-Offset eines Kalibrierwerts.</summary>
public sealed record CalibrationValueDto(int Offset, int GainOffset);
