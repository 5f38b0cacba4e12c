namespace NexusDownload;
/// <summary>
/// Only the download engine's rule for the names it saves stands here; FilenameResolver needs it.
/// </summary>
public static class DownloadEngine{
 /// <summary>
 /// Control characters and the characters Windows forbids in a file name become _, on every system,
 /// so a name from a server never reaches outside the download folder.
 /// </summary>
 public static string SafeName(string name)=>string.Concat(name.Select(c=>char.IsControl(c)||"<>:\"/\\|?*".Contains(c)?'_':c));
}
