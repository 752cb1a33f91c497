/*
 * Holds one value in a reference-type box with a public field, so all holders of the box see
 * reassignments; T converts implicitly into a new box.
 */
namespace PaintDotNet.Setup
{
    public sealed class MutableBox<T>
    {
        public T Value;

        public MutableBox()
        {
            Value = default;
        }

        public MutableBox(T value)
        {
            Value = value;
        }

        public static implicit operator MutableBox<T>(T value)
        {
            return new MutableBox<T>(value);
        }
    }
}
