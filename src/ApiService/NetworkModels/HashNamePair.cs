/*
 * Pairs a name with its hash; either may be null.
 */
namespace LantaVia.ApiService.NetworkModels
{
    public class HashNamePair
    {
        public string? name;
        public string? hash;
    }
}
