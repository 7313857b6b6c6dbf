/*
 * Extends SelectableIdItem with a list of image strings that notifies through the base
 * OnPropertyChanged only when a different list instance is assigned; adding to or removing from
 * the same list raises nothing.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.Data.Ocean;
using MineVik.MobileShared.Models;
using MineVik.Utility;

namespace MineVik.MineVik.Models
{
    public class SelectableSequenceItem : SelectableIdItem
    {
        private List<string> images;
        public List<string> ImageItems
        {
            get { return images; }
            set
            {
                if (images != value)
                {
                    images = value;
                    OnPropertyChanged("ImageItems");
                }
            }
        }

        public SelectableSequenceItem() : base()
        {
        }
    }
}
