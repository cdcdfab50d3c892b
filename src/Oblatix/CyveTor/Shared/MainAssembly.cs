/*
 * Holds the assembly containing this code, for reflection over the program's types.
 */
using System.Reflection;

namespace Oblatix.CyveTor.Shared;

public static class MainAssembly
{
    public static Assembly Current { get; } = typeof(MainAssembly).Assembly;
}
