//**************************************************************************
//   FILE:     ModelEnums.cs
//
//   PURPOSE:  Contains global (shared) enums for generic use throughout the app.
//
//**************************************************************************


namespace MineVik.DataModel
{
    /// <summary>
    /// Enumerates screen positions.
    /// </summary>
    public enum ScreenPosition : int
    {
        /// <summary>
        /// TopCenter is 0, not TopLeft, so these values do not follow row-major grid order.
        /// Converting a value to a row and column needs this exact mapping.
        /// </summary>
        TopCenter = 0,
        TopLeft = 1,
        TopRight = 2,
        CenterLeft = 3,
        Center = 4,
        CenterRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        Off = 9
    }

    public enum enumModelTrainingStatus
    {
        Started = 0,
        Completed = 1,
        Failed = 2,
        // Names the patient sign-in page uses.
        Training = Started,
        Error = Failed
    }
}
