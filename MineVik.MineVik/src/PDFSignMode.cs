namespace MineVik.MineVik
{
    /// <summary>
    /// Document signing modes as DocumentsViewModel.SignMode holds them: staff signs, or the patient
    /// reviews and signs (leaving review needs the passcode).
    /// </summary>
    public enum PDFSignMode
    {
        Staff = 1,
        Review = 2
    }
}
