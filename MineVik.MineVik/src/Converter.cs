/*
 * Two binding helpers for aquarium items. A one-way converter turns an AquariumShareStatus into
 * true unless it is None. A template selector gives movable AquariumPresentationItem entries the
 * shareable movable cell template and all other entries the plain aquarium cell template.
 */
using System;
using System.Globalization;
using MineVik.DataModel;
using MineVik.MobileShared.Models;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class AquariumPresentationStatusConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool state = false;
			// The unboxing cast throws if value is not an AquariumShareStatus.
			if ((AquariumShareStatus)value != AquariumShareStatus.None) 
			{
				state = true;
			}
			return state;
		}
			
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

    public class AquariumPatientTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AquariumTemplate { get; set; }
		public DataTemplate AquariumShareTemplate { get; set; }


        public AquariumPatientTemplateSelector()
        {
            AquariumTemplate = new DataTemplate(typeof(AquariumCell));
            AquariumShareTemplate = new DataTemplate(typeof(AquariumShareableMovableCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any non-null item of another type makes this cast throw InvalidCastException.
            var ptceItem = (AquariumPresentationItem)item;
            if (ptceItem.IsMovable)
            {
				return AquariumShareTemplate;
            }
			else
			{
                return AquariumTemplate;
            }
        }
    }

}
