// Stand-in for the Java.* part of Mono.Android (java.lang, java.io, java.nio, java.util as bound
// for .NET): the members the Android parts call, done with .NET types.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		static long s_next;
		IntPtr _handle;

		/// <summary>
		/// The handle is only a per-instance counter value, not a JNI reference to a Java object as
		/// in Mono.Android.
		/// </summary>
		public Object() { _handle = new IntPtr(System.Threading.Interlocked.Increment(ref s_next)); }
		public Object(IntPtr handle, JniHandleOwnership transfer) { _handle = handle; }

		public IntPtr Handle => _handle;
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// This is a plain .NET cast that gives null when this object is not a T. Mono.Android's
		/// JavaCast casts the Java instance and throws when it is not of that type.
		/// </summary>
		public T JavaCast<T>() where T : class => this as T;

		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		/// <summary>
		/// Only marks the object disposed. Mono.Android's Dispose also releases the object's JNI
		/// reference.
		/// </summary>
		protected virtual void Dispose(bool disposing) { IsDisposed = true; }
	}

	public interface ICharSequence { }

	public class String : Object, ICharSequence
	{
		readonly string _value;
		public String(string value) { _value = value; }
		public override string ToString() => _value;
	}

	public interface IRunnable { void Run(); }

	public class Runnable : Object, IRunnable
	{
		readonly Action _action;
		public Runnable(Action action) { _action = action; }
		public void Run() => _action?.Invoke();
	}

	public class Integer : Object
	{
		readonly int _value;
		public Integer(int value) { _value = value; }
		public int IntValue() => _value;
		public override string ToString() => _value.ToString();
	}

	public static class Double
	{
		public static long DoubleToRawLongBits(double value) => BitConverter.DoubleToInt64Bits(value);
		public static double LongBitsToDouble(long bits) => BitConverter.Int64BitsToDouble(bits);
	}

	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	public class Class : Object
	{
		public System.Type Type { get; }
		Class(System.Type type) { Type = type; }
		public static Class FromType(System.Type type) => new Class(type);
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
	}

	public class OutOfMemoryError : Throwable { }
}

namespace Java.IO
{
	public class IOException : Java.Lang.Throwable
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message) { }
	}

	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public File(File dir, string name) { Path = System.IO.Path.Combine(dir.Path, name); }
		public File(string dir, string name) { Path = System.IO.Path.Combine(dir, name); }

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public string Name => System.IO.Path.GetFileName(Path);
		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
		/// <summary>
		/// Returns true even when the directory already existed, unlike java.io.File.mkdirs, which
		/// then returns false; a failure throws instead of giving false.
		/// </summary>
		public bool Mkdirs() { System.IO.Directory.CreateDirectory(Path); return true; }
		public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;
		/// <summary>
		/// Deletes only files and returns false for a directory, where java.io.File.delete also
		/// removes an empty directory.
		/// </summary>
		public bool Delete()
		{
			if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
			return false;
		}

		public bool SetLastModified(long time)
		{
			if (!Exists()) return false;
			System.IO.File.SetLastWriteTimeUtc(Path, DateTimeOffset.FromUnixTimeMilliseconds(time).UtcDateTime);
			return true;
		}

		/// <summary>
		/// Changes no permissions and ignores its arguments; the result only says whether the path
		/// exists.
		/// </summary>
		public bool SetReadable(bool readable) => Exists();
		public bool SetReadable(bool readable, bool ownerOnly) => Exists();

		public static File CreateTempFile(string prefix, string suffix, File directory)
		{
			string dir = directory?.Path ?? System.IO.Path.GetTempPath();
			System.IO.Directory.CreateDirectory(dir);
			string path = System.IO.Path.Combine(dir, prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
			System.IO.File.WriteAllBytes(path, new byte[0]);
			return new File(path);
		}

		public override string ToString() => Path;
	}

	public class RandomAccessFile : Java.Lang.Object
	{
		readonly System.IO.FileStream _stream;

		public RandomAccessFile(File file, string mode)
		{
			_stream = new System.IO.FileStream(file.Path, mode.Contains("w") ? System.IO.FileMode.OpenOrCreate : System.IO.FileMode.Open,
				mode.Contains("w") ? System.IO.FileAccess.ReadWrite : System.IO.FileAccess.Read);
			Channel = new Java.Nio.Channels.FileChannel(_stream);
		}

		public Java.Nio.Channels.FileChannel Channel { get; }
		public void Close() => _stream.Dispose();
	}
}

namespace Java.Nio
{
	public class Buffer : Java.Lang.Object
	{
		protected byte[] _data;
		protected int _position;
		public int Capacity() => _data.Length;
		/// <summary>
		/// No range check here, and this buffer has no limit, whereas Java's Buffer.position throws
		/// on a negative value or one past the limit.
		/// </summary>
		public Buffer Position(int newPosition) { _position = newPosition; return this; }
	}

	public class ByteBuffer : Buffer
	{
		public ByteBuffer(byte[] data) { _data = data; }
		public static ByteBuffer Wrap(byte[] data) => new ByteBuffer(data);

		public ByteBuffer Get(byte[] dst)
		{
			Array.Copy(_data, _position, dst, 0, dst.Length);
			_position += dst.Length;
			return this;
		}

		public ByteBuffer Put(byte[] src)
		{
			Array.Copy(src, 0, _data, _position, src.Length);
			_position += src.Length;
			return this;
		}
	}

	public class MappedByteBuffer : ByteBuffer
	{
		internal MappedByteBuffer(byte[] data) : base(data) { }
	}
}

namespace Java.Nio.Channels
{
	public class FileChannel : Java.Lang.Object
	{
		readonly System.IO.FileStream _stream;
		internal FileChannel(System.IO.FileStream stream) { _stream = stream; }

		public sealed class MapMode
		{
			public static readonly MapMode ReadOnly = new MapMode(), ReadWrite = new MapMode();
		}

		public Java.Nio.MappedByteBuffer Map(MapMode mode, long position, long size)
		{
			// The region is copied out, not mapped, so writes to the returned buffer never reach
			// the file; the map mode is ignored.
			if (_stream.Length < position + size) _stream.SetLength(position + size);
			var data = new byte[size];
			_stream.Position = position;
			_stream.ReadExactly(data, 0, (int)size);
			return new Java.Nio.MappedByteBuffer(data);
		}

		public void Close() => _stream.Dispose();
	}
}

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		readonly System.Globalization.CultureInfo _culture;
		Locale(System.Globalization.CultureInfo culture) { _culture = culture; }
		public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
		public override string ToString() => _culture.Name.Replace('-', '_');
	}
}

namespace Java.Interop
{
	/// <summary>Marks a method Java calls by name (layouts' onClick); nothing to do here.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}
}
