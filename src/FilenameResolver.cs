/*
 * Works out a download's file name from Content-Disposition headers, the current name, the URL
 * query or path, or an HTML page's markup. Each candidate must pass LooksLikeFilename and goes
 * through DownloadEngine.SafeName via Candidate. Every regex runs with a one-second timeout.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
namespace NexusDownload;

public static partial class FilenameResolver{
 /// <summary>
 /// A match that runs past this timeout throws RegexMatchTimeoutException to the caller.
 /// </summary>
 static readonly TimeSpan Limit=TimeSpan.FromSeconds(1);
 static readonly HashSet<string> Endpoints=new(StringComparer.OrdinalIgnoreCase){".php",".html",".htm",".aspx",".asp",".cgi",".jsp"};
 /// <summary>
 /// Whitespace is trimmed before quotes, and a value that is empty after both trims gives null.
 /// </summary>
 static string? Candidate(string? value)=>string.IsNullOrWhiteSpace(value)||value.Trim().Trim('"').Length==0?null:DownloadEngine.SafeName(value.Trim().Trim('"'));
 public static string? FromUrl(Uri url){
  // The first listed key whose value looks like a file name wins; '+' becomes a space before
  // unescaping, so name=My+File.zip gives "My File.zip".
  foreach(var x in url.Query.TrimStart('?').Split('&',StringSplitOptions.RemoveEmptyEntries)){var p=x.Split('=',2);if(p.Length!=2||!new[]{"filename","file_name","download_filename","name","download"}.Contains(Uri.UnescapeDataString(p[0]),StringComparer.OrdinalIgnoreCase))continue;var v=Uri.UnescapeDataString(p[1].Replace('+',' '));if(LooksLikeFilename(v))return Candidate(v);}
  var leaf=Uri.UnescapeDataString(url.AbsolutePath.Split('/').Last());
  // For RapidRAR URLs a leaf such as "x.zip.html" is cut to "x.zip", but only when "x.zip" itself
  // looks like a file name.
  if(RapidRarClient.IsRapidRar(url)&&leaf.EndsWith(".html",StringComparison.OrdinalIgnoreCase)&&LooksLikeFilename(leaf[..^5]))leaf=leaf[..^5];
  return LooksLikeFilename(leaf)?Candidate(leaf):null;
 }
 public static string? FromResponse(HttpResponseMessage response,Uri finalUrl,string currentName){
  // Precedence is FileNameStar, then FileName, then the current name if it looks like a file name,
  // and last the final URL after redirects.
  var disposition=response.Content.Headers.ContentDisposition;return Candidate(disposition?.FileNameStar)??Candidate(disposition?.FileName)??(LooksLikeFilename(currentName)?currentName:FromUrl(finalUrl));
 }
 public static async Task<string?> FromPage(HttpContent content,CancellationToken token){
  // A body with any non-identity encoding is not decoded; it simply yields null.
  if(content.Headers.ContentEncoding.Any(x=>!x.Equals("identity",StringComparison.OrdinalIgnoreCase)))return null;
  using var buffered=new MemoryStream();
  await using var input=await content.ReadAsStreamAsync(token);
  var block=new byte[8192];
  // Reads at most 524288 bytes, since each read is clamped to the room left. The bytes are then
  // decoded as UTF-8 whatever the declared charset.
  while(buffered.Length<524288){int count=await input.ReadAsync(block.AsMemory(0,Math.Min(block.Length,(int)(524288-buffered.Length))),token);if(count==0)break;await buffered.WriteAsync(block.AsMemory(0,count),token);}
  return FromPage(Encoding.UTF8.GetString(buffered.ToArray()));
 }
 public static string? FromPage(string html){
  // First pass: input or meta tags whose name or property is fname, filename or file_name, taking
  // value or else content.
  foreach(Match m in Regex.Matches(html,"<(?:input|meta)\\b[^>]*>",RegexOptions.IgnoreCase,Limit)){var a=Attributes(m.Value);var name=a.GetValueOrDefault("name",a.GetValueOrDefault("property",""));if(!new[]{"fname","filename","file_name"}.Contains(name,StringComparer.OrdinalIgnoreCase))continue;var r=CleanPageName(a.GetValueOrDefault("value",a.GetValueOrDefault("content","")));if(r!=null)return r;}
  // Second pass: tags with plain text of up to 1024 characters whose class or id contains one of
  // these tokens, bounded by whitespace, '_' or '-', as in class="dl-filename".
  foreach(Match tag in Regex.Matches(html,"<(?:span|div|h1|h2)\\b(?<attrs>[^>]*)>(?<text>[^<]{1,1024})</(?:span|div|h1|h2)>",RegexOptions.IgnoreCase,Limit)){
   var a=Attributes(tag.Groups["attrs"].Value);
   if(Regex.IsMatch(a.GetValueOrDefault("class","")+" "+a.GetValueOrDefault("id",""),@"(?:^|[\s_-])(?:fname|filename|file-name)(?:$|[\s_-])",RegexOptions.IgnoreCase,Limit)){
    var r=CleanPageName(tag.Groups["text"].Value);if(r!=null)return r;
   }
  }
  // Third pass uses og:title; the page title is the last fallback.
  foreach(Match m in Regex.Matches(html,"<meta\\b[^>]*>",RegexOptions.IgnoreCase,Limit)){var a=Attributes(m.Value);if(a.GetValueOrDefault("property","").Equals("og:title",StringComparison.OrdinalIgnoreCase)){var r=CleanPageName(a.GetValueOrDefault("content",""));if(r!=null)return r;}}
  var title=Regex.Match(html,"<title\\b[^>]*>(?<text>[^<]{1,2048})</title>",RegexOptions.IgnoreCase,Limit);return title.Success?CleanPageName(title.Groups["text"].Value):null;
 }
 /// <summary>
 /// Decodes entities and strips a leading "Download", "Download File" or "Filename:" and a trailing
 /// RapidRAR suffix, so "Download File report.pdf – RapidRAR" becomes "report.pdf".
 /// </summary>
 static string? CleanPageName(string text){text=WebUtility.HtmlDecode(text).Trim();text=Regex.Replace(text,@"^\s*(?:Download(?:\s+File)?|Filename\s*:)\s+","",RegexOptions.IgnoreCase,Limit);text=Regex.Replace(text,@"\s*[-|–—]\s*RapidRAR(?:\s.*)?$","",RegexOptions.IgnoreCase,Limit).Trim();return LooksLikeFilename(text)?Candidate(text):null;}
 /// <summary>
 /// A name, then an extension of letters and digits that is not a page endpoint such as .php; a
 /// page title has no such extension.
 /// </summary>
 static bool LooksLikeFilename(string? value){if(string.IsNullOrWhiteSpace(value))return false;var m=Regex.Match(value.Trim(),@"^.+(?<ext>\.[A-Za-z0-9]+)$",RegexOptions.None,Limit);return m.Success&&!Endpoints.Contains(m.Groups["ext"].Value);}
 /// <summary>
 /// Accepts double-quoted, single-quoted or bare values; keys ignore case, and a repeated key keeps
 /// its last value.
 /// </summary>
 static Dictionary<string,string> Attributes(string tag){var attrs=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);foreach(Match m in Regex.Matches(tag,@"(?<key>[\w:-]+)\s*=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s>]+))",RegexOptions.None,Limit))attrs[m.Groups["key"].Value]=m.Groups["value"].Value;return attrs;}
}
