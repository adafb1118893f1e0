namespace ElraVan.Core.Services;

// An error meant for the user, given as a message key and its arguments.
public class BusinessException(string key, params object?[] args) : Exception(key)
{
    public string Key { get; } = key;
    public object?[] Args { get; } = args;
}
