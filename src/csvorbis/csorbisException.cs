/*
 * Library exception type that prefixes messages with "csorbis: ".
 */
namespace csvorbis
{
	using System;

	public class csorbisException : Exception
	{
		public csorbisException()
		{
		}

		public csorbisException(string s)
			: base("csorbis: " + s)
		{
		}
	}
}
