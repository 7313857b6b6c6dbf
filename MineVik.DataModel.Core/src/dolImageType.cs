/*
 * Numeric image type codes, mostly grouped in blocks of ten by kind, with Patient_Default at -1.
 */
namespace MineVik.DataModel.Core
{
    public enum dolImageType
    {
        Patient_Default = -1,
        Digitized_3D_Lateral = 0,
        Digitized_Xray_Lateral = 1,
        Digitized_3D_Frontal = 2,
        Digitized_Xray_Frontal = 3,
        Digitized_Arch = 4,
        Facial_Lateral = 10,
        Facial_Frontal = 12,
        Facial_Frontal_Smiling = 13,
        Intraoral_Right = 20,
        Intraoral_Left = 21,
        Intraoral_Center = 22,
        Occlusal_Upper = 23,
        Occulsal_Lower = 24,
        /// <summary>
        /// Misc_15 is declared here, but its value, 76, lies outside the 20 to 24 range of the
        /// members around it.
        /// </summary>
        Misc_15 = 76,
        Model_Right = 30,
        Model_Left = 31,
        Model_Center = 32,
        Model_Upper = 33,
        Model_Lower = 34,
        Forecast_1 = 40,
        Forecast_2 = 41,
        Forecast_3 = 42,
        Forecast_4 = 43,
        Forecast_5 = 44,
        Forecast_6 = 45,
        Forecast_7 = 46,
        Forecast_8 = 47,
        Xray_Lateral = 50,
        /// <summary>
        /// Values are explicit, so declaring Xray_Panoramic (51) after Xray_Frontal (52) changes no
        /// value.
        /// </summary>
        Xray_Frontal = 52,
        Xray_Panoramic = 51,
        Xray_Upper = 53,
        Xray_Lower = 54,
        Xray_Right_Periapical = 55,
        Xray_Center_Periapical = 56,
        Xray_Left_Periapical = 57
    }
}
