/*
 * A document tied to one entity, with its type, name, path, share ID and size; EntityType here is
 * the enum, not a text code.
 */
using System;

namespace MineVik.DataModel.Core.Documents
{
    public interface IDocumentItem
    {
        string EntityID { get; set; }
        enumEntityType EntityType { get; set; }
        string Type { get; set; }
        string Name { get; set; }
        string Path { get; set; }
        string DocumentShareID { get; set; }
        long FileSize { get; set; }
    }
}
