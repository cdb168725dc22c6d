/*
 * Copies values between two unrelated classes by reflection, matching public instance properties
 * on name and exact type.
 */
using System.Linq;

namespace LantaVia.Storage.RealmDB
{
    public static class RealmMapper
    {
        public static TTarget? MapToRealmObject<TSource, TTarget>(TSource source)
            where TSource : class
            where TTarget : class, new()
        {
            if (source == null)
                return default;

            var target = new TTarget();
            var sourceProperties = typeof(TSource).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            var targetProperties = typeof(TTarget).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (var sourceProp in sourceProperties)
            {
                // Types must match exactly, so an int source does not fill an int? target. Target
                // properties with no match, or that are read-only, keep what new TTarget() gave
                // them. Reference values are shared, not cloned.
                var targetProp = targetProperties.FirstOrDefault(p => p.Name == sourceProp.Name && p.PropertyType == sourceProp.PropertyType);

                if (targetProp != null && targetProp.CanWrite)
                {
                    targetProp.SetValue(target, sourceProp.GetValue(source));
                }
            }

            return target;
        }
    }

}
