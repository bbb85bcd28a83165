/*
 * Marker attribute with no data, applied at most once to a struct, class or interface and not
 * inherited.
 */
using System;

namespace Infrastructure.Core.Database
{
  [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
  [AssemblyNeutral]
  internal sealed class AssemblyNeutralAttribute : Attribute
  {
  }
}
