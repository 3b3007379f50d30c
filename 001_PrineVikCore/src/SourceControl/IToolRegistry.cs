/*
 * Registry access with read, write, delete and existence checks for per-user values, and only
 * reads for per-machine values.
 */
namespace PrineVik.Core.SourceControl;

public interface IToolRegistry
{
    string? ReadUser(string key, string valueName);
    void WriteUser(string key, string valueName, string value);
    void DeleteUser(string key, string valueName);
    bool UserKeyExists(string key);
    string? ReadMachine(string key, string valueName);
}
