namespace MineVik.DataModel.PatientSignIn
{
    /// <summary>
    /// How patients sign in at a location: by picking their appointment from a list, or by typing
    /// name and birth date.
    /// </summary>
    public enum PatientSignInDevice
    {
        Kiosk,
        Keyboard
    }
}
