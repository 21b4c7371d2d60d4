/*
 * Resolves assemblies and types for the designer by searching ForeNetHostControlInfo.References in
 * list order, then falling back to the runtime. The list is read on each call, so assemblies added
 * to it later are found too.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// Разрешение типов по сборкам из ForeNetHostControlInfo.References, затем по среде
    /// </summary>
    public class TypeResolutionService : ITypeResolutionService
    {
        private readonly ForeNetHostControlInfo hostInfo;

        public TypeResolutionService(ForeNetHostControlInfo hostInfo)
        {
            this.hostInfo = hostInfo;
        }

        public Assembly GetAssembly(AssemblyName name)
        {
            return GetAssembly(name, false);
        }

        public Assembly GetAssembly(AssemblyName name, bool throwOnError)
        {
            foreach (Assembly a in hostInfo.References)
            {
                // The first listed assembly whose definition matches the requested name wins;
                // later matches are never seen.
                if (AssemblyName.ReferenceMatchesDefinition(name, a.GetName()))
                    return a;
            }
            try
            {
                return Assembly.Load(name);
            }
            catch
            {
                if (throwOnError)
                    throw;
                return null;
            }
        }

        public string GetPathOfAssembly(AssemblyName name)
        {
            Assembly a = GetAssembly(name, false);
            return a == null ? null : a.Location;
        }

        public Type GetType(string name)
        {
            return GetType(name, false, false);
        }

        public Type GetType(string name, bool throwOnError)
        {
            return GetType(name, throwOnError, false);
        }

        public Type GetType(string name, bool throwOnError, bool ignoreCase)
        {
            foreach (Assembly a in hostInfo.References)
            {
                // throwOnError is not passed here, so a miss in one reference moves on to the
                // next; only the final Type.GetType can throw.
                Type t = a.GetType(name, false, ignoreCase);
                if (t != null)
                    return t;
            }
            // Reached only when no reference holds the name; Type.GetType finds a name without an
            // assembly part only in the calling assembly and the core library.
            return Type.GetType(name, throwOnError, ignoreCase);
        }

        public void ReferenceAssembly(AssemblyName name)
        {
        }
    }
}
