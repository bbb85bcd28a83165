/*
 * Runs AuthenticatorService against a real SQL catalog. The constructor rebuilds that catalog
 * through CreateEnvironment, and xUnit makes a new instance for every test, so each test starts
 * from the same users, companies and session. The tests cover sign-in by domain login with a
 * separate exception for each refused user state. They also cover session and company reads,
 * merging environments in MultiEnvironmentAuthenticatorService, external web tokens in the central
 * database, and the factory's authenticator. StoredProcedureTests reuses CreateEnvironment for its
 * own catalog.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.Database;
using Infrastructure.Core.SharedDomain;
using Infrastructure.Core.SharedDomain.AccessControl;
using Infrastructure.Core.SharedDomain.AccessControl.Repositories;
using Infrastructure.Core.SharedDomain.Services;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class SignInTests
    {
        private readonly AuthenticatorService service;

        public SignInTests()
        {
            service = new AuthenticatorService(new AuthenticatorRepositorySql(CreateEnvironment("SignIn", 1)));
        }

        /// <summary>
        /// A central database whose users are ana (active, default company 201), inactive,
        /// blocked and deleted; ana also works in company 202, which has no real data.
        /// </summary>
        public static ConnectionProvider CreateEnvironment(string catalog, int anaId)
        {
            // Every table is dropped and recreated, so each call yields the same rows whatever
            // earlier tests left.
            var provider = TestDatabase.Provider(catalog);
            // The active user's id is a parameter, so two environments can give one login
            // different ids. Company 3 has no Velvotra id; the company lists expected by the tests
            // leave it out.
            provider.Execute(@"drop table if exists gen_users; drop table if exists gen_internacionalizacion_idiomas; drop table if exists Gen_Sesiones;
                drop table if exists gen_users_companies; drop table if exists gen_empresas;
                create table gen_users (usuarioid int, usuariodn nvarchar(50), Activo bit, Bloqueo bit, Eliminado bit, IdiomaId_Defecto int, ActiveDirectoryUser nvarchar(50));
                create table gen_internacionalizacion_idiomas (IdIdioma int, Culture_Name nvarchar(10), Activo bit);
                create table Gen_Sesiones (SesionId bigint, FechaHoraEntrada datetime, UsuarioId int, Equipo nvarchar(35), FechaUltimoAviso datetime, EmpresaId int, Usuario_sistema nvarchar(50), IdiomaId int);
                create table gen_users_companies (UsuarioId int, EmpresaId int, Predeterminada bit);
                create table gen_empresas (EmpresaId int, VELVOTRAId smallint, EmpresaDn nvarchar(50), ImgCompany nvarchar(50), DatosReales bit);
                insert into gen_internacionalizacion_idiomas values (2, 'en-US', 1);
                insert into gen_empresas values (1, 201, 'Madrid', 'madrid.png', 1), (2, 202, 'Sevilla', 'sevilla.png', 0), (3, null, 'Old', null, 0);
                insert into gen_users_companies values (@Ana, 1, 1), (@Ana, 2, 0), (@Ana, 3, 0);
                insert into Gen_Sesiones values (77, getdate(), @Ana, 'PC-1', getdate(), 1, 'DOMAIN\ana', 2)", new { Ana = anaId });
            // Passing an array runs the insert once per element. This gives four users that differ
            // only in the Active, Blocked and Deleted flags, all with default language 2.
            provider.Execute(@"insert into gen_users values (@Id, @Name, @Active, @Blocked, @Deleted, 2, @Login)", new[]
            {
                new { Id = anaId, Name = "Ana", Active = true, Blocked = false, Deleted = false, Login = @"DOMAIN\ana" },
                new { Id = 50, Name = "Inactive", Active = false, Blocked = false, Deleted = false, Login = @"DOMAIN\inactive" },
                new { Id = 51, Name = "Blocked", Active = true, Blocked = true, Deleted = false, Login = @"DOMAIN\blocked" },
                new { Id = 52, Name = "Deleted", Active = true, Blocked = false, Deleted = true, Login = @"DOMAIN\deleted" }
            });
            return provider;
        }

        private static UserIdentity User(string name)
        {
            // Logins are stored with the domain prefix, so lookups must add it.
            return new UserIdentity { Name = @"DOMAIN\" + name };
        }

        [Fact]
        public void AuthenticatesAnActiveUser()
        {
            var user = service.Authenticate(User("ana"));

            Assert.Equal("Ana", user.Name);
            // The culture comes from language 2, the one row of the languages table.
            Assert.Equal("en-US", user.DefaultLanguageCultureName);
        }

        [Fact]
        public void RefusesUnknownInactiveBlockedAndDeletedUsers()
        {
            // An unknown login and each refused user state map to their own exception types.
            Assert.Throws<InvalidActiveDirectoryUserException>(() => service.Authenticate(User("nobody")));
            Assert.Throws<UserNotActiveException>(() => service.Authenticate(User("inactive")));
            Assert.Throws<UserBlockedException>(() => service.Authenticate(User("blocked")));
            Assert.Throws<UserDeletedException>(() => service.Authenticate(User("deleted")));
        }

        [Fact]
        public void ReadsSessionsAndCompanies()
        {
            // Session 77 is the one session row; its company 1 carries Velvotra id 201. Any other
            // id, such as 78, throws UnauthorizedException.
            var session = service.GetSessionTokenData(77);
            Assert.Equal(1, session.UserId);
            Assert.Equal((short)201, session.VelvotraId);
            Assert.Equal("en-US", session.UserDefaultCulture);
            Assert.Equal("PC-1", session.MachineName);
            Assert.Throws<UnauthorizedException>(() => service.GetSessionTokenData(78));

            var companies = service.GetEnterprisesForUser(1).ToList();
            // The ids are sorted because the order is not part of the expectation. Company 3 is
            // absent, and the Predeterminada flag becomes IsDefault.
            Assert.Equal(new short[] { 201, 202 }, companies.Select(c => c.VelvotraId).OrderBy(v => v).ToArray());
            Assert.True(companies.Single(c => c.VelvotraId == 201).IsDefault);
            // User 50 has no rows in gen_users_companies.
            Assert.Throws<UserHasNotEnterprisesException>(() => service.GetEnterprisesForUser(50));

            // Real data follows the DatosReales flag of the company with that Velvotra id.
            Assert.True(service.HasRealData(201));
            Assert.False(service.HasRealData(202));
            Assert.Equal(new short[] { 201 }, service.GetEnterprisesWithRealData().Select(e => e.VelvotraId).ToArray());
        }

        [Fact]
        public void MultipleEnvironmentsMergeTheUsersCompanies()
        {
            var other = new AuthenticatorService(new AuthenticatorRepositorySql(CreateEnvironment("SignInOther", 9)));
            // The second environment gives the user id 9, and its Velvotra ids are shifted by 100
            // (201 becomes 301, 202 becomes 302), so the two environments share no company.
            TestDatabase.Run("SignInOther", "update gen_empresas set VELVOTRAId = VELVOTRAId + 100");
            var multi = new MultiEnvironmentAuthenticatorService(new List<AuthenticatorService> { service, other }, service);

            var users = multi.Authenticate(User("ana"));

            // One user comes back per environment, in the order the services were given.
            Assert.Equal(new[] { 1, 9 }, users.Values.Select(u => u.Id).ToArray());
            // Two companies per environment give 4 in total.
            Assert.Equal(4, multi.GetEnterprisesForUser(users).Count);
            // Company 302 exists only in the shifted environment, so its service is the key of the
            // returned pair. Id 999 is in neither environment and throws.
            Assert.Same(other, multi.GetUserInEnterprise(User("ana"), 302).Key);
            Assert.Throws<InvalidActiveDirectoryUserException>(() => multi.Authenticate(User("nobody")));
            Assert.Throws<InvalidActiveDirectoryUserException>(() => multi.GetUserInEnterprise(User("ana"), 999));
        }

        [Fact]
        public void ExternalSessionsAreReadFromTheCentralDatabase()
        {
            // The token table lives in the central catalog, while the repository connects to the
            // "SignIn" catalog.
            TestDatabase.Run(TestDatabase.Central, @"drop table if exists ExternalWebSessions;
                create table ExternalWebSessions (SessionToken bigint, VelvotraId smallint);
                insert into ExternalWebSessions values (123456789012, 201)");
            // A company database's connection reaches the central table by its three-part name.
            var authentication = new ExternalSessionAuthentication(new ExternalWebTokensRepositoryCentralSql(TestDatabase.Provider("SignIn")));

            var session = authentication.Execute(123456789012);

            Assert.Equal(123456789012, session.Id);
            Assert.Equal((short)201, session.VelvotraId);
            // A token with no row throws InvalidTokenException.
            Assert.Throws<InvalidTokenException>(() => authentication.Execute(1));
        }

        [Fact]
        public void TheFactorysAuthenticatorSignsInAgainstTheCentralCompany()
        {
            CreateEnvironment("SignInCentral", 1);
            // The environment's catalog is registered as company 200 with EmpresaId 0. The
            // factory's authenticator is expected to find the user through it.
            TestDatabase.AddCompany(200, "SignInCentral", empresaId: 0);

            Assert.Equal("Ana", SharedDomainServiceFactory.Authenticator().Authenticate(User("ana")).Name);
        }
    }
}
