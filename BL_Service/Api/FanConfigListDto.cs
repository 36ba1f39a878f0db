/*
 * Immutable record grouping a Uid string with a read-only list of fan configuration entries.
 */
using System.Collections.Generic;

namespace BL_Service.Api;

public sealed record FanConfigListDto(
    string Uid,
    IReadOnlyList<FanConfigEntryDto> Configs);
