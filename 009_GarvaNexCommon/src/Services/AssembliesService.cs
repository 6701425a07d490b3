using System.Reflection;

namespace GarvaNex.Common.Services;

/// <summary>
/// Finds the plug-ins, GarvaNex.&lt;Name&gt;.dll, beside the executable.
/// </summary>
public static class AssembliesService
{
    /// <summary>
    /// Loads GarvaNex.&lt;name&gt;.dll from the executable's folder; null when there is none.
    /// </summary>
    public static Assembly? LoadAssembly(string name)
    {
        var path = Path.Combine(AppContext.BaseDirectory, $"GarvaNex.{name}.dll");
        return File.Exists(path) ? Assembly.LoadFrom(path) : null;
    }

    /// <summary>
    /// The paths of the dlls whose names start with prefix, in folder or the executable's folder.
    /// </summary>
    public static List<string> GetAssemblies(string? folder, string prefix)
    {
        return Directory.GetFiles(folder ?? AppContext.BaseDirectory, $"{prefix}*.dll").OrderBy(f => f).ToList();
    }
}
