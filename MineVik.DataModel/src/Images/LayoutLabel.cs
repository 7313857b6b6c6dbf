namespace MineVik.DataModel.Images
{
    /// <summary>
    /// A label placed on an image layout; LayoutLabelListToLabelListConverter carries lists of
    /// them and reads none of their fields.
    /// </summary>
    public class LayoutLabel
    {
    }
}
