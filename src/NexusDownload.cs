/*
 * Builds the settings dialog in code and keeps the RapidRAR login encrypted on disk.
 * SettingsWindow fills its controls from a Preferences object and the stored account, previews
 * theme changes live, and lets the user test the entered login against the chosen site. Save
 * checks the numbers and credentials, confirms the folder can be written, then stores or deletes
 * the account through Secrets before publishing a new Preferences and closing. Secrets serializes
 * values to JSON and encrypts them with the Windows data-protection API into one file per id under
 * Storage.Root.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Automation;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace NexusDownload;
public sealed class SettingsWindow:AppWindow{
 /// <summary>
 /// Value starts as the preferences passed in and is replaced only by a successful Save.
 /// loginCancellation belongs to the login test in flight, if any.
 /// </summary>
 readonly TextBox folder,concurrent,speed,retries,username; readonly PasswordBox password; readonly ComboBox theme,site; readonly string originalTheme; readonly ToggleButton tray,capture,ask,notify; readonly Button testLogin; readonly TextBlock loginStatus; CancellationTokenSource? loginCancellation; public Preferences Value{get;private set;}=null!;
 /// <summary>
 /// MaxHeight caps the window at the work area minus 24, but never below 300.
 /// </summary>
 public SettingsWindow(Preferences current){Value=current;originalTheme=current.Theme;Title="Nexus Download · Settings";Width=650;Height=880;MaxHeight=Math.Max(300,SystemParameters.WorkArea.Height-24);ResizeMode=ResizeMode.NoResize;WindowStartupLocation=WindowStartupLocation.CenterOwner;
  // The fixed 600×850 layout sits in a Viewbox that only shrinks, so a capped window scales it
  // down rather than clipping it.
  var root=new DockPanel{Width=600,Height=850,Margin=new Thickness(18)};Content=new Viewbox{Stretch=Stretch.Uniform,StretchDirection=StretchDirection.DownOnly,Child=root};
  // The action row is docked and added before the stack, so it stays at the bottom while the stack
  // fills the rest.
  var actions=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right,Margin=new Thickness(0,10,0,0)};DockPanel.SetDock(actions,Dock.Bottom);root.Children.Add(actions);actions.Children.Add(Theme.Button("Cancel",()=>DialogResult=false,false));actions.Children.Add(Theme.Button("Save settings",Save,true));
  var stack=new StackPanel();root.Children.Add(stack);stack.Children.Add(Header("Settings",false));
  Heading(stack,"Downloads");folder=Box(current.DownloadFolder);var folderRow=new DockPanel();var browse=Theme.Button("Browse…",()=>{using var dialog=new FolderBrowserDialog{SelectedPath=folder.Text,UseDescriptionForTitle=true,Description="Choose your download folder"};if(dialog.ShowDialog()==System.Windows.Forms.DialogResult.OK)folder.Text=dialog.SelectedPath;},false);DockPanel.SetDock(browse,Dock.Right);folderRow.Children.Add(browse);folderRow.Children.Add(folder);stack.Children.Add(folderRow);
  concurrent=Box(current.Concurrent.ToString());Row(stack,"Simultaneous downloads (1–16)",concurrent);speed=Box(current.SpeedKB.ToString());Row(stack,"Per-download limit (KB/s, 0 = unlimited)",speed);retries=Box(current.Retries.ToString());Row(stack,"Automatic retries (0–10)",retries);
  Heading(stack,"Browser integration");capture=Switch(stack,"Accept downloads from the browser extension",current.Capture);ask=Switch(stack,"Ask before accepting a browser download",current.Ask);var hint=Theme.Text("Firefox, Edge and Chrome need the included companion extension.",12,false);hint.SetResourceReference(TextBlock.ForegroundProperty,"Muted");stack.Children.Add(hint);
  // If the stored account cannot be read or decrypted, the error is dropped and the fields start
  // empty.
  Heading(stack,"RapidRAR account");Account? account=null;try{account=Secrets.Load<Account>("rapidrar");}catch{}
  site=new ComboBox{ItemsSource=new[]{"rapidrar.cr","rapidrar.com"},SelectedItem=current.RapidRarDomain,Width=245};Row(stack,"Login site",site);
  username=Box(account?.Username??"");Row(stack,"Username / email",username);password=new PasswordBox{Password=account?.Password??"",Width=245};Row(stack,"Password",password);
  var buttons=new StackPanel{Orientation=Orientation.Horizontal,Margin=new Thickness(0,5,0,3)};testLogin=Theme.Button("Test login",TestLogin,true);buttons.Children.Add(testLogin);buttons.Children.Add(Theme.Button("Open account",()=>Program.Open("https://"+site.SelectedItem+"/?op=my_account"),false));buttons.Children.Add(Theme.Button("Forget login",()=>{username.Clear();password.Clear();},false));stack.Children.Add(buttons);
  loginStatus=Theme.Text("Not tested. Test uses the username and password currently entered.",12,false);loginStatus.SetResourceReference(TextBlock.ForegroundProperty,"Muted");loginStatus.Height=36;loginStatus.TextWrapping=TextWrapping.Wrap;loginStatus.TextTrimming=TextTrimming.CharacterEllipsis;stack.Children.Add(loginStatus);
  var info=Theme.Text("Downloads sign in on the domain used by each link. Test that site.\nYour saved login is encrypted. Click Save settings to keep changes.",12,false);info.SetResourceReference(TextBlock.ForegroundProperty,"Muted");stack.Children.Add(info);
  Heading(stack,"Appearance & behaviour");theme=new ComboBox{ItemsSource=new[]{"Light","Dark","System"},SelectedItem=current.Theme,Width=245};Row(stack,"Theme",theme);tray=Switch(stack,"Close / minimise to the system tray",current.Tray);notify=Switch(stack,"Show a notification when a download completes",current.Notify);
  // Picking a theme applies it at once as a preview. On close without a saved result the opening
  // theme is restored, and any running login test is cancelled.
  site.SelectionChanged+=(_,_)=>CredentialsChanged();theme.SelectionChanged+=(_,_)=>Theme.Apply((string)theme.SelectedItem);username.TextChanged+=(_,_)=>CredentialsChanged();password.PasswordChanged+=(_,_)=>CredentialsChanged();Closed+=(_,_)=>{loginCancellation?.Cancel();if(DialogResult!=true)Theme.Apply(originalTheme);};
 }
 /// <summary>
 /// Cancels a running test so an answer for the old credentials is never shown as the result for
 /// the new ones.
 /// </summary>
 void CredentialsChanged(){loginCancellation?.Cancel();loginStatus.Text="Credentials changed — test this login before saving.";loginStatus.ToolTip=loginStatus.Text;loginStatus.SetResourceReference(TextBlock.ForegroundProperty,"Muted");}
 /// <summary>
 /// async void, so every failure is handled here. A new CancellationTokenSource is made per test,
 /// and a local copy is kept because CredentialsChanged or closing may cancel it while the request
 /// is awaited.
 /// </summary>
 async void TestLogin(){
  if(string.IsNullOrWhiteSpace(username.Text)||password.Password.Length==0){loginStatus.Text="Enter both your RapidRAR username and password.";loginStatus.Foreground=Theme.Brush("#D04B4B");return;}
  loginCancellation=new();var cancellation=loginCancellation;testLogin.IsEnabled=false;testLogin.Content="Signing in…";loginStatus.Text="Contacting RapidRAR and verifying your session…";loginStatus.SetResourceReference(TextBlock.ForegroundProperty,"Muted");
  // Checking the token after the await catches a cancel that arrived as the request finished, so a
  // stale success is not shown.
  try{await RapidRarClient.For(new Uri("https://"+site.SelectedItem+"/")).GetSession(new Account(username.Text.Trim(),password.Password),true,cancellation.Token);cancellation.Token.ThrowIfCancellationRequested();loginStatus.Text=$"✓ Login successful — {site.SelectedItem} verified your session.";loginStatus.Foreground=Theme.Brush("#20A36A");}
  catch(OperationCanceledException){}catch(Exception error){if(!cancellation.IsCancellationRequested){loginStatus.Text=error is HttpRequestException?"Could not reach RapidRAR. Check your connection and try again.":error.Message;loginStatus.Foreground=Theme.Brush("#D04B4B");}}
  finally{loginStatus.ToolTip=loginStatus.Text;testLogin.IsEnabled=true;testLogin.Content="Test login";if(loginCancellation==cancellation)loginCancellation=null;cancellation.Dispose();}
 }
 static TextBox Box(string value)=>new(){Text=value};
 /// <summary>
 /// Row puts the label in a flexible left column and the control in a fixed 245-wide right column,
 /// so the controls line up.
 /// </summary>
 static void Heading(StackPanel stack,string text){var block=Theme.Text(text,15,true);block.Margin=new Thickness(0,10,0,7);stack.Children.Add(block);}static void Row(StackPanel parent,string label,FrameworkElement control){var grid=new Grid{Margin=new Thickness(0,3,0,3)};grid.ColumnDefinitions.Add(new ColumnDefinition());grid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(245)});grid.Children.Add(Theme.Text(label,13,false));Grid.SetColumn(control,1);grid.Children.Add(control);parent.Children.Add(grid);}static ToggleButton Switch(StackPanel stack,string text,bool value){var toggle=new ToggleButton{Content=text,IsChecked=value};toggle.SetResourceReference(FrameworkElement.StyleProperty,"SwitchStyle");AutomationProperties.SetName(toggle,text);stack.Children.Add(toggle);return toggle;}
 void Save(){
  // Accepted ranges: 1–16 downloads, 0–1,000,000 KB/s and 0–10 retries. A username with an empty
  // password, or the reverse, is rejected. Both empty means the login is forgotten.
  if(!int.TryParse(concurrent.Text,out var concurrentLimit)||concurrentLimit<1||concurrentLimit>16||!int.TryParse(speed.Text,out var kb)||kb<0||kb>1000000||!int.TryParse(retries.Text,out var retryCount)||retryCount<0||retryCount>10){AppDialog.Info(this,"Settings","Check the download count, speed limit and retry values.");return;}if((username.Text.Length>0)!=(password.Password.Length>0)){AppDialog.Info(this,"Settings","Enter both the RapidRAR username and password, or clear both.");return;}
  // Creating and deleting a uniquely named probe file proves the folder is writable before
  // anything is stored. Compact is carried over from the current preferences because this window
  // has no control for it. Any failure shows a message and leaves the dialog open.
  try{var target=Path.GetFullPath(folder.Text.Trim());Directory.CreateDirectory(target);var probe=Path.Combine(target,".nexus-write-test-"+Guid.NewGuid().ToString("N"));using(File.Create(probe)){}File.Delete(probe);if(username.Text.Length==0)Secrets.Delete("rapidrar");else Secrets.Save("rapidrar",new Account(username.Text.Trim(),password.Password));Value=new Preferences{DownloadFolder=target,Concurrent=concurrentLimit,SpeedKB=kb,Retries=retryCount,Theme=(string)theme.SelectedItem,Tray=tray.IsChecked==true,Capture=capture.IsChecked==true,Ask=ask.IsChecked==true,Notify=notify.IsChecked==true,Compact=Value.Compact,RapidRarDomain=(string)site.SelectedItem};DialogResult=true;}catch(Exception error){AppDialog.Info(this,"Could not save settings",error.Message);}
 }
}

public static class Secrets{
 /// <summary>
 /// Both calls pass no entropy and no prompt struct, so the data is protected only by the Windows
 /// user account.
 /// </summary>
 [DllImport("crypt32.dll",SetLastError=true,CharSet=CharSet.Unicode)]static extern bool CryptProtectData(ref Blob input,string description,IntPtr entropy,IntPtr reserved,IntPtr prompt,int flags,out Blob output);
 [DllImport("crypt32.dll",SetLastError=true)]static extern bool CryptUnprotectData(ref Blob input,IntPtr description,IntPtr entropy,IntPtr reserved,IntPtr prompt,int flags,out Blob output);
 [DllImport("kernel32.dll")]static extern IntPtr LocalFree(IntPtr memory);
 /// <summary>
 /// Matches the native DATA_BLOB layout, with the size before the pointer.
 /// </summary>
 struct Blob{public int Size;public IntPtr Data;}
 /// <summary>
 /// Copies the bytes into unmanaged memory, encrypts or decrypts them, and copies the result back.
 /// The input is freed with FreeHGlobal because it came from AllocHGlobal, and the output with
 /// LocalFree because the API allocates it. A failed call throws a Win32Exception carrying the last
 /// error code.
 /// </summary>
 static byte[] Protect(byte[] data,bool encrypt){var input=new Blob{Size=data.Length,Data=Marshal.AllocHGlobal(data.Length)};Marshal.Copy(data,0,input.Data,data.Length);Blob output=default;try{bool ok=encrypt?CryptProtectData(ref input,"Nexus Download",IntPtr.Zero,IntPtr.Zero,IntPtr.Zero,1,out output):CryptUnprotectData(ref input,IntPtr.Zero,IntPtr.Zero,IntPtr.Zero,IntPtr.Zero,1,out output);if(!ok)throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());var result=new byte[output.Size];Marshal.Copy(output.Data,result,0,output.Size);return result;}finally{Marshal.FreeHGlobal(input.Data);if(output.Data!=IntPtr.Zero)LocalFree(output.Data);}}
 /// <summary>
 /// Writing to a .tmp file and then moving it over the target means an interrupted write never
 /// leaves a half-written .secret file in place.
 /// </summary>
 public static void Save<T>(string id,T value){Directory.CreateDirectory(Storage.Root);var path=Path.Combine(Storage.Root,id+".secret");File.WriteAllBytes(path+".tmp",Protect(JsonSerializer.SerializeToUtf8Bytes(value),true));File.Move(path+".tmp",path,true);}
 /// <summary>
 /// Returns default when no file exists. Decryption or JSON errors reach the caller.
 /// </summary>
 public static T? Load<T>(string id){var path=Path.Combine(Storage.Root,id+".secret");return File.Exists(path)?JsonSerializer.Deserialize<T>(Protect(File.ReadAllBytes(path),false)):default;}
 /// <summary>
 /// Nothing is thrown when the file is already gone, so forgetting a login that was never saved is
 /// harmless.
 /// </summary>
 public static void Delete(string id)=>File.Delete(Path.Combine(Storage.Root,id+".secret"));
}
