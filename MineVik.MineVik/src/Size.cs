/*
 * Scales phone-sized measurements for other device idioms. Phones keep the given values, and any
 * other idiom multiplies them by 1.5.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public static class Size
    {
        public static double DeviceFontSize(double phone_value)
        {
            // For example, 14 stays 14 on a phone and becomes 21 on a tablet.
            return Device.Idiom == TargetIdiom.Phone ? phone_value : phone_value * 1.5;
        }

        public static double DeviceDimensionSize(double phone_value)
        {
            return Device.Idiom == TargetIdiom.Phone ? phone_value : phone_value * 1.5;
        }

        /// <summary>
        /// A value of -1 means "not given". When pv_two is given, all four sides are used as
        /// passed, so callers should supply pv_three and pv_four too.
        /// </summary>
        public static Thickness DeviceThickness(double pv_one, double pv_two = -1, double pv_three = -1, double pv_four = -1)
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if(pv_two != -1)
                {
                    return new Thickness(pv_one, pv_two, pv_three, pv_four);
                }
                else
                {
                    // With only pv_one given, the same value applies to all four sides.
                    return new Thickness(pv_one);
                }
            }

            var multiple = 1.5;
            
            if (pv_two != -1)
            {
                // For example, (4, 8, 4, 8) becomes (6, 12, 6, 12) off phone.
                return new Thickness(pv_one * multiple, pv_two * multiple, pv_three * multiple, pv_four * multiple);
            }
            
            return new Thickness(pv_one * multiple);
        }
    }
}
