/*
 * Numbers the light bar display options, from background choices to which appointment details show
 * and how many columns appear.
 */
using System.Xml.Serialization;

namespace MineVik.MineVik.ViewModels
{
    public enum LightBarSettings
    {
        PriorityBackground = 0,
        MinutesRemainingBackground = 1,
        ShowApptTypeCode = 2,
        ShowApptTypeColor = 3,
        ShowPatientID = 4,
        ShowPatientName = 5,
        ShowAssistantInitials = 6,
        ShowTimers = 7,
        ColumnsDisplayed = 8
    }
}
