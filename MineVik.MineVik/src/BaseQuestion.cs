using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Base view of a questionnaire question; CardQuestion puts the question card in its Content.
    /// </summary>
    public class BaseQuestion : ContentView
    {
    }
}
