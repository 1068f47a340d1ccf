/// <summary>
/// Holds a license feature's name, an Id that FeatureManager tests as a bit mask against a group's
/// flag word, and a Value that GetFeatureNames matches ids against.
/// </summary>
internal class LicenseFeature
{
    private readonly int id;

    private readonly int value;

    private readonly string name;

    public int Id
    {
        get
        {
            return id;
        }
    }

    public int Value
    {
        get
        {
            return value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    public LicenseFeature(string name, int id, int value)
    {
        this.name = name;
        this.id = id;
        this.value = value;
    }
}
