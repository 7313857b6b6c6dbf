/*
 * Defines data carriers for patient image capture. PatientImageCaptureUploadCollection groups
 * upload items under one patient ID and one timepoint ID, and PatientImageCaptureImage holds
 * thumbnail bytes with a timepoint code, image type and pixel size. PatientImageCaptureItem is a
 * bindable grid image: each notifying setter stores the value and raises PropertyChanged with the
 * property's name only when the new value differs from the stored one.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using MineVik.MineVik.Interfaces;

namespace MineVik.MineVik.Models
{
    public class PatientImageCaptureUploadCollection
    {
        public string PatientId { get; set; }
        public string TimepointId { get; set; }
        public System.Collections.Generic.List<PatientImageUploadItem> UploadList { get; set; }
    }

    public class PatientImageCaptureImage
    {
        public byte[] ThumbImage { get; set; }

        public short TimepointCode { get; set; }

        public int ImageType { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class PatientImageCaptureItem : IImageGridImage, INotifyPropertyChanged
    {
        private byte[] image_data;
        private byte[] prev_image;
        private double width;
        private double height;
        private bool is_selected;
        private string image_name;

        public byte[] ImageData
        {
            get { return image_data; }
            set
            {
                // Arrays are compared by reference: assigning a new array with identical bytes
                // still notifies, while changing bytes inside the current array raises nothing.
                if (image_data != value)
                {
                    image_data = value;
                    OnPropertyChanged("ImageData");
                }
            }
        }

        public byte[] PrevImageData
        {
            get { return prev_image; }
            set
            {
                if (prev_image != value)
                {
                    prev_image = value;
                    OnPropertyChanged("PrevImageData");
                }
            }
        }

        public double Width
        {
            get { return width; }
            set
            {
                // Doubles are compared exactly, so any change in size, however small, raises
                // PropertyChanged.
                if (width != value)
                {
                    width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        public double Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        public bool IsSelected
        {
            get { return is_selected; }
            set
            {
                if (is_selected != value)
                {
                    is_selected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public string ImageName
        {
            get { return image_name; }
            set
            {
                if (image_name != value)
                {
                    image_name = value;
                    OnPropertyChanged("ImageName");
                }
            }
        }

        /// <summary>
        /// Index and IsNew are plain auto-properties that raise no PropertyChanged, so bound views
        /// do not see their changes.
        /// </summary>
        public int Index { get; set ; }

        public bool IsNew { get; set; }

        /// <summary>
		/// Property changed event handler
		/// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// On property changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
