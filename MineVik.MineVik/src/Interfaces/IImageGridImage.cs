/*
 * Grid image: current and previous bytes plus a width and height.
 */
using System;

namespace MineVik.MineVik.Interfaces
{
    public interface IImageGridImage
    {
		Byte[] ImageData { get; set; }
		Byte[] PrevImageData { get; set; }
		Double Width { get; set; }
		Double Height { get; set; }
	}
}
