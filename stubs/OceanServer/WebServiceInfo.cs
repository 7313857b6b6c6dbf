// Stands in for the server's WebServiceInfo area: the version the client gates its features on
// (seed.json "Server.Version") and the server info of the direct-connect probe, which advertises
// no local address so the client stays on this connection.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace OceanServer
{
    public static class WebServiceInfo
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("/WebServiceInfo/GetVersion", (Store store) => Wire.Xml(store.Version));

            app.MapGet("/WebServiceInfo/GetSecureOceanServerInfo", (HttpContext c, Store store) => Wire.Json(new
            {
                ComputerName = Environment.MachineName,
                LocalIpAddress = string.Empty,
                LocalPort = c.Connection.LocalPort,
                UserName = string.Empty,
                Version = store.Version
            }));
        }
    }
}
