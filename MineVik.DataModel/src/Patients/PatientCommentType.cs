using System;

namespace MineVik.DataModel.Patients
{
    /// <summary>
    /// A kind of patient comment.
    /// </summary>
    public class PatientCommentType
    {
        public Guid PctID { get; set; }
        public string PctDescription { get; set; }
    }
}
