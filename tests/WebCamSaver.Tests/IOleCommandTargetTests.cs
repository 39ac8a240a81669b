/*
 * Checks that OLECMDTEXT marshals to 3 * 4 + 100 * 2 = 212 bytes, so its character buffer is laid
 * out inline.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace WebCamSaver.Tests
{
	public class IOleCommandTargetTests
	{
		[Fact]
		public void TheCommandTextMarshalsWithItsBufferOfAHundredCharacters()
		{
			// Three counts, then 100 UTF-16 characters inline
			Assert.Equal( 3 * 4 + 100 * 2, Marshal.SizeOf( typeof( OLECMDTEXT ) ) );
		}
	}
}
