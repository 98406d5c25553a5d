// Small working replacement for Jotunn's extension methods. The plugin imports the namespace but calls none of
// them, so it holds only this empty class.
namespace Jotunn.Extensions
{
    public static class GameObjectExtensions
    {
    }
}
