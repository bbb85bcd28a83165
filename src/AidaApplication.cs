/*
 * Holds one process-wide OldTranslator instance that any code can read or replace.
 */
namespace Infrastructure.Core
{
    public class AidaApplication
    {
        private static OldTranslator translation;
        public static OldTranslator Translator { get { return translation; } set { translation = value; } } 
    }
}
