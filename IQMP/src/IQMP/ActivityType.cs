/*
 * Loads an assembly from an embedded resource of the running assembly and makes that assembly's
 * manifest resources findable by the domain. The static constructor registers two AppDomain
 * resolve handlers, then loads an assembly by a derived name. When normal probing fails,
 * OnAssemblyResolve serves that name by passing the matching embedded stream to
 * IconAttribute.DetachComponent and loading the returned bytes. OnResourceResolve later answers
 * failed resource look-ups from the loaded assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace IQMP
{
    internal class ActivityType
    {
        private static readonly Assembly resourceAssembly;

        static ActivityType()
        {
            // Both handlers must be registered before the Load below, or the resolve request it
            // raises would reach no handler.
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
            Assembly executing = Assembly.GetExecutingAssembly();
            string name = GetResourceName(executing);
            resourceAssembly = Assembly.Load(name);
        }

        public ActivityType()
        {
        }

        internal static void ReplacePath()
        {
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly executing = Assembly.GetExecutingAssembly();
            string name = GetResourceName(executing);
            if (args.Name.StartsWith(name))
            {
                Stream stream = executing.GetManifestResourceStream(name);
                byte[] bytes = IconAttribute.DetachComponent(97L, stream);
                return Assembly.Load(bytes);
            }
            return null;
        }

        private static string GetResourceName(Assembly assembly)
        {
            string name = assembly.FullName;
            int index = name.IndexOf(',');
            if (index >= 0)
            {
                name = name.Substring(0, index);
            }
            // Keeps the simple name before the first comma and appends '&', so "Foo,
            // Culture=neutral" becomes "Foo&".
            return string.Concat(name, '&');
        }

        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            if (resourceAssembly != null)
            {
                foreach (string resourceName in resourceAssembly.GetManifestResourceNames())
                {
                    if (resourceName == args.Name)
                    {
                        return resourceAssembly;
                    }
                }
            }
            return null;
        }
    }
}
