/*
 * Collects standalone experiments that each log what they find. They cover enum dispatch,
 * encryption round trips, hashing, number and date formatting, JSON with MiniJSON and Json.NET,
 * PlayerPrefs arrays, file writes, Android media scanning, and game UI hooks. Inspector fields
 * supply inputs (inString, inFloat, gameObject) and receive results (outString, outInt, outFoat).
 * TestPulse keeps its toggle in the on field between calls.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine.UI;
using MiniJSON;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Test : MonoBehaviour
{
	/// <summary>
	/// Null is -1, and the members after it continue counting from there, so Zero is 0, One is 1
	/// and Two is 2.
	/// </summary>
	public enum TestEnum
	{
		Null = -1,
		Zero,
		One,
		Two,
	}

	public bool doValue;
	public bool deletePrefs;

	public string inString;
	public int inInt;
	public float inFloat;

	/// <summary>
	/// This field hides the inherited gameObject property, so every gameObject use in this class
	/// reads the inspector-assigned object rather than the one this component sits on.
	/// </summary>
	public GameObject gameObject;

	/// <summary>
	/// Holds the enum default of 0, which is Zero, unless it is set, so TestEnumToInt then logs
	/// "yes".
	/// </summary>
	TestEnum testEnum;


	public bool doit = true;
	public int outInt;
	public float outFoat;
	public string outString = string.Empty;


	/// <summary>
	/// Static, so every instance and every SystemRandom call draws from one sequence seeded once,
	/// instead of restarting it.
	/// </summary>
	static System.Random staticRandom = new System.Random();
	public enum TestEnum2
	{
		Default = 0,
		One = 1,
		NA = 2
	}

	StopTaskProtocol.StopTaskDataEventPair pair;

	public void Log(string msg)
	{
		Debug.Log(msg);
	}

	public void EventTest()
	{
	}

	public void Dummy()
	{
		
	}

	/// <summary>
	/// Maps Default to 0 and One to 1; NA, or any other value including an out-of-range cast, is
	/// logged as an error.
	/// </summary>
	public void EnumTest(TestEnum2 input)
	{
		switch (input)
		{
			case TestEnum2.Default:
				// The literal 0 could also convert to TestEnum2, but the int overload is an exact
				// match, so this calls EnumTest(int) and does not recurse.
				EnumTest(0);
				break;

			case TestEnum2.One:
				EnumTest(1);
				break;

			default:
				DebugUtils.LogError(string.Format("Unhandled input {0}!", input));
				break;
		}
	}

	public void EnumTest(int input)
	{
		Debug.LogFormat("EnumTest({0})", input);
	}

	/// <summary>
	/// Encrypts and decrypts with the same key; the decrypted text should match the original, and
	/// outString keeps the encrypted form.
	/// </summary>
	public void EncryptDecryptTest()
	{
		string str = inString;
		string key = "<encryption-key>";

		string str_enc = Encryption.Encrypt(str, key);
		string str_dec = Encryption.Decrypt(str_enc, key);

		outString = str_enc;

		Debug.LogFormat("Original:\n{0}", str);
		Debug.LogFormat("Encrypted:\n{0}", str_enc);
		Debug.LogFormat("Decrypted:\n{0}", str_dec);
	}

	public static void Msg(string str)
	{
		Debug.Log(str);
	}

	void TestTMPInject(string str = null)
	{
		gameObject.SetActive(true);
		TextMeshProUGUI TMP = gameObject.GetComponent<TextMeshProUGUI>();

		// A null argument is replaced by a sample that uses a TextMeshPro rich-text color tag.
		if (str == null)
		{
			str = "testing <#FF8000>red</color>";
		}

		TMP.text = str;
	}

	void TestLogin()
	{
		WebTools.Instantiate().LoginServer("dev", "<password>");
	}

	void TestCrypto()
	{
		SHA1 sha1 = new SHA1CryptoServiceProvider();
		string str = "abcde";

		byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(str);
		// SHA-1 yields 20 bytes whatever the input length, as the short string and the long string
		// both show.
		byte[] hashArray = sha1.ComputeHash(byteArray);

		string str2 = "Sally sells sea shells by the sea shore. The quick brown fox jumped over the lazy dog. " +
		              "All work and no play makes Jack a dull boy. REDRUM. etc.";

		byte[] byteArray2 = System.Text.Encoding.ASCII.GetBytes(str2);
		byte[] hashArray2 = sha1.ComputeHash(byteArray2);

		Debug.LogFormat("byte: {0}\nhash: {1}\nbyte: {2}\nhash: {3}", 
			System.Text.Encoding.ASCII.GetString(byteArray),
			System.Text.Encoding.ASCII.GetString(hashArray),
			System.Text.Encoding.ASCII.GetString(byteArray2),
			System.Text.Encoding.ASCII.GetString(hashArray2)
		);
	}

	void TestSystemInfo()
	{
		Debug.Log("operatingSystem\n" + SystemInfo.operatingSystem);
		Debug.Log("deviceType\n" + SystemInfo.deviceType);
		Debug.Log("deviceModel\n" + SystemInfo.deviceModel);
		Debug.Log("deviceName\n" + SystemInfo.deviceName);
		Debug.Log("processorType\n" + SystemInfo.processorType);
		Debug.Log("processorFrequency\n" + SystemInfo.processorFrequency);
		Debug.Log("graphicsDeviceName\n" + SystemInfo.graphicsDeviceName);
		Debug.Log("graphicsDeviceID\n" + SystemInfo.graphicsDeviceID);
		Debug.Log("graphicsDeviceType\n" + SystemInfo.graphicsDeviceType);
		Debug.Log("graphicsDeviceVendor\n" + SystemInfo.graphicsDeviceVendor);
	}

	void TestMath()
	{
		Debug.Log(0f.ToString());

		int a = 2;
		int b = 5;

		// a/b is integer division, so 2/5 gives 0 and this logs 0; the float version gives 0.4 ×
		// 100 = 40.
		Debug.Log((a/b * 100f));
		Debug.Log(((float)a/(float)b * 100f));
	}

	void TestSequenceNo()
	{
		// Pre-increment, so the logged value is the new sequence number.
		Debug.LogFormat("Sequence number: {0}", ++Save.sequenceNumber);
	}

	void TestPing()
	{
		WebTools.Instantiate().PingServer();
	}

	void TestNewDir()
	{
		string dir = Path.Combine(Application.persistentDataPath, "newdir");
		// CreateDirectory does nothing if the folder already exists, so repeated runs succeed.
		Directory.CreateDirectory(dir);

		Utils.WriteTextFile("test write to new dir", "newdir.txt", dir, true);
	}

	void TestIterateThroughFiles()
	{
		Save.PingThenSendUnsent();
	}

	void TestPlayerPrefsX()
	{
		Debug.Log("TestPlayerPrefsX()\n");

		int[] input = new int[] { 11, 22, 33 };
		// Stores {11, 22, 33} under testArray and reads it back twice, so the same values print
		// through GetContents both as an array and as a list.
		PlayerPrefsX.SetIntArray("testArray", input);
		Debug.Log(Utils.GetContents(PlayerPrefsX.GetIntArray("testArray"), "testArray\n", "\n"));

		List<int> list = new List<int>(PlayerPrefsX.GetIntArray("testArray"));
		Debug.Log(Utils.GetContents(list, "testList\n", "\n"));

		Debug.Log(Utils.GetContents(Save.highScores, "Save.highScores\n", "\n"));

		Save.highScores.Add(44);
		Save.highScores = Save.highScores;


		Debug.Log(Utils.GetContents(Save.highScores, "Save.highScores\n", "\n"));
	}

	void TestTruncate()
	{
		float num = 1.2345678f;

		// 1.2345678 × 1000 truncates to 1234, and dividing by 1000 gives 1.234; the int cast below
		// reaches the same value.
		Debug.Log(Math.Truncate(num * 1000) / 1000);
		Debug.Log(Math.Truncate(num * 1000) / 1000);
		Debug.Log(Math.Truncate(num * 1000) / 1000);

		Debug.Log((int)(num* 1000)/ 1000f);
	}

	void TestDataEventInheritance()
	{
		// with no parent

		DataEvent e0 = new DataEvent(
			-1f, -1f, -1f, -1f
		);

		Debug.Log("DataEvent.GetHeadingsString()\n" + e0.GetHeadingsString());


		// with parent

		TrialDataEvent e1 = new TrialDataEvent(
			-1, -1, -1, -1, -1,
			-1f, -1f, -1f, -1f
		);

		Debug.Log("TrialDataEvent.GetHeadingsString()\n" + e1.GetHeadingsString());


		// with grandparent

		StopTaskDataEvent e2 = new StopTaskDataEvent(
			StopTaskDataEvent.EventType.Null,
			-1, -1, -1, StopTaskProtocol.ResponseAccuracy.Null, StopTaskProtocol.ResponseInhibition.Null,
			-1, -1,
			-1f, -1f, -1f, -1f
			);

		Debug.Log("StopTaskDataEvent.GetHeadingsString()\n" + e2.GetHeadingsString());
	}

	void TestTypes()
	{
		List<object> list = new List<object>();
		list.Add(1);
		list.Add(3.14f);
		list.Add("string");

		foreach (object obj in list)
		{
			if (obj is int)
			{
				Debug.Log("Found an int! " + obj);
			}
			if (obj is float)
			{
				// The boxed 3.14f matches only the float check, and the 0.0 format prints it as
				// 3.1; below, 23 formatted with 0.000 prints 23.000.
				Debug.LogFormat("Found a float! {0:0.0}", obj);
			}
			if (obj is string)
			{
				Debug.Log("Found a string! " + obj);
			}
		}

		Debug.LogFormat("Forcing formatting of int: {0:0.000}", 23);
	}

	/// <summary>
	/// Only works on Android. It returns early when the file is missing, otherwise asks
	/// MediaScannerConnection.scanFile to index the path, passing null for the MIME types and the
	/// callback. The using blocks release every JNI reference in reverse order.
	/// </summary>
	void RefreshAndroidFile(string path)
	{
		if (!File.Exists(path))
		{
			return;
		}

		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaObject context = jo.Call<AndroidJavaObject>("getApplicationContext"))
				{
					using (AndroidJavaClass mediaScanner =
						new AndroidJavaClass("android.media.MediaScannerConnection"))
					{
						mediaScanner.CallStatic("scanFile", context, new string[] {path}, null, null);
					}
				}
			}
		}
	}

	void RefreshAndroidOriginal(string file_path)
	{
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaObject context = jo.Call<AndroidJavaObject>("getApplicationContext"))
				{
					using (AndroidJavaClass mediaScanner =
						new AndroidJavaClass("android.media.MediaScannerConnection"))
					{
						using (var environment = new AndroidJavaClass("android.os.Environment"))
						{
							using (AndroidJavaObject external =
								environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
							{
								// Plain concatenation adds no separator, so file_path must begin
								// with "/" to land inside the external storage directory.
								string path = external.Call<string>("toString") + file_path;

								mediaScanner.CallStatic("scanFile", context, new string[] {path}, null, null);
							}
						}
					}
				}
			}
		}
	}

	void TestPaths()
	{
		Debug.Log(System.Environment.CurrentDirectory);
		Debug.Log(Application.dataPath);

		Utils.WriteTextFile(
			"testing writing",
			Path.Combine(Application.persistentDataPath, "testWrite.txt"),
			string.Empty,
			false
		);

		// The first part already ends in "/", so Combine produces "/sdcard/testWrite.txt" without
		// a doubled separator.
		Utils.WriteTextFile("write sdcard", Path.Combine("/sdcard/", "testWrite.txt"), string.Empty, false);
	}

	void TestConfigFile()
	{
		//
		// WRITE TEST
		//

		Dictionary<string, string> dict1 = new Dictionary<string, string>()
		{
			{ "Ay", "000" },
			{ "Bee", " 111" },
			{ "Ce Dee Eee ", " elemenopi;" }
		};

		ConfigFile.WriteFile(dict1, "write.cfg");


		//
		// READ TEST
		//

		Dictionary<string, string> dict2 = ConfigFile.ReadFile("config.cfg");

		Debug.Log(Utils.GetContents(dict2, "ConfigFile.ReadFile(\"config.cfg\")\n", "\n"));

		ConfigFile.WriteFile(dict2, "overwrite.cfg");
	}

	void HasKey()
	{
		// Appending string.Empty turns the key into its string form, which is what
		// PlayerPrefs.HasKey takes.
		Debug.Log("HasKey " + Save.Key.useDevServer + " ? " + PlayerPrefs.HasKey(Save.Key.useDevServer + string.Empty));
	}

	/// <summary>
	/// Flips on every TestPulse call: the first call fires pulse, the next fires fadeOut, and so on
	/// alternately.
	/// </summary>
	bool on;
	void TestPulse()
	{
		Animator anim = gameObject.GetComponent<Animator>();
		on = !on;

		if (on)
		{
			anim.SetTrigger("pulse");
		}

		if (!on)
		{
			anim.SetTrigger("fadeOut");
		}
	}

	void TestAnim()
	{
		Animator anim = gameObject.GetComponent<Animator>();

		Game.Instance.uiManager.FlashHint(anim);
	}

	void TestWebTransmit()
	{

	}

	/// <summary>
	/// "o" gives the round-trip form with seven fractional digits and a trailing Z. "u" gives the
	/// sortable form with a space and a Z. The custom pattern keeps milliseconds, and its K prints
	/// Z for UTC values.
	/// </summary>
	void TestDateFormat()
	{
		Debug.Log(DateTime.UtcNow);
		Debug.Log(DateTime.UtcNow.ToString());
		Debug.Log(DateTime.UtcNow.ToShortTimeString());
		Debug.Log(DateTime.UtcNow.ToString("o"));
		Debug.Log(DateTime.UtcNow.ToString("u"));
		Debug.Log(DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"));

	}

	void TestArrayToJson()
	{
		//
		// Test convert json string 
		//

		float[] floatArray = new float[] { 0, 5, 44 };
		string jsonFloatArray = Json.Serialize(floatArray);

		Debug.Log(jsonFloatArray);


		List<float> floatList = new List<float>(new float[] { 15, 25, 35 });
		string jsonFloatList = Json.Serialize(floatList);

		Debug.Log(jsonFloatList);


		Dictionary<string, object> dictDict = new Dictionary<string, object>();
		Dictionary<string, object> innerDict = new Dictionary<string, object>();
		// The result nests as userData holding columns, warning and data, where data is a list of
		// rows that mix strings, ints and floats.
		List<object> columns = new List<object>() { "col1", "col2", "col3", "col4" };
		string warning = "WARNING: this is my warning.";

		List<List<object>> data = new List<List<object>>();

		List<object> jInner1 = new List<object>() { "Fixate", "Null", 1, .023f };
		List<object> jInner2 = new List<object>() { "Fixate", "Null", 1, .023f };
		data.Add(jInner1);
		data.Add(jInner2);

		innerDict.Add("columns", columns);
		innerDict.Add("warning", warning);
		innerDict.Add("data", data);

		dictDict.Add("userData", innerDict);

		string dictString = Json.Serialize(dictDict);

		Debug.Log(dictString);
	}

	void TestVarsToJson()
	{
		Dictionary<string, object> dictDict = new Dictionary<string, object>();

		// These locals shadow the fields of the same name, so the inspector inputs are ignored
		// here.
		string inString = "This is a string.";
		int inInt = 11;
		float inFloat = Mathf.PI;

		dictDict.Add("String_1", inString);
		dictDict.Add("Int_1", inInt);
		dictDict.Add("Float_1", inFloat);

		Debug.Log("Dictionary contents look like:\n" + Utils.GetContents(dictDict));

		string jsonString = Json.Serialize(dictDict);
		Debug.Log("MiniJSON text looks like:\n" + jsonString);

		// JsonUtility does not serialize Dictionary, so this line is there for contrast with the
		// MiniJSON output.
		Debug.Log("JsonUtility text looks like:\n" + JsonUtility.ToJson(dictDict));

		Dictionary<string, object> checkDictionary = Json.Deserialize(jsonString) as Dictionary<string, object>;

		foreach (KeyValuePair<string, object> pair in checkDictionary)
		{
			switch (pair.Key)
			{
				case "String_1":
					outString = (string) pair.Value;
					break;

				case "Int_1":
					// Convert is used because MiniJSON returns whole numbers as long and decimals
					// as double, and a direct cast to int or float would fail to unbox them.
					outInt = Convert.ToInt32(pair.Value);
					break;

				case "Float_1":
					outFoat = Convert.ToSingle(pair.Value);
					break;

				default:
					Debug.LogWarning("Unknown key encountered! \n" + pair.Key);
					break;
			}
		}
	}

	void TestMiniJSON()
	{
		string jsonString =
			@"{ ""array"": [1.44,2,3], ""object"": {""key1"":""value1"", ""key2"":256}, ""string"": ""The quick brown fox \""jumps\"" over the lazy dog "", ""unicode"": ""\u3041 Menú sesión"", ""int"": 65536, ""float"": 3.1415926, ""bool"": true, ""null"": null }";

		Dictionary<string, object> dict = Json.Deserialize(jsonString) as Dictionary<string, object>;

		Debug.Log("deserialized: " + dict.GetType());
		Debug.Log(Utils.GetContents(dict, "deserialized:\n", "\n"));
		// These casts must match MiniJSON's types exactly: List<object> for arrays, long for 65536
		// and double for 3.1415926. A wrong cast throws InvalidCastException.
		Debug.Log("dict['array'][0]: " + ((List<object>) dict["array"])[0]);
		Debug.Log("dict['string']: " + (string) dict["string"]);
		Debug.Log("dict['unicode']: " + (string) dict["unicode"]);
		Debug.Log("dict['int']: " + (long) dict["int"]);
		Debug.Log("dict['float']: " + (double) dict["float"]);

		string str = Json.Serialize(dict);

		Debug.Log("serialized: " + str);
	}

	void TestMiniJSONRoundTripFile()
	{
		string jsonString = StopTaskProtocolDataManager.CreateJsonRootDummy();
		Debug.Log("jsonString:\n" + jsonString);

		Utils.WriteTextFile(jsonString, "jsonStringToFileTest.txt");

		string fileContents = null;
		Utils.ReadTextFile(out fileContents, "jsonStringToFileTest.txt");

		Dictionary<string, object> dict = Json.Deserialize(fileContents) as Dictionary<string, object>;
		string anotherJsonString = Json.Serialize(dict);

		Utils.WriteTextFile(anotherJsonString, "jsonRoundTripTest.txt");

		// Passes only if re-serializing reproduces the original text exactly, including spacing
		// and number formatting.
		Debug.LogFormat("Files are identical? {0}\n",
			jsonString.Equals(anotherJsonString) ? "<color=lime>TEST PASS</color>" : "<color=red>TEST FAIL</color>");
	}

	void TestJsonDotNet()
	{
		string jsonString = StopTaskProtocolDataManager.CreateJsonRootDummy();

		// With no target type, Json.NET builds a generic token tree, which is then written back
		// out with indentation.
		object jsonObject = JsonConvert.DeserializeObject(jsonString);

		string fancyJson = JsonConvert.SerializeObject(
			jsonObject,
			Formatting.Indented);

		Debug.Log("Pretty Json:\n" + fancyJson);
	}

	void TestBossHealth()
	{
		Game.Instance.uiManager.bossHealthSlider.value = inFloat;
	}

	void TestEnemyRegistry()
	{
		Debug.Log(EnemyRegistry.ToString());
	}

	void TestLoadScene()
	{
		// Reloads the current scene by its name.
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	void SystemRandom()
	{
		System.Random rand = staticRandom;

		Debug.Log(rand.Next());
		Debug.Log(rand.Next());
		Debug.Log(rand.Next());
	}

	void TestEnumToInt()
	{
		Debug.Log(testEnum);

		if (testEnum == TestEnum.Zero)
		{
			Debug.Log("yes");
		}

		TestEnum te2 = TestEnum.Two;

		te2 = TestEnum.One;

		// te2 ends up as One, so this logs 1.
		int onetwothree = (int)te2;

		Debug.Log(onetwothree);
	}
}
