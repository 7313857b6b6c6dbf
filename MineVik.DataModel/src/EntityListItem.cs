namespace MineVik.DataModel
{
    #region USING STATEMENTS

    #endregion

    /// <summary>
    /// Serializable employee information item
    /// </summary>
    public class EntityListItem
    {
        #region PROPERTIES
        /// <summary>
        /// Employee ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Employee name
        /// </summary>
        public string Name { get; set; }
        #endregion
    }
}
