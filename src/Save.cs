/*
 * Keeps the player's settings and credentials in PlayerPrefs, with alias and password stored
 * encrypted, and holds the high-score list in memory. It also queues result submissions as JSON
 * files in a folder under persistentDataPath. Each stored value is read and written through a
 * static property whose key is an enum member joined with _encryptedBlank. SaveUnsent writes a
 * submission together with the account details current at that moment. TryUploadUnsent pings the
 * server through WebTools and, only on a 200 reply, SendUnsentAllAtOnce posts each queued file
 * with its own stored credentials, and DeleteSuccessfullySent removes each file the server
 * accepted.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;

using UnityEngine.SceneManagement;

public class Save
{
	/// <summary>
	/// Folder of queued submissions; SaveUnsent creates it when needed, and the send methods treat
	/// a missing folder as nothing to send.
	/// </summary>
	public static string unsentPath = Path.Combine(Application.persistentDataPath, "unsent");

	// Constants
	private static string ENCRYPTION_KEY = "ENCRYPTION_KEY_PLACEHOLDER";
	private static string _encryptedBlank = string.Empty;

	// Variables: high schores
	private static List<int> _highScores;
	/// <summary>
	/// Number of entries AchievedScore keeps after adding a new score.
	/// </summary>
	private static readonly int highScoreListSize = 5;



	#region keys:PlayerPrefs keys, KeyText, etc.

	// keys:ConfigKeys enum
	public enum ConfigKey
	{
		BuildVersion,
		OverrideServer,
		UseDevServer,
	}
	// keys:JsonKeys enum
	public enum JsonKey
	{
		submission,
		submissionAccount,
	}
	// keys:PlayerPrefs keys enum
	public enum Key
	{
		alias,
		authCode,
		highscores,
		password,
		sequenceNo,
		serverAddress,
		signedIn,
		unlockAssessments,
		useDevServer,
	}

	#endregion keys:PlayerPrefs keys, KeyText, etc.

	#region save:Fields and properties

	// save:encrypted blank
	private static string encryptedBlank { get { return _encryptedBlank; } }

	// save:alias
	public static string alias
	{
		get
		{
			// A missing key returns _encryptedBlank without decrypting, and a warning is logged.
			if( ! PlayerPrefs.HasKey( Key.alias + _encryptedBlank ) )
			{
				Debug.LogWarning("No playerprefs alias!\n");
				return _encryptedBlank;
			}
			// The value is stored only in encrypted form; the getter reverses it with the same key
			// the setter used.
			return Encryption.Decrypt( PlayerPrefs.GetString( Key.alias + _encryptedBlank, encryptedBlank ), key: ENCRYPTION_KEY );
		}
		set {
			PlayerPrefs.SetString( Key.alias + _encryptedBlank, Encryption.Encrypt( value, key: ENCRYPTION_KEY ) );
		}
	}

	// save:authCode
	public static int authCode
	{
		get {
			// -1 marks that no code is stored; haveAuthCodeCreds accepts only values of zero or
			// more.
			return PlayerPrefs.GetInt( Key.authCode + _encryptedBlank, defaultValue: -1 );
		}
		set {
			PlayerPrefs.SetInt( Key.authCode + _encryptedBlank, value : value );
		}
	}

	// save:has credentials to reauthenticate
	public static bool haveLoginCreds {
		// Checks the raw stored strings without decrypting them; both alias and password must be
		// present and differ from encryptedBlank.
		get {return  	PlayerPrefs.HasKey( Key.alias 		+ _encryptedBlank ) &&
				 		PlayerPrefs.GetString( Key.alias 	+ _encryptedBlank ) != encryptedBlank &&

						PlayerPrefs.HasKey( Key.password 		+ _encryptedBlank ) &&
						PlayerPrefs.GetString( Key.password 	+ _encryptedBlank ) != encryptedBlank;
		}
	}

	// save:authentication credentials
	public static bool haveAuthCodeCreds {
		// Needs login credentials plus an authCode of zero or more, so the -1 default fails this
		// check.
		get {return  	haveLoginCreds   &&

						PlayerPrefs.HasKey( Key.authCode + _encryptedBlank ) &&
						PlayerPrefs.GetInt( Key.authCode + _encryptedBlank ) >= 0;
		}
	}

	// save:high scores
	public static List<int> highScores {
		get {
			// Loaded from PlayerPrefsX only on first access, and later reads return the cached
			// list, so changes made to that list are not stored until the setter runs.
			if( _highScores == null )
			{
				_highScores = new List<int>( PlayerPrefsX.GetIntArray(Key.highscores + _encryptedBlank) );
			}
			return _highScores;
		}
		set {
			_highScores = value;
			// The setter writes the whole list each time the property is assigned.
			PlayerPrefsX.SetIntArray( Key.highscores + _encryptedBlank, _highScores.ToArray() );
		}
	}

	// save:signedIn
	public static bool signedIn {
		// Stored as 1 or 0; any positive int reads as true.
		get { return PlayerPrefs.GetInt( Key.signedIn + _encryptedBlank, defaultValue : 0 ) > 0; }
		set { PlayerPrefs.SetInt( Key.signedIn + _encryptedBlank, value : value ? 1 : 0 ); }
	}

	// save:password
	public static string password
	{
		get {
			if( ! PlayerPrefs.HasKey( Key.password + _encryptedBlank ) )
			{
				Debug.LogWarning("No playerprefs password!\n");
				return _encryptedBlank;
			}
			return Encryption.Decrypt( PlayerPrefs.GetString( Key.password + _encryptedBlank, encryptedBlank ), key: ENCRYPTION_KEY );
		}
		set {
			PlayerPrefs.SetString( Key.password + _encryptedBlank, Encryption.Encrypt( value, key: ENCRYPTION_KEY ) );
		}
	}
	
	// save:sequence number
	public static int sequenceNumber {
		get {
			// With no stored value, PlayerPrefs returns 0.
			return PlayerPrefs.GetInt( Key.sequenceNo + _encryptedBlank );
		}
		set {
			PlayerPrefs.SetInt( Key.sequenceNo + _encryptedBlank, value: value );
		}
	}

	// save:server address
	public static string serverAddress {
		// Falls back to WebTools.defaultServer until an address is set.
		get { return PlayerPrefs.GetString( Key.serverAddress + _encryptedBlank, defaultValue : WebTools.defaultServer ); }
		set {PlayerPrefs.SetString( Key.serverAddress + _encryptedBlank, value ); }
	}

	// save:unlock assessments
	public static bool unlockAssessments {
		get { return PlayerPrefs.GetInt(	Key.unlockAssessments + _encryptedBlank,
											defaultValue: 0 ) > 0; }
		set { PlayerPrefs.SetInt(	Key.unlockAssessments + _encryptedBlank,
									value: value ? 1 : 0 ); }
	}

	#endregion save:Fields and properties



	#region methods

	// save:AchievedScore(5)
	public static int AchievedScore( int score )
	{
		highScores.Add( score );

		// Sort followed by Reverse puts the highest score first.
		_highScores.Sort();
		_highScores.Reverse();

		// Trims the list to at most highScoreListSize entries, or keeps all of them while the list
		// is still shorter.
		_highScores = _highScores.GetRange(0, _highScores.Count < highScoreListSize ? _highScores.Count : highScoreListSize );

		// Assigning through the setter writes the trimmed list to PlayerPrefsX.
		highScores = _highScores;

		// Example: stored 90, 80, 70, 60, 50 plus 75 sorts to 90, 80, 75, 70, 60, 50, and the trim
		// keeps 90, 80, 75, 70, 60, so 2 is returned. A score below all five kept ones is trimmed
		// away and returns -1. When scores are equal, the last matching position is reported.
		int index = _highScores.FindLastIndex(x => x == score);

		return index;
	}

	// save:SaveUnsavedPlayerPrefs()
	public static void SaveUnsavedPlayerPrefs()
	{
		// Assigning the property to itself loads the list if needed, then runs the setter, which
		// writes it to PlayerPrefsX.
		highScores = highScores;
	}

	#region config:



	// config:StartConfigFile()
	public static void StartConfigFile()
	{
		Debug.LogFormat( "{0} {1} already exist in path \n{2}",
			ConfigFile.defaultName, ConfigFile.exists ? "DOES" : "DOES NOT", ConfigFile.defaultPath );

		// config:if file not exists yet
		if( ! ConfigFile.exists )
		{
			// A new config file gets BuildVersion and UseDevServer set to false; an existing file
			// is left as it is.
			ConfigFile.WriteFile(
				new Dictionary<string, string>()
				{
					{ ConfigKey.BuildVersion + _encryptedBlank, BuildVersion.buildVersion },

					{ ConfigKey.UseDevServer + _encryptedBlank, bool.FalseString },
				}
			);
		}

		// The file is read in both cases, so contents reflect what is on disk.
		ConfigFile.ReadFile();

		foreach( KeyValuePair<string,string> eachPair in ConfigFile.contents )
		{
			// Keys are matched by enum name, so renaming a ConfigKey member makes older config
			// files report it as unknown.
			// ConfigFile keeps its keys in lower case, so the enum name is matched ignoring case.
			string keyName = System.Array.Find( System.Enum.GetNames( typeof(ConfigKey) ), name => name.ToLowerInvariant() == eachPair.Key );
			if( keyName != null )
			{
				var key = (ConfigKey) System.Enum.Parse( typeof(ConfigKey), keyName );

				// Only OverrideServer has a case here; other known keys pass through without
				// effect.
				switch( key )
				{
					case ConfigKey.OverrideServer:
						Debug.LogWarning("Found " + eachPair.Key + " key in config file\n" + "TODO: do something with it!");
						break;
				}
			}
			else { Debug.LogWarning("Unknown key found in config file! Ignoring.\n" + eachPair.Key + " = " + eachPair.Value ); }
		}
	}

	#endregion config:

	#region json:



	// json:SaveJsonAsUnsent()
	public static void SaveUnsent( string jsonText )
	{
		// CreateDirectory does nothing when the folder already exists.
		Directory.CreateDirectory( unsentPath );

		// The filename is built from the alias and a timestamp to the second; a second save in the
		// same second gets a number added, so it keeps a file of its own.
		string 			filename = Utils.GetLogFilename();
		string 			baseName = Path.GetFileNameWithoutExtension( filename );
		// Example: if "name stamp.txt" exists, the name becomes "name stamp 2.txt", then "name
		// stamp 3.txt", and so on until a free name is found.
		for( int i = 2; File.Exists( Path.Combine( unsentPath, filename ) ); i++ )
			filename = baseName + " " + i + ".txt";

		// json:JSON: to be unsent version to save to file
		var json = new Dictionary<string,object>();
		var jsonSubmission = MiniJSON.Json.Deserialize( jsonText ) as Dictionary<string,object>;
		json.Add( JsonKey.submission + _encryptedBlank, jsonSubmission );

		// The account details are captured now, so a later send uses the alias, authCode and
		// server that were current when the result was saved, even if the player has since changed
		// account.
		var jsonAccount = new Dictionary<string,object>();
		jsonAccount.Add( Key.alias + _encryptedBlank, alias );
		jsonAccount.Add( Key.authCode + _encryptedBlank, authCode );
		jsonAccount.Add( Key.serverAddress + _encryptedBlank, serverAddress );
		json.Add( JsonKey.submissionAccount + _encryptedBlank, jsonAccount );

		// Utils.WriteTextFile logs a write error rather than throwing it, so this method returns
		// either way.
		Utils.WriteTextFile( MiniJSON.Json.Serialize( json ), filename, unsentPath );
	}

	// json:TryUploadUnsent()
	public static void TryUploadUnsent()
	{
		// Skips the ping entirely when nothing is queued.
		if( ! UnsentExist() )
			return;
		
		PingThenSendUnsent();
	}

	// json:UnsentExist()
	public static bool UnsentExist()
	{
		if( ! Directory.Exists( unsentPath ) ) return false;
		// Any file in the folder counts, whatever its name.
		if( Directory.GetFiles( unsentPath ).Length > 0 ) return true;
		return false;
	}

	// json:PingThenSendUnsent()
	public static void PingThenSendUnsent()
	{
		// The send happens in the ping callback, not here, so this method returns before anything
		// is posted.
		WebTools.Instantiate().PingServer( SendUnsentIfSuccess );
	}



	// send:ping server first if success, call method SendUnsentAllAtOnce()
	private static void SendUnsentIfSuccess( UnityEngine.Networking.UnityWebRequest request )
	{
		// On any status other than 200, the files stay in the folder for a later attempt.
		if( request.responseCode != 200 )
		{
			WebTools.LogError( request, string.Empty );
			return;
		}
		
		SendUnsentAllAtOnce();
	}

	// send:SendUnsentAllAtOnce() using respond to ping request
	public static void SendUnsentAllAtOnce()
	{
		if( ! Directory.Exists( unsentPath ) ) return;
		
		// Each file gets its own WebTools instance and its own request.
		string[] 		filepaths 	= Directory.GetFiles( unsentPath );
		
		foreach( string filepath in filepaths )
		{
			string 			jsonText;
			Utils.ReadTextFile( out jsonText, filename: string.Empty, path: filepath );
			var 			json		= MiniJSON.Json.Deserialize( jsonText ) as Dictionary<string,object>;
			// A file that does not read as JSON is skipped, so the files after it are still sent.
			if( json == null )
			{
				Debug.LogError( "Unsent file is not JSON: " + filepath );
				continue;
			}
			var 			jsonSubmission = new Dictionary<string,object>();
			var 			jsonAccount = new Dictionary<string,object>();
			
			// A file missing either section keeps the empty dictionary created above.
			if( json.ContainsKey(JsonKey.submission.ToString()) )
				jsonSubmission 	= json[JsonKey.submission.ToString()] as Dictionary<string,object>;
			
			if( json.ContainsKey(JsonKey.submissionAccount.ToString()) )
				jsonAccount 	= json[JsonKey.submissionAccount.ToString()] as Dictionary<string,object>;
			
			string 			submissionText 	= MiniJSON.Json.Serialize( jsonSubmission );
			// Credentials come from the file, not from the current properties. Convert.ToInt32
			// accepts whatever numeric type the JSON parser produced.
			WebTools.Credentials accountCredentials = new WebTools.Credentials
			{
				alias			= jsonAccount[Key.alias.ToString()] as string,
				authCode 		= System.Convert.ToInt32( jsonAccount[Key.authCode.ToString()] ),
				serverAddress	= jsonAccount[Key.serverAddress.ToString()] as string,
			};
			
			// The filepath travels with the request, so the callback deletes exactly this file.
			WebTools.Instantiate().SendResults( submissionText, DeleteSuccessfullySent, filepath, accountCredentials );
		}
	}

	// send:SendUnsentLoop()
	public static void SendUnsentLoop()
	{
	}
	
	// register result
	private static void DeleteSuccessfullySent( bool successfullySent, string filepath )
	{
		// Files that failed to send are kept and picked up by the next SendUnsentAllAtOnce. A
		// failed delete is logged and the file stays, so it would be sent again.
		if( ! successfullySent ) return;
		try { File.Delete( filepath ); }
		catch( System.Exception e ) {Debug.LogError(e);}
	}

	#endregion json:

	#endregion methods
}
