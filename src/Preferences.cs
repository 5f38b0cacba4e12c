using System.IO;
using System.Text.Json;
namespace NexusDownload;
/// <summary>
/// The folder of the program's own data: %LOCALAPPDATA%\NexusDownload.
/// </summary>
public static class Storage{public static readonly string Root=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"NexusDownload");}
/// <summary>
/// The user's settings, kept as JSON under Storage.Root. A missing file gives the defaults, which pass
/// the settings dialog's own checks.
/// </summary>
public sealed class Preferences{
 public string DownloadFolder{get;init;}=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),"Downloads");
 public int Concurrent{get;init;}=3;public int SpeedKB{get;init;}public int Retries{get;init;}=3;public string Theme{get;init;}="System";
 public bool Tray{get;init;}public bool Capture{get;init;}=true;public bool Ask{get;init;}=true;public bool Notify{get;init;}=true;public bool Compact{get;init;}public string RapidRarDomain{get;init;}="rapidrar.cr";
 static string FilePath=>Path.Combine(Storage.Root,"preferences.json");
 public static Preferences Load()=>File.Exists(FilePath)?JsonSerializer.Deserialize<Preferences>(File.ReadAllText(FilePath))??new():new();
 public void Save(){Directory.CreateDirectory(Storage.Root);File.WriteAllText(FilePath,JsonSerializer.Serialize(this));}
}
