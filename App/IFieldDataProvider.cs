/*
 * Binds one field to many sources. It detects changes, gathers a mixed value across the sources,
 * and tries to apply the bound or mixed value to each source.
 */
using System.Collections.Generic;

public interface IFieldDataProvider<TSource> {
   bool HasValueChanged(IEnumerable<TSource> sources);
   bool IsBoundValueDifferent(TSource source);

   void GatherMixedValue(IEnumerable<TSource> sources);

   bool TryApplyBoundValue(TSource source);
   bool TryApplyMixedValue(TSource source);
}
