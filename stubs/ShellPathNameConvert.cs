// Stand-in for the outside ShellPathNameConvert library, which wraps the Windows call that gives
// a file's 8.3 short path. The file systems here have no short names, so an existing file's short
// path is its full path, and a missing file gives an empty string, as the Windows call gives nothing.
using System.IO;

namespace ShellPathNameConvert
{
	public class Convert
	{
		public static string ToShortPathName( string longPath )
		{
			return File.Exists( longPath ) ? Path.GetFullPath( longPath ) : "";
		}
	}
}
