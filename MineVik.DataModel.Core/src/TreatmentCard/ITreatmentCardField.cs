/*
 * Defines one treatment card field: code, description, width, type name, required and security
 * flags, and its lookup items.
 */
namespace MineVik.DataModel.Core.TreatmentCard
{
    public interface ITreatmentCardField
    {
        string ID { get; set; }
        string Code { get; set; }
        string Description { get; set; }
        int Width { get; set; }
        string Type { get; set; }
        bool ShowInDOMO { get; set; }
        bool IsRequired { get; set; }
        /// <summary>
        /// LookupSelection and LookupDisplay are plain ints, and their allowed values are not
        /// defined here.
        /// </summary>
        int LookupSelection { get; set; }
        int LookupDisplay { get; set; }
        bool IsSecurityRestricted { get; set; }
        bool PromptForOverride { get; set; }
        bool RequireFingerprint { get; set; }
        bool IsRichText { get; set; }
        bool Continue { get; set; }
        bool PrefillWithApptTypeDesc { get; set; }
        ITreatmentCardFieldLookupItems LookupItems { get; set; }
    }
}
