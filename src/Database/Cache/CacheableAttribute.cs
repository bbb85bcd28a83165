/*
 * Marks a method whose results are cached, with a lifetime in seconds that defaults to 60.
 */
using System;

namespace Infrastructure.Core.Database.Cache
{
  public class CacheableAttribute : Attribute
  {
    public int ExpirationInSeconds { get; private set; }

    public CacheableAttribute(int expirationInSeconds = 60)
    {
      ExpirationInSeconds = expirationInSeconds;
    }
  }
}
