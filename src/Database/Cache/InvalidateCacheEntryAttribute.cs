/*
 * Marks a method whose call first clears cached entries stored for the given type.
 */
using System;

namespace Infrastructure.Core.Database.Cache
{
  public class InvalidateCacheEntryAttribute : Attribute
  {
    public Type TypeToInvalidate { get; private set; }

    public InvalidateCacheEntryAttribute(Type typeToInvalidate)
    {
      TypeToInvalidate = typeToInvalidate;
    }
  }
}
