using System;
using Xamarin.Forms;


namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// A base layout.
	/// </summary>
	public class BaseLayout : ContentView {
		public event EventHandler<EventArgs> Show;
		public event EventHandler<EventArgs> Dismiss;

		/// <Docs>Creates a new instance of BaseLayout</Docs>
		public BaseLayout () {

		}
        
		/// <summary>
		/// By default this does nothing and raises no event. Subclasses override it and decide
		/// whether to call OnShow.
		/// </summary>
		public virtual void ShowLayout()
		{
            
		}

		/// <summary>
		/// By default this does nothing and never raises Dismiss.
		/// </summary>
		public virtual void DismissLayout()
		{
           
		}

        /// <summary>
        /// Raises the show event.
        /// </summary>
		protected virtual void OnShow()
		{
			if (Show != null)
			{
				Show(this, EventArgs.Empty);
			}
		}

        /// <summary>
        /// Raises the dismiss event.
        /// </summary>
		protected virtual void OnDismiss()
		{
			if (Dismiss != null)
			{
				Dismiss(this, EventArgs.Empty);
			}
		}
	}
}
