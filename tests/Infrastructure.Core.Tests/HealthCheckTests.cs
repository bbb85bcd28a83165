using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Infrastructure.Core.Monitoring;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class HealthCheckTests
    {
        private static readonly string ExistingFolder = Path.GetTempPath();
        private static readonly string MissingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        [Fact]
        public void HealthCheckerChecksAndDiagnosesEveryRegisteredCheck()
        {
            HealthChecker.Initialize()
                .Adding(new FolderAccessHealthCheck(ExistingFolder, "temp"))
                .Adding(new FolderAccessHealthCheck(MissingFolder, "missing"));

            var diagnosis = HealthChecker.Diagnose();

            Assert.Equal(new[] { HealthStatus.Ok, HealthStatus.FolderUnreachable }, diagnosis.Select(d => d.Status).ToArray());
            Assert.Equal("missing", diagnosis[1].Name);
            Assert.True(diagnosis.All(d => d.Reports.ContainsKey("Elapsed time (ms)")));
            var failure = Assert.Throws<HealthStatusException>(() => HealthChecker.Execute());
            Assert.Equal(HealthStatus.FolderUnreachable, failure.HealthStatus);
            Assert.Equal(MissingFolder, failure.Data["Folder"]);
        }

        [Fact]
        public void LauncherWithoutChecksReportsTestsNotSet()
        {
            var launcher = new HealthChecksLauncher();

            Assert.Equal(HealthStatus.TestsNotSet, launcher.Check());
            Assert.IsType<TestNotSetsDiagnostic>(launcher.Diagnose().Single());
            Assert.Equal(HealthStatus.Ok, launcher.Adding(new FolderAccessHealthCheck(ExistingFolder)).Check());
        }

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
                listener.Close();
            }
        }

        [Fact]
        public void EndPointCheckFailsWithoutServer()
        {
            var diagnostic = new EndPointConnectionHealthCheck(string.Format("http://127.0.0.1:{0}/", FreePort())).Diagnose();

            Assert.Equal(HealthStatus.EndPointConnectionFailed, diagnostic.Status);
        }

        [Fact]
        public void SiteFileCheckMapsThePathOfTheCurrentSite()
        {
            var site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(site, "web.config"), "<configuration />");
            AppDomain.CurrentDomain.SetData(".appPath", site);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new SiteRequest(site));
            try
            {
                Assert.Equal(HealthStatus.Ok, new FileAccessForSiteHealthCheck("~/web.config").Diagnose().Status);
                Assert.Equal(HealthStatus.FileUnreachable, new FileAccessForSiteHealthCheck("~/missing.config").Diagnose().Status);
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appPath", null);
                AppDomain.CurrentDomain.SetData(".appVPath", null);
            }
        }

        /// <summary>
        /// A request of a site whose virtual root is the given folder, as the ASP.NET host maps it.
        /// </summary>
        private class SiteRequest : SimpleWorkerRequest
        {
            private readonly string site;

            public SiteRequest(string site) : base("/", site, "default.aspx", "", new StringWriter())
            {
                this.site = site;
            }

            public override string MapPath(string virtualPath)
            {
                return Path.Combine(site, virtualPath.TrimStart('/'));
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
