using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Talks to the results and sign-in server: login, ping and results upload. Every request runs as
/// a coroutine on the one "WebTools" object that Instantiate() creates or reuses, and goes to
/// Save.serverAddress, or to the server kept in the credentials when they are given.
/// Routes (relative to the server address), all answered 200 on success:
///   POST /login    form: alias, password        answer: the auth code as plain text, a number >= 0;
///                                               refused with 401 and the reason as text
///   GET  /ping                                  answer: text
///   POST /results  form: alias, authCode, json  answer: text; refused with 400/401
/// Any other answer, and no answer at all, is a failure.
/// </summary>
public class WebTools : MonoBehaviour
{
	public enum ServerNames
	{
		Production,
		Staging,
		Demo,
		Development,
	}

	// Addresses: the real ones are not part of this project. The reserved .invalid names resolve
	// nowhere, so nothing is ever sent to them; development is the local stand-in
	// (stubs/ResultsServer) on its fixed port.
	public const string prodServer		= "https://results.invalid";
	public const string stagingServer	= "https://staging.results.invalid";
	public const string demoServer		= "https://demo.results.invalid";
	public const string devServer		= "http://localhost:5080";
	public const string defaultServer	= prodServer;

	// Routes and form fields, shared with the server stand-in.
	private const string loginRoute		= "/login";
	private const string pingRoute		= "/ping";
	private const string resultsRoute	= "/results";

	private const string aliasField		= "alias";
	private const string passwordField	= "password";
	private const string authCodeField	= "authCode";
	private const string jsonField		= "json";

	/// <summary>
	/// Who sends, and to which server: kept beside each unsent result so it is sent later the way
	/// it would have been sent then.
	/// </summary>
	public class Credentials
	{
		public string alias;
		public int authCode;
		public string serverAddress;
	}

	private static WebTools instance;



	#region WebTools:instance

	// WebTools:Instantiate() creates the "WebTools" object on first use, then reuses it
	public static WebTools Instantiate()
	{
		if( instance == null )
		{
			GameObject webToolsObject = new GameObject( "WebTools" );
			DontDestroyOnLoad( webToolsObject );
			instance = webToolsObject.AddComponent<WebTools>();
		}
		return instance;
	}

	#endregion WebTools:instance

	#region WebTools:requests

	// WebTools:LoginServer() the callback gets the finished request: 200 with the auth code as its text on success
	public void LoginServer( string alias, string password, Action<UnityWebRequest> callback = null )
	{
		WWWForm form = new WWWForm();
		form.AddField( aliasField, alias );
		form.AddField( passwordField, password );

		UnityWebRequest request = UnityWebRequest.Post( Url( Save.serverAddress, loginRoute ), form );
		StartCoroutine( Send( request, "LoginServer", callback ) );
	}

	// WebTools:PingServer() the callback gets the finished request: 200 when the server answers
	public void PingServer( Action<UnityWebRequest> callback = null )
	{
		UnityWebRequest request = UnityWebRequest.Get( Url( Save.serverAddress, pingRoute ) );
		StartCoroutine( Send( request, "PingServer", callback ) );
	}

	// WebTools:SendResults() as the protocols call it: true once the server stored the results
	public void SendResults( string json, Action<bool> callback, Credentials credentials )
	{
		if( credentials == null )
		{
			credentials = new Credentials
			{
				alias			= Save.alias,
				authCode		= Save.authCode,
				serverAddress	= Save.serverAddress,
			};
		}

		WWWForm form = new WWWForm();
		form.AddField( aliasField, credentials.alias );
		form.AddField( authCodeField, credentials.authCode.ToString() );
		form.AddField( jsonField, json );

		UnityWebRequest request = UnityWebRequest.Post( Url( credentials.serverAddress, resultsRoute ), form );
		StartCoroutine( Send( request, "SendResults", finished =>
			{
				if( callback != null ) callback( Succeeded( finished ) );
			} ) );
	}

	// WebTools:SendResults() as Save.SendUnsentAllAtOnce calls it: the file path comes back with the outcome
	public void SendResults( string json, Action<bool,string> callback, string filepath, Credentials credentials )
	{
		SendResults( json, sent =>
			{
				if( callback != null ) callback( sent, filepath );
			}, credentials );
	}

	// WebTools:Send() the coroutine every request runs in
	private IEnumerator Send( UnityWebRequest request, string caller, Action<UnityWebRequest> callback )
	{
		using( request )
		{
			yield return request.SendWebRequest();

			if( Succeeded( request ) )
				Debug.LogFormat( "{0}: {1} answered {2}\n", caller, request.url, request.responseCode );
			else
				LogError( request, caller );

			if( callback != null ) callback( request );
		}
	}

	#endregion WebTools:requests

	#region WebTools:helpers

	// WebTools:LogError()
	public static void LogError( UnityWebRequest request, string message )
	{
		string answer = request.downloadHandler.text;
		Debug.LogErrorFormat( "WebTools: {0}{1} failed: {2} {3}{4}\n",
			string.IsNullOrEmpty( message ) ? string.Empty : message + " ",
			request.url,
			request.responseCode == 0 ? "no answer" : "answered " + request.responseCode,
			request.error,
			string.IsNullOrEmpty( answer ) ? string.Empty : "\n" + answer );
	}

	// WebTools:CreateJsonAnaylticsNode() keys joining the root of every results JSON
	public static Dictionary<string, object> CreateJsonAnaylticsNode()
	{
		// The data manager adds createdAt and buildVersion itself; a key repeated here would throw.
		return new Dictionary<string, object>
		{
			{ "userData", new Dictionary<string, object>
				{
					{ aliasField, Save.alias },
					{ authCodeField, Save.authCode },
				}
			},
			{ "localTime", DateTime.Now.ToString( "yyyy'-'MM'-'dd'T'HH':'mm':'sszzz" ) },
			{ "deviceModel", SystemInfo.deviceModel },
			{ "deviceType", SystemInfo.deviceType.ToString() },
			{ "operatingSystem", SystemInfo.operatingSystem },
		};
	}

	private static bool Succeeded( UnityWebRequest request )
	{
		return request.responseCode == 200;
	}

	private static string Url( string serverAddress, string route )
	{
		return serverAddress.TrimEnd( '/' ) + route;
	}

	#endregion WebTools:helpers
}
