/*
 * Static helpers for formatting lists and time spans as text, shuffling, reading and writing text
 * files under persistentDataPath, building timestamped filenames, rounding down to multiples and
 * re-indenting JSON. The file helpers catch and log exceptions instead of throwing them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A utility class containing data conversion static methods
/// </summary>
public static class Utils {
	/*
		Usage:
		var list = new List<Int16> { 1, 3, 5, 7 };
		string contents = Utils.GetContents<Int16>(list);
	*/
	public static string GetContents<T>( IEnumerable<T> list, string heading = "", string delimiter = "\n" ) {
		// Every item, the last one included, is followed by the delimiter: items 1 and 3 give
		// "1\n3\n" after the heading. A null list returns just the heading.
		string contents = heading;
		if( list == null ) return contents;
		
		foreach( T item in list )
			contents += item + delimiter;
		
		return contents;
	}
	
	public static string GetBools( IEnumerable<bool> list ) {
		string contents = string.Empty;
		foreach( bool item in list )
			contents += (item ? "<color=white>T</color> " : ". ");
		return contents;
	}
	
	public static string GetMinutesSeconds( TimeSpan timeSpan ) {
		// Minutes come from TotalMinutes, so 75 minutes 5 seconds prints 75:05 rather than
		// wrapping at the hour.
		return string.Format("{0:0}:{1:00}",
			(int)timeSpan.TotalMinutes,
			timeSpan.Seconds);
	}

	public static string GetHoursMinutesSeconds( TimeSpan timeSpan ) {
		// From one hour up, 1 h 2 min 3 s prints 1:02:03.
		if( timeSpan.TotalHours >= 1 ) {
			return string.Format("{0:0}:{1:00}:{2:00}",
				(int)timeSpan.TotalHours,
				timeSpan.Minutes,
				timeSpan.Seconds);
		} else {
			return GetMinutesSeconds( timeSpan );
		}
	}
	
	public static void Shuffle<T> (IList<T> list, int startIndex = 0)
	{
		if( list == null )
		{
			Debug.LogError("Cannot Utils.Shuffle(), list is NULL!\n");
			return;
		}
		
		// An empty list also stops here, since any start index is then out of range.
		if( startIndex >= list.Count ||
			startIndex < 0 )
		{
			Debug.LogErrorFormat("Cannot Utils.Shuffle() list of {0} starting at index {1}!\n", list.Count, startIndex );
			return;
		}
		
		// Fisher–Yates from startIndex: each position swaps with itself or a later one. The last
		// position is skipped because nothing after it is left to swap with.
		for( int i = startIndex; i < list.Count - 1; i++ )
		{
			int 	j = UnityEngine.Random.Range( i, list.Count );// UnityEngine.Random.Range will exclude max so i does not have to increment
			
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}
	
	public static void WriteTextFile( string text, string filename, string path = "", bool log = false ) {
		// An empty filename or path falls back to a default. Exceptions are only logged, so a
		// caller cannot detect a failed write.
		if( filename == string.Empty )
			filename = "WriteTextFile.txt";
		
		if( path == string.Empty )
			path = Application.persistentDataPath;
			
		string 			filepath	= Path.Combine(path, filename);
		
		if( log )
			Debug.Log( ("Writing " + filepath + "\n" + Time.time + "\n" + text) );
		
		try {
			using( TextWriter tw = new StreamWriter( filepath ) )
			{
				tw.Write ( text );
			}
			
			// Called once the writer is closed, so the scan finds all of the text.
			RefreshAndroidFile( filepath );
		} catch( Exception e ) {
			Debug.LogError( e );
		}
	}
	
	public static void ReadTextFile( out string text, string filename, string path = "" ) {
		if (path == string.Empty)
			path = Application.persistentDataPath;
			
		// Path.Combine with an empty filename returns path unchanged, so a full file path may be
		// passed as path.
		string 			filepath	= Path.Combine(path, filename);
		
		Debug.Log ("Reading \n" + filepath );
		
		try {
			using (TextReader tr = new StreamReader(filepath))
			{ text = tr.ReadToEnd (); }
		} catch (Exception e) {
			Debug.LogError (e);
			// On any read failure the text is empty, which callers parsing JSON see as an
			// unparsable file.
			text = string.Empty;
		}
	}
	
	public static void RefreshAndroidFile( string path )
	{
		if( ! File.Exists( path ) ) return;

		// Asks Android's MediaScannerConnection to scan the file so the media store indexes it and
		// other apps can see it.
		using( AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer") )
			using( AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity") )
				using( AndroidJavaObject ct = jo.Call<AndroidJavaObject>("getApplicationContext") )
					using( AndroidJavaClass jac = new AndroidJavaClass("android.media.MediaScannerConnection") )
						jac.CallStatic( "scanFile", ct, new String[]{path}, null, null );
	}

	/// <summary>
	/// t formats local time; utc formats UTC time.
	/// </summary>
	static string t( string format ) { return DateTime.Now.ToString(format); }
	static string utc( string format ) { return DateTime.UtcNow.ToString(format); }

	public static string GetDate() { return t("yyyy-MM-dd"); }
	public static string GetTime() { return t("HH.mm.ss")+"s"; }

	/// <summary>
	/// Hours, minutes and seconds are separated by the literal letters h and m, so the stamp
	/// contains no colons.
	/// </summary>
	public static string GetTimestampString() { return t("yyyy-MM-dd HH'h'mm'm'ss"); }
	
	/// <summary>
	/// Reads Save.alias, which decrypts the stored value, then adds a space and the timestamp.
	/// </summary>
	public static string GetLogFilename() { return Save.alias
		+" "+GetTimestampString()
		+".txt";
	}
	
	public static int Chunkate( int valueToChunkate, int chunkSize ) {
		// Integer division rounds toward zero: 17 with 5 gives 15, but -7 with 5 gives -5.
		return (valueToChunkate/chunkSize) * chunkSize;
	}
	
	public static float Chunkate( float valueToChunkate, float chunkSize ) {
		// Example: 7.5 with a chunk of 2 gives 3.75, cast to 3, so the result is 6.
		return ((int)(valueToChunkate/chunkSize)) * chunkSize;
	}
	
	public static string JsonIndented( string json )
	{
		// Parsed into Newtonsoft objects and then written back with indentation.
		object	obj = JsonConvert.DeserializeObject( json );
		return	JsonConvert.SerializeObject( obj, Formatting.Indented );
	}
}
