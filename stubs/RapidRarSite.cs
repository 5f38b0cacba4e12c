// Stand-in for a RapidRAR site, which can't be reached from the test machines: an HttpListener on
// 127.0.0.1 at a free port that holds one account and signs it in the way the real login form does.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
namespace NexusDownload;
public sealed class RapidRarSite:IDisposable{
 readonly HttpListener listener=new();readonly Account account;readonly ConcurrentDictionary<string,bool> sessions=new();
 public Uri Address{get;}
 public RapidRarSite(Account account){this.account=account;var probe=new TcpListener(IPAddress.Loopback,0);probe.Start();var port=((IPEndPoint)probe.LocalEndpoint).Port;probe.Stop();Address=new Uri($"http://127.0.0.1:{port}/");listener.Prefixes.Add(Address.ToString());listener.Start();_=Serve();}
 public void Dispose()=>listener.Close();
 async Task Serve(){
  while(listener.IsListening){HttpListenerContext context;try{context=await listener.GetContextAsync();}catch(Exception)when(!listener.IsListening){return;}
   try{Answer(context.Request,context.Response);}finally{context.Response.Close();}}
 }
 void Answer(HttpListenerRequest request,HttpListenerResponse response){
  if(request.Url!.AbsolutePath=="/login.html"){Page(response,Form(""));return;}
  if(request.Url.AbsolutePath!="/"||request.HttpMethod!="POST"&&request.QueryString["op"]!="my_account"){response.StatusCode=404;return;}
  if(request.HttpMethod=="POST"){
   var form=System.Web.HttpUtility.ParseQueryString(new StreamReader(request.InputStream,Encoding.UTF8).ReadToEnd());
   if(form["op"]!="login"||form["login"]!=account.Username||form["password"]!=account.Password){Page(response,Form("<p class=\"err\">Wrong username or password</p>"));return;}
   var id=Convert.ToHexString(RandomNumberGenerator.GetBytes(16));sessions[id]=true;response.AppendCookie(new Cookie("xfss",id,"/"));response.Redirect("/?op=my_account");return;
  }
  if(request.Cookies["xfss"] is{}cookie&&sessions.ContainsKey(cookie.Value))Page(response,$"<p>Account: {WebUtility.HtmlEncode(account.Username)}</p><a href=\"/?op=logout\">Logout</a>");else response.Redirect("/login.html");
 }
 static string Form(string error)=>error+"<form method=\"POST\" action=\"/\"><input type=\"hidden\" name=\"op\" value=\"login\"><input name=\"login\"><input type=\"password\" name=\"password\"><button>Login</button></form>";
 static void Page(HttpListenerResponse response,string body){var bytes=Encoding.UTF8.GetBytes("<!DOCTYPE html><html><body>"+body+"</body></html>");response.ContentType="text/html; charset=utf-8";response.OutputStream.Write(bytes);}
}
