/*
 * Authenticates a user against several environments, each served by its own AuthenticatorService,
 * and registers sessions through a separate central service. Authenticate yields the user record
 * from each environment that recognises the identity; GetEnterprisesForUser takes that result and
 * gathers the enterprises granted in all of them. GetUserInEnterprise and RegisterSessionToken
 * instead search the environments in enumeration order for one that grants a given enterprise. An
 * exception from any one environment is swallowed, so that environment is treated as not knowing
 * the user, and an exception is thrown only when no environment yields a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.SharedDomain.AccessControl;

namespace Infrastructure.Core.SharedDomain.Services
{
	public class MultiEnvironmentAuthenticatorService
	{
		private readonly IEnumerable<AuthenticatorService> authenticatorServices;

		/// <summary>
		/// Used only to register session tokens, never to authenticate.
		/// </summary>
		private readonly AuthenticatorService centralAuthenticatorService;

		public MultiEnvironmentAuthenticatorService(IEnumerable<AuthenticatorService> authenticatorServices, 
			AuthenticatorService centralAuthenticatorService)
		{
			this.authenticatorServices = authenticatorServices;
			this.centralAuthenticatorService = centralAuthenticatorService;
		}

		public virtual IDictionary<AuthenticatorService, VelvotraUserDto> Authenticate(UserIdentity userIdentity)
		{
			var usersWithAuthenticatorService = new Dictionary<AuthenticatorService, VelvotraUserDto>();

			VelvotraUserDto velvotraUser;
			foreach (var authenticatorService in authenticatorServices)
			{
				try
				{
					velvotraUser = authenticatorService.Authenticate(userIdentity);
					if (velvotraUser != null)
					{
						// A service that appears twice in the list throws on the second Add; the
						// catch below then skips it.
						usersWithAuthenticatorService.Add(authenticatorService, velvotraUser);
					}
				}
				catch (Exception)
				{
				}
			}

			// Also reached when every environment threw, so failures and unknown users look the
			// same to the caller.
			if (usersWithAuthenticatorService.Count == 0)
			{
				throw new InvalidActiveDirectoryUserException(userIdentity);
			}

			return usersWithAuthenticatorService;
		}

		public virtual EnterprisesForUser GetEnterprisesForUser(IDictionary<AuthenticatorService, VelvotraUserDto> usersWithAuthenticatorService)
		{
			var enterprisesForUserResult = new EnterprisesForUser();
			AuthenticatorService authenticatorService;
			IEnumerable<EnterpriseForUserDto> enterprisesForUser;

			foreach (var userWithAuthenticatorService in usersWithAuthenticatorService)
			{
				authenticatorService = userWithAuthenticatorService.Key;
				try
				{
					// The user id passed is the one from that environment, since ids are looked up
					// per service.
					enterprisesForUser = authenticatorService.GetEnterprisesForUser(userWithAuthenticatorService.Value.Id);
					foreach (var enterpriseForUser in enterprisesForUser)
					{
						enterprisesForUserResult.Add(new EnterpriseForUser(enterpriseForUser));
					}
				}
				catch (Exception)
				{
				}
			}

			// An environment whose lookup fails contributes nothing, and the call succeeds if any
			// other environment returns at least one enterprise.
			if (enterprisesForUserResult.Count() == 0)
			{
				throw new UserHasNotEnterprisesException();
			}

			return enterprisesForUserResult;
		}

		public virtual KeyValuePair<AuthenticatorService, VelvotraUserDto> GetUserInEnterprise(UserIdentity userIdentity, short velvotraId)
		{
			VelvotraUserDto velvotraUser;
			IEnumerable<EnterpriseForUserDto> enterprisesForUser;

			foreach (var authenticatorService in authenticatorServices)
			{
				try
				{
					velvotraUser = authenticatorService.Authenticate(userIdentity);
					// A null user from Authenticate makes this line throw, which the catch turns
					// into trying the next environment.
					enterprisesForUser = authenticatorService.GetEnterprisesForUser(velvotraUser.Id);

					// The first environment in enumeration order that grants the enterprise wins,
					// even if later ones grant it too.
					if (enterprisesForUser.Any(enterprise => enterprise.VelvotraId == velvotraId))
					{
						return new KeyValuePair<AuthenticatorService, VelvotraUserDto>(authenticatorService, velvotraUser);
					}
				}
				catch (Exception)
				{
				}


			}
			throw new InvalidActiveDirectoryUserException(userIdentity);
		}

		public virtual SessionTokenDto RegisterSessionToken(VelvotraUserDto velvotraUser, int enterpriseId, string host, Int16 velvotraId)
		{
			VelvotraUserDto velvotraUserFound;
			IEnumerable<EnterpriseForUserDto> enterprisesForUser;

			foreach (var authenticatorService in authenticatorServices)
			{
				bool grantsEnterprise;
				try
				{
					// The user is looked up again by domain name in each environment, because the
					// id it holds may belong to another environment.
					velvotraUserFound = authenticatorService.Authenticate(new UserIdentity { Name = velvotraUser.DomainUserName });
					enterprisesForUser = authenticatorService.GetEnterprisesForUser(velvotraUserFound.Id);
					grantsEnterprise = enterprisesForUser.Any(enterprise => enterprise.VelvotraId == velvotraId);
				}
				catch (Exception)
				{
					continue;
				}

				if (grantsEnterprise)
				{
					// The velvotraUser passed in is registered, not the user found in this
					// environment; a failure to register reaches the caller.
					return centralAuthenticatorService.RegisterSessionToken(velvotraUser, enterpriseId, host);
				}
			}
			// The identity is rebuilt from the passed user's Id and Name, so the exception reports
			// the user the caller supplied.
			throw new InvalidActiveDirectoryUserException(new UserIdentity { Id = velvotraUser.Id, Name = velvotraUser.Name });
		}
	}
}
