/*
 * Plain data class with two string properties: a brand id and a model year.
 */
namespace Infrastructure.Core.Database.Cache
{
    public class ModelForTesting
    {
        public string BrandId { get; set; }
        public string ModelYear { get; set; }
    }
}
