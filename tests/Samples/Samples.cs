/*
 * Declares an enum and two classes with fields, constructors, properties, events and methods whose
 * bodies do little beyond returning an argument or a field.
 */
using System;

namespace Samples
{
    /// <summary>
    /// Red is 0, and Blue follows Green's explicit 5, so it is 6.
    /// </summary>
    public enum Color { Red, Green = 5, Blue }

    public class Widget
    {
        public int Count;
        public string Label;

        public Widget() { }
        public Widget(string label) { Label = label; }

        /// <summary>
        /// Returns value unchanged and leaves total as the caller passed it.
        /// </summary>
        public int Add(int value, ref double total) { return value; }
        public void Paint(Color color) { }
        public Part Attach(Part part) { return part; }

        public string Name { get; set; }
        /// <summary>
        /// Has no setter and always reflects the current Count field.
        /// </summary>
        public int ReadOnlyValue { get { return Count; } }

        public event EventHandler Changed;
        public event Action<int, Color> Moved;

        public void Raise()
        {
            Changed(this, EventArgs.Empty);
            Moved(7, Color.Blue);
        }
    }

    public class Part
    {
        public string Id;
        public Color Shade { get; set; }
        public void Polish() { }
    }
}
