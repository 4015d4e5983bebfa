using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Beldero.Utils
{
	public static class FileUtils
	{
		// folder of the project ("<project>/"), the parent of the data folder
		public static string ProjectPath
		{
			get
			{
				string data = Application.dataPath;
				string dir = string.IsNullOrEmpty( data ) ? null : Path.GetDirectoryName( data );
				return string.IsNullOrEmpty( dir ) ? string.Empty : dir.Replace( '\\', '/' ) + "/";
			}
		}

		// the asset database is the editor's: at run time no object has an asset path
		public static string GetAssetPath( Object obj ){
			return string.Empty;
		}

		public static bool AssetExists( Object obj ){
			return !string.IsNullOrEmpty( GetAssetPath( obj ) );
		}

		public static string CurrentScenePath
		{
			get
			{
				return SceneManager.GetActiveScene().path;
			}
		}

		// "a/b.c.png" -> "a/b.c"
		public static string StripExtension( string path ){
			if( string.IsNullOrEmpty( path ) ){
				return path;
			}
			int dot = path.LastIndexOf( '.' );
			int slash = path.LastIndexOfAny( new[] { '/', '\\' } );
			return dot > slash ? path.Substring( 0, dot ) : path;
		}

		// "a/b/c.png" -> "a/b", "c.png" (or "c"); a path ending with "/" is all folder
		public static void SplitPath( string path, out string folder, out string filename, bool with_extension = true ){
			path = path ?? string.Empty;
			int slash = path.LastIndexOfAny( new[] { '/', '\\' } );
			folder = slash >= 0 ? path.Substring( 0, slash ) : string.Empty;
			filename = path.Substring( slash + 1 );
			if( !with_extension ){
				filename = StripExtension( filename );
			}
		}

		// creates the folder (is_file: the folder of the file) if missing
		public static void EnsureDir( string path, bool is_file = false ){
			string dir = is_file ? Path.GetDirectoryName( path ) : path;
			if( !string.IsNullOrEmpty( dir ) && !Directory.Exists( dir ) ){
				Directory.CreateDirectory( dir );
			}
		}
	}
}
