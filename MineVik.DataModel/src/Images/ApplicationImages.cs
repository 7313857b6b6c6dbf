using MineVik.DataModel.Core;

namespace MineVik.DataModel.Images
{
    /// <summary>
    /// Indicates the type of measurement alignment to apply.
    /// </summary>
    public enum  MeasurementAlignment
    {
        Default = 0,
        Right = 1,
        Center = 2,
        Bottom = 3,
        Baseline = 4,
        Top = 5
    }

    /// <summary>
    /// Indicates the type of face recognizer utilized.
    /// </summary>
    public enum enumFaceRecognizer
    {
        Unknown = 0,
        Eigen = 1,
        Fisher = 2,
        LBPH = 3,
        // Name the patient sign-in page uses.
        Fischer = Fisher,
    }
}
