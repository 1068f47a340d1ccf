/*
 * Maps integer flag words to license features, and feature values back to names. A fixed table
 * holds four groups. EnableFeatures rebuilds the enabled list by testing the flag word at each
 * index against the group at that index, using each feature's Id as a bit mask. GetFeatureNames
 * searches all groups together by Value instead.
 */
using System.Collections.Generic;
using System.Linq;

internal class FeatureManager
{
    /// <summary>
    /// Group order matters: flags[0] is tested against the first group, flags[1] against the
    /// second, and so on. Values are distinct across all groups, which the SingleOrDefault lookup
    /// in GetFeatureNames relies on.
    /// </summary>
    private static readonly List<FeatureGroup> featureGroups = new List<FeatureGroup>
    {
        new FeatureGroup
        {
            Features = new List<LicenseFeature>
            {
                new LicenseFeature("ve", 5, 1),
                new LicenseFeature("vpn", 9, 2),
                new LicenseFeature("httlg", 8, 4),
                new LicenseFeature("lhpd", 33, 8),
                new LicenseFeature("esmvpn", 65, 16)
            }
        },
        new FeatureGroup
        {
            Features = new List<LicenseFeature>
            {
                new LicenseFeature("atrhu", 1, 32)
            }
        },
        new FeatureGroup
        {
            Features = new List<LicenseFeature>
            {
                new LicenseFeature("hptmu", 1, 33),
                new LicenseFeature("smfua", 2, 34),
                new LicenseFeature("ffusrt", 5, 35)
            }
        },
        new FeatureGroup
        {
            Features = new List<LicenseFeature>
            {
                new LicenseFeature("dtrhsm", 1, 36)
            }
        }
    };

    private readonly List<LicenseFeature> enabledFeatures;

    public List<LicenseFeature> EnabledFeatures
    {
        get
        {
            return enabledFeatures;
        }
    }

    public FeatureManager()
    {
        enabledFeatures = new List<LicenseFeature>();
    }

    public void EnableFeatures(int[] flags)
    {
        // Clearing first means the list reflects only this call's flags; a null array leaves it
        // empty.
        enabledFeatures.Clear();
        AddEnabledFeatures(flags);
    }

    public static IEnumerable<string> GetFeatureNames(int[] ids)
    {
        List<LicenseFeature> allFeatures = (
            from featureGroup in featureGroups
            from feature in featureGroup.Features
            select feature).ToList<LicenseFeature>();

        // Ids with no matching Value are skipped. The body runs lazily, only when the result is
        // enumerated, and each id scans the whole list.
        foreach (int id in ids)
        {
            LicenseFeature feature = allFeatures.SingleOrDefault(candidate => candidate.Value == id);
            if (feature != null)
            {
                yield return feature.Name;
            }
        }
    }

    private void AddEnabledFeatures(int[] flags)
    {
        if (flags == null)
        {
            return;
        }

        // An array with more than four entries throws once i passes the last group, and features
        // from earlier groups stay added.
        for (int i = 0; i < flags.Length; i++)
        {
            var source = GetMatchingFeatures(flags[i], featureGroups[i]).ToList<LicenseFeature>();
            foreach (LicenseFeature feature in source)
            {
                enabledFeatures.Add(feature);
            }
        }
    }

    private IEnumerable<LicenseFeature> GetMatchingFeatures(int flags, FeatureGroup featureGroup)
    {
        return from feature in featureGroup.Features
        where HasFlag(flags, feature.Id)
        select feature;
    }

    /// <summary>
    /// Any shared bit counts. For example, with flag word 8 on the first group, vpn (Id 9) and
    /// httlg (Id 8) both match, but ve (Id 5) does not.
    /// </summary>
    private bool HasFlag(int flags, int featureFlag)
    {
        return (flags & featureFlag) != 0;
    }
}
