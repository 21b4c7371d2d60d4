// Stand-in for the maker's Fore compiler (which can't be had here): resolved types.
using System;
using System.Collections.Generic;

namespace Dorlalix.Fore.Ast
{
    /// <summary>A resolved type: a CLR type, or a class declared in the sources (ClrType null).</summary>
    public class TypeDescriptor
    {
        public TypeDescriptor(Type clrType)
        {
            ClrType = clrType;
            Name = clrType.FullName;
        }

        public TypeDescriptor(string name, ClassDecl declaration)
        {
            Name = name;
            Declaration = declaration;
        }

        public Type ClrType { get; private set; }
        /// <summary>The CLR full name, or the qualified name of a class of the sources.</summary>
        public string Name { get; private set; }
        public ClassDecl Declaration { get; private set; }

        /// <summary>True when this type is the other one or derives from it.</summary>
        public bool IsDerivedFrom(TypeDescriptor other)
        {
            if (other == null)
                return false;
            if (ClrType != null)
                return other.ClrType != null && other.ClrType.IsAssignableFrom(ClrType);
            if (other.ClrType == null && other.Name == Name)
                return true;
            foreach (TypeDescriptor b in Declaration.BaseList)
                if (b != this && b.IsDerivedFrom(other))
                    return true;
            return false;
        }

        public override string ToString() { return Name; }
    }

    /// <summary>Hands out one descriptor a CLR type.</summary>
    public static class TypeDescriptorManager
    {
        private static readonly Dictionary<Type, TypeDescriptor> descriptors = new Dictionary<Type, TypeDescriptor>();

        public static TypeDescriptor GetTypeDescriptor(Type type)
        {
            lock (descriptors)
            {
                TypeDescriptor d;
                if (!descriptors.TryGetValue(type, out d))
                    descriptors[type] = d = new TypeDescriptor(type);
                return d;
            }
        }
    }
}
