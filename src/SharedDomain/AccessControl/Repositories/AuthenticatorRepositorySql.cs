/*
 * Reads users, sessions and companies from SQL Server tables through Dapper queries on the
 * injected connection provider, and creates session rows. RegisterSessionToken writes a session
 * and then re-reads it through GetSessionTokenFor, so the token it returns carries the culture and
 * company data joined in by that query. Lookups return null rather than throwing when no row
 * matches.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl.Repositories
{
    using System.Collections.Generic;
    using System.Linq;

    using Dapper;
    using Infrastructure.Core.Database;

    public class AuthenticatorRepositorySql : Authenticator
    {
        /// <summary>
        /// Size given to the host parameter in RegisterSessionToken, so it is sent as a string
        /// parameter of length 35 rather than one sized from the value.
        /// </summary>
        private const int HostMaxLength = 35;

        private readonly ConnectionProvider connectionProvider;

        public AuthenticatorRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Matches on the stored domain account name, not the user id. The inner join keeps only
        /// users whose default language row exists and is active, so a user with an inactive
        /// default language gets null just like an unknown one. Active, Blocked and Deleted are
        /// cast to bit so they map to booleans, and if several rows share the name the first one
        /// returned is used.
        /// </summary>
        public VelvotraUser Authenticate(UserIdentity identity)
        {
            var user =
                connectionProvider.Query<VelvotraUserDto>(
                   @"select u.usuarioid as Id, u.usuariodn as Name, Cast(u.Activo as bit) as Active, 
							Cast(u.Bloqueo as bit) as Blocked, Cast(u.Eliminado as bit) as Deleted,
							i.IdIdioma as DefaultLanguageId, 
							i.Culture_Name as DefaultLanguageCultureName, 
                            u.ActiveDirectoryUser as DomainUserName
					  from   dbo.gen_users as u
						inner join dbo.gen_internacionalizacion_idiomas as i on u.IdiomaId_Defecto = i.IdIdioma and i.Activo = 1
					  where  ActiveDirectoryUser = @UserWindowsName", new{ UserWindowsName = identity.Name })
                  .FirstOrDefault();

            return user == null
                       ? null
                       : new VelvotraUser(user);
        }

        /// <summary>
        /// Unlike Authenticate, Blocked and Deleted are fixed to false here, and no language or
        /// domain name columns are read, so those DTO properties keep their defaults.
        /// </summary>
        public VelvotraUser Get(int userId)
        {
            var user =
                connectionProvider.Query<VelvotraUserDto>(
                   @"select usuarioid as Id, usuariodn as Name, Activo as Active, Cast(0 as bit) as Blocked, 
					 Cast(0 as bit) as Deleted
					  from   dbo.gen_users 
					  where  usuarioid = @UserId", new { UserId = userId })
                  .FirstOrDefault();

            return user == null
                       ? null
                       : new VelvotraUser(user);
        }

        /// <summary>
        /// Runs as one batch: a stored procedure call with a counter code supplies the new session
        /// id, a session row and a matching entry row are inserted, and the id is selected back.
        /// The entry time and the last-notice time both take the database server's clock.
        /// </summary>
        public SessionTokenDto RegisterSessionToken(VelvotraUserDto user, int enterpriseId, string host)
        {
            var newSessionId =
                connectionProvider.QueryScalar<long>(
                    @"declare @SessionTokenId		bigint

					exec @SessionTokenId = dbo.Gen_PA_Obtiene_Numero @CdgContador = 15  

					insert into dbo.Gen_Sesiones (  
						SesionId,			FechaHoraEntrada,	UsuarioId,		    Equipo, 
						FechaUltimoAviso,   EmpresaId,			Usuario_sistema,    IdiomaId  )
					values (    
						@SessionTokenId,	getdate(),			@UserId,		    @Host, 
						getdate(),			@EnterpriseId,		@DomainUserName,    @LanguageId	) 

					insert into dbo.Gen_Sesiones_entradas	(  SesionId,		Calendario  )
					values					                (  @SessionTokenId,	'S' )
			
					select @SessionTokenId as Id",
new { UserId = user.Id, Host = new DbString { Value = host, Length = HostMaxLength }, EnterpriseId = enterpriseId, 
    DomainUserName= user.DomainUserName, LanguageId = user.DefaultLanguageId});

            // Re-reading through the shared lookup query means the result can be null when the
            // joined company or language row is missing, even though the insert succeeded.
            return GetSessionTokenFor(newSessionId);
        }

        /// <summary>
        /// Returns null when no session has this id or when its company or language row is missing;
        /// a company with no VELVOTRAId gives VelvotraId 0.
        /// </summary>
        public SessionTokenDto GetSessionTokenFor(long sessionId)
        {
            return
                connectionProvider.Query<SessionTokenDto>(
                    @"select S.SesionId as Id, S.UsuarioId as UserId, S.IdiomaId as UserDefaultLanguageId, I.Culture_Name as UserDefaultCulture, isnull(E.VELVOTRAId, 0) as VelvotraId, S.Usuario_sistema as UserLogin, S.Equipo as MachineName
					from dbo.Gen_Sesiones		as S 
						inner join dbo.Gen_Empresas as E on (S.EmpresaId = E.EmpresaId) 
						inner join dbo.Gen_Internacionalizacion_Idiomas as I on (S.IdiomaId = I.IdIdioma) 
					where (S.SesionId = @SessionId)",
                    new { SessionId = sessionId })
                    .FirstOrDefault();
        }

        /// <summary>
        /// Companies with a null VelvotraId are left out, so a user whose only companies lack one gets
        /// null, not an empty list.
        /// </summary>
        public EnterprisesForUser GetEnterprisesForUser(int userId)
        {
            // IsDefault comes from the user-company link row, so the same company can be the
            // default for one user and not for another.
            var rawEnterprises =
                connectionProvider.Query<dynamic>(
                    @"select     E.EmpresaId as Id, UC.Predeterminada as IsDefault,
                                 E.VELVOTRAId as VelvotraId, E.EmpresaDn as Name, 
                                 E.ImgCompany as PathLogo, E.DatosReales as RealData
					  from       dbo.gen_users_companies    UC
                      inner join dbo.gen_empresas           E
                              on UC.EmpresaId = E.EmpresaId 
					  where     UC.UsuarioId = @UserId
                     and        E.VelvotraId is not null",
                    new { UserId = userId });

            return CreateEnterpriseForUser(rawEnterprises);
        }

        /// <summary>
        /// Lists every company that has a VelvotraId, regardless of user. No rows gives an empty
        /// collection, not the null that GetEnterprisesForUser returns.
        /// </summary>
        public IReadOnlyCollection<Enterprise> GetAllEnterprises()
        {
            var rawEnterprises =
                connectionProvider.Query<dynamic>(
                    @"select     EmpresaId as Id, VELVOTRAId as VelvotraId,
                                 EmpresaDn as Name, ImgCompany as PathLogo,
                                 DatosReales as RealData
					  from       dbo.gen_empresas
					  where      VelvotraId is not null");

            return CreateEnterprises(rawEnterprises);
        }

        private SessionTokenDto CreateSessionToken(SessionTokenDto sessionToken, VelvotraUserDto velvotraUserDto)
        {
            return new SessionTokenDto {
                Id                          = sessionToken.Id,
                UserId                      = velvotraUserDto.Id,
                UserDefaultCulture          = velvotraUserDto.DefaultLanguageCultureName,
            };
        }

        /// <summary>
        /// Each row becomes an Enterprise wrapped with its default flag. Because the arguments are
        /// dynamic, the constructor overload is chosen at runtime from the column values' types, so
        /// a type change in the query surfaces as a runtime binding error.
        /// </summary>
        private EnterprisesForUser CreateEnterpriseForUser(IEnumerable<dynamic> rawEnterprises)
        {
            if (!rawEnterprises.Any())
                return null;

            var enterprises = new EnterprisesForUser();

            foreach (var rawEnterprise in rawEnterprises)
            {
                var enterprise = new Enterprise(
                                           rawEnterprise.Id,
                                           rawEnterprise.VelvotraId,
                                           rawEnterprise.Name,
                                           rawEnterprise.PathLogo,
                                           rawEnterprise.RealData);

                var enterpriseForUser = new EnterpriseForUser(enterprise, rawEnterprise.IsDefault);

                enterprises.Add(enterpriseForUser);
            }

            return enterprises;
        }

        private static IReadOnlyCollection<Enterprise> CreateEnterprises(IEnumerable<dynamic> rawEnterprises)
        {
            // ToList maps each row once and returns a fixed collection.
            return rawEnterprises.Select(CreateEnterprise).ToList();            
        }

        private static Enterprise CreateEnterprise(dynamic rawEnterprise)
        {
            return new Enterprise(
                rawEnterprise.Id,
                rawEnterprise.VelvotraId,
                rawEnterprise.Name,
                rawEnterprise.PathLogo,
                rawEnterprise.RealData);
        }
    }
}
