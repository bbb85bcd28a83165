namespace Infrastructure.Core.SharedDomain.Localization
{
    /// <summary>
    /// A language of the gen_internacionalizacion_idiomas table.
    /// </summary>
    public class Language
    {
        public int Id { get; set; }
        public string CultureName { get; set; }
    }
}
