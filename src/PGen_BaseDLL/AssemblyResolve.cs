/*
 * Resolves an assembly by loading Dir plus its simple name plus ".DLL", or returns null when no
 * such file exists.
 */
using System;
using System.IO;
using System.Reflection;

namespace Library
{
    public class AssemblyResolve
    {
        private string Dir;

        public AssemblyResolve(string a_dir)
        {
            Dir = a_dir;
        }

        public Assembly EventHandler(object a_sender, ResolveEventArgs a_args)
        {
            string TheFile;

            // Dir needs a trailing separator.
            TheFile = Dir + new AssemblyName(a_args.Name).Name + ".DLL";
            if (!File.Exists(TheFile))
            {
                return null;
            }
            return AssemblyUtility.Get(TheFile);
        }
    }
}
