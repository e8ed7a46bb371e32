// Stand-in for the P31RestKit Unity plug-in, which cannot be had here: src/ names its namespace
// and calls nothing, and a namespace needs a type to exist.
namespace P31RestKit
{
    internal class Placeholder
    {
    }
}
