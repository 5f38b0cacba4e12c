/*
 * Shows a modal themed message box with a title header, a wrapped message and right-aligned
 * buttons, and blocks until it closes. Confirm adds a Cancel button and returns true only when
 * Confirm is pressed; Info shows a single OK button and discards the result.
 */
using System.Windows;
using System.Windows.Controls;
namespace NexusDownload;
public static class AppDialog {
 public static bool Confirm(Window owner,string title,string message)=>Show(owner,title,message,true);
 public static void Info(Window owner,string title,string message)=>Show(owner,title,message,false);
 static bool Show(Window owner,string title,string message,bool confirm){
  var window=new AppWindow{Title=title,Width=490,SizeToContent=SizeToContent.Height,WindowStartupLocation=owner==null?WindowStartupLocation.CenterScreen:WindowStartupLocation.CenterOwner,ShowInTaskbar=false};
  // WPF throws if Owner is set to a window that has never been shown, so a hidden owner is left
  // unattached.
  if(owner!=null&&owner.IsVisible)window.Owner=owner;
  var panel=new StackPanel{Margin=new Thickness(22)};window.Content=panel;
  panel.Children.Add(window.Header(title,false,null,""));
  var body=Theme.Text(message,13,false);body.TextWrapping=TextWrapping.Wrap;body.Margin=new Thickness(0,3,0,22);
  panel.Children.Add(body);
  var actions=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right};
  // IsCancel lets Escape close the dialog with a false result.
  if(confirm){var cancel=Theme.Button("Cancel",()=>window.DialogResult=false,false);cancel.IsCancel=true;actions.Children.Add(cancel);}
  // Enter presses OK only in Info mode, so a stray Enter cannot confirm.
  var ok=Theme.Button(confirm?"Confirm":"OK",()=>window.DialogResult=true,true);ok.IsDefault=!confirm;
  // Closing by the title bar leaves DialogResult unset, and the comparison with true turns that
  // into false.
  actions.Children.Add(ok);panel.Children.Add(actions);return window.ShowDialog()==true;
 }
}
