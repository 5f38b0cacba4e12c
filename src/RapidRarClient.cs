using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
namespace NexusDownload;
public sealed record Account(string Username,string Password);
/// <summary>
/// Signs in on one RapidRAR site and keeps that session's cookies. Downloads sign in on the domain
/// used by each link, so each site (scheme, host and port) has its own client.
/// </summary>
public sealed class RapidRarClient{
 static readonly ConcurrentDictionary<string,RapidRarClient> Clients=new();
 readonly Uri site;CookieContainer? cookies;Account? account;
 RapidRarClient(Uri site)=>this.site=site;
 public static RapidRarClient For(Uri site)=>Clients.GetOrAdd(site.GetLeftPart(UriPartial.Authority),key=>new RapidRarClient(new Uri(key+"/")));
 public static bool IsRapidRar(Uri url)=>new[]{"rapidrar.cr","rapidrar.com"}.Any(domain=>url.Host.Equals(domain,StringComparison.OrdinalIgnoreCase)||url.Host.EndsWith("."+domain,StringComparison.OrdinalIgnoreCase));
 /// <summary>
 /// Posts the site's login form, then counts the session only when the account page shows a
 /// logout link. Each sign-in starts with an empty cookie jar, so an older session never passes
 /// for a new one. Unless fresh, a session already held for the same account is returned as it is.
 /// </summary>
 public async Task<CookieCollection> GetSession(Account account,bool fresh,CancellationToken token){
  if(!fresh&&cookies!=null&&account==this.account)return cookies.GetCookies(site);
  var jar=new CookieContainer();using var http=new HttpClient(new HttpClientHandler{CookieContainer=jar});
  using(var login=await http.PostAsync(site,new FormUrlEncodedContent(new Dictionary<string,string>{["op"]="login",["login"]=account.Username,["password"]=account.Password}),token))login.EnsureSuccessStatusCode();
  if(!(await http.GetStringAsync(new Uri(site,"/?op=my_account"),token)).Contains("op=logout",StringComparison.OrdinalIgnoreCase))throw new AuthenticationException($"{site.Host} rejected the username or password.");
  (cookies,this.account)=(jar,account);return jar.GetCookies(site);
 }
}
