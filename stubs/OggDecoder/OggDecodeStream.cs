// Stand-in for the OggDecoder library: OggDecodeStream decodes a whole Ogg Vorbis stream with the
// NuGet package NVorbis and reads back as 16-bit little-endian interleaved PCM, as the game's
// NativeUtils.DecodeOGG expects.
using System;
using System.IO;
using NVorbis;

namespace OggDecoder
{
	public class OggDecodeStream : Stream
	{
		MemoryStream mPcm;

		/// <summary>Decodes _source at once; with _leaveOpen false the source is closed afterwards.</summary>
		public OggDecodeStream(Stream _source, bool _leaveOpen)
		{
			mPcm = new MemoryStream();
			using (VorbisReader reader = new VorbisReader(_source, !_leaveOpen))
			{
				float[] buffer = new float[4096 * reader.Channels];
				int read;
				while ((read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0)
				{
					for (int i = 0; i < read; ++i)
					{
						short value = (short)Math.Round(Math.Clamp(buffer[i], -1f, 1f) * 32767f);
						mPcm.WriteByte((byte)(value & 0xff));
						mPcm.WriteByte((byte)((value >> 8) & 0xff));
					}
				}
			}
			mPcm.Position = 0;
		}

		public override long Length { get { return mPcm.Length; } }
		public override long Position { get { return mPcm.Position; } set { mPcm.Position = value; } }
		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return true; } }
		public override bool CanWrite { get { return false; } }
		public override int Read(byte[] _buffer, int _offset, int _count) { return mPcm.Read(_buffer, _offset, _count); }
		public override long Seek(long _offset, SeekOrigin _origin) { return mPcm.Seek(_offset, _origin); }
		public override void Flush() { }
		public override void SetLength(long _value) { throw new NotSupportedException(); }
		public override void Write(byte[] _buffer, int _offset, int _count) { throw new NotSupportedException(); }
	}
}
