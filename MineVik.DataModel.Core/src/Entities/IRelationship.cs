namespace MineVik.DataModel.Core.Entities
{
    /// <summary>
    /// Link to a related entity; EntityType here is the app enum, not the database code.
    /// </summary>
    public interface IRelationship
    {
        string EntityID { get; set; }
        string Description { get; set; }
        enumEntityType EntityType { get; set; }  //Beware - not the exact EntityType Ids from srt_entity or srt_entity_sub.
        string Name { get; set; }
        string IndexName { get; set; }
    }
}
