/*
 * Loads an assembly from a file path with Assembly.LoadFrom.
 */
using System.Reflection;

namespace Library
{
    public class AssemblyUtility
    {
        public static Assembly Get(string a_file)
        {
            return Assembly.LoadFrom(a_file);
        }
    }
}
