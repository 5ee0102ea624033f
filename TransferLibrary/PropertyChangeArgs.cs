/*
 * Event arguments that carry an object and the reflected metadata of one of its properties, both
 * fixed at construction.
 */
using System;
using System.Reflection;

namespace TransferLibrary
{
    public class PropertyChangeArgs : EventArgs
    {
        public readonly object Component;
        /// <summary>
        /// Holds only the property's metadata, not its value.
        /// </summary>
        public readonly PropertyInfo Property;

        public PropertyChangeArgs(object component, PropertyInfo property)
        {
            Component = component;
            Property = property;
        }
    }
}
