namespace MineVik.MineVik
{
    /// <summary>
    /// Questionnaire modes as the view models hold them (an int): 1 is staff mode, 2 patient mode,
    /// where the device is in the patient's hands and leaving the mode needs the passcode.
    /// </summary>
    public static class QuestionnaireMode
    {
        public const int Patient = 2;
    }
}
