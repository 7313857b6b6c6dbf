namespace MineVik.MobileShared.Views
{
    /// <summary>
    /// Very simple use. It autoexends the size of the editor
    /// based on the amount of text present
    /// </summary>
    public class ExpandableBorderedEditor : BorderedEditor
    {
        public ExpandableBorderedEditor()
        {
            this.TextChanged += delegate(object sender, Xamarin.Forms.TextChangedEventArgs e)
            {
                // Each text change forces a new measure, so the height can follow the text.
                InvalidateMeasure();
            };
        }
    }
}
