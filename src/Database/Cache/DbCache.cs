/*
 * Caches repository results in Redis under keys built from a class name, a method name and the
 * call's arguments. It also builds Castle class proxies that attach a DbCacheInterceptor to a
 * repository type. Every read, write and delete first goes through GetDatabase, which opens or
 * reopens the single shared ConnectionMultiplexer under a lock. Keys come from GetKeyFor, and
 * stored values are JSON with camel-case property names and enums written as strings.
 */
using System;
using System.Configuration;
using System.Linq;
using Castle.DynamicProxy;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using StackExchange.Redis;

namespace Infrastructure.Core.Database.Cache
{
    public static class DbCache
    {
        /// <summary>
        /// Used as the Redis port when the DbCachePort app setting is absent.
        /// </summary>
        private const string DbPort = "6379";
        /// <summary>
        /// Shared by all callers in the process; OpenConnection replaces it when it is missing or
        /// no longer connected.
        /// </summary>
        private static ConnectionMultiplexer redisConnection;
        private static readonly object connectionSyncRoot = new object();
        /// <summary>
        /// One generator for the process, so each proxy class is generated once and reused.
        /// </summary>
        private static readonly ProxyGenerator generator = new ProxyGenerator();

        public static bool IsActive
        {
            // A missing DbCacheEnabled setting reads as false, and a value other than true or
            // false (in any letter case) throws FormatException.
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["DbCacheEnabled"]); }
        }

        public static T CreateCacheFor<T>(params object[] repositoryConstructorArguments) where T : class
        {
            // The constructor arguments go to T's constructor, so they must match one of its
            // accessible constructors; a class proxy can intercept only T's virtual members.
            return (T)generator.CreateClassProxy(typeof(T), repositoryConstructorArguments, new DbCacheInterceptor());
        }

        public static RedisValue GetValueFor(string className, string classMethod, object[] parameters)
        {
            var redis = GetDatabase();
            return redis.StringGet(GetKeyFor(className, classMethod, parameters));
        }

        public static T GetValueFor<T>(string className, string classMethod, object[] parameters)
        {
            var redis = GetDatabase();
            var value = redis.StringGet(GetKeyFor(className, classMethod, parameters));
            // The raw value is parsed with default Json.NET settings, not the camel-case settings
            // used by SaveValueFor.
            return (T)JsonConvert.DeserializeObject(value, typeof(T));
        }

        public static void SaveValueFor(string className, string classMethod, object[] parameters, object results, int expirationInSeconds = 1)
        {
            var redis = GetDatabase();
            // The seconds become a TimeSpan, so 90 gives one minute thirty seconds; the default
            // keeps an entry for one second only.
            var expiration = new TimeSpan(0, 0, 0, expirationInSeconds);
            redis.StringSet(GetKeyFor(className, classMethod, parameters), AsJson(results), expiration);
        }

        public static void DeleteEntryFor(string className, string classMethod, object[] parameters)
        {
            var redis = GetDatabase();
            redis.KeyDelete(GetKeyFor(className, classMethod, parameters));
        }

        public static void DeleteEntriesFor(Type classType)
        {
            var redis = GetDatabase();
            // Matches every key that begins with the type's short name, whatever its method and
            // arguments.
            string pattern = classType.Name + "*";

            // GetDatabase above must run first, because it makes sure redisConnection is set
            // before its endpoints are listed.
            foreach (var endpoint in redisConnection.GetEndPoints())
            {
                var server = redisConnection.GetServer(endpoint);

                // Keys are scanned on each endpoint of the connection, in the same database number
                // that redis uses.
                var keys = server.Keys(redis.Database, pattern).ToArray();
                redis.KeyDeleteAsync(keys);
            }
        }

        private static void OpenConnection()
        {
            lock (connectionSyncRoot)
            {
                // A live connection is reused, and a null or disconnected one is replaced below.
                if (redisConnection != null && redisConnection.IsConnected)
                    return;

                // DbCacheHost has no fallback, while the port falls back to DbPort and the
                // password falls back to an empty string.
                var dbCachePort = Convert.ToInt32(ConfigurationManager.AppSettings["DbCachePort"] ?? DbPort);
                var configuration = new ConfigurationOptions { EndPoints = { { ConfigurationManager.AppSettings["DbCacheHost"], dbCachePort } }, Password = (ConfigurationManager.AppSettings["DbCacheAuth"] ?? String.Empty) };
                // The old multiplexer is set aside and disposed only after its replacement has
                // connected and been stored in the field.
                var disconnected = redisConnection;
                redisConnection = ConnectionMultiplexer.Connect(configuration);
                if (disconnected != null)
                    disconnected.Dispose();
            }
        }

        private static IDatabase GetDatabase()
        {
            OpenConnection();
            return redisConnection.GetDatabase();
        }

        /// <summary>
        /// For example, class Repo, method Get and parameters [5, "ab"] give "Repo-Get-5-_ab_",
        /// while null or empty parameters give "Repo-Get-" with a trailing dash.
        /// </summary>
        private static string GetKeyFor(string className, string method, object[] parameters)
        {
            parameters = parameters ?? new object[0];
            var serializedParameters = ParametersAsString(parameters);
            return string.Format("{0}-{1}-{2}", className, method, serializedParameters);
        }

        private static string ParametersAsString(object[] parametersToParse)
        {
            return string.Join("-", parametersToParse.Select(x => SerializedValue(x)));
        }

        private static string SerializedValue(object parameter)
        {
            const string denormalizer = "_";
            // Primitives such as int or bool use ToString. Strings, nulls and objects are written
            // as JSON (null becomes null), and their colons, spaces and double quotes are turned
            // into underscores.
            return parameter != null && parameter.GetType().IsPrimitive
                ? parameter.ToString()
                : AsJson(parameter).Replace(":", denormalizer).Replace(" ", denormalizer).Replace("\"", denormalizer);
        }

        private static string AsJson(object content)
        {
            // Both keys and stored values use this, so they share the same camel-case names and
            // enums written as names.
            return JsonConvert.SerializeObject(content, Formatting.None, new JsonSerializerSettings
                                                                             {
                                                                                 ContractResolver = new CamelCasePropertyNamesContractResolver(),
                                                                                 Converters = new[] { new StringEnumConverter() }
                                                                             });
        }
    }
}
