// Stand-in for Xfinium.Pdf as MineVik.MobileShared.Android's PDFUtility calls it, done with PdfPig: a document is read from
// a stream (all of it, wherever the stream stands, as a PDF reader seeks in it), its pages' text
// is searched (regular expressions over the page's letters, each match giving the corners of its
// line fragments), and what is drawn on a page (text, rectangles, JPEG or PNG images) is written
// into the pages when the document is saved. Coordinates are Xfinium's:
// origin at the page's top left, y downwards, text drawn on its baseline. PdfPig writes no
// transparency: a fill alpha of 0 draws nothing (text is written invisible), any other alpha
// draws opaque.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xfinium.Pdf.Graphics;

namespace Xfinium.Pdf
{
	public class PdfFixedDocument
	{
		readonly PdfDocument _document;

		public PdfFixedDocument(Stream stream)
		{
			using (var ms = new MemoryStream())
			{
				if (stream.CanSeek) stream.Position = 0;
				stream.CopyTo(ms);
				_document = PdfDocument.Open(ms.ToArray());
			}
			Pages = new PdfPageCollection(_document.GetPages().Select(p => new PdfPage(p)).ToList());
		}

		public PdfPageCollection Pages { get; }

		public void Save(Stream stream)
		{
			using (var builder = new PdfDocumentBuilder())
			{
				var fonts = new Dictionary<PdfStandardFontFace, PdfDocumentBuilder.AddedFont>();
				foreach (var page in Pages)
				{
					var target = builder.AddPage(_document, page.Number);
					page.Graphics.WriteTo(target, face =>
					{
						if (!fonts.TryGetValue(face, out var font)) fonts[face] = font = builder.AddStandard14Font(Standard14Font.Helvetica);
						return font;
					});
				}
				var bytes = builder.Build();
				stream.Write(bytes, 0, bytes.Length);
			}
		}
	}

	public class PdfPageCollection : IEnumerable<PdfPage>
	{
		readonly List<PdfPage> _pages;
		internal PdfPageCollection(List<PdfPage> pages) { _pages = pages; }
		public int Count => _pages.Count;
		public PdfPage this[int index] => _pages[index];
		public IEnumerator<PdfPage> GetEnumerator() => _pages.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class PdfPage
	{
		internal readonly UglyToad.PdfPig.Content.Page Source;

		internal PdfPage(UglyToad.PdfPig.Content.Page source)
		{
			Source = source;
			Graphics = new PdfGraphics(source.Height);
		}

		internal int Number => Source.Number;
		public double Width => Source.Width;
		public double Height => Source.Height;
		public PdfGraphics Graphics { get; }
	}
}

namespace Xfinium.Pdf.Graphics
{
	/// <summary>
	/// Only Helvetica exists here, unlike Xfinium's face enum, which names all the PDF standard 14
	/// fonts.
	/// </summary>
	public enum PdfStandardFontFace { Helvetica }

	public class PdfRgbColor
	{
		public PdfRgbColor(byte r, byte g, byte b) { R = r; G = g; B = b; }
		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public static PdfRgbColor Black => new PdfRgbColor(0, 0, 0);
		public static PdfRgbColor White => new PdfRgbColor(255, 255, 255);
		public static PdfRgbColor Gray => new PdfRgbColor(128, 128, 128);
		public static PdfRgbColor Yellow => new PdfRgbColor(255, 255, 0);
	}

	public class PdfBrush
	{
		public PdfRgbColor Color { get; set; } = PdfRgbColor.Black;
	}

	public class PdfExtendedGraphicState
	{
		public double FillAlpha { get; set; } = 1;
	}

	public class PdfStandardFont
	{
		public PdfStandardFont(PdfStandardFontFace face, double size) { Face = face; Size = size; }
		public PdfStandardFontFace Face { get; }
		public double Size { get; }
	}

	public class PdfJpegImage
	{
		internal readonly byte[] Data;
		internal readonly bool IsPng;

		public PdfJpegImage(Stream stream)
		{
			using (var ms = new MemoryStream()) { stream.CopyTo(ms); Data = ms.ToArray(); }
			using (var codec = SkiaSharp.SKCodec.Create(new SkiaSharp.SKMemoryStream(Data)))
			{
				if (codec == null) throw new ArgumentException("Not an image");
				Width = codec.Info.Width;
				Height = codec.Info.Height;
				IsPng = codec.EncodedFormat == SkiaSharp.SKEncodedImageFormat.Png;
			}
		}

		public double Width { get; }
		public double Height { get; }
	}

	/// <summary>Records what is drawn on a page, written into it when the document is saved.</summary>
	public class PdfGraphics
	{
		readonly double _pageHeight;
		readonly List<Action<PdfPageBuilder, Func<PdfStandardFontFace, PdfDocumentBuilder.AddedFont>>> _operations =
			new List<Action<PdfPageBuilder, Func<PdfStandardFontFace, PdfDocumentBuilder.AddedFont>>>();
		readonly Stack<double> _saved = new Stack<double>();
		double _fillAlpha = 1;

		internal PdfGraphics(double pageHeight) { _pageHeight = pageHeight; }

		internal void WriteTo(PdfPageBuilder page, Func<PdfStandardFontFace, PdfDocumentBuilder.AddedFont> font)
		{
			foreach (var op in _operations) op(page, font);
		}

		/// <summary>
		/// Only the fill alpha is saved and restored, and a restore with nothing saved is ignored;
		/// Xfinium saves the whole graphics state, such as transforms and clipping.
		/// </summary>
		public void SaveGraphicsState() => _saved.Push(_fillAlpha);
		public void RestoreGraphicsState() { if (_saved.Count > 0) _fillAlpha = _saved.Pop(); }
		public void SetExtendedGraphicState(PdfExtendedGraphicState state) => _fillAlpha = state.FillAlpha;
		/// <summary>
		/// Does nothing, so anything drawn afterwards is still recorded and written; Xfinium's
		/// compresses and closes the page's graphics.
		/// </summary>
		public void CompressAndClose() { }

		PdfRectangle Box(double x, double y, double width, double height)
		{
			double top = Math.Min(y, y + height), bottom = Math.Max(y, y + height);
			double left = Math.Min(x, x + width), right = Math.Max(x, x + width);
			return new PdfRectangle(left, _pageHeight - bottom, right, _pageHeight - top);
		}

		public void DrawRectangle(PdfBrush brush, double x, double y, double width, double height)
		{
			if (_fillAlpha == 0) return;
			var box = Box(x, y, width, height);
			var c = brush.Color;
			_operations.Add((page, font) =>
			{
				page.SetTextAndFillColor(c.R, c.G, c.B);
				page.SetStrokeColor(c.R, c.G, c.B);
				page.DrawRectangle(box.BottomLeft, box.Width, box.Height, 0, true);
				page.ResetColor();
			});
		}

		public void DrawString(string text, PdfStandardFont font, PdfBrush brush, double x, double y)
		{
			var c = brush.Color;
			bool invisible = _fillAlpha == 0;
			var baseline = new PdfPoint(x, _pageHeight - y);
			_operations.Add((page, fonts) =>
			{
				page.SetTextAndFillColor(c.R, c.G, c.B);
				if (invisible) page.SetTextRenderingMode(TextRenderingMode.Neither);
				page.AddText(text, font.Size, baseline, fonts(font.Face));
				if (invisible) page.SetTextRenderingMode(TextRenderingMode.Fill);
				page.ResetColor();
			});
		}

		public void DrawImage(PdfJpegImage image, double x, double y, double width, double height)
		{
			if (_fillAlpha == 0) return;
			var box = Box(x, y, width, height);
			_operations.Add((page, font) =>
			{
				if (image.IsPng) page.AddPng(image.Data, box);
				else page.AddJpeg(image.Data, box);
			});
		}
	}
}

namespace Xfinium.Pdf.Content
{
	[Flags]
	public enum PdfTextSearchOptions { None = 0, CaseSensitive = 1, UseRegularExpression = 2 }

	public class PdfPoint
	{
		public PdfPoint(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
	}

	/// <summary>One line's part of a match; corners are top-left, top-right, bottom-right, bottom-left.</summary>
	public class PdfTextFragment
	{
		internal PdfTextFragment(PdfPoint[] corners) { FragmentCorners = corners; }
		public PdfPoint[] FragmentCorners { get; }
	}

	public class PdfTextSearchResult
	{
		internal PdfTextSearchResult(string text, List<PdfTextFragment> fragments) { Text = text; TextFragments = fragments; }
		public string Text { get; }
		public List<PdfTextFragment> TextFragments { get; }
	}

	public class PdfTextSearchResultCollection : IEnumerable<PdfTextSearchResult>
	{
		readonly List<PdfTextSearchResult> _results;
		internal PdfTextSearchResultCollection(List<PdfTextSearchResult> results) { _results = results; }
		public int Count => _results.Count;
		public PdfTextSearchResult this[int index] => _results[index];
		public IEnumerator<PdfTextSearchResult> GetEnumerator() => _results.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class PdfContentExtractor
	{
		readonly PdfPage _page;
		public PdfContentExtractor(PdfPage page) { _page = page; }

		public PdfTextSearchResultCollection SearchText(string text, PdfTextSearchOptions options)
		{
			var letters = _page.Source.Letters.Where(l => l.Value.Length > 0).ToList();
			var content = new StringBuilder();
			var owner = new List<int>();
			for (int i = 0; i < letters.Count; i++)
				foreach (char ch in letters[i].Value) { content.Append(ch); owner.Add(i); }

			string pattern = (options & PdfTextSearchOptions.UseRegularExpression) != 0 ? text : Regex.Escape(text);
			var regexOptions = (options & PdfTextSearchOptions.CaseSensitive) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase;
			var results = new List<PdfTextSearchResult>();
			foreach (Match match in Regex.Matches(content.ToString(), pattern, regexOptions))
			{
				if (match.Length == 0) continue;
				var used = letters.GetRange(owner[match.Index], owner[match.Index + match.Length - 1] - owner[match.Index] + 1);
				var fragments = used.GroupBy(l => Math.Round(l.StartBaseLine.Y, 1)).Select(line => Fragment(line.ToList())).ToList();
				results.Add(new PdfTextSearchResult(match.Value, fragments));
			}
			return new PdfTextSearchResultCollection(results);
		}

		PdfTextFragment Fragment(List<UglyToad.PdfPig.Content.Letter> line)
		{
			double h = _page.Height;
			double left = line.Min(l => l.GlyphRectangle.Left), right = line.Max(l => l.GlyphRectangle.Right);
			double top = h - line.Max(l => l.GlyphRectangle.Top), bottom = h - line.Min(l => l.GlyphRectangle.Bottom);
			return new PdfTextFragment(new[] { new PdfPoint(left, top), new PdfPoint(right, top), new PdfPoint(right, bottom), new PdfPoint(left, bottom) });
		}
	}
}
