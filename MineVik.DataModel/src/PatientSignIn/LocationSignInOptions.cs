namespace MineVik.DataModel.PatientSignIn
{
    /// <summary>
    /// How a location's sign-in screen looks and which input it takes (JSON). Colours are packed
    /// RGB numbers; a text size of 0 means the app's default.
    /// </summary>
    public class LocationSignInOptions
    {
        public enum BackgroundStyle
        {
            Solid,
            Image,
            ImageTranslucent
        }

        public BackgroundStyle BgStyle { get; set; }
        public byte[] ImageData { get; set; }
        public int BackgroundColor { get; set; }
        public int FontColor { get; set; }
        public string PracticeText { get; set; }
        public int PracticeTextSize { get; set; }
        public int PracticeGreetingSize { get; set; }
        public string SignInPromptOverride { get; set; }
        public int ShowMessageSeconds { get; set; }
        public bool DisableQRCode { get; set; }
        public PatientSignInDevice InputDevice { get; set; }
    }
}
