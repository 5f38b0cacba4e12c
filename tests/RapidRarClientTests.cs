/*
 * Runs RapidRarClient against the local RapidRarSite: signing in and keeping the session cookie,
 * rejecting a wrong password, and failing on a site that is not listening.
 */
using System.Security.Authentication;
using Xunit;
namespace NexusDownload;
public class RapidRarClientTests{
 static readonly Account Reader=new("reader@example.com","s3cret");
 [Fact]public async Task TheRightAccountSignsInAndTheSessionIsKept(){
  using var site=new RapidRarSite(Reader);var client=RapidRarClient.For(site.Address);
  var session=(await client.GetSession(Reader,true,CancellationToken.None))["xfss"]!.Value;
  // For is expected to return the same client instance for any URL on the same host and port.
  Assert.Same(client,RapidRarClient.For(new Uri(site.Address,"/some/link.html")));
  // Passing false reuses the cached xfss cookie, while true forces a new login; the site issues a
  // random id on every login, so the ids differ.
  Assert.Equal(session,(await client.GetSession(Reader,false,CancellationToken.None))["xfss"]!.Value);
  Assert.NotEqual(session,(await client.GetSession(Reader,true,CancellationToken.None))["xfss"]!.Value);
 }
 [Fact]public async Task AWrongPasswordIsRejectedEvenAfterASession(){
  using var site=new RapidRarSite(Reader);var client=RapidRarClient.For(site.Address);await client.GetSession(Reader,true,CancellationToken.None);
  // A forced login with a wrong password throws even though a valid session was already cached.
  var error=await Assert.ThrowsAsync<AuthenticationException>(()=>client.GetSession(Reader with{Password="wrong"},true,CancellationToken.None));
  Assert.Contains("rejected the username or password",error.Message);
 }
 [Fact]public async Task ASiteThatDoesNotAnswerGivesHttpRequestException(){
  // Disposing closes the listener before any request is made, so the connection fails.
  var site=new RapidRarSite(Reader);site.Dispose();
  await Assert.ThrowsAsync<HttpRequestException>(()=>RapidRarClient.For(site.Address).GetSession(Reader,true,CancellationToken.None));
 }
}
