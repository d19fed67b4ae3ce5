namespace Geometry
{
    /// <summary>
    /// A 2D transform matrix. Scale, Translate, Rotate, Offset and LoadIdentity replace the whole
    /// matrix; Multiply and PreMultiply combine it with another.
    /// </summary>
    public interface ITransform
    {
        void Scale(Vector2 scale);
        void Scale(float x, float y);
        void Translate(Vector2 offset);
        void Translate(float x, float y);
        void Rotate(float angle);
        void Offset(Vector2 offset);
        void Offset(float x, float y);
        void CopyFrom(ITransform other);
        void Multiply(ITransform other);
        Vector2 Transform(Vector2 point);
        void PreMultiply(ITransform other);
        void Invert();
        void LoadIdentity();
    }
}
