using System;
using MineVik.DataModel.Core;

namespace MineVik.DataModel.Schedule
{
    /// <summary>
    /// Enumerates the type of reservation used in the Expo system (schedule).
    /// </summary>
    public enum ReservationType
    {
        Type = 0,
        Class = 1,
        Closed = 2
    }

    public enum StatusColorOptions : byte
    {
        UseDefaultColor = 0,
        UseDoctorTreatingColor = 1,
        UseDoctorAttentionColor = 2,
        UseDoctorImmediateAttentionColor = 3,
        UseAssistantTreatingColor = 4,
        UseAssistantAttentionColor = 5,
        UseAssistantImmediateAttentionColor = 6,
    }
}
