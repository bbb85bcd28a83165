/*
 * Declares a read contract that returns every stored language as a sequence.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.SharedDomain.Localization.Repositories
{
    public interface LanguageRepository
    {
        IEnumerable<Language> GetAll();
    }
}
