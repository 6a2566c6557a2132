/*
 * Runs the site as a separate process and checks it over HTTP, and separately checks the
 * authorization filter in memory. Site starts the server script once for the test class, polls the
 * root page until it answers 200, and kills the process on dispose; SiteTests shares that instance
 * as an xUnit class fixture. Each test makes fresh clients with their own cookie stores, so every
 * client acts as an independent browser session. OverrideAuthorizeTests needs no server: it builds
 * an HttpContext by hand and calls the protected AuthorizeCore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using sign_load.Models;
using Xunit;

namespace sign_load.Tests
{
    public class Site : IDisposable
    {
        private readonly Process serve;

        public Site()
        {
            // Four levels up from the test output folder, used as the working directory from which
            // the serve script is run.
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..");
            serve = Process.Start(new ProcessStartInfo("bash", "stubs/serve") { WorkingDirectory = root, UseShellExecute = false });
            // Allows up to 120 tries one second apart; if the server never answers OK, the
            // constructor still returns and the tests then fail on their own requests.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    // Connection failures surface as AggregateException from Result and are
                    // swallowed so the loop keeps retrying.
                    if (Browser().GetAsync("").Result.StatusCode == HttpStatusCode.OK)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(1000);
            }
        }

        public static HttpClient Browser()
        {
            // Redirects are not followed, so 302 responses and their Location header can be
            // asserted; the separate cookie container keeps each client's sign-in cookie to
            // itself.
            var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
            return new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:8080/") };
        }

        public void Dispose()
        {
            // Sends kill's default signal to the bash process and then waits for it to exit, so
            // the next fixture can bind the same port.
            Process.Start("kill", serve.Id.ToString()).WaitForExit();
            serve.WaitForExit();
        }
    }

    public class SiteTests : IClassFixture<Site>
    {
        private static Task<HttpResponseMessage> SignIn(HttpClient browser, string username)
        {
            return browser.PostAsync("", new FormUrlEncodedContent(new Dictionary<string, string> { { "username", username } }));
        }

        private static async Task<HttpStatusCode> Index(HttpClient browser)
        {
            return (await browser.GetAsync("Default1/Index")).StatusCode;
        }

        private static void AssertRedirect(HttpResponseMessage response, string path)
        {
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // EndsWith accepts the Location whether the server writes it as a relative path or an
            // absolute URL.
            Assert.EndsWith(path, response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task SignInPageHasUsernameField()
        {
            Assert.Contains("name=\"username\"", await Site.Browser().GetStringAsync(""));
        }

        [Fact]
        public async Task SignInOpensSignedInPage()
        {
            var browser = Site.Browser();
            AssertRedirect(await SignIn(browser, "amy"), "/Default1/Index");
            Assert.Equal(HttpStatusCode.OK, await Index(browser));
        }

        [Fact]
        public async Task BrowsersSigningInAtOnceAllGetIn()
        {
            // Raises the per-host connection cap so the 200 simultaneous clients are not queued
            // behind the default limit.
            ServicePointManager.DefaultConnectionLimit = 200;
            for (int round = 0; round < 5; round++)
            {
                var browsers = new List<Task<HttpStatusCode>>();
                for (int i = 0; i < 200; i++)
                {
                    var browser = Site.Browser();
                    // Usernames are unique per round and client, so no sign-in pushes out another
                    // one; Index is requested only after that client's sign-in task completes, and
                    // Unwrap flattens the nested task.
                    browsers.Add(SignIn(browser, "hal" + round + "-" + i).ContinueWith(signIn => Index(browser)).Unwrap());
                }
                Assert.All(await Task.WhenAll(browsers), status => Assert.Equal(HttpStatusCode.OK, status));
            }
        }

        [Fact]
        public async Task SignedInPageRefusesWithoutSignIn()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, await Index(Site.Browser()));
        }

        [Fact]
        public async Task SecondSignInKicksOutTheFirst()
        {
            // Another user signs in between the two sign-ins as dan, so the test shows that only
            // the same username's earlier session is dropped.
            HttpClient first = Site.Browser(), second = Site.Browser(), other = Site.Browser();
            await SignIn(first, "dan");
            await SignIn(other, "eve");
            await SignIn(second, "dan");
            var kicked = await first.GetAsync("Default1/Index");
            Assert.Equal(HttpStatusCode.Unauthorized, kicked.StatusCode);
            // The refused response also carries a script sending the page to /Load; the next Index
            // call checks that the refusal persists for the first client.
            Assert.Contains("location.href='/Load';</script>", await kicked.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Unauthorized, await Index(first));
            Assert.Equal(HttpStatusCode.OK, await Index(second));
            Assert.Equal(HttpStatusCode.OK, await Index(other));
        }

        [Fact]
        public async Task DoTestGoesBackToSignedInPage()
        {
            var browser = Site.Browser();
            await SignIn(browser, "fay");
            AssertRedirect(await browser.GetAsync("Default1/DoTest"), "/Default1/Index");
        }

        [Fact]
        public async Task LognOutEndsTheSession()
        {
            var browser = Site.Browser();
            await SignIn(browser, "gus");
            AssertRedirect(await browser.GetAsync("Default1/LognOut"), "/Load/Load");
            Assert.Equal(HttpStatusCode.Unauthorized, await Index(browser));
        }
    }

    public class OverrideAuthorizeTests
    {
        private class Filter : OverrideAuthorize
        {
            public bool Allows(string name)
            {
                // Empty file name and query, and a discarded output writer, because only the
                // authorization decision is read.
                var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
                context.User = new GenericPrincipal(new GenericIdentity(name), null);
                return AuthorizeCore(new HttpContextWrapper(context));
            }
        }

        [Fact]
        public void AdminRoleLetsInOnlyItsUser()
        {
            // The principal carries no roles, so the outcome rests on the user name alone: bbb is
            // expected to pass and aaa to be refused.
            var filter = new Filter { Roles = "Admin" };
            Assert.True(filter.Allows("bbb"));
            Assert.False(filter.Allows("aaa"));
        }
    }
}
