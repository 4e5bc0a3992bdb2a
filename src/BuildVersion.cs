/*
 * Reads a dotted version string from the version text asset in Resources, splits it into major,
 * minor and a trailing date part, and caches the rejoined string for the buildVersion getter. The
 * getter loads on first use, and androidVersionCode combines the parsed major and minor numbers
 * with today's date.
 */
using System.IO;
using UnityEngine;

public static class BuildVersion 
{
    static string _buildVersion;

    public static string buildVersion
    {
        get {
            // Only ParseBuildVersion sets init, so if the asset is missing the getter returns null
            // and tries again on the next access.
            if(!init) {
                ReadBuildVersionFromResourcesFolder();
            }
            return _buildVersion;
        }
    }
       

    static string path = Application.dataPath + "/Resources/";
    static string filename = "version.txt";

    static string majorVersion = "?";
    static string minorVersion = "?";
    static string dateSubVersion = "?";

    static bool init = false;

    public static int androidVersionCode {
        get {
            int major = 0;
            int minor = 0;
            // Packs year, month and day into six digits, e.g. 2024-03-15 gives 24*10000 + 3*100 +
            // 15 = 240315; the date part read from the file is not used here.
            int datecode = 
                (System.DateTime.Now.Year - 2000) * 10000 + 
                System.DateTime.Now.Month * 100 +
                System.DateTime.Now.Day;

            // Values that do not parse, such as the initial "?", count as 0.
            int.TryParse(majorVersion, out major);
            int.TryParse(minorVersion, out minor);

            // Major 1 and minor 2 on that date give 100000000 + 2000000 + 240315 = 102240315.
            int versionCode = 
                major * 100000000 + 
                minor * 1000000 + datecode;

            return versionCode;
        }
    }

    static string ReadBuildVersionFromFile()
    {
        string buildVersion = "VERSION WAS NOT READ FROM FILE";

        using (var reader = new StreamReader(Path.Combine(path,filename)))
        {
            buildVersion = reader.ReadLine();
        }

        return ParseBuildVersion (buildVersion);
    }

    public static string ReadBuildVersionFromResourcesFolder()
    {
        // Resources.Load takes a name without its extension, so "version.txt" is loaded as
        // "version".
        var versionTextAsset = Resources.Load (filename.Split(new char[]{ '.' })[0]) 
            as TextAsset;

        if(!versionTextAsset) {
            Debug.LogError("TextAsset is null! " + (versionTextAsset == null));
            return "Could.Not.Read.Version.From.Resource.Folder";
        }

        return ParseBuildVersion (versionTextAsset.text);
    }

    static string ParseBuildVersion(string versionString)
    {
        var versionParts = versionString.Split(new char[]{ '.' });
        majorVersion = versionParts [0];
        minorVersion = versionParts [1];
        // Needs at least five dot-separated parts or Join throws; "1.2.a.b.c" gives major "1",
        // minor "2" and date part "a.b.c", and parts past the fifth are dropped.
        dateSubVersion = string.Join(".", versionParts, 2, 3);

        init = true;

        return ComposeBuildVersion ();
    }

    static string ComposeBuildVersion()
    {
        _buildVersion = majorVersion + "." + minorVersion + "." + dateSubVersion;

        return _buildVersion;
    }

    public static void WriteNewBuildVersionToFile()
    {
    }
}
