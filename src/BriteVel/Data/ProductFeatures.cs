/*
 * Turns per-set bit masks into a list of enabled product features, and maps feature values to
 * names. A static table holds four feature sets. Each Feature has a bit Id, tested against the
 * mask for its set, and a separate Value used only by GetFeatureNames. SetFeatures replaces the
 * enabled list by testing mask i against set i.
 */
using System.Collections.Generic;
using System.Linq;

namespace BriteVel.Data
{
    internal class ProductFeatures
    {
        /// <summary>
        /// Order matters: index i here pairs with features[i] in ParseFeatures, and Ids only need
        /// to be unique within a set.
        /// </summary>
        private static readonly List<FeatureSet> FeatureSets = new List<FeatureSet>
        {
            new FeatureSet()
            {
                Features = new List<Feature>()
                {
                    new Feature("Location", 4, 1001),
                    new Feature("Assistant Mode", 16, 1002),
                    new Feature("Forestry", 8, 1004),
                    new Feature("Heavy", 32, 1008),
                    new Feature("Optimal", 64, 1016)
                }
            },
            new FeatureSet()
            {
                Features = new List<Feature>()
                {
                    new Feature("Survey", 1, 1032)
                }
            },
            new FeatureSet()
            {
                Features = new List<Feature>()
                {
                    new Feature("Terrain", 1, 1064),
                    new Feature("Terrain 3D", 2, 1128),
                    new Feature("Terrain Track", 4, 1512)
                }
            },
            new FeatureSet()
            {
                Features = new List<Feature>()
                {
                    new Feature("Cables", 1, 1256)
                }
            }
        };

        public List<Feature> EnabledFeatures { get; }

        public ProductFeatures()
        {
            EnabledFeatures = new List<Feature>();
        }

        /// <summary>
        /// For example, {4 | 64, 0, 3} enables Location and Optimal from the first set, nothing
        /// from the second, and Terrain and Terrain 3D from the third; a null array leaves the list
        /// empty.
        /// </summary>
        public void SetFeatures(int[] features)
        {
            EnabledFeatures.Clear();

            ParseFeatures(features);
        }

        /// <summary>
        /// Lazily yields names for the values it finds and skips unknown ones; SingleOrDefault
        /// would throw if two features shared a Value, and no two features in the table do.
        /// </summary>
        public static IEnumerable<string> GetFeatureNames(int[] featureValues)
        {
            var features = FeatureSets.SelectMany(fSet => fSet.Features).ToList();
            foreach (int featureValue in featureValues)
            {
                var feature = features.SingleOrDefault(f => f.Value == featureValue);
                if (feature != null)
                    yield return feature.Name;
            }
        }

        private void ParseFeatures(int[] features)
        {
            if (features == null)
                return;

            // A mask array longer than the four sets makes FeatureSets[i] throw; a shorter one
            // leaves the remaining sets disabled.
            for (int i = 0; i < features.Length; i++)
            {
                foreach (var feature in GetEnabledFeatures(features[i], FeatureSets[i]).ToList())
                {
                    EnabledFeatures.Add(feature);
                }
            }
        }

        private IEnumerable<Feature> GetEnabledFeatures(int flags, FeatureSet featureSet)
        {
            return featureSet.Features.Where(feature => HasFlag(flags, feature.Id));
        }

        private bool HasFlag(int flags, int flag)
        {
            return (flags & flag) != 0;
        }
    }

    internal class FeatureSet
    {
        public List<Feature> Features { get; set; }
    }

    internal class Feature
    {
        public int Id { get; }
        public int Value { get; }
        public string Name { get; }

        public Feature(string name, int id, int value)
        {
            Name = name;
            Value = value;
            Id = id;
        }
    }
}
