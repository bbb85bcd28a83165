/*
 * Wraps an object of type T in a transparent proxy that logs and times each call made through it.
 * Create builds the proxy. Each call on the returned T reaches Invoke as a message. Invoke
 * forwards the call by reflection to the wrapped instance inside
 * Insights.Tracker.LogExecutionTimeOf, using InfoToLog's text as the description. It then turns
 * the result or any thrown exception into a ReturnMessage for the caller.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;

namespace Infrastructure.Core.Logging
{
    public class LoggingProxy<T> : RealProxy
    {
        private readonly T decoratedInstance;

        private LoggingProxy(T decoratedInstance) : base(typeof(T))
        {
            this.decoratedInstance = decoratedInstance;
        }

        public static T Create(T instance)
        {
            return (T) new LoggingProxy<T>(instance).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var methodCall = (IMethodCallMessage) msg;
            var method = (MethodInfo) methodCall.MethodBase;

            try
            {
                return Insights.Tracker.LogExecutionTimeOf(
                    InfoToLog(methodCall, method),
                    () =>
                    {
                        // All arguments are passed, so out and ref results are copied back to the
                        // caller.
                        var args = methodCall.Args;
                        var result = method.Invoke(decoratedInstance, args);
                        return new ReturnMessage(result, args, args.Length, methodCall.LogicalCallContext, methodCall);
                    }
                );
            }
            catch (Exception e)
            {
                // MethodInfo.Invoke wraps whatever the target throws in TargetInvocationException;
                // unwrapping it lets the caller catch the original exception type.
                if (e is TargetInvocationException && e.InnerException != null)
                {
                    return new ReturnMessage(e.InnerException, msg as IMethodCallMessage);
                }
                return new ReturnMessage(e, msg as IMethodCallMessage);
            }
        }

        public string InfoToLog(IMethodCallMessage methodCall, MethodInfo methodInfo)
        {
            var args = "";

            for (var i = 0; i < methodCall.InArgCount; i++)
            {
                // Only in-arguments are listed, so out parameters are left out; a call with id 5
                // and name x gives text ending in " id=>5 name=>x".
                args = args + " " +
                       methodCall.GetArgName(i) + "=>" +
                       methodCall.GetInArg(i);
            }

            return
                "(" + WindowsIdentity.GetCurrent().Name + ") "
                + methodInfo.DeclaringType.FullName + "." + methodInfo.Name
                + " " + args;
        }
    }
}
