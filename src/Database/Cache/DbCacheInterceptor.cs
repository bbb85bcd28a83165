/*
 * Castle DynamicProxy interceptor that caches proxied method results, driven by attributes on the
 * invoked method. A call first clears entries for the type named by InvalidateCacheEntryAttribute.
 * For Cacheable methods it then looks in DbCache under the target type name, method name and
 * arguments, and on a hit returns without calling the target. On a miss the target runs and its
 * result is saved, right away for synchronous methods or after the task completes for Task<T>.
 */
using Castle.DynamicProxy;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Infrastructure.Core.Database.Cache
{
  public class DbCacheInterceptor : IInterceptor
  {
    public void Intercept(IInvocation invocation)
    {
      // Invalidation runs before any lookup or call of the target.
      if (HasInvalidateCacheEntryAttribute(invocation))
      {
        InvalidateCacheEntry(invocation);
      }

      var cacheable = HasCacheableAttribute(invocation);
      if (cacheable)
      {
        var cacheResult = GetCacheFor(invocation);
        // Reference comparison: only a miss returns the shared NullEntry, so a hit whose value
        // deserializes to null still skips the target.
        if (cacheResult != CachedEntry.NullEntry)
        {
          invocation.ReturnValue = cacheResult.Value;
          return;
        }
      }

      invocation.Proceed();
      
      if (IsAsyncMethod(invocation))
      {
        // method is async, we need to wait for the continuation
        dynamic result = invocation.ReturnValue;
        // dynamic binds ExecuteTask at run time to the value's actual type, so a Task<T> reaches
        // the generic overload and a plain Task reaches the empty one; the returned task is not
        // awaited, and the caller still gets the original task.
        ExecuteTask(result, invocation, cacheable);
      }
      else if (cacheable)
      {
        CacheResults(invocation);
      }

    }

    private static void ExecuteTask(Task task, IInvocation invocation, bool isCacheable)
    {
      // A task without a result leaves nothing to cache.
    }

    private async static Task ExecuteTask<T>(Task<T> task, IInvocation invocation, bool isCacheable)
    {
      // Saving waits for the result; ConfigureAwait(false) lets it resume without the caller's
      // context.
      T result = await task.ConfigureAwait(false);
      if (isCacheable)
      {
        int expirationInSeconds = GetCacheExpiration(invocation);
        DbCache.SaveValueFor(invocation.TargetType.Name, invocation.Method.Name, invocation.Arguments, result, expirationInSeconds);
      }

    }

    private static CachedEntry GetCacheFor(IInvocation invocation)
    {
      var cachedJson = DbCache.GetValueFor(invocation.TargetType.Name, invocation.Method.Name, invocation.Arguments);

      // A null value means nothing is stored for this type, method and arguments.
      if (cachedJson.IsNull)
        return CachedEntry.NullEntry;

      //return an async method
      if (IsAsyncMethod(invocation))
      {
        // For Task<T> the T is deserialized, e.g. Task<ModelForTesting> reads back a
        // ModelForTesting.
        var type = invocation.Method.ReturnType.GetGenericArguments()[0];
        object result = JsonConvert.DeserializeObject(cachedJson, type);
        var wrappedResult = WrapInTask(result, type);

        return new CachedEntry(wrappedResult);
      }
      else //return a non async method
      {

        var deserializedValue = JsonConvert.DeserializeObject(cachedJson, invocation.Method.ReturnType);

        return new CachedEntry(deserializedValue);
      }

    }

    /// <summary>
    /// Reflection is needed because T is only known at run time, so Task.FromResult&lt;T&gt; cannot
    /// be called directly.
    /// </summary>
    private static object WrapInTask(object content, Type methodReturnType)
    {
      //1. First get a MethodInfo to the fromResult method
      MethodInfo method = typeof(Task).GetMethod("FromResult");

      //2. Make the MethodInfo to be "concrete" and specific to the correct T. 
      //3. Finally invoke it on the target, pass the content as parameters
      //   null indicate that this is a static method so there's no target. 
      return method.MakeGenericMethod(methodReturnType)
                    .Invoke(null, new[] { content });
    }

    private static void CacheResults(IInvocation invocation)
    {
      var result = invocation.ReturnValue;
      int expirationInSeconds = GetCacheExpiration(invocation);
      DbCache.SaveValueFor(invocation.TargetType.Name, invocation.Method.Name, invocation.Arguments, result, expirationInSeconds);
    }

    private static bool IsAsyncMethod(IInvocation invocation)
    {
      // Task<T> derives directly from Task, so the BaseType test matches any Task<T>.
      return invocation.Method.ReturnType == typeof(Task) ||
             invocation.Method.ReturnType.BaseType == typeof(Task);

    }

    private static void InvalidateCacheEntry(IInvocation invocation)
    {
      // Intercept calls this only after HasInvalidateCacheEntryAttribute found one, so First() has
      // an element.
      var invalidateCacheEntryAttribute = (InvalidateCacheEntryAttribute)invocation.Method.GetCustomAttributes(typeof(InvalidateCacheEntryAttribute), false).First();
      DbCache.DeleteEntriesFor(invalidateCacheEntryAttribute.TypeToInvalidate);
    }

    private static bool HasCacheableAttribute(IInvocation invocation)
    {
      return invocation.Method.GetCustomAttributes(typeof(CacheableAttribute), false).Any();
    }

    private static int GetCacheExpiration(IInvocation invocation)
    {
      // Called only for Cacheable methods; with inherit set to false, only attributes declared on
      // the invoked method itself count.
      var cacheableAttribute = (CacheableAttribute)invocation.Method.GetCustomAttributes(typeof(CacheableAttribute), false).First();
      return cacheableAttribute.ExpirationInSeconds;

    }

    private static bool HasInvalidateCacheEntryAttribute(IInvocation invocation)
    {
      return invocation.Method.GetCustomAttributes(typeof(InvalidateCacheEntryAttribute), false).Any();
    }
  }
}
