using System.Diagnostics;
using System.Windows;
namespace NexusDownload;
/// <summary>
/// The start: the settings with the saved preferences, and what the dialog returns is saved.
/// </summary>
public static class Program{
 [STAThread]public static void Main(){_=new Application();var preferences=Preferences.Load();Theme.Apply(preferences.Theme);var settings=new SettingsWindow(preferences){WindowStartupLocation=WindowStartupLocation.CenterScreen};if(settings.ShowDialog()==true)settings.Value.Save();}
 /// <summary>
 /// Opens the address in the default browser.
 /// </summary>
 public static void Open(string url)=>Process.Start(new ProcessStartInfo(url){UseShellExecute=true})?.Dispose();
}
