/*
 * One source for a presentation's media file: its kind, pixel size, OS setting, key material, and
 * location with login details.
 */
namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumMediaFileSource
    {
        string Name { get; set; }
        /// <summary>
        /// SourceType and CompatibleOS are plain ints, not enumFileSourceType or enumClientOS, so
        /// nothing here limits their range.
        /// </summary>
        int SourceType { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        int CompatibleOS { get; set; }
        string KeyCode { get; set; }
        byte[] Key { get; set; }
        string URL { get; set; }
        string Username { get; set; }
        string Password { get; set; }
    }
}
