// Stands in for the server's EntityHistory and EntityContacts areas (notes/server.md §2.7, JSON): an
// entity's history (letters, e-mails and other documents sent to it: seed "EntityHistory", each
// dated by Day and Time) and its contacts (seed "EntityContacts", e.g. a doctor's office staff).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel.Entities;

namespace OceanServer
{
    public static class EntityContacts
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            // Newest first.
            app.MapGet("/EntityHistory/GetEntityHistoryInfoList", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                    return Wire.Json(store.Rows("EntityHistory").Where(h => Rows.Same(h["EntityID"], Wire.Query(c, "entityId"))).Select(h =>
                    {
                        History history = Rows.As<History>(h);
                        history.Datetime = history.DateCreated = Rows.Date(h["Start"]);
                        return history;
                    }).OrderByDescending(h => h.Datetime).ToList());
            });

            app.MapGet("/EntityContacts/GetEntityContactInfoList", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                    return Wire.Json(store.Rows("EntityContacts").Where(e => Rows.Same(e["RecordId"], Wire.Query(c, "entityId"))).Select(Rows.As<Contact>).ToList());
            });

            app.MapGet("/EntityContacts/GetEntityContactInfo", (HttpContext c, Store store) =>
            {
                lock (store.Sync)
                {
                    JsonObject contact = store.Rows("EntityContacts").FirstOrDefault(e => Rows.Same(e["EntityContactId"], Wire.Query(c, "entityContactId")));
                    return Wire.Json(contact == null ? null : Rows.As<Contact>(contact));
                }
            });
        }
    }
}
