/*
 * Exercises the health checks: the tests call HealthChecker.Initialize, chain Adding calls to
 * register checks, and then expect Diagnose to return one diagnostic per check in registration
 * order. They expect Execute to throw a HealthStatusException for a failing check, with the
 * failing input stored in its Data. Single checks are also run directly. The end-point check is
 * aimed at a local HttpListener on a port just reported free. The site-file check runs inside a
 * separate AppDomain that imitates an ASP.NET host.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Infrastructure.Core.Monitoring;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class HealthCheckTests
    {
        /// <summary>
        /// The temp directory is taken as present wherever the tests run. Appending a new GUID
        /// gives a folder name that is not expected to exist.
        /// </summary>
        private static readonly string ExistingFolder = Path.GetTempPath();
        private static readonly string MissingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        [Fact]
        public void HealthCheckerChecksAndDiagnosesEveryRegisteredCheck()
        {
            // The diagnosis is compared position by position, so the passing check must be added
            // first. The second constructor argument is the name the diagnostic reports.
            HealthChecker.Initialize()
                .Adding(new FolderAccessHealthCheck(ExistingFolder, "temp"))
                .Adding(new FolderAccessHealthCheck(MissingFolder, "missing"));

            var diagnosis = HealthChecker.Diagnose();

            Assert.Equal(new[] { HealthStatus.Ok, HealthStatus.FolderUnreachable }, diagnosis.Select(d => d.Status).ToArray());
            Assert.Equal("missing", diagnosis[1].Name);
            // Every diagnostic, passing or failing, is expected to carry an elapsed-time entry.
            Assert.True(diagnosis.All(d => d.Reports.ContainsKey("Elapsed time (ms)")));
            // Execute reports the failure as an exception rather than a list, and keeps the
            // unreachable folder under the key "Folder".
            var failure = Assert.Throws<HealthStatusException>(() => HealthChecker.Execute());
            Assert.Equal(HealthStatus.FolderUnreachable, failure.HealthStatus);
            Assert.Equal(MissingFolder, failure.Data["Folder"]);
        }

        [Fact]
        public void AnUnreadableSalesNetworkFileIsReportedBesideTheOtherChecks()
        {
            var file = Path.GetTempFileName();
            // The XML stops after two open elements, so reading it raises an XmlException. The
            // check reports that as DbConnectionFailed and keeps the XmlException as the inner
            // exception.
            File.WriteAllText(file, "<SalesNetworks><SalesNetwork>");
            try
            {
                HealthChecker.Initialize()
                    .Adding(new SalesNetworkHealthCheck(file))
                    .Adding(new FolderAccessHealthCheck(ExistingFolder));

                // The folder check still comes out Ok, which shows that one failing check does not
                // stop the later ones from being diagnosed.
                Assert.Equal(new[] { HealthStatus.DbConnectionFailed, HealthStatus.Ok }, HealthChecker.Diagnose().Select(d => d.Status).ToArray());
                var failure = Assert.Throws<HealthStatusException>(() => HealthChecker.Execute());
                Assert.Equal(file, failure.Data["File"]);
                Assert.IsType<XmlException>(failure.InnerException);
            }
            finally
            {
                // The delete sits in finally, so the temp file is removed even when an assertion
                // fails.
                File.Delete(file);
            }
        }

        [Fact]
        public void LauncherWithoutChecksReportsTestsNotSet()
        {
            // A launcher built with no checks reports TestsNotSet, and Diagnose returns a single
            // TestNotSetsDiagnostic. Adding returns the launcher itself, so one added passing
            // check can be chained straight into Check and gives Ok.
            var launcher = new HealthChecksLauncher();

            Assert.Equal(HealthStatus.TestsNotSet, launcher.Check());
            Assert.IsType<TestNotSetsDiagnostic>(launcher.Diagnose().Single());
            Assert.Equal(HealthStatus.Ok, launcher.Adding(new FolderAccessHealthCheck(ExistingFolder)).Check());
        }

        /// <summary>
        /// The cases show that a 401 answer still counts as a reachable end point, while a 500
        /// answer fails.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.OK, HealthStatus.Ok)]
        [InlineData(HttpStatusCode.Unauthorized, HealthStatus.Ok)]
        [InlineData(HttpStatusCode.InternalServerError, HealthStatus.EndPointConnectionFailed)]
        public void EndPointCheckAcceptsAnAnsweringServer(HttpStatusCode answer, HealthStatus expected)
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            try
            {
                // The background task serves one request with the chosen status and closes the
                // response. The check asks for /health, which the root prefix on the listener also
                // matches.
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = (int)answer;
                    context.Response.Close();
                });

                var diagnostic = new EndPointConnectionHealthCheck(string.Format("http://127.0.0.1:{0}/health", port), "site").Diagnose();

                Assert.Equal(expected, diagnostic.Status);
            }
            finally
            {
                // Closing in finally releases the port whatever the assertions did.
                listener.Close();
            }
        }

        [Fact]
        public void EndPointCheckFailsWithoutServer()
        {
            // FreePort has already released its port, so nothing answers there and the connection
            // attempt fails.
            var diagnostic = new EndPointConnectionHealthCheck(string.Format("http://127.0.0.1:{0}/", FreePort())).Diagnose();

            Assert.Equal(HealthStatus.EndPointConnectionFailed, diagnostic.Status);
        }

        [Fact]
        public void SiteFileCheckMapsThePathOfTheCurrentSite()
        {
            // A throwaway site root holds only web.config, so "~/web.config" resolves to a file in
            // it and "~/missing.config" does not.
            var site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(site, "web.config"), "<configuration />");
            // A site is set up once for a whole application domain, so it gets a domain of its own.
            var domain = AppDomain.CreateDomain("site", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(new Uri(typeof(Site).Assembly.CodeBase).LocalPath)
            });
            try
            {
                // CreateInstanceAndUnwrap runs Site's constructor inside the new domain, with the
                // folder as its one argument. Because Site derives from MarshalByRefObject, calls
                // through the returned proxy run in that domain, where the host data and
                // HttpContext were set.
                var checks = (Site)domain.CreateInstanceAndUnwrap(typeof(Site).Assembly.FullName, typeof(Site).FullName, false, 0, null, new object[] { site }, null, null);

                Assert.Equal(HealthStatus.Ok, checks.Diagnose("~/web.config"));
                Assert.Equal(HealthStatus.FileUnreachable, checks.Diagnose("~/missing.config"));
            }
            finally
            {
                // Unloading discards everything the Site constructor set up in that domain. The
                // site folder is then deleted along with its contents.
                AppDomain.Unload(domain);
                Directory.Delete(site, true);
            }
        }

        /// <summary>
        /// Runs site-file checks inside a request of a site whose root is the given folder, as the
        /// ASP.NET host sets it up.
        /// </summary>
        public class Site : MarshalByRefObject
        {
            public Site(string folder)
            {
                // These domain data entries give the hosting layer the physical root and the
                // virtual root "/". That is how "~/" paths come to resolve under the folder.
                AppDomain.CurrentDomain.SetData(".appPath", folder);
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                // A current HttpContext built on SiteRequest lets the check run as if inside a
                // request to this site.
                HttpContext.Current = new HttpContext(new SiteRequest(folder));
            }

            public HealthStatus Diagnose(string filePath)
            {
                return new FileAccessForSiteHealthCheck(filePath).Diagnose().Status;
            }
        }

        private class SiteRequest : SimpleWorkerRequest
        {
            private readonly string site;

            /// <summary>
            /// The base receives virtual root "/", the physical root, a page name, an empty query
            /// and a writer whose output is never read.
            /// </summary>
            public SiteRequest(string site) : base("/", site, "default.aspx", "", new StringWriter())
            {
                this.site = site;
            }

            public override string MapPath(string virtualPath)
            {
                // The leading slash is trimmed because Path.Combine returns a rooted second
                // argument unchanged. For example, "/web.config" becomes the site folder plus
                // "web.config".
                return Path.Combine(site, virtualPath.TrimStart('/'));
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The port is read back and the listener stopped,
            // so the caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
