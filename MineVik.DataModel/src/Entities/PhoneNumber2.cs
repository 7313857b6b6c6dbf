namespace MineVik.DataModel.Entities
{
    using Core.Entities;

    /// <summary>
    /// Adds an SMS-use flag to PhoneNumber.
    /// </summary>
    public class PhoneNumber2 : PhoneNumber, IPhoneNumber2
    {
        public bool UseForSMS { get; set; }
    }
}
