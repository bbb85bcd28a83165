/*
 * Wraps a value read from the cache; the shared NullEntry instance stands for a cache miss.
 */
namespace Infrastructure.Core.Database.Cache
{
  public class CachedEntry
  {
    public object Value { get; private set; }

    public static readonly CachedEntry NullEntry = new CachedEntry(null);

    public CachedEntry(object value)
    {
      Value = value;
    }
  }
}
