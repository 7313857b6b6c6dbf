using System;

namespace MineVik.MineVik.Interfaces
{
    /// <summary>
    /// This interface is populated by an object within the iOS target
    /// This object helps us launch and quit the unity exe framework from the Xamarin.Forms layer
    /// </summary>
    public interface IUnityFrameworkWrapper
    {

        /// <summary>
        /// Call to prepare unity framework with our data.
        /// </summary>
        void InitUnity();

        /// <summary>
        /// This causes Unity to actually display
        /// </summary>
        void ShowUnity();

        /// <summary>
        /// goName names the target object, functionName the method called on it, and msg is passed
        /// as its single string argument.
        /// </summary>
        void SendMessageToGOWithName(string goName, string functionName, string msg);

        void Unload();

        void Quit();

        /// <summary>
        /// Raised when the embedded view is left, so the Forms layer can take back the screen.
        /// </summary>
        event EventHandler<EventArgs> LeaveUnity;
    }
}
