/// <summary>
/// Singleton holding a resource path constant; ContainsSensitiveWord returns false for any string.
/// </summary>
public class SensitiveWordPool : Singleton<SensitiveWordPool>
{
    public const string path = "Data/SensitiveWords";

    private string[] pool;

    protected SensitiveWordPool() { }

    public void Initialize()
    {
    }

    public bool ContainsSensitiveWord(string value)
    {
        return false;
    }
}
