/*
 * Describes a specialty type by numeric ID, code and description, with a display color whose JSON
 * form is handled by ColorConverter.
 */
namespace MineVik.DataModel.Specialties
{
    using Newtonsoft.Json;
    using Schedule;

    public class SpecialtyType
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        [JsonConverter(typeof(ColorConverter))]
        public Color Color { get; set; }
    }
}
