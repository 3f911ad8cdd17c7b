/*
 * Predicates on files and directories that accept null: each returns false for null or a missing
 * entry. IsFile means an existing non-directory, and IsVisible means an existing entry without the
 * Hidden attribute.
 */
using System.IO;

namespace SylaNia.View
{
	public static class FileSystemInfoExtensions
	{
		public static bool IsValid( this FileSystemInfo fsi )
		{
			return fsi != null && fsi.Exists;
		}

		public static bool IsDirectory( this FileSystemInfo fsi )
		{
			return IsValid( fsi ) && ( fsi.Attributes & FileAttributes.Directory ) == FileAttributes.Directory;
		}

		public static bool IsFile( this FileSystemInfo fsi )
		{
			return IsValid( fsi ) && !IsDirectory( fsi );
		}

		public static bool IsHidden( this FileSystemInfo fsi )
		{
			return IsValid( fsi ) && ( fsi.Attributes & FileAttributes.Hidden ) == FileAttributes.Hidden;
		}

		public static bool IsVisible( this FileSystemInfo fsi )
		{
			return IsValid( fsi ) && !IsHidden( fsi );
		}
	}
}
