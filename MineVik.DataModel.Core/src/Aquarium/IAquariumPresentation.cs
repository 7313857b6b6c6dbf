/*
 * Contract for one presentation: text metadata, a thumbnail with its file name and last-modified
 * time, the media file's type, name and time, and a list of sources the media can come from.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Core.Images;

namespace MineVik.DataModel.Core.Aquarium
{
    public interface IAquariumPresentation
    {
        string ID { get; set; }
        string Description { get; set; }
        string Keywords { get; set; }
        byte[] ThumbImage { get; set; }
        string ThumbFileName { get; set; }
        System.DateTime ThumbImageLastModified { get; set; }
        /// <summary>
        /// MediaType is an enumPresentationMediaType, whose zero value is Unknown.
        /// </summary>
        enumPresentationMediaType MediaType { get; set; }
        string MediaFileName { get; set; }
        System.DateTime MediaFileLastModified { get; set; }
        string Timepoint { get; set; }
        /// <summary>
        /// Holds a dolImageType name as text, while MisarioImage holds the numeric value.
        /// </summary>
        string MisarioImageType { get; set; }		// See dolImageType.cs
        int MisarioImage { get; set; }			// See dolImageType.cs
        bool IsCustomContent { get; set; }
        string WebLink { get; set; }
        bool HasSound { get; set; }
        /// <summary>
        /// Each source entry is an IAquariumMediaFileSource, giving one place and form in which the
        /// media can be fetched.
        /// </summary>
        System.Collections.Generic.List<IAquariumMediaFileSource> Sources { get; set; }
		/// <summary>
		/// Unlike MisarioImage, this image type value is held as a string.
		/// </summary>
		string MisarioImageTypeNum { get; set; }
    }
}
