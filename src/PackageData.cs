/*
 * Stores package settings as a ScriptableObject asset: display metadata, version numbers, last
 * package path and name, FTP host and user, install options, and folder and asset lists, plus a
 * helper that builds the install folder path.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

public class PackageData : ScriptableObject
{
    public Texture2D InstallerHeader;
    /// <summary>
    /// DelayedAttribute makes the inspector commit edits only on Enter or loss of focus, not on
    /// each keystroke.
    /// </summary>
    [DelayedAttribute]
	public string PackageName;
    [DelayedAttribute]
    public string Description;
    [DelayedAttribute]
    public string Author;
    [DelayedAttribute]
    public string Website;
    [DelayedAttribute]
    public int VersionMajor;
    [DelayedAttribute]
    public int VersionMinor;

	public string LastPackagePath;
	public string LastPackageName;

	public string FtpHost;
	public string FtpUsername;
	public string InstallationDirectory;
	public bool CleanInstallFirst;

    public List<string> IncludeFolders = new List<string>();
    public List<string> IncludeAssets = new List<string>();
    public List<string> ExportFolder = new List<string>();

    public string GetInstallPath()
    {
        // No separator is added after dataPath, so InstallationDirectory needs a leading slash;
        // "/Tools" with "Foo" gives <dataPath>/Tools/Foo Installer/.
        return Application.dataPath + InstallationDirectory + "/" + PackageName + " Installer/";
    }

}
