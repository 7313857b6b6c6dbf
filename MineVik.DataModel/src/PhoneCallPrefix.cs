namespace MineVik.DataModel
{
    #region USING STATEMENTS

    #endregion

    /// <summary>
    /// Phone call prefix.
    /// </summary>
    public class PhoneCallPrefix
    {
        /// <summary>
        /// Prefix string.
        /// </summary>
        public string Prefix { get; set; }

    }
}
