// Stands in for the server's Utility area: the practice's full enrollment number for a short one
// (a prefix of it, dashes ignored); empty when it doesn't match.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace OceanServer
{
    public static class Utility
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/Utility/GetFullEnrollmentNumber", (HttpContext c, Store store) =>
            {
                string full = (string)store.Server["EnrollmentNumber"];
                string shortNumber = (Wire.Query(c, "shortEnrollmentNumber") ?? string.Empty).Replace("-", string.Empty).Trim();
                bool matches = shortNumber.Length > 0 && full.Replace("-", string.Empty).StartsWith(shortNumber, System.StringComparison.OrdinalIgnoreCase);
                return Wire.Json(matches ? full : string.Empty);
            });
        }
    }
}
