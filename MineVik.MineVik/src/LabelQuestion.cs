using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// A questionnaire label: text only, no answer.
    /// </summary>
    public class LabelQuestion : CardQuestion
    {
        public LabelQuestion()
        {
            SetCardLayout(new StackLayout { Padding = 15, Children = { label } });
        }
    }
}
