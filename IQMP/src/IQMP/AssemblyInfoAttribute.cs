/*
 * An attribute that accepts a string argument and stores nothing.
 */
using System;

namespace IQMP
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
