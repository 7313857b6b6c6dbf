namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// An image offered for attaching. Selected and Number (its place in the selection order, as
	/// text) notify, so the preview tile follows them.
	/// </summary>
	public class GalleryPreviewItem : BaseModel
	{
		bool selected;
		string number;

		public byte[] Image { get; set; }

		public byte[] ThumbImage { get; set; }

		public string Path { get; set; }

		public bool Selected
		{
			get { return selected; }
			set
			{
				if (selected != value)
				{
					selected = value;
					OnPropertyChanged("Selected");
				}
			}
		}

		public string Number
		{
			get { return number; }
			set
			{
				if (number != value)
				{
					number = value;
					OnPropertyChanged("Number");
				}
			}
		}
	}
}
