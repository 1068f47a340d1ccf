/*
 * Holds one group's features; FeatureManager tests each group against the flag word at the same
 * position in its flags array.
 */
using System.Collections.Generic;

internal class FeatureGroup
{
    private List<LicenseFeature> features;

    public List<LicenseFeature> Features
    {
        get
        {
            return features;
        }

        set
        {
            features = value;
        }
    }
}
