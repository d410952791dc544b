using System;
using System.IO;
using Microsoft.VisualStudio.OLE.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	/// <summary>
	/// A Stream over the OLE stream that Visual Studio hands over for the solution user options
	/// (.suo), so that BinaryReader and BinaryWriter can read and write it.
	/// </summary>
	public class SSCMVSIPDataStreamReaderWriter : Stream
	{
		private IStream _stream;

		public SSCMVSIPDataStreamReaderWriter(IStream stream)
		{
			_stream = stream;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return true; } }
		public override bool CanWrite { get { return true; } }

		public override long Length
		{
			get
			{
				STATSTG[] stat = new STATSTG[1];
				_stream.Stat(stat, 1); // STATFLAG_NONAME
				return (long)stat[0].cbSize.QuadPart;
			}
		}

		public override long Position
		{
			get { return Seek(0, SeekOrigin.Current); }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			byte[] data = new byte[count];
			uint read;
			_stream.Read(data, (uint)count, out read);
			Array.Copy(data, 0, buffer, offset, (int)read);
			return (int)read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] data = new byte[count];
			Array.Copy(buffer, offset, data, 0, count);
			uint written;
			_stream.Write(data, (uint)count, out written);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			LARGE_INTEGER move = new LARGE_INTEGER();
			move.QuadPart = offset;
			ULARGE_INTEGER[] position = new ULARGE_INTEGER[1];
			// SeekOrigin's values are STREAM_SEEK_SET, _CUR and _END.
			_stream.Seek(move, (uint)origin, position);
			return (long)position[0].QuadPart;
		}

		public override void SetLength(long value)
		{
			ULARGE_INTEGER size = new ULARGE_INTEGER();
			size.QuadPart = (ulong)value;
			_stream.SetSize(size);
		}

		public override void Flush()
		{
			_stream.Commit(0);
		}
	}
}
