/*
 * Reads a single configuration value by parameter id and converts it to the type the caller asks
 * for. A missing value and a value of the wrong type are reported as separate exceptions that
 * carry the parameter id, so callers can tell the two apart.
 */
using System;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories
{
    public class ConfigurationParametersRepositorySql : ConfigurationParametersRepository
    {
        private readonly ConnectionProvider  connectionProvider;
        public ConfigurationParametersRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        } 
       
        public T GetParameterValue<T>(GenParameterId parameterId)
        {
            // The value is fetched untyped so that its conversion can be controlled below.
            var value = connectionProvider.QueryScalar<object>("select Value from dbo.Gen_Parameter_Value where ParamId = @ParamId", new { ParamId = parameterId });
            // Raised before any conversion is attempted.
            if (value == null) throw new ParameterNotFoundException(parameterId);
            try
            {
                if (typeof(T) == typeof(bool))
                {
                    // Convert.ToBoolean accepts numbers, where any non-zero value is true, and the
                    // strings "True" and "False"; a string such as "1" throws and is reported
                    // below.
                    return (T)(object)Convert.ToBoolean(value);
                }
                // This is an unboxing cast, so the stored type must match exactly: a stored int
                // requested as long throws InvalidCastException.
                return (T)value;
            }
            catch (Exception)
            {
                // Reports the runtime type actually stored alongside the requested one.
                throw new ValueIncorrectTypeException(parameterId, value.GetType(), typeof(T));
            }
        }
    }

    public class ParameterNotFoundException : Exception
    {
        public readonly GenParameterId ParameterId;
        public ParameterNotFoundException(GenParameterId  parameterId)
        {
            ParameterId = parameterId;
        }
    }

    public class ValueIncorrectTypeException : Exception
    {
        public readonly GenParameterId ParameterId;
        public readonly Type ParameterType;
        public readonly Type ExpectedType;
        public ValueIncorrectTypeException(GenParameterId parameterId, Type parameterType, Type expectedType)
        {
            ParameterId = parameterId;
            ParameterType = parameterType;
            ExpectedType = expectedType;
        }
    }
}
