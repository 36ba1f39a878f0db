namespace BL_Service.Api;

/// <summary>The logical calibration slots, whatever raw number a firmware gives them.</summary>
public enum CalSlot
{
    Factory,
    User
}

/// <summary>
/// What the raw numbers of the device protocol mean on each known product and firmware version.
/// </summary>
public static class Contract
{
    /// <summary>
    /// Raw calibration slot numbers per (product id, firmware version): the first model keeps the
    /// factory table in slot 0, the BENCHLAB 2 firmware keeps the user table there.
    /// </summary>
    private static readonly Dictionary<(int ProductId, int FirmwareVersion), (int Factory, int User)> CalSlots = new()
    {
        [(0x01, 1)] = (0, 1),
        [(0x02, 2)] = (1, 0),
    };

    /// <summary>The raw slot number of a logical slot on this product and firmware.</summary>
    /// <exception cref="UnknownFirmwareException">The contract does not list this product or firmware.</exception>
    public static int ResolveCalSlot(CalSlot slot, int productId, int firmwareVersion)
    {
        if (!CalSlots.TryGetValue((productId, firmwareVersion), out var slots))
            throw new UnknownFirmwareException(productId, firmwareVersion);
        return slot == CalSlot.Factory ? slots.Factory : slots.User;
    }
}

/// <summary>The device reports a product id or firmware version that <see cref="Contract"/> does not list.</summary>
public sealed class UnknownFirmwareException : Exception
{
    public UnknownFirmwareException(int productId, int firmwareVersion)
        : base($"Unknown firmware: product id 0x{productId:X2} with firmware version {firmwareVersion} is not in the contract, " +
               "so the calibration slot cannot be resolved by name; use the raw slot number.")
    {
    }
}
