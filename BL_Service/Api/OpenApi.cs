using Microsoft.OpenApi;
using Microsoft.AspNetCore.OpenApi;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BL_Service.Api;

/// <summary>
/// Registers the <c>ApiKey</c> security scheme the <c>X-Benchlab-Token</c> header implements.
/// </summary>
public sealed class OpenApiTokenSecuritySchemeTransformer : IOpenApiDocumentTransformer
{
    /// <summary>
    /// Other transformers reference the scheme by this id, so renaming it here renames it
    /// everywhere in the document.
    /// </summary>
    public const string SchemeId = "ApiKey";

    public Task TransformAsync(
        OpenApiDocument document,
        OpenApiDocumentTransformerContext context,
        CancellationToken cancellationToken)
    {
        // Either table may be absent on a fresh document; assigning into a null dictionary would
        // throw.
        document.Components ??= new OpenApiComponents();
        document.Components.SecuritySchemes ??= new Dictionary<string, IOpenApiSecurityScheme>();

        // Indexer assignment overwrites an existing entry, so running the transformer twice leaves
        // one scheme.
        document.Components.SecuritySchemes[SchemeId] = new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.ApiKey,
            In = ParameterLocation.Header,
            Name = "X-Benchlab-Token",
            Description = "Shared secret configured as ApiSettings:Token. Required on every route except GET /health "
                + "when a token is configured; ignored when none is.",
        };

        return Task.CompletedTask;
    }
}

/// <summary>
/// Documents <c>/events</c>. It is registered as minimal-API routes (a WebSocket has no controller),
/// so it would otherwise be missing from the document.
/// </summary>
public sealed class OpenApiEventsPathTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(
        OpenApiDocument document,
        OpenApiDocumentTransformerContext context,
        CancellationToken cancellationToken)
    {
        // A deserialized document may carry no path table at all.
        document.Paths ??= new OpenApiPaths();

        // An existing /events entry is left untouched so a generated description is never
        // replaced.
        if (document.Paths.ContainsKey("/events"))
        {
            return Task.CompletedTask;
        }

        // The reference resolves against this document, so it only points at a real schema if
        // ErrorDto is registered elsewhere in it.
        var errorSchema = new OpenApiSchemaReference("ErrorDto", document);

        var operation = new OpenApiOperation
        {
            Summary = "WebSocket event stream (handshake only).",
            Description = "Not a REST operation. Open with an HTTP GET carrying the WebSocket upgrade headers "
                + "(e.g. `wscat -c ws://host/events`); the server replies 101 and then streams newline-delimited "
                + "JSON frames (`hello`, `telemetry`, `device`, `subscribed`, `pong`, `error`). The full frame "
                + "protocol is in docs/events.md.",
            Responses = new OpenApiResponses
            {
                ["101"] = new OpenApiResponse { Description = "Switching Protocols; the WebSocket is now open." },
                ["400"] = new OpenApiResponse
                {
                    Description = "The request was not a valid WebSocket upgrade.",
                    Content = new Dictionary<string, OpenApiMediaType>
                    {
                        ["application/json"] = new OpenApiMediaType { Schema = errorSchema },
                    },
                },
            },
        };

        // Only GET is listed because the upgrade handshake is a GET; no other method is described
        // for this path.
        document.Paths["/events"] = new OpenApiPathItem
        {
            Operations = new Dictionary<HttpMethod, OpenApiOperation>
            {
                [HttpMethod.Get] = operation,
            },
        };

        return Task.CompletedTask;
    }
}

/// <summary>
/// Marks every operation (except <c>GET /health</c>) as requiring the <c>ApiKey</c> scheme and adds the
/// <c>401</c> a wrong/missing token produces.
/// </summary>
public sealed class OpenApiTokenRequirementTransformer : IOpenApiOperationTransformer
{
    public Task TransformAsync(
        OpenApiOperation operation,
        OpenApiOperationTransformerContext context,
        CancellationToken cancellationToken)
    {
        // The health check stays anonymous, so it gets neither the 401 response nor a security
        // requirement.
        if (IsHealthCheck(context))
        {
            return Task.CompletedTask;
        }

        var errorSchema = new OpenApiSchemaReference("ErrorDto", context.Document);

        operation.Responses ??= new OpenApiResponses();
        // Assigned by key, so an existing 401 on the operation is replaced rather than duplicated.
        operation.Responses["401"] = new OpenApiResponse
        {
            Description = "A valid X-Benchlab-Token header is required.",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType { Schema = errorSchema },
            },
        };

        var schemeReference = new OpenApiSecuritySchemeReference(OpenApiTokenSecuritySchemeTransformer.SchemeId, context.Document);
        operation.Security ??= new List<OpenApiSecurityRequirement>();
        // Appended, not replaced: any requirement already on the operation remains as an
        // alternative.
        operation.Security.Add(new OpenApiSecurityRequirement
        {
            [schemeReference] = [],
        });

        return Task.CompletedTask;
    }

    private static bool IsHealthCheck(OpenApiOperationTransformerContext context)
    {
        // RelativePath has no leading slash, so "health" matches the /health route; the comparison
        // ignores case.
        return string.Equals(context.Description.RelativePath, "health", System.StringComparison.OrdinalIgnoreCase)
            && string.Equals(context.Description.HttpMethod, "GET", System.StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>
/// Publishes numeric schemas as plain numbers: the <c>string</c> alternative is removed from the type,
/// and the <c>pattern</c> keyword is dropped from every integer or number schema.
/// </summary>
public sealed class OpenApiLenientNumberSchemaTransformer : IOpenApiSchemaTransformer
{
    public Task TransformAsync(
        OpenApiSchema schema,
        OpenApiSchemaTransformerContext context,
        CancellationToken cancellationToken)
    {
        var type = schema.Type;
        if (type is null)
        {
            return Task.CompletedTask;
        }

        // A schema may carry a combination of type keywords in OAS 3.1; a number that is also accepted
        // as a string materializes as ["number", "string"].
        var bits = type.Value;

        // Example: Number | String becomes Number; String alone becomes no bits and is left by the
        // next check.
        var stripped = bits & ~JsonSchemaType.String;

        // Schemas without a numeric type, including plain strings, keep their type and pattern.
        if ((stripped & (JsonSchemaType.Integer | JsonSchemaType.Number)) == 0)
        {
            return Task.CompletedTask;
        }

        // Only writes when a string bit was actually present, leaving other numeric schemas' types
        // as they were.
        if (stripped != bits)
        {
            schema.Type = stripped;
        }

        // A pattern only constrains the string form, so it is meaningless once the type is purely
        // numeric.
        schema.Pattern = null;

        return Task.CompletedTask;
    }
}
