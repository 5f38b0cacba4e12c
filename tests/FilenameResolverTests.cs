/*
 * Checks how FilenameResolver picks a download's file name from three sources: the URL, an HTTP
 * response, and the HTML of a page. URL cases check that a filename query parameter wins over the
 * last path segment and that forbidden characters are replaced. Response cases check the order
 * Content-Disposition, then the current name, then the URL. Page cases check which markup counts
 * as a name and how much of a body is read.
 */
using System.Net.Http.Headers;
using Xunit;
namespace NexusDownload;
public class FilenameResolverTests{
 [Fact]public void FromUrlTakesTheQueryNameThenTheLeaf(){
  // The query value is decoded as form data, so %2B becomes a plus and a bare + becomes a space;
  // in the path on the next line, %20 becomes a space.
  Assert.Equal("a+b c.zip",FilenameResolver.FromUrl(new Uri("https://host/get?id=1&filename=a%2Bb+c.zip")));
  Assert.Equal("report 2024.pdf",FilenameResolver.FromUrl(new Uri("https://host/files/report%202024.pdf")));
  // Only a RapidRAR leaf loses its trailing .html; elsewhere .html is a page, not a file.
  Assert.Equal("movie.mkv",FilenameResolver.FromUrl(new Uri("https://www.rapidrar.cr/abc123/movie.mkv.html")));
  // The same leaf on a host other than RapidRAR gives no name at all.
  Assert.Null(FilenameResolver.FromUrl(new Uri("https://example.com/abc123/movie.mkv.html")));
  // With no filename parameter, the leaf download.php is expected to give null rather than be
  // taken as the name.
  Assert.Null(FilenameResolver.FromUrl(new Uri("https://host/download.php?id=7")));
 }
 /// <summary>
 /// The value decodes to ../../a&lt;b&gt;|.zip, and each of / &lt; &gt; | becomes an underscore
 /// while the dots stay, so no path separator survives.
 /// </summary>
 [Fact]public void ForbiddenCharactersBecomeUnderscores()=>Assert.Equal(".._.._a_b__.zip",FilenameResolver.FromUrl(new Uri("https://host/get?filename=..%2F..%2Fa%3Cb%3E%7C.zip")));
 [Fact]public void FromResponsePrefersTheDispositionThenTheCurrentNameThenTheUrl(){
  var response=new HttpResponseMessage{Content=new ByteArrayContent([])};var url=new Uri("https://host/x.bin");
  // Both forms are set so the assertion shows FileNameStar winning over the quoted FileName.
  response.Content.Headers.ContentDisposition=new ContentDispositionHeaderValue("attachment"){FileName="\"plain.zip\"",FileNameStar="ünïcode.zip"};
  Assert.Equal("ünïcode.zip",FilenameResolver.FromResponse(response,url,"current.iso"));
  response.Content.Headers.ContentDisposition=null;
  Assert.Equal("current.iso",FilenameResolver.FromResponse(response,url,"current.iso"));
  // A current name ending in .php is expected to give way to the URL's leaf, x.bin.
  Assert.Equal("x.bin",FilenameResolver.FromResponse(response,url,"download.php"));
 }
 /// <summary>
 /// The cases are a hidden fname input, an element whose class list contains the dl-filename token,
 /// and an og:title meta. Decoded titles count too once the Download File prefix and the site
 /// suffix are stripped. A class that only starts with filename does not match, and a title without
 /// a file-like name gives null.
 /// </summary>
 [Theory]
 [InlineData("<input type=\"hidden\" name=\"fname\" value=\"setup.exe\">","setup.exe")]
 [InlineData("<div id=\"main\"><span class=\"big dl-filename\">photo.jpg</span>","photo.jpg")]
 [InlineData("<span class=\"filenames\">photo.jpg</span><title>Home</title>",null)]
 [InlineData("<meta property=\"og:title\" content=\"archive.7z\"><title>RapidRAR</title>","archive.7z")]
 [InlineData("<title>Download File Tom &amp; Jerry.mp4 - RapidRAR</title>","Tom & Jerry.mp4")]
 [InlineData("<title>RapidRAR - Fast file hosting</title>",null)]
 public void FromPageFindsTheNameInTheMarkup(string html,string? name)=>Assert.Equal(name,FilenameResolver.FromPage(html));
 /// <summary>
 /// A gzip-encoded body is not decoded and gives null, and a title placed after 524288 bytes of
 /// spaces is never reached.
 /// </summary>
 [Fact]public async Task FromPageReadsOnlyAPlainBodyUpToItsLimit(){
  Assert.Equal("notes.txt",await FilenameResolver.FromPage(new StringContent("<title>notes.txt</title>"),CancellationToken.None));
  var gzip=new StringContent("<title>notes.txt</title>");gzip.Headers.ContentEncoding.Add("gzip");
  Assert.Null(await FilenameResolver.FromPage(gzip,CancellationToken.None));
  Assert.Null(await FilenameResolver.FromPage(new StringContent(new string(' ',524288)+"<title>late.zip</title>"),CancellationToken.None));
 }
}
