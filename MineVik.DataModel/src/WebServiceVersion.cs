/*
 * Stores a four-part version number as public fields marked for data-contract serialization. It
 * can be built from a version string or a System.Version, or left at zero.
 */
namespace MineVik.DataModel
{
    #region USING STATEMENTS
    using System;
    using System.Runtime.Serialization;
    #endregion

    /// <summary>
    /// Data object for storing web service version.
    /// </summary>
    [DataContract(Name = "WebServiceVersion", Namespace = "")]
   public class WebServiceVersion
    {
       [DataMember]
       public Int32 Major;
       [DataMember]
       public Int32 Minor;
       [DataMember]
       public Int32 Build;
       [DataMember]
       public Int32 Revision;
     #region CONSTRUCTORS
       /// <summary>
       /// The string goes through System.Version's parser: "2.1" gives Major 2, Minor 1, and Build
       /// and Revision of -1, since Version reports absent parts as -1. Malformed text throws.
       /// </summary>
       public WebServiceVersion(String version) : this(new Version(version))
       {
       }

       public WebServiceVersion(Version version)
       {
           Major = version.Major;
           Minor = version.Minor;
           Build = version.Build;
           Revision = version.Revision;
       }

       /// <summary>
       /// Leaves all four fields at 0.
       /// </summary>
       public WebServiceVersion()
       {
       }

     #endregion
    }
}
