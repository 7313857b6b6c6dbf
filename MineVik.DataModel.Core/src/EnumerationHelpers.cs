/*
 * Maps a text entity code to an enumEntityType value.
 */
using System;

namespace MineVik.DataModel.Core
{
    public static class EnumerationHelpers
    {
        /// <summary>
        /// Upper-cases the code before comparing, so "Bill" becomes "BILL" and returns
        /// BillingParty; any code other than the four listed, including an empty one, returns
        /// NonPatient, and a null code throws NullReferenceException.
        /// </summary>
        public static enumEntityType EntityTypeFromCode(string code)
        {
            string code_uc = code.ToUpper();

            if (code_uc == "PAT")
                return enumEntityType.Patient;
            if (code_uc == "BILL")
                return enumEntityType.BillingParty;
            if (code_uc == "DOC")
                return enumEntityType.Doctor;
            if (code_uc == "EMP")
                return enumEntityType.Employee;

            return enumEntityType.NonPatient;
        }
    }
}
