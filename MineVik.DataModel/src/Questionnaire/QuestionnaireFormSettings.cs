/*
 * Declares the enums that questionnaire form settings use. Each XmlEnum attribute fixes the text
 * XmlSerializer writes and reads for a member, so a member can be renamed while its attribute
 * keeps stored XML readable.
 */
using System.Xml.Serialization;

namespace MineVik.DataModel.Questionnaire
{
    /// <summary>
    /// Members without explicit values take 0 to 4 in declaration order.
    /// </summary>
    public enum eSource
    {
        [XmlEnum("Unknown")]
        Unknown,

        [XmlEnum("Conversion")]
        Conversion,

        [XmlEnum("Desktop")]
        Desktop,

        [XmlEnum("iPad")]
        iPad,

        [XmlEnum("AnywhereMisario")]
        AnywhereMisario,

        /// <summary>
        /// NotReturnedYet is set to 99, leaving room for new sources after AnywhereMisario (4)
        /// without a number clash.
        /// </summary>
        [XmlEnum("NotReturnedYet")]
        NotReturnedYet = 99,
    }
    public enum eFontSize
    {
        [XmlEnum("Small")]
        Small,
        [XmlEnum("Medium")]
        Medium,
        [XmlEnum("Large")]
        Large,
    }
    /// <summary>
    /// Unknown has no XmlEnum, so XmlSerializer falls back to the member name "Unknown".
    /// </summary>
    public enum eToGender { Unknown = 0, [XmlEnum("Male")]Male = 1, [XmlEnum("Female")]Female = 2, [XmlEnum("All")]All = 3 };

    public enum eOrientation
    {
        [XmlEnum("Horizontal")]
        Horizontal,
        [XmlEnum("Vertical")]
        Vertical
    }
    /// <summary>
    /// Values are implicit, 0 through 8. Inserting a member mid-list shifts the numbers of those
    /// after it, which matters wherever the value is stored as an integer.
    /// </summary>
    public enum eQuestionnaireControlType
    {
        [XmlEnum("CheckedListBox")]
        CheckedListBox,
        [XmlEnum("RadioButton")]
        RadioButton,
        [XmlEnum("ComboBox")]
        ComboBox,
        [XmlEnum("DateValueTextBox")]
        DateValueTextBox,
        [XmlEnum("DateValueCalendarControl")]
        DateValueCalendarControl,
        [XmlEnum("TextBox")]
        TextBox,
        [XmlEnum("ToothPicker")]
        ToothPicker,
        [XmlEnum("GroupBox")]
        GroupBox,
        [XmlEnum("Label")]
        Label
    }

    public enum eMapToField
    {
        [XmlEnum("None")]
        None,
    }

    public enum eSignatureType
    {
        /// <summary>
        /// Stored XML holds this exact attribute text, so a member and its attribute must not be
        /// respelled together.
        /// </summary>
        [XmlEnum("Othodontist_Signature")]
        Othodontist_Signature,
        [XmlEnum("Employee_Signature")]
        Employee_Signature,
        [XmlEnum("Patient_Signature")]
        Patient_Signature,
        [XmlEnum("Billing_Party_Signature")]
        Billing_Party_Signature
    }
}
