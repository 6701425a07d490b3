/*
 * Defines a single shared string constant whose value is "empty".
 */
namespace GarvaNex.Watcher;

public static class Constants
{
   public const string EmptyTemplate = "empty";
}
