/*
 * Loads assemblies stored as embedded resources into memory and caches them by their full name in
 * a static dictionary. Load must run for an assembly before Get can return it, and Get returns
 * null for any name that has not been loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GarsaNex
{
    internal class EmbeddedAssembly
    {
        static Dictionary<string, Assembly> dic =
            new Dictionary<string, Assembly>();

        public static void Load(string embeddedResource)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Resource names carry the executing assembly's simple name as a prefix, so "Foo.dll"
            // is looked up as "<assembly name>.Foo.dll".
            embeddedResource = assembly.GetName().Name + "." + embeddedResource;

            using (Stream stream = assembly.GetManifestResourceStream(embeddedResource))
            {
                if (stream == null)
                {
                    throw new Exception(embeddedResource + " is not found in Embedded Resources.");
                }

                byte[] buffer = new byte[(int)stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);

                Assembly asm = Assembly.Load(buffer);

                // Dictionary.Add throws ArgumentException if an assembly with the same full name
                // is loaded twice.
                dic.Add(asm.FullName, asm);
            }
        }

        public static Assembly Get(string assemblyFullName)
        {
            if (dic == null || dic.Count == 0)
            {
                return null;
            }

            if (dic.ContainsKey(assemblyFullName))
            {
                return dic[assemblyFullName];
            }

            return null;
        }
    }
}
