/*
 * Pairs a property name, fixed at construction, with a Godot Variant value that can be changed
 * afterwards.
 */
using Godot;

namespace Syvelio.SaveManager
{
    public struct SaveValue
    {
        public readonly string PropertyName;
        public Variant Value;

        public SaveValue(string propertyName, Variant value)
        {
            PropertyName = propertyName;
            Value = value;
        }
    }
}
