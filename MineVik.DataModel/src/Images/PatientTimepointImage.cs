/*
 * Groups an image's information with its thumbnail bytes, its size and a loaded flag, with no
 * logic of its own.
 */
using MineVik.DataModel.Core.Images;

namespace MineVik.DataModel.Images
{
    public class PatientTimepointImage : IPatientTimepointImage
    {
        #region Data members
        private IImageInfo2 _ImageInfo;
        private byte[] _ThumbImage;
        /// <summary>
        /// Starts as false; it is changed only by code that assigns the IsLoaded property.
        /// </summary>
        private bool _IsLoaded = false;
        private int _Width;
        private int _Height;
        #endregion

        public bool IsLoaded
        {
            get { return this._IsLoaded; }
            set { this._IsLoaded = value; }
        }
        public byte[] ThumbImage
        {
            get { return this._ThumbImage; }
            set { this._ThumbImage = value; }
        }
        public IImageInfo2 ImageInfo
        {
            get { return this._ImageInfo; }
            set { this._ImageInfo = value; }
        }
        public int Width
        {
            get { return this._Width; }
            set { this._Width = value; }
        }
        public int Height
        {
            get { return this._Height; }
            set { this._Height = value; }
        }

    }
}
