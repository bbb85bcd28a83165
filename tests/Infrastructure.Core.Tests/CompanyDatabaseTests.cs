/*
 * Checks services that reach a company database through licence 301 rather than through a
 * connection string. Each test creates the tables it needs in the Company301 catalog through a
 * provider that points straight at that catalog, then asserts what the factories, repositories and
 * health checks read back. The constructor runs before every test, so the catalog is tied to the
 * licence and gen.VersionControl is rebuilt each time. Every table is dropped before it is
 * created, so rows left by an earlier run never change an outcome.
 */
using System;
using System.IO;
using Infrastructure.Core.Database;
using Infrastructure.Core.Monitoring;
using Infrastructure.Core.Multilanguage;
using Infrastructure.Core.SharedDomain;
using Infrastructure.Core.SharedDomain.ConfigurationParameters;
using Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories;
using Infrastructure.Core.SharedDomain.Services;
using Infrastructure.Core.SharedDomain.UserRights;
using Xunit;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// Services that read a company database, found through the central GEN_Empresas.
    /// </summary>
    public class CompanyDatabaseTests
    {
        private const string Catalog = "Company301";
        /// <summary>
        /// Must equal the VelvotraId 301 written into the sales-network XML of the health-check
        /// test, or that check would look up another company.
        /// </summary>
        private const short Licence = 301;
        /// <summary>
        /// Reaches the catalog directly. It is used to build rows and to read back what the
        /// services wrote, apart from the licence lookup under test.
        /// </summary>
        private readonly ConnectionProvider company = TestDatabase.Provider(Catalog);

        public CompanyDatabaseTests()
        {
            // Ties the catalog to licence 301 so that services given only the licence can find it.
            TestDatabase.AddCompany(Licence, Catalog);
            // Only '2.0' is flagged Active, so anything reading the active version must return
            // '2.0' and 'fc-2', not the '1.0' row.
            company.Execute(@"drop table if exists gen.VersionControl;
                create table gen.VersionControl (Version nvarchar(20), Active bit, FirstContactVersion nvarchar(20), RegistrationDate datetime);
                insert into gen.VersionControl values ('1.0', 0, 'fc-1', '2024-01-01'), ('2.0', 1, 'fc-2', '2025-01-01')");
        }

        [Fact]
        public void ParametersAreReadTyped()
        {
            // The sql_variant column keeps each value's own SQL type. This lets one row be read as
            // bool, another as string, and a text value be caught where an int is asked for.
            company.Execute(@"drop table if exists Gen_Parameter_Value; create table Gen_Parameter_Value (ParamId int, Value sql_variant);
                insert into Gen_Parameter_Value values (82, 1), (248, '\docs'), (260, 'yes')");
            // The factory needs only the licence and finds the company database itself.
            var parameter = new ConfigurationParametersFactory().GetParameter(Licence);

            Assert.True(parameter.Execute<bool>(GenParameterId.ActivSendSMSWorkshop));
            Assert.Equal(@"\docs", parameter.Execute<string>(GenParameterId.StorageDocumentPath));
            // A parameter with no row raises ParameterNotFoundException, which carries the id that
            // was requested.
            Assert.Equal(GenParameterId.SignatureRegistrationParameter,
                Assert.Throws<ParameterNotFoundException>(() => parameter.Execute<int>(GenParameterId.SignatureRegistrationParameter)).ParameterId);
            // Asking for int where the stored value is text fails with
            // ValueIncorrectTypeException. Its ParameterType names the stored type, string, not
            // the requested one.
            var wrongType = Assert.Throws<ValueIncorrectTypeException>(() => parameter.Execute<int>(GenParameterId.KitsWithTaxes));
            Assert.Equal(typeof(string), wrongType.ParameterType);
        }

        [Fact]
        public void WebServiceAddressesAreReadPerServiceAndThirdParty()
        {
            // Service 10 has two URLs told apart only by third party. 5000000000 is above the int
            // range, which is why ThirdPartyId is bigint and the lookup must keep the full long
            // key.
            company.Execute(@"drop table if exists WEB_Service_Provider_Index; drop table if exists WEB_Service_URL;
                create table WEB_Service_Provider_Index (ServiceId int, ThirdPartyId bigint, URLId int);
                create table WEB_Service_URL (URLId int, URLPath nvarchar(200));
                insert into WEB_Service_URL values (1, 'https://a.example/'), (2, 'https://b.example/');
                insert into WEB_Service_Provider_Index values (10, 5000000000, 1), (10, 7, 2)");

            // This overload gets the central connection string explicitly. The call below omits it
            // and must still reach the same company tables.
            var service = SharedDomainServiceFactory.CreateWebServiceConfigurationService(Licence, TestDatabase.CentralConnectionString);

            Assert.Equal("https://a.example/", service.GetUrlPathFor(10, 5000000000));
            Assert.Equal("https://b.example/", SharedDomainServiceFactory.CreateWebServiceConfigurationService(Licence).GetUrlPathFor(10, 7));
            // A service with no index row gives null rather than an exception.
            Assert.Null(service.GetUrlPathFor(11, 7));
        }

        [Fact]
        public void VersionsAreReadFromVersionControl()
        {
            // Only product 'APP' has a row, so any other key has nothing to find.
            company.Execute("drop table if exists gen.ProductVersion; create table gen.ProductVersion (ProductKey nvarchar(20), Version nvarchar(20)); insert into gen.ProductVersion values ('APP', '3.1')");
            var versions = new VersionControlRepositorySql(company);

            Assert.Equal("2.0", versions.GetVersionActive());
            Assert.Equal("3.1", versions.GetProductVersionActive("APP"));
            // An unknown product key comes back as an empty string, not null.
            Assert.Equal(string.Empty, versions.GetProductVersionActive("NONE"));
            // Comes from the FirstContactVersion column of the active VersionControl row.
            Assert.Equal("fc-2", new FirstContactApplicationVersionRepositorySql(company).GetCurrent());
        }

        [Fact]
        public void ADenialStandsOverAGrantFromAProfile()
        {
            // User 1 has one direct grant (Permiso 1) and one direct denial (Permiso 0) on
            // operation 2139. Profile 9 also grants operation 2139, so the two sources conflict on
            // that operation.
            company.Execute(@"drop table if exists Gen_Users_Permissions; drop table if exists Gen_PerfilesxUsuario; drop table if exists Gen_PerfilesxOperaciones;
                create table Gen_Users_Permissions (UsuarioID int, OperacionID int, Permiso bit);
                create table Gen_PerfilesxUsuario (UsuarioId int, PerfilId int);
                create table Gen_PerfilesxOperaciones (PerfilId int, OperacionId int);
                insert into Gen_Users_Permissions values (1, 2157, 1), (1, 2139, 0);
                insert into Gen_PerfilesxUsuario values (1, 9);
                insert into Gen_PerfilesxOperaciones values (9, 2066), (9, 2139)");
            // Only two of the four permissions asked for user 1 are expected true, so the direct
            // denial must outweigh the grant coming from the profile.
            var rights = SharedDomainServiceFactory.CreateUserRightsService(Licence);

            Assert.True(rights.HasPermission(1, PermissionDefinition.AccessToMasterPanel));
            Assert.True(rights.HasPermission(1, PermissionDefinition.AccessToMechanicPanel));
            Assert.False(rights.HasPermission(1, PermissionDefinition.CreateAppointment));
            Assert.False(rights.HasPermission(1, PermissionDefinition.AppointmentFollowUp));
            // User 2 has no direct rows and no profile, so every permission is false.
            Assert.False(rights.HasPermission(2, PermissionDefinition.AccessToMasterPanel));
        }

        [Fact]
        public void ReleaseNotesStayHiddenOnlyUntilTheNextRelease()
        {
            // The table is dropped and then rebuilt from the script copied next to the test
            // binaries, so the test runs on that script's schema. The script must be copied to the
            // output folder or the read fails.
            company.Execute("drop table if exists gen.ReleaseDocumentationReading");
            company.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "SharedDomain", "ReleaseDocumentation", "Repositories", "ReleaseDocumentationReading.sql")));
            var notes = SharedDomainServiceFactory.CreateReleaseDocumentationService(Licence);

            // Nothing has been recorded for user 1 yet.
            Assert.False(notes.HasRead(1));
            // WasRead alone records a reading but does not hide the notes.
            notes.WasRead(1, 30);
            Assert.False(notes.HasRead(1));
            // Only this call hides the notes, and only for user 1; user 2 below still sees them.
            notes.WasReadAndWillBeNotShownUntilTheNextRelease(1, 12);
            Assert.True(notes.HasRead(1));
            Assert.False(notes.HasRead(2));
            // Both calls left a row, so the plain reading is stored as well.
            Assert.Equal(2, company.QueryScalar<int>("select count(*) from gen.ReleaseDocumentationReading where UserId = 1"));

            // Making '3.0' the only active version starts a new release. User 1's earlier choice
            // then no longer hides the notes.
            company.Execute("update gen.VersionControl set Active = 0; insert into gen.VersionControl values ('3.0', 1, 'fc-3', '2026-01-01')");
            Assert.False(notes.HasRead(1));
        }

        [Fact]
        public void TranslationsAreReadFromTheCompanyDatabase()
        {
            // 'Hello' exists for languageId 1 and 2, 'Bye' only for languageId 1.
            company.Execute(@"drop table if exists gen.Localization; create table gen.Localization (locKey nvarchar(50), value nvarchar(200), languageId int);
                insert into gen.Localization values ('Hello', 'Hola {0}', 1), ('Bye', 'Adiós', 1), ('Hello', 'Hello {0}', 2)");

            var english = VelvotraTranslationServiceFactory.Create(Licence, "en-US", TestDatabase.CentralConnectionString);

            // The argument fills {0} of the stored text, so 'Hello {0}' becomes 'Hello Ana'.
            Assert.Equal("Hello Ana", english.Translate("Hello", "Ana"));
            // 'Bye' has no row for the language the en-US service reads. The service still returns
            // the languageId 1 text, so it falls back to that row.
            Assert.Equal("Adiós", english.Translate("Bye"));
            // A key with no row in any language comes back wrapped in exclamation marks, for es-ES
            // as for en-US.
            Assert.Equal("!Missing!", VelvotraTranslationServiceFactory.Create(Licence, "es-ES").Translate("Missing"));
            // Arguments are not applied to the marked missing key.
            Assert.Equal("!Missing!", english.Translate("Missing", "x"));
        }

        [Fact]
        public void DatabaseHealthChecksConnectToEachCompany()
        {
            // Licence 302 is registered on an unreachable server so that one company of the sales
            // network fails.
            TestDatabase.AddCompany(302, "Company302", server: TestDatabase.Unreachable);
            var file = Path.GetTempFileName();
            // The network lists company 301 under Sales and 302 under Services, both reached
            // through the central connection string.
            File.WriteAllText(file, string.Format(@"<SalesNetworks><SalesNetwork><Code>N</Code><Brands><Brand>B</Brand></Brands>
                <Sales><Company><Code>C301</Code><VelvotraId>301</VelvotraId><ConnectionString>{0}</ConnectionString></Company></Sales>
                <Services><Company><Code>C302</Code><VelvotraId>302</VelvotraId><ConnectionString>{0}</ConnectionString></Company></Services>
                </SalesNetwork></SalesNetworks>", TestDatabase.CentralConnectionString));
            try
            {
                // The statuses below are compared by position in the order the checks are added.
                // The expected statuses are Ok for the licence connector, failure for the
                // unreachable string, an unreachable company for the XML naming 302, and a
                // connection failure for the absent file.
                var launcher = new HealthChecksLauncher()
                    .Adding(new DbConnectionHealthCheck(new DatabaseConnectorEnterprise(Licence), "company"))
                    .Adding(new DbConnectionHealthCheck(new DatabaseConnectorFromConnectionString(TestDatabase.ConnectionString(Catalog).Replace(TestDatabase.Server, TestDatabase.Unreachable))))
                    .Adding(new SalesNetworkHealthCheck(file))
                    .Adding(new SalesNetworkHealthCheck(file + ".missing"));

                var diagnosis = launcher.Diagnose();

                Assert.Equal(new[] { HealthStatus.Ok, HealthStatus.DbConnectionFailed, HealthStatus.CompanyDatabaseFromSalesNetworkUnreachable, HealthStatus.DbConnectionFailed },
                    diagnosis.ConvertAll(d => d.Status).ToArray());
            }
            finally
            {
                // Runs even when an assertion fails, so no temporary file is left behind.
                File.Delete(file);
            }
        }
    }
}
