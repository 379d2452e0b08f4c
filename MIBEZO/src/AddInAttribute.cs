/*
 * Attribute that can be put only on classes to attach descriptive metadata: several settable
 * string properties and an integer Order. Only the name is set through the constructor.
 */
using System;

namespace MIBEZO
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInAttribute : Attribute
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public string Author { get; set; }

        public string Category { get; set; }

        public string MinApiVersion { get; set; }

        public string Id { get; set; }

        public int Order { get; set; }

        public AddInAttribute(string name)
        {
            Name = name;
        }
    }
}
