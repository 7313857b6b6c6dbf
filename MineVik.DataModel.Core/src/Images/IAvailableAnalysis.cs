/*
 * An analysis known only by its name string.
 */
namespace MineVik.DataModel.Core.Images
{
    public interface IAvailableAnalysis
    {
        string Name { get; set; }
    }
}
